/*
 * Fills the run-time item-name substitution cache for the customer bound to the current call
 * context. It reads every item-name dictionary from the project data inside a read-only session
 * scope, wraps them in one ItemNameSubstitution and stores that under the customer's id. The call
 * must run where a customer is already set in the call context, or the entry cannot be keyed to a
 * customer.
 */
using aqua.BusinessLogic.ServerSide;

namespace aqua.BusinessLogic.StartUp
{
    using log4net;
    using DataAccess.Databases;
    using DataAccess.NHibernateSupport;
    using Dto.Customization;
    using DataAccess;

    using DataAccess.Util;
    using Utils;

    public class ModuleInitializationService: IModuleInitializationService
    {
        private static ILog _Log = LogManager.GetLogger("ModuleInitialization");
		
        private readonly ICustomerDatabaseManager _customerDatabaseManager;
        private readonly ISessionScopeProvider _sessionScopeProvider;
        private readonly IProjectDataManager _projectDataManager;
        private readonly IServerItemNameSubstitutionCache _substitutionCache;

        public ModuleInitializationService(ICustomerDatabaseManager customerDatabaseManager, ISessionScopeProvider sessionScopeProvider, 
            IMultiCustomerDatabaseIterator multiCustomerDatabaseIterator, IProjectDataManager projectDataManager,
            IServerItemNameSubstitutionCache substitutionCache)
        {
            _customerDatabaseManager = customerDatabaseManager;
            _sessionScopeProvider = sessionScopeProvider;
            _projectDataManager = projectDataManager;
            _substitutionCache = substitutionCache;
        }

        /// <summary>
        /// Fills in the substitution records from DB to run-time cache.
        /// </summary>
        public void InitializeItemNameSubstitution()
        {
            // The id is read from the call context before the scope opens. It becomes the cache
            // key, so the dictionaries that follow are taken as that customer's.
            var customerId = _customerDatabaseManager.CustomerIdInCallContext;
            using (_sessionScopeProvider.CreateReadOnlySessionScope())
            {
                // The dictionaries are loaded and wrapped while the read-only scope is still open.
                var dicts = _projectDataManager.GetAllItemNameDicts();
                _substitutionCache.AddSubstitution(customerId, new ItemNameSubstitution(dicts));
            }
        }
    }
}
