/*
 * Runs maintenance on the shared single sign-on context cache instance and reports the job as done
 * after one call.
 */
using aqua.BusinessLogic.ServerSide;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
    internal class SingleSignOnContextCacheMaintenanceJob : JobBase
    {
        protected override bool ExecuteInternal(IJobExecutionContext context)
        {
            SingleSignOnContextCache.Instance.DoMaintenance();
            return true;
        }
    }
}
