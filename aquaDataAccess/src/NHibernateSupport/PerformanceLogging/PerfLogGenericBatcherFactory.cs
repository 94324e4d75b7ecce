/*
 * Supplies NHibernate with a generic batching batcher that times each batch execution and reports
 * it to the database performance logger.
 */
using log4net;
using NHibernate;
using NHibernate.AdoNet;
using NHibernate.Engine;
using System.Data.Common;
using System.Diagnostics;

namespace aqua.DataAccess.NHibernateSupport.PerformanceLogging
{
    public class PerfLogGenericBatcherFactory : IBatcherFactory
    {
        public IBatcher CreateBatcher(ConnectionManager connectionManager, IInterceptor interceptor)
        {
            return new PerfLogGenericBatchingBatcher(connectionManager, interceptor);
        }
    }

    public class PerfLogGenericBatchingBatcher : GenericBatchingBatcher
    {
        public PerfLogGenericBatchingBatcher(ConnectionManager connectionManager, IInterceptor interceptor) : base(connectionManager, interceptor)
        {
        }

        protected override void DoExecuteBatch(DbCommand ps)
        {
            // Read before the base call runs the batch, so the logged count belongs to this batch.
            int countOfStatements = CountOfStatementsInCurrentBatch;

            Stopwatch sw = Stopwatch.StartNew();
            base.DoExecuteBatch(ps);
            sw.Stop();

            // The value logged as rows is the number of statements in the batch.
            DbPerformanceLogger.Instance.Log("Batched statement took {0}ms for {1} rows: {2}", sw.ElapsedMilliseconds, countOfStatements, ps.CommandText);
        }
    }
}
