/*
 * Wraps a provider transaction to log how long it stays open. A stopwatch starts when the wrapper
 * is created, which happens as the connection wrapper begins the transaction. Commit and Rollback
 * forward the call and then log the time so far, and Dispose logs the final time.
 */
using log4net;
using System.Data;
using System.Data.Common;
using System.Diagnostics;

namespace aqua.DataAccess.NHibernateSupport.PerformanceLogging
{
    public class PerfLogDbTransaction : DbTransaction
    {
        // ---------- ---------- ---------- ---------- //

        private DbTransaction _WrappedDbTransaction;
        /// <summary>
        /// Not reset by Commit or Rollback, so a transaction that is committed and then disposed
        /// logs two entries, the second with the later time.
        /// </summary>
        private Stopwatch _LifetimeStopwatch;

        // ---------- ---------- ---------- ---------- //

        public PerfLogDbTransaction(DbTransaction _wrappedDbTransaction)
        {
            _LifetimeStopwatch = Stopwatch.StartNew();
            _WrappedDbTransaction = _wrappedDbTransaction;
        }

        // ---------- ---------- ---------- ---------- //

        public DbTransaction WrappedDbTransaction { get { return _WrappedDbTransaction; } }

        /// <summary>
        /// Returns the inner transaction's connection, not a connection wrapper.
        /// </summary>
        protected override DbConnection DbConnection { get { return _WrappedDbTransaction.Connection; } }
        public override IsolationLevel IsolationLevel { get { return _WrappedDbTransaction.IsolationLevel; } }

        public override void Commit()
        {
            _WrappedDbTransaction.Commit();
            DbPerformanceLogger.Instance.Log("TX Time until commit {0} ms", _LifetimeStopwatch.ElapsedMilliseconds);
        }

        public override void Rollback()
        {
            _WrappedDbTransaction.Rollback();
            DbPerformanceLogger.Instance.Log("TX Time until rollback {0} ms", _LifetimeStopwatch.ElapsedMilliseconds);
        }

        protected override void Dispose(bool disposing)
        {
            _WrappedDbTransaction.Dispose();
            _LifetimeStopwatch.Stop();
            DbPerformanceLogger.Instance.Log("TX Time until dispose {0} ms", _LifetimeStopwatch.ElapsedMilliseconds);
        }
    }
}
