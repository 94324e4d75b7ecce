using System;
using NHibernate;
using NHibernate.MultiTenancy;
using log4net;
using aqua.Exceptions;
using aqua.Dto.RightsManagement;


namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// Holds one default session factory, built once. The tenant database is chosen each time a
    /// session is opened.
    /// </summary>
    internal class NHibernateSessionFactoryProvider : INHibernateSessionFactoryProvider
    {
        private readonly INHibernateConfigHelper _configHelper;

        private static ILog _Log = LogManager.GetLogger (typeof (NHibernateSessionFactoryProvider));

        public NHibernateSessionFactoryProvider (INHibernateConfigHelper configHelper)
        {
            _configHelper = configHelper;
        }

        public ISessionFactory GetSessionFactory()
        {
            // Before InitializeDefaultSessionFactory has run, callers get an exception rather than
            // null.
            if (_defaultSessionFactory == null)
                throw new DataAccessException("Default session factory has not been initialized");
            return _defaultSessionFactory;
        }

        private ISessionFactory _defaultSessionFactory;

        /// <summary>
        /// Initializes the default session factory
        /// </summary>
        public void InitializeDefaultSessionFactory()
        {
            // A second initialization throws instead of replacing the existing factory.
            if (_defaultSessionFactory != null)
                throw new DataAccessException("Default session factory is already initialized");

            // this makes the Npgsql's Legacy behavior the default - Npgsql assumes DateTime fields that are not
            // explicity marked with DateTimeKind.Utc are local time, which is something that NHibernate does not do.
            // this means that clients would need to handle them explicitly
            // for our purposes, we do not need to handle conversions in this manner; so we revert to the "legacy" behavior
            AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

            // Logs the identities of the loaded driver assemblies at startup.
            _Log.InfoFormat("Bundled Postgres driver: {0}", typeof(Npgsql.NpgsqlConnection).Assembly.FullName);
            _Log.InfoFormat("Bundled Oracle managed driver: {0}", typeof(Oracle.ManagedDataAccess.Client.OracleCommand).Assembly.FullName);

            _Log.DebugFormat("Going to initialize session factory for default database...");
            // The field is set only after the startup check passes, so a failure leaves it null
            // and initialization can be tried again.
            _defaultSessionFactory = InitializeSessionFactory();
            _Log.DebugFormat("Session factory for default database successfully initialized");
        }

        private ISessionFactory InitializeSessionFactory()
        {
            var config = _configHelper.PrepareConfiguration();

            var factory = config.BuildSessionFactory();

            try
            {
                using (var session = factory.WithOptions().Tenant(_configHelper.GetDefaultTenantConfiguration()).OpenSession())
                {
                    // A row count on Customer against the default tenant shows at startup that the
                    // default database can be reached and queried.
                    session.QueryOver<Customer>().RowCount();
                }
            }
            catch (System.Exception)
            {
                // Any failure of the check disposes the factory, then rethrows the original
                // exception.
                factory.Dispose();
                throw;
            }
            return factory;
        }
    }
}
