/*
 * Brings a database into service at startup. For the default database it builds the NHibernate
 * session factory, retrying without limit; for a customer database it registers the customer with
 * the session provider, retrying at most five times. Both use the growing delays from GetDelay and
 * log every failed attempt. Once that step succeeds, the code enters that database's context, runs
 * the startup health check and then the data migrator, always in that order.
 */
using System;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Migration;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto.RightsManagement;
using log4net;
using Polly;

namespace aqua.BusinessLogic.StartUp
{
    internal class DatabaseInitializationService : IDatabaseInitializationService
    {
        private static ILog _Log = LogManager.GetLogger(typeof(DatabaseInitializationService));

        private readonly IMultiCustomerDatabaseIterator _databaseIterator;
        private readonly INHibernateSessionProvider _sessionProvider;
        private readonly INHibernateSessionFactoryProvider _sessionFactoryProvider;
        private readonly IServerHealthChecker _serverHealthChecker;
        private readonly ICustomerDataMigrator _migrator;

        public DatabaseInitializationService(IMultiCustomerDatabaseIterator databaseIterator, IServerHealthChecker serverHealthChecker, ICustomerDataMigrator migrator, INHibernateSessionProvider sessionProvider, INHibernateSessionFactoryProvider sessionFactoryProvider)
        {
            _databaseIterator = databaseIterator;
            _serverHealthChecker = serverHealthChecker;
            _migrator = migrator;
            _sessionProvider = sessionProvider;
            _sessionFactoryProvider = sessionFactoryProvider;
        }

        public void InitializeDefaultDatabase()
        {
            // This retries without a limit, so startup blocks here until the default session
            // factory can be built.
            Policy
            .Handle<Exception>()
            .WaitAndRetryForever(GetDelay, (exception, attempt, delay) =>
            {
                _Log.ErrorFormat("Could not initialize the default database, attempt {0}: {1}", attempt,
                    exception);
            }).Execute(() => { _sessionFactoryProvider.InitializeDefaultSessionFactory(); });

            // This runs only after the session factory exists, because the health check and the
            // migration need working sessions on the default database.
            _databaseIterator.ExecuteForDefaultCustomerDatabase(() =>
            {
                _serverHealthChecker.PerformStartupHealthCheck();
                _migrator.Execute();
            });
        }

        public void InitializeCustomerDatabase(Customer customer)
        {
            // There are five retries after the first try. If the sixth call still throws, Polly
            // rethrows that exception, and the health check and migration below are not reached
            // for this customer.
            Policy
                .Handle<Exception>()
                .WaitAndRetry(5, GetDelay, (exception, delay, attempt, context) =>
                {
                    _Log.ErrorFormat("Could not initialize customer database with suffix {0}, attempt {1}: {2}",
                        customer.DatabaseSuffix, attempt, exception);
                })
                .Execute(() => { _sessionProvider.RegisterCustomer(customer); });

            // The customer is selected by Id here, although the log above names it by
            // DatabaseSuffix.
            _databaseIterator.ExecuteForGivenCustomerDatabase(customer.Id, () =>
            {
                _serverHealthChecker.PerformStartupHealthCheck();
                _migrator.Execute();
            });
        }

        /// <summary>
        /// Polly passes the retry number starting at 1. Retries 1 to 3 wait 5, 15 and 30 seconds,
        /// and every later retry waits 60 seconds. So the five customer retries wait at most
        /// 5+15+30+60+60 = 170 seconds in all.
        /// </summary>
        private TimeSpan GetDelay(int attempt)
        {
            switch (attempt)
            {
                case 1:
                    return TimeSpan.FromSeconds(5);
                case 2:
                    return TimeSpan.FromSeconds(15);
                case 3:
                    return TimeSpan.FromSeconds(30);
                default:
                    return TimeSpan.FromSeconds(60);
            }
        }
    }
}
