/*
 * Asks the injected user manager to remove outdated sessions and returns true, so the work counts
 * as done after one call. The customer ID and job context are not read.
 */
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess.Util;
using Microsoft.Extensions.Logging;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
    internal class UserSessionMaintenanceJob : CustomerJobBase
    {
        private readonly IServerUserManager _serverUserManager;

        public UserSessionMaintenanceJob(IMultiCustomerDatabaseIterator databaseIterator, IServerUserManager serverUserManager, ILogger<UserSessionMaintenanceJob> logger)
            : base(databaseIterator, logger)
        {
            _serverUserManager = serverUserManager;
        }

        protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
        {
            _serverUserManager.RemoveOutdatedSessions();

            return true;
        }
    }
}
