/*
 * Supplies NHibernate with a SQL Server batching batcher that times each batch execution. It sends
 * the time, statement count and command text to the database performance logger.
 */
using log4net;
using NHibernate;
using NHibernate.AdoNet;
using NHibernate.Engine;
using System.Data.Common;
using System.Diagnostics;

namespace aqua.DataAccess.NHibernateSupport.PerformanceLogging
{
    public class PerfLogSqlClientBatcherFactory : IBatcherFactory
    {
        public IBatcher CreateBatcher(ConnectionManager connectionManager, IInterceptor interceptor)
        {
            return new PerfLogSqlClientBatchingBatcher(connectionManager, interceptor);
        }
    }

    public class PerfLogSqlClientBatchingBatcher : SqlClientBatchingBatcher
    {
        public PerfLogSqlClientBatchingBatcher(ConnectionManager connectionManager, IInterceptor interceptor) : base(connectionManager, interceptor)
        {
        }

        private static ILog _Log = LogManager.GetLogger(typeof(PerfLogDbCommand));

        protected override void DoExecuteBatch(DbCommand ps)
        {
            // Taken before the batch executes, so it refers to the statements about to be sent.
            int countOfStatements = CountOfStatementsInCurrentBatch;

            Stopwatch sw = Stopwatch.StartNew();
            base.DoExecuteBatch(ps);
            sw.Stop();

            // PerfLogSqlClientDriver leaves batch commands unwrapped, so batch times reach the
            // logger only through this method.
            DbPerformanceLogger.Instance.Log("Batched statement took {0}ms for {1} rows: {2}", sw.ElapsedMilliseconds, countOfStatements, ps.CommandText);
        }
    }
}
