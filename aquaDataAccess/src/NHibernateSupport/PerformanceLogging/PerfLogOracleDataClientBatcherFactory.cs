/*
 * Supplies NHibernate with an Oracle batching batcher whose batch executions are timed and
 * reported to the database performance logger. Both Oracle timing drivers name this factory.
 */
using log4net;
using NHibernate;
using NHibernate.AdoNet;
using NHibernate.Engine;
using System.Data.Common;
using System.Diagnostics;

namespace aqua.DataAccess.NHibernateSupport.PerformanceLogging
{
    public class PerfLogOracleDataClientBatcherFactory : IBatcherFactory
    {
        public IBatcher CreateBatcher(ConnectionManager connectionManager, IInterceptor interceptor)
        {
            return new PerfLogOracleDataClientBatchingBatcher(connectionManager, interceptor);
        }
    }

    public class PerfLogOracleDataClientBatchingBatcher : OracleDataClientBatchingBatcher
    {
        public PerfLogOracleDataClientBatchingBatcher(ConnectionManager connectionManager, IInterceptor interceptor) : base(connectionManager, interceptor)
        {
        }

        protected override void DoExecuteBatch(DbCommand ps)
        {
            // Captured before the base call runs the batch, so it counts this batch's statements.
            int countOfStatements = CountOfStatementsInCurrentBatch;

            Stopwatch sw = Stopwatch.StartNew();
            base.DoExecuteBatch(ps);
            sw.Stop();

            // The statement count fills the rows slot of the message.
            DbPerformanceLogger.Instance.Log("Batched statement took {0}ms for {1} rows: {2}", sw.ElapsedMilliseconds, countOfStatements, ps.CommandText);
        }
    }
}
