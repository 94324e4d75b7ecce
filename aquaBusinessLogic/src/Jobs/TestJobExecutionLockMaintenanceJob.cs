/*
 * Runs session-lock maintenance for test job executions through a new
 * TestJobExecutionLockingManager on each run. It returns true and uses neither the customer ID nor
 * the job context.
 */
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess.Util;
using Microsoft.Extensions.Logging;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
    internal class TestJobExecutionLockMaintenanceJob : CustomerJobBase
    {
        public TestJobExecutionLockMaintenanceJob(IMultiCustomerDatabaseIterator databaseIterator, ILogger<TestJobExecutionLockMaintenanceJob> logger)
            : base(databaseIterator, logger)
        {
        }

        protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
        {
            var testJobExecutionLockingManager = new TestJobExecutionLockingManager();
            testJobExecutionLockingManager.MaintainSessionLocks();

            return true;
        }
    }
}
