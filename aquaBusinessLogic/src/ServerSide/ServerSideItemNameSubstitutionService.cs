/*
 * Resolves the item name substitution for the customer bound to the current call context. It takes
 * that customer id from the database manager and looks it up in the injected substitution cache,
 * so the result depends on which customer's call is running.
 */
using aqua.DataAccess.Databases;
using aqua.Services.Lookup;
using aqua.Utils;

namespace aqua.BusinessLogic.ServerSide
{
    public class ServerSideItemNameSubstitutionService : IItemNameSubstitutionService
    {
        private readonly ICustomerDatabaseManager _customerDatabaseManager;

        private readonly IServerItemNameSubstitutionCache _substitutionCache;

        public ServerSideItemNameSubstitutionService(ICustomerDatabaseManager customerDatabaseManager, IServerItemNameSubstitutionCache substitutionCache)
        {
            _customerDatabaseManager = customerDatabaseManager;
            _substitutionCache = substitutionCache;
        }

        public ItemNameSubstitution GetItemNameSubstitution()
        {
            return _substitutionCache.GetSubstitution(_customerDatabaseManager.CustomerIdInCallContext);
        }
    }
}
