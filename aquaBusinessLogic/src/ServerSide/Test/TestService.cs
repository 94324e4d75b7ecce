/*
 * Rebuilds the server's in-memory state for tests without a restart. Reinitialize first clears the
 * customer, agent, license and item name substitution caches and flushes agent statuses. It then
 * reloads every customer from the default customer database, refills the customer cache and
 * initializes the license files once. Finally it visits each customer's own database to initialize
 * licenses, migrate roles, set up item name substitution and reload agent pools.
 * InitializeDataAccess only sets up the default NHibernate session factory.
 */
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide.Licensing;
using aqua.BusinessLogic.ServerSide.Migration.Permissions;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Objects.Licensing;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.BusinessLogic.StartUp;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.RightsManagement;
using aqua.DI;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide.Test
{
  internal class TestService : ITestService
  {
    public TestService(
      IAgentCustomerIdCache agentCustomerIdCache,
      IAgentStatusManager agentStatusManager,
      ICustomerCache customerCache,
      IDataAccessCachesAccessor dataAccessCachesAccessor,
      IModuleInitializationService moduleInitializationService,
      IMultiCustomerDatabaseIterator databaseIterator,
      IRightsManagementDataManager rightsManagementDataManager,
      IRolesMigrator rolesMigrator,
      IServerItemNameSubstitutionCache substitutionCache,
      IServerLicenseFileManager licenseFileManager,
      IServerAgentLicenseAssignmentCache agentLicenseAssignmentCache,
      IServerAquaLicenseAssignmentCache aquaLicenseAssignmentCache,
      IServerLicenseManager licenseManager,
      INHibernateSessionFactoryProvider sessionFactoryProvider,
      ISessionScopeProvider sessionScopeProvider)
    {
      _agentCustomerIdCache = agentCustomerIdCache;
      _agentStatusManager = agentStatusManager;
      _customerCache = customerCache;
      _dataAccessCachesAccessor = dataAccessCachesAccessor;
      _moduleInitializationService = moduleInitializationService;
      _databaseIterator = databaseIterator;
      _rightsManagementDataManager = rightsManagementDataManager;
      _rolesMigrator = rolesMigrator;
      _substitutionCache = substitutionCache;
      _licenseFileManager = licenseFileManager;
      _agentLicenseAssignmentCache = agentLicenseAssignmentCache;
      _aquaLicenseAssignmentCache = aquaLicenseAssignmentCache;
      _licenseManager = licenseManager;
      _sessionFactoryProvider = sessionFactoryProvider;
      _sessionScopeProvider = sessionScopeProvider;
    }

    public void Reinitialize()
    {
      // All resets run before any data is loaded, so the reload below starts from empty caches.
      _customerCache.Reset();
      _agentCustomerIdCache.ResetCache();
      _agentLicenseAssignmentCache.ResetCache();
      _aquaLicenseAssignmentCache.ResetCache();
      _agentStatusManager.Flush();
      _licenseFileManager.Reset();
      _licenseManager.Reset();
      _substitutionCache.ResetCache();

      // The customer list is read once from the default customer database inside a read-only
      // session scope; the delegate's return value becomes the result of
      // ExecuteForDefaultCustomerDatabase.
      IList<Customer> activeCustomers =
        _databaseIterator.ExecuteForDefaultCustomerDatabase(
          delegate
          {
            using (_sessionScopeProvider.CreateReadOnlySessionScope())
            {
              return _rightsManagementDataManager.GetAllCustomers();
            }
          });

      // The customer cache is refilled before the per-customer loop, which switches databases by
      // customer id.
      foreach (var c in activeCustomers)
      {
        _customerCache.AddCustomer(c);
      }

      // License files are initialized once for all customers, after the reset above and before the
      // per-customer license initialization below.
      _licenseFileManager.Initialize();

      foreach (var c in activeCustomers)
      {
        _licenseManager.Initialize(c);
        // Role migration, item name substitution and the agent pool reload run against this
        // customer's database; roles are migrated in their own transactions, while the agent pool
        // reload is wrapped in a read-only session scope.
        _databaseIterator.ExecuteForGivenCustomerDatabase(c.Id, delegate
        {
          _rolesMigrator.MigrateRolesInOwnTransactions();
          _moduleInitializationService.InitializeItemNameSubstitution();

          using (_sessionScopeProvider.CreateReadOnlySessionScope())
          {
            _dataAccessCachesAccessor.AgentPools.Reinitialize();
          }
        }
        );
      }
    }

    /// <summary>
    /// Only creates the default NHibernate session factory; no cache is touched.
    /// </summary>
    public void InitializeDataAccess()
    {
      _sessionFactoryProvider.InitializeDefaultSessionFactory();
    }

    private readonly IAgentCustomerIdCache _agentCustomerIdCache;
    private readonly IAgentStatusManager _agentStatusManager;
    private readonly ICustomerCache _customerCache;
    private readonly IDataAccessCachesAccessor _dataAccessCachesAccessor;
    private readonly IModuleInitializationService _moduleInitializationService;
    private readonly IMultiCustomerDatabaseIterator _databaseIterator;
    private readonly IRightsManagementDataManager _rightsManagementDataManager;
    private readonly IRolesMigrator _rolesMigrator;
    private readonly IServerItemNameSubstitutionCache _substitutionCache;
    private readonly IServerLicenseFileManager _licenseFileManager;
    private readonly IServerAgentLicenseAssignmentCache _agentLicenseAssignmentCache;
    private readonly IServerAquaLicenseAssignmentCache _aquaLicenseAssignmentCache;
    private readonly IServerLicenseManager _licenseManager;
    private readonly INHibernateSessionFactoryProvider _sessionFactoryProvider;
    private readonly ISessionScopeProvider _sessionScopeProvider;
  }
}
