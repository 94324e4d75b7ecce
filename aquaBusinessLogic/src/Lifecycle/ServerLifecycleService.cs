/*
 * Starts and stops the whole server. StartServer initializes the default database, reads all
 * customers from it, loads the license file and starts the global jobs. It then initializes every
 * customer whose status is loaded, in parallel up to a configured degree, and starts the Quartz
 * scheduler last. In a single-tenant setup exactly one loaded customer must exist, and a failure
 * to initialize it stops startup. With separate customer databases, a failing customer is logged
 * and skipped. StopServer shuts down the scheduler, waiting for running jobs, and then stops sync
 * modules in every customer database.
 */
using aqua.BusinessLogic.Jobs;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Licensing;
using aqua.BusinessLogic.StartUp;
using aqua.DataAccess;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Exceptions;
using aqua.Utils;

using log4net;

using Quartz;

using System;
using System.Configuration;
using System.Linq;
using System.Threading.Tasks;
using Dto = aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.Lifecycle
{
    internal class ServerLifecycleService: IServerLifecycleService
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ServerLifecycleService));

        private readonly ICustomerDatabaseManager _customerDatabaseManager;
        private readonly ICustomerLifecycleService _customerLifecycleService;
        private readonly IDatabaseInitializationService _dbInitService;
        private readonly IJobManagementService _jobManagementService;
        private readonly IMultiCustomerDatabaseIterator _databaseIterator;
        private readonly IRightsManagementDataManager _rightsManagementDataManager;
        private readonly ISchedulerFactory _schedulerFactory;
        private readonly IServerSideCachesAccessor _cachesAccessor;
        private readonly IServerLicenseFileManager _licenseFileManager;
        private readonly ISessionScopeProvider _sessionScopeProvider;
        /// <summary>
        /// Upper limit on how many customers are initialized at once during startup. It is fixed in
        /// the constructor.
        /// </summary>
        private readonly int _degreeOfParallelism;

        public ServerLifecycleService(ICustomerDatabaseManager customerDatabaseManager, ICustomerLifecycleService customerLifecycleService,
            IDatabaseInitializationService dbInitService, IJobManagementService jobManagementService, IMultiCustomerDatabaseIterator databaseIterator,
            IRightsManagementDataManager rightsManagementDataManager, ISchedulerFactory schedulerFactory, IServerSideCachesAccessor cachesAccessor,
            IServerLicenseFileManager licenseFileManager, ISessionScopeProvider sessionScopeProvider)
        {
            _customerDatabaseManager = customerDatabaseManager;
            _customerLifecycleService = customerLifecycleService;
            _dbInitService = dbInitService;
            _jobManagementService = jobManagementService;
            _databaseIterator = databaseIterator;
            _rightsManagementDataManager = rightsManagementDataManager;
            _schedulerFactory = schedulerFactory;
            _cachesAccessor = cachesAccessor;
            _licenseFileManager = licenseFileManager;
            _sessionScopeProvider = sessionScopeProvider;

            int temp;
            // A missing or non-numeric CustomerInitializationDegreeOfParallelism leaves temp at 0,
            // which CalculateDegreeOfParallelism treats as unset.
            int.TryParse(ConfigurationManager.AppSettings["CustomerInitializationDegreeOfParallelism"], out temp);
            _degreeOfParallelism = CalculateDegreeOfParallelism(Environment.ProcessorCount, temp);
        }

        public void StartServer()
        {
            _dbInitService.InitializeDefaultDatabase();

            var customers = _databaseIterator.ExecuteForDefaultCustomerDatabase(() =>
            {
                using (_sessionScopeProvider.CreateReadOnlySessionScope())
                {
                    return _rightsManagementDataManager.GetAllCustomers();
                }
            });
            _licenseFileManager.Initialize();

            _jobManagementService.StartGlobalJobs();

            // Count is checked before Single, so Single below cannot throw for zero or several
            // customers. A single customer that is not loaded also stops startup.
            if (!_customerDatabaseManager.SupportsSeparateCustomerDatabases && customers.Count != 1)
            {
                throw new DataAccessException("Found multiple customers in single-tenant environment");
            }
            if (!_customerDatabaseManager.SupportsSeparateCustomerDatabases && !customers.Single().CustomerStatus.IsLoaded())
            {
                throw new DataAccessException("Found unusable customer in single-tenant environment");
            }

            _log.InfoFormat("Going to initialize customers (parallelism={0})...", _degreeOfParallelism);

            Parallel.ForEach(customers, new ParallelOptions { MaxDegreeOfParallelism = _degreeOfParallelism },
                (aqua.Dto.RightsManagement.Customer customer) =>
                {
                    // Customers whose status is not loaded are skipped without initialization or
                    // logging.
                    if (!customer.CustomerStatus.IsLoaded())
                    {
                        return;
                    }

                    try
                    {
                        _customerLifecycleService.Initialize(customer);
                    }
                    catch (Exception e)
                    {
                        _log.Error(string.Format("Failed to initialize customer {0} (ID: {1}) during startup", customer.Name, customer.Id), e);

                        // in the single-tenant environment the exception is rethrown
                        // so that this instance will never become operable
                        if (!_customerDatabaseManager.SupportsSeparateCustomerDatabases)
                        {
                            // The rethrow leaves Parallel.ForEach wrapped in an
                            // AggregateException, so StartServer fails before the scheduler is
                            // started.
                            throw;
                        }
                    }
                });
            _log.InfoFormat("Customers have been initialized.");

            // The customer maintenance job is started only when separate customer databases are
            // supported.
            if (_customerDatabaseManager.SupportsSeparateCustomerDatabases)
            {
                _jobManagementService.StartCustomerMaintenanceJob();
            }

            // The scheduler is started as the final step, after every customer has been processed.
            var scheduler = _schedulerFactory.GetScheduler().GetAwaiter().GetResult();
            scheduler.Start().GetAwaiter().GetResult();
        }

        public void StopServer()
        {
            var scheduler = _schedulerFactory.GetScheduler().GetAwaiter().GetResult();
            // Shutdown(true) waits for running jobs to complete before the sync modules are
            // stopped below.
            scheduler.Shutdown(true).GetAwaiter().GetResult();

            _databaseIterator.ExecuteForAllCustomerDatabases(
                () =>
                {
                    // The try sits inside the per-customer callback, so a failure for one customer
                    // is logged, and the remaining customers still have their syncs stopped.
                    try
                    {
                        _cachesAccessor.SyncManager.StopAllSyncs();
                    }
                    catch (Exception exc)
                    {
                        _log.Error("Error while stopping sync modules", exc);
                    }
                });
        }

        /// <summary>
        /// An app setting above zero is used unchanged. Otherwise the result is twice the processor
        /// count, capped at 16: 4 processors give 8, 12 processors give 16, and a setting of 3
        /// gives 3 whatever the processor count.
        /// </summary>
        internal static int CalculateDegreeOfParallelism(int processorCount, int valueFromAppSettings)
        {
            if (valueFromAppSettings > 0)
            {
                return valueFromAppSettings;
            }

            // min(2xProcessorCount, 16)
            return Math.Min(processorCount * 2, 16);
        }
    }

}
