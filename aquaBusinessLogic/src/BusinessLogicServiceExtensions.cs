/*
 * Fills a Microsoft dependency-injection service collection with the business logic's services.
 * AddBusinessLogic first sets a process-wide encryptor and adds logging, then calls one private
 * helper per area: configuration, shared helpers, licensing, server-side managers, start-up and
 * migration services, and Quartz jobs. Most services are singletons, some are bound to an existing
 * static Instance through a factory, and a few are transient. Registering creates no objects:
 * factories and constructors run on first resolve for singletons and on every resolve for
 * transients. The helpers can run in any order unless a service type is registered twice, in which
 * case a single resolve gets the last registration.
 */
using System;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO.Abstractions;
using aqua.BusinessLogic.Jobs;
using aqua.BusinessLogic.Lifecycle;
using aqua.BusinessLogic.ProcessEngine;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Burndown;
using aqua.BusinessLogic.ServerSide.Licensing;
using aqua.BusinessLogic.ServerSide.Logging;
using aqua.BusinessLogic.ServerSide.LongRunningTask;
using aqua.BusinessLogic.ServerSide.LongRunningTask.Import;
using aqua.BusinessLogic.ServerSide.Migration;
using aqua.BusinessLogic.ServerSide.Migration.ExecutionsRTF;
using aqua.BusinessLogic.ServerSide.Migration.Permissions;
using aqua.BusinessLogic.ServerSide.Migration.PersonalData;
using aqua.BusinessLogic.ServerSide.Migration.TestCases;
using aqua.BusinessLogic.ServerSide.Migration.Variables;
using aqua.BusinessLogic.ServerSide.Notification;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Objects.Security;
using aqua.BusinessLogic.ServerSide.Test;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.BusinessLogic.StartUp;
using aqua.DashboardNG.Widget;
using aqua.DataAccess.Reports;
using aqua.Dto.Security;
using aqua.Interfaces;
using aqua.Logging;
using aqua.Services;
using aqua.Services.FolderTree;
using aqua.Services.Lookup;
using aqua.Utils;
using aqua.Utils.Attachments;
using aqua.Utils.TextExtraction;
using Microsoft.Extensions.DependencyInjection;
using Quartz;
using Quartz.Impl;

namespace aqua.BusinessLogic
{
    /// <summary>
    /// Registers the services of the business logic (the server's managers, caches, licence
    /// handling, migrations, lifecycle services and the Quartz jobs), in the style of
    /// <c>DataAccessServiceExtensions.AddDataAccess</c>. The classes are internal to this
    /// assembly, so the registration lives here. Expects AddDataAccess to be called as well.
    /// </summary>
    [ExcludeFromCodeCoverage]                   // registrations only
    public static partial class BusinessLogicServiceExtensions
    {
        /// <summary>
        /// Registers the business logic services; to be called once per service collection.
        /// Also lets the server encrypt credentials it prepares itself (new passwords, login
        /// tokens) with its own key, as clients do with its public key.
        /// </summary>
        public static void AddBusinessLogic(this IServiceCollection services)
        {
            // This assigns a static member, so it takes effect for the whole process and not just
            // this collection; a second call simply assigns the same method again.
            EncryptionContainer.Encryptor = aquaCrypto.encryptPublic;

            // Adds the Microsoft.Extensions.Logging infrastructure, so services can take
            // ILogger<T> constructor parameters.
            services.AddLogging();

            AddConfiguration(services);
            AddSharedHelpers(services);
            AddLicensing(services);
            AddServerSide(services);
            AddStartUp(services);
            AddJobs(services);
        }

        private static void AddConfiguration(IServiceCollection services)
        {
            // These factories read ConfigurationManager.AppSettings when the service is first
            // resolved, not here. The object they build is kept for the container's lifetime, so
            // later changes to the settings are not seen through these singletons.
            services.AddSingleton<IServerDirectoryHelper>(_ => new ServerDirectoryHelper(ConfigurationManager.AppSettings));
            services.AddSingleton<IJobManagementConfig>(_ => JobManagementConfig.ConfigureFromAppSettings(ConfigurationManager.AppSettings));
            // With no explicit service type, the type argument is inferred from what
            // ConfigureFromAppSettings returns, and consumers resolve the service by that type.
            services.AddSingleton(_ => EmailNotifierConfig.ConfigureFromAppSettings(ConfigurationManager.AppSettings));
            // Puts the real file system behind the IFileSystem abstraction; registering another
            // implementation after this call would replace it for single resolves.
            services.AddSingleton<IFileSystem, FileSystem>();
            services.AddSingleton<IDateTimeService, DateTimeService>();
        }

        /// <summary>
        /// Helpers of the shared assemblies (aqua, aquaUtils) that the server resolves.
        /// </summary>
        private static void AddSharedHelpers(IServiceCollection services)
        {
            // Each helper is built once on first resolve and shared by all consumers.
            services.AddSingleton<IScreenshotHelper, ScreenshotHelper>();
            services.AddSingleton<IHtmlParserService, HtmlParserService>();
            services.AddSingleton<IHtmlUtil, HtmlUtil>();
            services.AddSingleton<IRtfHelper, RtfHelper>();
            services.AddSingleton<IAttachmentHeaderHelper, AttachmentHeaderHelper>();
        }

        private static void AddLicensing(IServiceCollection services)
        {
            services.AddSingleton<ILicenseHelper, LicenseHelper>();
            services.AddSingleton<IServerLicenseFileManager, ServerLicenseFileManager>();
            services.AddSingleton<IServerLicenseManager, ServerLicenseManager>();
            // The container captures whatever ServerAgentLicenseAssignmentCache.Instance holds on
            // first resolve and returns that object from then on. Consumers of the container and
            // direct users of Instance share one cache for as long as Instance keeps returning the
            // same object.
            services.AddSingleton<IServerAgentLicenseAssignmentCache>(_ => ServerAgentLicenseAssignmentCache.Instance);
            services.AddSingleton<IServerCustomerHelper, ServerCustomerHelper>();
            services.AddSingleton<IServerAquaLicenseAssignmentCache>(_ => ServerAquaLicenseAssignmentCache.Instance);
        }

        private static void AddServerSide(IServiceCollection services)
        {
            // Same pattern as the licence caches: the static Instance is read once, on first
            // resolve.
            services.AddSingleton<IServerDescriptorManager>(_ => ServerDescriptorManager.Instance);
            services.AddSingleton<IAquaServerDescriptorAccessor, ServerAquaServerDescriptorAccessor>();
            services.AddSingleton<IServerHealthChecker, ServerHealthChecker>();
            services.AddSingleton<IServerItemNameSubstitutionCache>(_ => ServerItemNameSubstitutionCache.Instance);
            services.AddSingleton<IItemNameSubstitutionService, ServerSideItemNameSubstitutionService>();
            services.AddSingleton<IFolderTreeService, ServerSideFolderTreeService>();
            services.AddSingleton<ILookupService, ServerSideLookupService>();
            services.AddSingleton<ITestDataLookupService, ServerSideTestDataLookupService>();
            services.AddSingleton<ILoggingContextHelper, ServerSideLoggingContextHelper>();
            services.AddSingleton<aqua.Services.DistributedCache.ISignalRService, ServerSideSignalRService>();
            services.AddSingleton<aqua.Customization.IProjectTemplateLayoutHelper, aqua.Customization.ProjectTemplateLayoutHelper>();
            services.AddSingleton<ServerRtfScreenShotHelper>();
            // The concrete class is registered once and both interface registrations forward to
            // it, so IServerRtfScreenShotHelper and IRtfScreenShotsHelper resolve to the same
            // object. Registering each interface directly with the class would give two separate
            // instances.
            services.AddSingleton<IServerRtfScreenShotHelper>(provider => provider.GetRequiredService<ServerRtfScreenShotHelper>());
            services.AddSingleton<aqua.Utils.Attachments.IRtfScreenShotsHelper>(provider => provider.GetRequiredService<ServerRtfScreenShotHelper>());
            services.AddSingleton<IServerAttachmentManager, ServerAttachmentManager>();
            services.AddSingleton<IServerInfoCenterManager, ServerInfoCenterManager>();
            services.AddSingleton<IServerLabelManager, ServerLabelManager>();
            services.AddSingleton<IServerOperationLogManager, ServerOperationLogManager>();
            services.AddSingleton<IServerSimpleHistoryManager, ServerSimpleHistoryManager>();
            services.AddSingleton<ISimpleHistoryManager, SimpleHistoryManager>();
            services.AddSingleton<IBurndownChartManager, BurndownChartManager>();
            services.AddSingleton<IAgentMessageRouter, AgentMessageRouter>();
            // Only the closed type for TestJobExecutionLock is registered; other lock types have
            // no registration here.
            services.AddSingleton<IGenericLockingManager<TestJobExecutionLock>, TestJobExecutionLockingManager>();
            services.AddSingleton<INotifierFactory, EmailNotifierFactory>();
            services.AddSingleton<ISecurityManager, SecurityManager>();
            services.AddSingleton<IServerAuthorizationManager, ServerAuthorizationManager>();
            services.AddSingleton<IServerRightsManager, ServerRightsManager>();
            services.AddSingleton<IServerUserManager, ServerUserManager>();
            services.AddSingleton<IServerNotificationManager, ServerNotificationManager>();
            services.AddSingleton<IServerReportManager, ServerReportManager>();
            services.AddSingleton<IReportDataManager, ReportDataManager>();
            services.AddSingleton<IServerDependencyManager, ServerDependencyManager>();
            services.AddSingleton<IServerSideCachesAccessor, ServerSideCachesAccessor>();
            // Being transient with a factory, this reads Instance again on each resolve, unlike
            // the singleton Instance registrations above, so a consumer gets whatever object
            // Instance returns at that moment.
            services.AddTransient<IServerPollingCache>(_ => ServerPollingCache.Instance);
            services.AddSingleton<IServerDefectManager, ServerDefectManager>();
            services.AddSingleton<IServerScriptManager, ServerScriptManager>();
            services.AddSingleton<IServerDiscussionManager, ServerDiscussionManager>();
            services.AddSingleton<IServerHistoryManager, ServerHistoryManager>();
            // Transient: each resolve constructs a new ServerImportManager, so no instance is
            // shared between consumers through the container.
            services.AddTransient<IServerImportManager, ServerImportManager>();
            services.AddSingleton<IServerLongRunningTaskManager, ServerLongRunningTaskManager>();
            services.AddSingleton<IServerBaseObjectManager, ServerBaseObjectManager>();
            services.AddSingleton<IServerRequirementManager, ServerRequirementManager>();
            services.AddSingleton<IServerTestCaseManager, ServerTestCaseManager>();
            services.AddSingleton<IServerTestScenarioManager, ServerTestScenarioManager>();
            services.AddSingleton<IServerProcessEngineManager, ServerProcessEngineManager>();
            services.AddSingleton<IServerExportManager, ServerExportManager>();
            services.AddSingleton<IServerExportManagerNG, ServerExportManagerNG>();
            services.AddSingleton<IServerCopyJobManager, ServerCopyJobManager>();
            // One instance per customer database: each resolve returns the current customer's.
            services.AddTransient<IServerLockingPollingCache>(_ => ServerLockingPollingCache.Instance);
            // As with the line above, only consumers that resolve the service each time see a
            // change of Instance; a singleton that takes it through its constructor keeps the
            // object it first received.
            services.AddTransient<IServerSyncManager>(_ => ServerSyncManager.Instance);
            services.AddTransient<ILongRunningTaskDeleteFolderBlocker>(_ => LongRunningTaskDeleteFolderBlocker.Instance);
        }

        private static void AddStartUp(IServiceCollection services)
        {
            // The migrators and lifecycle services are singletons, so any state they keep lasts as
            // long as the container.
            services.AddSingleton<IVariablesMigrator, VariablesMigrator>();
            services.AddSingleton<IPersonalDataMigrator, PersonalDataMigrator>();
            services.AddSingleton<IRolesMigrator, RolesMigrator>();
            services.AddSingleton<IExecutionsRTFMigrator, ExecutionsRTFMigrator>();
            services.AddSingleton<IPlainTextStepsMigrator, PlainTextStepsMigrator>();
            services.AddSingleton<IDatabaseConnectionDataMigrator, DatabaseConnectionDataMigrator>();
            services.AddSingleton<ITestJobExecutionTemplateMigrator, TestJobExecutionTemplateMigrator>();
            services.AddSingleton<ICustomerDataMigrator, CustomerDataMigrator>();
            services.AddSingleton<IDatabaseInitializationService, DatabaseInitializationService>();
            services.AddSingleton<ICustomerLifecycleService, CustomerLifecycleService>();
            services.AddSingleton<ITestService, TestService>();
            services.AddSingleton<IModuleInitializationService, ModuleInitializationService>();
            services.AddSingleton<IServerLifecycleService, ServerLifecycleService>();
        }

        private static void AddJobs(IServiceCollection services)
        {
            // Quartz builds its schedulers through this factory; their jobs come from the container.
            services.AddSingleton<ISchedulerFactory>(sp => new ServiceProviderSchedulerFactory(new StdSchedulerFactory(), new ServiceProviderJobFactory(sp)));
            // Registered next to the ISchedulerFactory above, which is built on first resolve and
            // is given the container (sp) through ServiceProviderJobFactory.
            services.AddSingleton<IJobManagementService, JobManagementService>();

            // Jobs are registered under their own classes as transients, so each resolve builds a
            // new job object with its dependencies; a job class missing from this list cannot be
            // resolved from the container.
            services.AddTransient<AutoLoginTokenMaintenanceJob>();
            services.AddTransient<BaseObjectLockMaintenanceJob>();
            services.AddTransient<CopyWorkerJob>();
            services.AddTransient<CustomerMaintenanceJob>();
            services.AddTransient<CustomizationPluginsMaintenanceJob>();
            services.AddTransient<DumpAgentsStatusJob>();
            services.AddTransient<EncryptUserPasswordsJob>();
            services.AddTransient<JMeterAgentPoolJob>();
            services.AddTransient<LicenseFilesMaintenanceJob>();
            services.AddTransient<LicensesMaintenanceJob>();
            services.AddTransient<NotificationRoutingJob>();
            services.AddTransient<NotificationSendingJob>();
            services.AddTransient<ProjectPlanLockMaintenanceJob>();
            services.AddTransient<ProjectPlanSynchronizationJob>();
            services.AddTransient<ReportDefinitionLockMaintenanceJob>();
            services.AddTransient<ReportPluginsMaintenanceJob>();
            services.AddTransient<AgentMessageQueueJob>();
            services.AddTransient<SingleSignOnContextCacheMaintenanceJob>();
            services.AddTransient<SyncModulesMaintenanceJob>();
            services.AddTransient<TemporaryUploadCleanupJob>();
            services.AddTransient<TestJobExecutionLockMaintenanceJob>();
            services.AddTransient<TestScenarioSchedulingJob>();
            services.AddTransient<UserSessionMaintenanceJob>();
        }
    }
}
