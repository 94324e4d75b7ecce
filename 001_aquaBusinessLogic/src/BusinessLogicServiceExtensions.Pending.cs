using aqua.BusinessLogic.Jobs;
using aqua.BusinessLogic.Lifecycle;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.LongRunningTask;
using aqua.BusinessLogic.ServerSide.LongRunningTask.Import;
using aqua.BusinessLogic.StartUp;
using aqua.DataAccess.Reports;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic
{
    /// <summary>
    /// The registrations of the services whose classes still wait for shared types (kept out of
    /// the build until they compile; AddBusinessLogic then calls this part).
    /// </summary>
    public static partial class BusinessLogicServiceExtensions
    {
        static partial void AddPendingServices(IServiceCollection services)
        {
            services.AddSingleton<IServerAquaLicenseAssignmentCache>(_ => ServerAquaLicenseAssignmentCache.Instance);
            services.AddSingleton<ISecurityManager, SecurityManager>();
            services.AddSingleton<IServerAuthorizationManager, ServerAuthorizationManager>();
            services.AddSingleton<IServerRightsManager, ServerRightsManager>();
            services.AddSingleton<IServerUserManager, ServerUserManager>();
            services.AddSingleton<IServerSideCachesAccessor, ServerSideCachesAccessor>();
            services.AddTransient<IServerPollingCache>(_ => ServerPollingCache.Instance);

            services.AddSingleton<IServerBaseObjectManager, ServerBaseObjectManager>();
            services.AddSingleton<IServerRequirementManager, ServerRequirementManager>();
            services.AddSingleton<IServerDefectManager, ServerDefectManager>();
            services.AddSingleton<IServerTestCaseManager, ServerTestCaseManager>();
            services.AddSingleton<IServerTestScenarioManager, ServerTestScenarioManager>();
            services.AddSingleton<IServerScriptManager, ServerScriptManager>();
            services.AddSingleton<IServerDependencyManager, ServerDependencyManager>();
            services.AddSingleton<IServerDiscussionManager, ServerDiscussionManager>();
            services.AddSingleton<IServerHistoryManager, ServerHistoryManager>();
            services.AddSingleton<IServerNotificationManager, ServerNotificationManager>();
            services.AddSingleton<IServerProcessEngineManager, ServerProcessEngineManager>();
            services.AddSingleton<IServerCopyJobManager, ServerCopyJobManager>();
            services.AddSingleton<IServerLongRunningTaskManager, ServerLongRunningTaskManager>();

            services.AddSingleton<IReportDataManager, ReportDataManager>();
            services.AddSingleton<IServerReportManager, ServerReportManager>();
            services.AddSingleton<IServerExportManager, ServerExportManager>();
            services.AddSingleton<IServerExportManagerNG, ServerExportManagerNG>();
            services.AddTransient<IServerImportManager, aqua.BusinessLogic.ServerSide.LongRunningTask.Import.ServerImportManager>();

            services.AddSingleton<IModuleInitializationService, ModuleInitializationService>();
            services.AddSingleton<IJobManagementService, JobManagementService>();
            services.AddSingleton<IServerLifecycleService, ServerLifecycleService>();

            services.AddTransient<AgentMessageQueueJob>();
            services.AddTransient<NotificationRoutingJob>();
            services.AddTransient<ProjectPlanSynchronizationJob>();
            services.AddTransient<ReportPluginsMaintenanceJob>();
        }
    }
}
