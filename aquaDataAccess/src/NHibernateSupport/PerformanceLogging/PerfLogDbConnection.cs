/*
 * Wraps a provider DbConnection so that commands and transactions created through it are also
 * wrapped for timing. Most members simply forward to the inner connection. BeginDbTransaction
 * returns a PerfLogDbTransaction and CreateDbCommand returns a PerfLogDbCommand, so their timings
 * reach the database performance logger. PerfLogDbCommand reads WrappedDbConnection to give its
 * inner command the provider connection.
 */
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Transactions;

namespace aqua.DataAccess.NHibernateSupport.PerformanceLogging
{
    public class PerfLogDbConnection : DbConnection
    {
        // ---------- ---------- ---------- ---------- //

        private DbConnection _WrappedDbConnection;

        // ---------- ---------- ---------- ---------- //

        public PerfLogDbConnection(DbConnection _wrappedDbConnection)
        {
            _WrappedDbConnection = _wrappedDbConnection;
        }

        // ---------- ---------- ---------- ---------- //

        public DbConnection WrappedDbConnection { get { return _WrappedDbConnection; } }

        public override string ConnectionString { get { return _WrappedDbConnection.ConnectionString; } set { _WrappedDbConnection.ConnectionString = value; } }
        public override int ConnectionTimeout { get { return _WrappedDbConnection.ConnectionTimeout; } }
        public override string Database { get { return _WrappedDbConnection.Database; } }
        public override string DataSource { get { return _WrappedDbConnection.DataSource; } }
        /// <summary>
        /// The protected DbProviderFactory of another object cannot be called from here. So the
        /// inner connection's non-public ProviderFactory property is read by reflection, looked up
        /// on its runtime type.
        /// </summary>
        protected override DbProviderFactory DbProviderFactory { get { return _WrappedDbConnection.GetType().GetProperty("ProviderFactory", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_WrappedDbConnection) as DbProviderFactory; } }
        public override string ServerVersion { get { return _WrappedDbConnection.ServerVersion; } }
        public override ConnectionState State { get { return _WrappedDbConnection.State; } }
        /// <summary>
        /// Handlers are attached to the inner connection, so they fire with the inner connection as
        /// sender.
        /// </summary>
        public override event StateChangeEventHandler StateChange { add { if (_WrappedDbConnection != null) _WrappedDbConnection.StateChange += value; } remove { if (_WrappedDbConnection != null) _WrappedDbConnection.StateChange -= value; } }

        // ---------- ---------- ---------- ---------- //

        protected override DbTransaction BeginDbTransaction(System.Data.IsolationLevel il)
        {
            // The transaction is begun on the inner connection and wrapped, so its time until
            // commit, rollback and dispose is logged.
            return new PerfLogDbTransaction(_WrappedDbConnection.BeginTransaction(il));
        }

        public override void ChangeDatabase(string databaseName)
        {
            _WrappedDbConnection.ChangeDatabase(databaseName);
        }

        public override void Close()
        {
            _WrappedDbConnection.Close();
        }

        protected override DbCommand CreateDbCommand()
        {
            // Commands come from the inner connection and are wrapped for timing.
            return new PerfLogDbCommand(_WrappedDbConnection.CreateCommand());
        }

        public override void EnlistTransaction(Transaction transaction)
        {
            _WrappedDbConnection.EnlistTransaction(transaction);
        }

        public override DataTable GetSchema()
        {
            return _WrappedDbConnection.GetSchema();
        }

        public override DataTable GetSchema(string collectionName)
        {
            return _WrappedDbConnection.GetSchema(collectionName);
        }

        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            return _WrappedDbConnection.GetSchema(collectionName, restrictionValues);
        }

        public override void Open()
        {
            _WrappedDbConnection.Open();
        }

        /// <summary>
        /// This hides the base Dispose, so disposing through a DbConnection or IDisposable
        /// reference reaches the wrapped connection through Dispose(bool) instead.
        /// </summary>
        public void Dispose()
        {
            _WrappedDbConnection.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            // The inner connection is released only during explicit disposal.
            if (disposing && _WrappedDbConnection != null)
                _WrappedDbConnection.Dispose();
            base.Dispose(disposing);
        }
    }
}
