/*
 * Writes the shared agent status manager's state to the log on each run, then returns true without
 * re-triggering.
 */
using aqua.DataAccess.Caching;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
    internal class DumpAgentsStatusJob : JobBase
    {
        protected override bool ExecuteInternal(IJobExecutionContext context)
        {
            AgentStatusManager.Instance.DumpStatusToLog();
            return true;
        }
    }
}
