/*
 * A SQL Server driver that wraps ordinary commands for timing but leaves connections and batch
 * commands as the provider creates them.
 */
using aqua.DataAccess.NHibernateSupport.PerformanceLogging;
using log4net;
using NHibernate;
using NHibernate.AdoNet;
using NHibernate.Criterion;
using NHibernate.Driver;
using NHibernate.Exceptions;
using NHibernate.Param;
using NHibernate.Persister.Entity;
using NHibernate.SqlCommand;
using NHibernate.SqlTypes;
using System;
using System.Data.Common;
using System.Data.SqlClient;

namespace aqua.DataAccess.NHibernateSupport.PerformanceLogging
{
    public class PerfLogSqlClientDriver : SqlClientDriver, IEmbeddedBatcherFactoryProvider
    {
        public override DbConnection CreateConnection()
        {
            // Connections are not wrapped, so transactions on this driver are not timed by
            // PerfLogDbTransaction.
            return base.CreateConnection();
        }

        public override DbCommand CreateCommand()
        {
            // A command created while a PrepareBatchCommand frame is on the call stack stays
            // unwrapped. PerfLogSqlClientBatchingBatcher times its execution instead.
            if (Environment.StackTrace.Contains("PrepareBatchCommand"))
            {
                return base.CreateCommand();
            }
            else
            {
                return new PerfLogDbCommand(base.CreateCommand());
            }
        }

        protected override void OnBeforePrepare(DbCommand command)
        {
            // Commands may or may not be wrapped here, so the type is checked before unwrapping.
            if (command is PerfLogDbCommand)
            {
                base.OnBeforePrepare(((PerfLogDbCommand)command).WrappedDbCommand);
            }
            else
            {
                base.OnBeforePrepare(command);
            }
        }

        /// <summary>
        /// Names the SQL Server timing batcher factory for NHibernate.
        /// </summary>
        public Type BatcherFactoryClass => typeof(PerfLogSqlClientBatcherFactory);
    }
}
