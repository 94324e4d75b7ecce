/*
 * An Oracle data client driver whose connections and commands are wrapped for timing, and whose
 * batches go through the Oracle timing batcher.
 */
using log4net;
using NHibernate;
using NHibernate.AdoNet;
using NHibernate.Driver;
using NHibernate.SqlCommand;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Data.Common;

namespace aqua.DataAccess.NHibernateSupport.PerformanceLogging
{
    public class PerfLogOracleDataClientDriver : OracleDataClientDriver, IEmbeddedBatcherFactoryProvider
    {
        public override DbConnection CreateConnection()
        {
            return new PerfLogDbConnection(base.CreateConnection());
        }

        public override DbCommand CreateCommand()
        {
            return new PerfLogDbCommand(base.CreateCommand());
        }

        protected override void OnBeforePrepare(DbCommand command)
        {
            // The unchecked cast holds because CreateCommand above always returns a wrapper. The
            // base hook receives the provider command inside it.
            base.OnBeforePrepare(((PerfLogDbCommand)command).WrappedDbCommand);
        }

        /// <summary>
        /// NHibernate takes the batcher factory from this property because the driver implements
        /// IEmbeddedBatcherFactoryProvider.
        /// </summary>
        public Type BatcherFactoryClass => typeof(PerfLogOracleDataClientBatcherFactory);
    }
}
