/*
 * Wraps a provider DbCommand so its executions can be timed and logged. Properties and parameters
 * pass through to the inner command. Connection or transaction wrappers assigned to it are
 * unwrapped, so the inner command only ever sees provider objects. ExecuteNonQuery and
 * ExecuteScalar log their own duration at once. Reader executions instead hand the measured time
 * to a DataReaderWrapper, which logs when it is disposed.
 */
using System.Data;
using System.Data.Common;
using System.Diagnostics;

namespace aqua.DataAccess.NHibernateSupport.PerformanceLogging
{
    public class PerfLogDbCommand : DbCommand
    {
        // ---------- ---------- ---------- ---------- //

        private DbCommand _DbCommand;

        // ---------- ---------- ---------- ---------- //

        public PerfLogDbCommand(DbCommand _dbCommand)
        {
            _DbCommand = _dbCommand;
        }

        // ---------- ---------- ---------- ---------- //

        public DbCommand WrappedDbCommand { get { return _DbCommand; } }

        public override string CommandText { get { return _DbCommand.CommandText; } set { _DbCommand.CommandText = value; } }
        public override int CommandTimeout { get { return _DbCommand.CommandTimeout; } set { _DbCommand.CommandTimeout = value; } }
        public override CommandType CommandType { get { return _DbCommand.CommandType; } set { _DbCommand.CommandType = value; } }
        protected override DbConnection DbConnection
        {
            // Returns the inner command's connection, so reading Connection back gives the
            // provider connection rather than a PerfLogDbConnection wrapper.
            get { return _DbCommand.Connection; }
            set
            {
                // The provider command is given the connection inside a PerfLogDbConnection. Any
                // other value, including null, is passed on as is.
                PerfLogDbConnection perfLogDbConnection = value as PerfLogDbConnection;
                if (perfLogDbConnection != null) _DbCommand.Connection = perfLogDbConnection.WrappedDbConnection;
                else _DbCommand.Connection = value;
            }
        }
        protected override DbParameterCollection DbParameterCollection { get { return _DbCommand.Parameters; } }
        protected override DbTransaction DbTransaction
        {
            get { return _DbCommand.Transaction; }
            set
            {
                // Applies the same unwrapping as the connection setter, here to
                // PerfLogDbTransaction.
                PerfLogDbTransaction perfLogDbTransaction = value as PerfLogDbTransaction;
                if (perfLogDbTransaction != null) _DbCommand.Transaction = perfLogDbTransaction.WrappedDbTransaction;
                else _DbCommand.Transaction = value;
            }
        }
        public override bool DesignTimeVisible { get { return _DbCommand.DesignTimeVisible; } set { _DbCommand.DesignTimeVisible = value; } }
        public override UpdateRowSource UpdatedRowSource { get { return _DbCommand.UpdatedRowSource; } set { _DbCommand.UpdatedRowSource = value; } }

        // ---------- ---------- ---------- ---------- //

        public override void Cancel()
        {
            _DbCommand.Cancel();
        }

        protected override DbParameter CreateDbParameter()
        {
            return _DbCommand.CreateParameter();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            // Times only the call that returns the reader; fetching rows is timed by the wrapper.
            Stopwatch sw = Stopwatch.StartNew();
            var reader = _DbCommand.ExecuteReader(behavior);
            sw.Stop();

            // The wrapper keeps this command so it can read CommandText when it logs.
            return new DataReaderWrapper(reader, this, sw.ElapsedMilliseconds);
        }
        
        // ---------- ---------- ---------- ---------- //

        public override int ExecuteNonQuery()
        {
            Stopwatch sw = Stopwatch.StartNew();
            int result = _DbCommand.ExecuteNonQuery();
            sw.Stop();

            // The elapsed time is passed first because DbPerformanceLogger reads the first
            // parameter as a long.
            DbPerformanceLogger.Instance.Log("NonQuery took {0}ms: {1}", sw.ElapsedMilliseconds, _DbCommand.CommandText);

            return result;
        }

        public override object ExecuteScalar()
        {
            Stopwatch sw = Stopwatch.StartNew();
            var result = _DbCommand.ExecuteScalar();
            sw.Stop();

            DbPerformanceLogger.Instance.Log("Scalar query took {0}ms: {1}", sw.ElapsedMilliseconds, _DbCommand.CommandText);

            return result;
        }

        public override void Prepare()
        {
            _DbCommand.Prepare();
        }


        /// <summary>
        /// This hides the base Dispose, so disposing through a DbCommand or IDisposable
        /// reference reaches the wrapped command through Dispose(bool) instead.
        /// </summary>
        public void Dispose()
        {
            _DbCommand.Dispose();
        }

        /// <summary>
        /// Disposes the inner command only during explicit disposal, not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _DbCommand != null)
                _DbCommand.Dispose();
            base.Dispose(disposing);
        }
    }
}
