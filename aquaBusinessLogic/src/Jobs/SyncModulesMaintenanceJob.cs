/*
 * Calls MaintainSyncModules on the shared ServerSyncManager instance without using the customer
 * ID. It returns true, so the work counts as done after one call.
 */
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess.Util;
using Microsoft.Extensions.Logging;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
    internal class SyncModulesMaintenanceJob : CustomerJobBase
    {
        public SyncModulesMaintenanceJob(IMultiCustomerDatabaseIterator databaseIterator, ILogger<SyncModulesMaintenanceJob> logger)
            : base(databaseIterator, logger)
        {
        }

        protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
        {
            ServerSyncManager.Instance.MaintainSyncModules();
            return true; // only execute once
        }
    }
}
