/*
 * Wraps a provider data reader so the time spent reading a query's results can be logged. Every
 * member forwards to the inner reader, and only Read and Dispose add work. The command wrapper
 * passes in the time its ExecuteReader call took, and Read adds the time of each row fetch to that
 * figure. Dispose writes this total and the reader's whole lifetime to the database performance
 * logger, together with the command text. Close alone logs nothing, so the figures appear only
 * when the wrapper is disposed.
 */
using log4net;
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Diagnostics;

namespace aqua.DataAccess.NHibernateSupport.PerformanceLogging
{
    public class DataReaderWrapper : DbDataReader
    {
        // ---------- ---------- ---------- ---------- //

        private static ILog _Log = LogManager.GetLogger(typeof(PerfLogDbCommand));

        // ---------- ---------- ---------- ---------- //

        private DbDataReader _DataReader;
        /// <summary>
        /// Kept only to read CommandText for the log entry written on dispose.
        /// </summary>
        private PerfLogDbCommand _DbCommand;
        /// <summary>
        /// Started in the constructor, so it measures from the end of query execution to disposal,
        /// including any time the caller spends between reads.
        /// </summary>
        private Stopwatch _LifetimeStopwatch;
        /// <summary>
        /// Starts at the execution time passed in by the command and grows with each Read, counting
        /// whole milliseconds.
        /// </summary>
        private long _ElapsedMilliseconds;

        // ---------- ---------- ---------- ---------- //

        public DataReaderWrapper(DbDataReader _dataReader, PerfLogDbCommand _dbCommand) : this(_dataReader, _dbCommand, 0L)
        {
            
        }

        /// <summary>
        /// Receives the measured execution time; the two-argument constructor starts the total at
        /// zero instead.
        /// </summary>
        public DataReaderWrapper(DbDataReader _dataReader, PerfLogDbCommand _dbCommand, long _elapsedMilliseconds)
        {
            _LifetimeStopwatch = Stopwatch.StartNew();
            _DataReader = _dataReader;
            _DbCommand = _dbCommand;
            _ElapsedMilliseconds = _elapsedMilliseconds;
        }

        // ---------- ---------- ---------- ---------- //

        public override int Depth { get { return _DataReader.Depth; } }
        public override int FieldCount { get { return _DataReader.FieldCount; } }
        public override bool HasRows { get { return _DataReader.HasRows; } }
        public override bool IsClosed { get { return _DataReader.IsClosed; } }
        public override int RecordsAffected { get { return _DataReader.RecordsAffected; } }
        public override int VisibleFieldCount { get { return _DataReader.VisibleFieldCount; } }
        public override object this[string name] { get { return _DataReader[name]; } }
        public override object this[int i] { get { return _DataReader[i]; } }

        // ---------- ---------- ---------- ---------- //

        public override void Close()
        {
            // Closes the inner reader without stopping the stopwatch or writing a log entry.
            _DataReader.Close();
        }

        protected override void Dispose(bool disposing)
        {
            // Stopped before the inner reader is disposed, so the lifetime figure does not include
            // the disposal itself.
            _LifetimeStopwatch.Stop();

            _DataReader.Dispose();

            // Example: 40ms of execution plus three reads of 5ms each logs 55ms, with the lifetime
            // in parentheses, such as 200ms if the caller did other work between reads. The first
            // value decides whether the logger reports at error or debug level.
            DbPerformanceLogger.Instance.Log("Datareader took {0}ms ({1}ms). Query: {2}", _ElapsedMilliseconds, _LifetimeStopwatch.ElapsedMilliseconds, _DbCommand.CommandText);
        }

        public override bool GetBoolean(int i)
        {
            return _DataReader.GetBoolean(i);
        }

        public override byte GetByte(int i)
        {
            return _DataReader.GetByte(i);
        }

        public override long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            return _DataReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        }

        public override char GetChar(int i)
        {
            return _DataReader.GetChar(i);
        }

        public override long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            return _DataReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        }

        public override string GetDataTypeName(int i)
        {
            return _DataReader.GetDataTypeName(i);
        }

        public override DateTime GetDateTime(int i)
        {
            return _DataReader.GetDateTime(i);
        }

        public override decimal GetDecimal(int i)
        {
            return _DataReader.GetDecimal(i);
        }

        public override double GetDouble(int i)
        {
            return _DataReader.GetDouble(i);
        }

        public override IEnumerator GetEnumerator()
        {
            return _DataReader.GetEnumerator();
        }

        public override Type GetFieldType(int i)
        {
            return _DataReader.GetFieldType(i);
        }

        public override float GetFloat(int i)
        {
            return _DataReader.GetFloat(i);
        }

        public override Guid GetGuid(int i)
        {
            return _DataReader.GetGuid(i);
        }

        public override short GetInt16(int i)
        {
            return _DataReader.GetInt16(i);
        }

        public override int GetInt32(int i)
        {
            return _DataReader.GetInt32(i);
        }

        public override long GetInt64(int i)
        {
            return _DataReader.GetInt64(i);
        }

        public override string GetName(int i)
        {
            return _DataReader.GetName(i);
        }

        public override int GetOrdinal(string name)
        {
            return _DataReader.GetOrdinal(name);
        }

        public override Type GetProviderSpecificFieldType(int ordinal)
        {
            return _DataReader.GetProviderSpecificFieldType(ordinal);
        }

        public override object GetProviderSpecificValue(int ordinal)
        {
            return _DataReader.GetProviderSpecificValue(ordinal);
        }

        public override int GetProviderSpecificValues(object[] values)
        {
            return _DataReader.GetProviderSpecificValues(values);
        }

        public override DataTable GetSchemaTable()
        {
            return _DataReader.GetSchemaTable();
        }

        public override string GetString(int i)
        {
            return _DataReader.GetString(i);
        }

        public override object GetValue(int i)
        {
            return _DataReader.GetValue(i);
        }

        public override int GetValues(object[] GetValues)
        {
            return _DataReader.GetValues(GetValues);
        }

        public override bool IsDBNull(int i)
        {
            return _DataReader.IsDBNull(i);
        }

        public override bool NextResult()
        {
            return _DataReader.NextResult();
        }

        public override bool Read()
        {
            // Each fetch is timed on its own. A fetch shorter than one millisecond adds 0, because
            // ElapsedMilliseconds is truncated.
            Stopwatch sw = Stopwatch.StartNew();
            bool result = _DataReader.Read();
            sw.Stop();

            _ElapsedMilliseconds += sw.ElapsedMilliseconds;

            return result;
        }
    }
}
