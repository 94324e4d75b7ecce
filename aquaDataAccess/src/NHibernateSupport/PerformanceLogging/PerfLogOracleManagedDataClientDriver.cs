/*
 * The managed Oracle counterpart of the timing Oracle driver. Connections and commands are
 * wrapped, and OnBeforePrepare hands the inner command to the base class.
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
    public class PerfLogOracleManagedDataClientDriver : OracleManagedDataClientDriver, IEmbeddedBatcherFactoryProvider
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
            base.OnBeforePrepare(((PerfLogDbCommand)command).WrappedDbCommand);
        }

        /// <summary>
        /// Uses the same Oracle timing batcher factory as the unmanaged driver wrapper.
        /// </summary>
        public Type BatcherFactoryClass => typeof(PerfLogOracleDataClientBatcherFactory);
    }
}
