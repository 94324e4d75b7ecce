/*
 * Brings a single customer into service, disables it, or removes it. Initialize is serialized by a
 * lock and skipped for customers already in the customer cache. It prepares the customer's own
 * database when separate databases are supported, then runs an ordered sequence inside that
 * customer's database context: item name substitution, late migrations, cache loading, license
 * setup, registration in the customer cache and job start. A failure marks the customer Failed in
 * the default database, with separate databases only, and is rethrown wrapped. Disable only drops
 * sessions and agent caches. Remove also stops jobs and syncs, drops the customer from the caches
 * and finally unregisters it from the session provider.
 */
using aqua.BusinessLogic.Jobs;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Migration;
using aqua.BusinessLogic.StartUp;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Exceptions;
using aqua.Utils.Extensions;
using Dto = aqua.Dto.RightsManagement;

using log4net;

using System;

namespace aqua.BusinessLogic.Lifecycle
{
    internal class CustomerLifecycleService : ICustomerLifecycleService
    {
        private static ILog _log = LogManager.GetLogger(typeof(CustomerLifecycleService));

        private readonly IAgentCustomerIdCache _agentCustomerIdCache;
        private readonly ICustomerCache _customerCache;
        private readonly ICustomerDatabaseManager _customerDatabaseManager;
        private readonly ICustomerDataMigrator _customerDataMigrator;
        private readonly IDataAccessCachesAccessor _dataAccessCachesAccessor;
        private readonly IDatabaseInitializationService _dbInitService;
        private readonly IMultiCustomerDatabaseIterator _databaseIterator;
        private readonly IModuleInitializationService _moduleInitialization;
        private readonly IEagerCachesInitializer _eagerCachesInitializer;
        private readonly IJobManagementService _jobManagementService;
        private readonly IRightsManagementDataManager _rightsManagementDataManager;
        private readonly IServerUserManager _serverUserManager;
        private readonly IServerAgentLicenseAssignmentCache _agentLicenseAssignmentCache;
        private readonly IServerLicenseManager _licenseManager;
        private readonly ISessionScopeProvider _sessionScopeProvider;
        private readonly IServerSideCachesAccessor _serverSideCachesAccessor;
        private readonly ISecurityManager _securityManager;
        private readonly INHibernateSessionProvider _sessionProvider;

        /// <summary>
        /// Guards the whole of Initialize. Parallel calls on the same instance therefore run one
        /// after the other, and the already-initialized check inside the lock cannot race with
        /// another call's AddCustomer.
        /// </summary>
        private readonly object _updateLock = new object();

        public CustomerLifecycleService(IAgentCustomerIdCache agentCustomerIdCache, ICustomerCache customerCache, ICustomerDatabaseManager customerDatabaseManager, ICustomerDataMigrator customerDataMigrator, IDataAccessCachesAccessor dataAccessCachesAccessor, IDatabaseInitializationService dbInitService, IMultiCustomerDatabaseIterator databaseIterator, IModuleInitializationService moduleInitialization, IEagerCachesInitializer eagerCachesInitializer, IJobManagementService jobManagementService, IRightsManagementDataManager rightsManagementDataManager, IServerUserManager serverUserManager, IServerAgentLicenseAssignmentCache agentLicenseAssignmentCache, IServerLicenseManager licenseManager, ISessionScopeProvider sessionScopeProvider, IServerSideCachesAccessor serverSideCachesAccessor, ISecurityManager securityManager, INHibernateSessionProvider sessionProvider)
        {
            _agentCustomerIdCache = agentCustomerIdCache;
            _customerCache = customerCache;
            _customerDatabaseManager = customerDatabaseManager;
            _customerDataMigrator = customerDataMigrator;
            _dataAccessCachesAccessor = dataAccessCachesAccessor;
            _dbInitService = dbInitService;
            _databaseIterator = databaseIterator;
            _moduleInitialization = moduleInitialization;
            _eagerCachesInitializer = eagerCachesInitializer;
            _jobManagementService = jobManagementService;
            _rightsManagementDataManager = rightsManagementDataManager;
            _serverUserManager = serverUserManager;
            _agentLicenseAssignmentCache = agentLicenseAssignmentCache;
            _licenseManager = licenseManager;
            _sessionScopeProvider = sessionScopeProvider;
            _serverSideCachesAccessor = serverSideCachesAccessor;
            _securityManager = securityManager;
            _sessionProvider = sessionProvider;
        }

        public void Initialize(aqua.Dto.RightsManagement.Customer customer)
        {
            _log.InfoFormat("Going to initialize customer {0} (ID: {1})...", customer.Name, customer.Id);
            
            lock (_updateLock)
			{
	            // Presence in the customer cache marks a finished initialization because
	            // AddCustomer runs only near the end of the sequence below. A second call for the
	            // same customer returns here.
	            if (_customerCache.GetCustomerById(customer.Id) != null)
	            {
                    _log.InfoFormat("Customer {0} (ID: {1}) is already initialized. Skipping...", customer.Name, customer.Id);
                    return;
	            }

	            try
	            {
		            // The customer gets its own database initialized only when separate customer
		            // databases are supported; otherwise no database step runs here.
		            if (_customerDatabaseManager.SupportsSeparateCustomerDatabases)
		            {
			            _dbInitService.InitializeCustomerDatabase(customer);
		            }

		            _databaseIterator.ExecuteForGivenCustomerDatabase(
			            customer.Id, () =>
			                         {
				                         // Must be executed AFTER engine and complex types have been registered,
				                         // but BEFORE loading of caches
				                         _moduleInitialization.InitializeItemNameSubstitution();

				                         // Must be executed AFTER schema update has been performed
				                         _customerDataMigrator.PerformLateMigrations();

				                         _eagerCachesInitializer.InitializeCaches();

				                         //don't close the session while the enumeration is occurring
				                         using (_sessionScopeProvider.CreateReadOnlySessionScope())
				                         {
					                         _dataAccessCachesAccessor.AgentPools.Reinitialize();
					                         _serverSideCachesAccessor.LockingPollingCache.Initialize();
				                         }

				                         // Existing user sessions are removed before the license
				                         // manager is initialized and before the customer appears
				                         // in the cache.
				                         _serverUserManager.RemoveUserSessions();
				                         _licenseManager.Initialize(customer);

                                         // The customer enters the cache only after its caches and
                                         // license are ready. The agent code cache is then cleared
                                         // with a null customer id, unlike RemoveAllSessions,
                                         // which passes the customer's own id.
                                         _customerCache.AddCustomer(customer);
                                         _agentCustomerIdCache.RemoveAllAgentCodesWithCustomerId(null);

				                         // Customer jobs are started last, once the database,
				                         // caches and license are in place.
				                         _jobManagementService.StartCustomerJobs(customer.Id);
			                         });

		            _log.InfoFormat("Successfully initialized customer {0} (ID: {1})...", customer.Name, customer.Id);
	            }
	            catch (Exception e)
	            {
		            // The Failed status is written only with separate customer databases. In
		            // either case the original exception is rethrown inside a DataAccessException
		            // that names the customer.
		            if (_customerDatabaseManager.SupportsSeparateCustomerDatabases)
		            {
			            MarkCustomerAsFailedInDatabase(customer.Id);
		            }

                    throw new DataAccessException(string.Format("Failed to initialize customer {0} (Id: {1})", customer.Name, customer.Id), e);
                }
            }
        }

        /// <summary>
        /// Only drops security sessions, the agent license assignments and the agent codes for the
        /// customer. The customer stays in the customer cache, and its jobs keep running.
        /// </summary>
        public void Disable(aqua.Dto.RightsManagement.Customer customer)
        {
            _log.InfoFormat("Going to disable customer {0} (ID: {1})...", customer.Name, customer.Id);

            _databaseIterator.ExecuteForGivenCustomerDatabase(customer.Id, () =>
            {
                RemoveAllSessions(customer);
            });

            _log.InfoFormat("Successfully disabled customer {0} (ID: {1})...", customer.Name, customer.Id);
        }

        public void Remove(aqua.Dto.RightsManagement.Customer customer)
        {
            _log.InfoFormat("Going to remove customer {0} (ID: {1})...", customer.Name, customer.Id);

            _databaseIterator.ExecuteForGivenCustomerDatabase(customer.Id, () =>
                                                                           {
                                                                               // The customer is flagged as temporarily disabled
                                                                               // before any session, job or sync is torn down.
                                                                               _customerCache.SetIsTemporarilyDisabled(customer.Id, true);
                                                                               RemoveAllSessions(customer);
                                                                               _jobManagementService.StopCustomerJobs(customer.Id);
                                                                               _serverSideCachesAccessor.SyncManager.StopAllSyncs();
                                                                               _customerCache.RemoveCustomer(customer.Id);
                                                                               _licenseManager.RemoveCustomer(customer.Id);
                                                                           });
            // Runs after the lambda, outside the customer's database context, once everything that
            // needed that context has finished.
            _sessionProvider.UnregisterCustomer(customer);

            _log.InfoFormat("Successfully removed customer {0} (ID: {1})...", customer.Name, customer.Id);
        }

        /// <summary>
        /// Writes the Failed status through the default database, which is where StartServer reads
        /// the list of all customers from.
        /// </summary>
        private void MarkCustomerAsFailedInDatabase(int customerId)
        {
            _databaseIterator.ExecuteForDefaultCustomerDatabase(() =>
            {
                var scope = _sessionScopeProvider.CreateReadWriteSessionScope();
                _rightsManagementDataManager.UpdateCustomerStatus(customerId, aqua.Dto.RightsManagement.CustomerStatus.Failed);
                scope.Commit();
            });
        }

        /// <summary>
        /// Shared by Disable and Remove. It clears what ties current users and agents to this
        /// customer id.
        /// </summary>
        private void RemoveAllSessions(aqua.Dto.RightsManagement.Customer customer)
        {
            _securityManager.RemoveSessionsByCustomer(customer.Id);
            _agentLicenseAssignmentCache.ResetCacheForCustomer(customer.Id);
            _agentCustomerIdCache.RemoveAllAgentCodesWithCustomerId(customer.Id);
        }
    }
}
