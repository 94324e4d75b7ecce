/*
 * Runs session-lock maintenance for report definitions through a new
 * ReportDefinitionLockingManager on each run. It then returns true and uses neither the customer
 * ID nor the job context.
 */
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess.Util;
using Microsoft.Extensions.Logging;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
    internal class ReportDefinitionLockMaintenanceJob : CustomerJobBase
    {
        public ReportDefinitionLockMaintenanceJob(IMultiCustomerDatabaseIterator databaseIterator, ILogger<ReportDefinitionLockMaintenanceJob> logger)
            : base(databaseIterator, logger)
        {
        }

        protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
        {
            var reportDefinitionLockingManager = new ReportDefinitionLockingManager();
            reportDefinitionLockingManager.MaintainSessionLocks();

            return true;
        }
    }
}
