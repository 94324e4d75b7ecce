/*
 * Runs license maintenance for one customer and then enforces the maximum user count allowed by
 * that customer's license. The customer must be present in the customer cache. The license info is
 * read only after MaintainLicenses has run and is then passed to the user-count check. That check
 * runs in its own read-write session scope, and Commit is reached only if the check returns
 * normally. Returning true marks the work as done after one pass.
 */
using aqua.BusinessLogic.ServerSide;
using aqua.Dto;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Exceptions;
using Microsoft.Extensions.Logging;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
    internal class LicensesMaintenanceJob : CustomerJobBase
    {
        private readonly ICustomerCache _customerCache;
        private readonly IServerLicenseManager _licenseManager;
        private readonly ISessionScopeProvider _sessionScopeProvider;
        private readonly IServerUserManager _serverUserManager;

        public LicensesMaintenanceJob(
            ICustomerCache customerCache,
            IMultiCustomerDatabaseIterator databaseIterator,
            IServerLicenseManager licenseManager,
            ISessionScopeProvider sessionScopeProvider,
            IServerUserManager serverUserManager,
            ILogger<LicensesMaintenanceJob> logger)
            : base(databaseIterator, logger)
        {
            _customerCache = customerCache;
            _licenseManager = licenseManager;
            _sessionScopeProvider = sessionScopeProvider;
            _serverUserManager = serverUserManager;
        }

        protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
        {
            var customer = _customerCache.GetCustomerById(customerId);
            // A customer ID with no cache entry ends the run with DataAccessException before any
            // license work starts.
            if (customer is null)
            {
                throw new DataAccessException($"The customer with ID {customerId} does not exist");
            }

            _licenseManager.MaintainLicenses(customer);
            
            var info = _licenseManager.GetLicenseInfoForCustomerReadOnly(customerId);
            
            using var scope = _sessionScopeProvider.CreateReadWriteSessionScope();
            _serverUserManager.EnsureMaxUserCount(customerId, info);
            scope.Commit();

            return true; // all done, only execute the job for this customer once
        }
    }
}
