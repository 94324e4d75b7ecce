/*
 * A PostgreSQL driver that wraps its connections and commands for timing and names the generic
 * timing batcher factory for batched writes.
 */
using log4net;
using NHibernate;
using NHibernate.AdoNet;
using NHibernate.Driver;
using NHibernate.SqlCommand;
using Npgsql;
using System;
using System.Data.Common;

namespace aqua.DataAccess.NHibernateSupport.PerformanceLogging
{
    public class PerfLogNpgsqlDriver : NpgsqlDriver, IEmbeddedBatcherFactoryProvider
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
            // Every command from CreateCommand is a PerfLogDbCommand, and the base preparation is
            // given the provider command inside it.
            base.OnBeforePrepare(((PerfLogDbCommand)command).WrappedDbCommand);
        }

        public Type BatcherFactoryClass => typeof(PerfLogGenericBatcherFactory);
    }
}
