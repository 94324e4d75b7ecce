/*
 * Loads the server-side report plugins once per run, without a customer ID, and reports the job as
 * done.
 */
using aqua.BusinessLogic.ServerSide;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
    internal class ReportPluginsMaintenanceJob : JobBase
    {
        protected override bool ExecuteInternal(IJobExecutionContext context)
        {
            ServerReportManager.LoadServerSideReportPlugins();
            return true; // only execute once
        }
    }
}
