/*
 * Runs session-lock maintenance for project plans through a new ProjectPlanLockingManager on each
 * run. It returns true after that single call and does not read the customer ID or the job
 * context.
 */
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess.Util;
using Microsoft.Extensions.Logging;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
    internal class ProjectPlanLockMaintenanceJob : CustomerJobBase
    {
        public ProjectPlanLockMaintenanceJob(IMultiCustomerDatabaseIterator databaseIterator, ILogger<ProjectPlanLockMaintenanceJob> logger)
            : base(databaseIterator, logger)
        {
        }

        protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
        {
            var projectPlanLockingManager = new ProjectPlanLockingManager();
            projectPlanLockingManager.MaintainSessionLocks();
            return true;
        }
    }
}
