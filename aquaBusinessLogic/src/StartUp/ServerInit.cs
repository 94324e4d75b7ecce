/*
 * Starts and stops the server process, which is reached through .NET Remoting. Initialize runs
 * startup in a fixed order: it loads customer data and per-customer item name dictionaries, runs
 * startup maintenance and licensing, opens one compressed HTTP channel and, when asked, publishes
 * the manager classes as singleton well-known services. It then loads extra remoting modules named
 * in configuration, starts the background controllers and converts legacy data synchronization
 * sections. Any exception in that sequence is logged and ends startup at that point without
 * rethrowing. ShutDown stops the workers and modules held in static fields and sets a flag that
 * makes a later Initialize refuse to run, while CloseChannels tears down the HTTP channel on its
 * own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Serialization.Formatters;
using System.Web.Configuration;
using aqua.BusinessLogic.Channel;
using aqua.BusinessLogic.ProcessEngine;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Test;
using aqua.Core;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Services;
using aqua.DataAccess.Util;
using aqua.Dto.Customization;
using aqua.Dto.Sync;
using aqua.Interfaces;
using aqua.ReportServices;
using aqua.Server.Configuration;
using aqua.Services;
using aqua.Services.FolderTree;
using aqua.Sync;
using aqua.Util.HistoryManager;
using aqua.Utils;
using aqua.Utils.DataIntegrity;
using aqua.Utils.DataSynchronization.Configuration;
using aqua.Utils.RemotingModules;
using log4net;
using RemotingCompression;

namespace aqua.BusinessLogic.StartUp {
    public class ServerInit {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerInit));
        /// <summary>
        /// The single channel opened by Initialize in either branch; CloseChannels stops it,
        /// unregisters it and clears this field.
        /// </summary>
        private static HttpChannel httpChannel;
        /// <summary>
        /// Set by ShutDown and never cleared in this class, so once a shutdown has begun every
        /// later Initialize call stops at its first check.
        /// </summary>
        private static bool _ServerShutdownInProgress = false;
        /// <summary>
        /// Providers whose Startup call succeeded, in load order, so that ShutDown can call
        /// Shutdown on each of them.
        /// </summary>
        private static List<IRemotingModuleProvider> _RemotingModules = 
          new List<IRemotingModuleProvider>();
        
        /// <summary>
        /// The four controllers stay null until Initialize starts them; the workflow and pool
        /// controllers stay null for good when the process engine is disabled, which is why
        /// ShutDown checks each one for null.
        /// </summary>
        private static WorkFlowController _WorkflowController;
        private static PoolController _PoolController;
        private static ProjectPlanItemSynchronizationController _ProjectPlanSynchronizationController;
        private static ScheduledTasksController _ScheduledTasksController;


        /// <summary>
        /// Runs the whole startup sequence once. _registerServices chooses between a listening
        /// channel on the configured port with all managers published, and a channel with no
        /// properties and no services. When fromConsole is true, the method blocks on
        /// Console.ReadLine after startup, whether startup succeeded or failed, so a console host
        /// stays alive until Enter is pressed.
        /// </summary>
        public static void Initialize(bool fromConsole, bool _registerServices) {
            try {
                _Log.Info("---------------------------------------------------------------");

                // don't even start if a shutdown was not performed.
                if (_ServerShutdownInProgress) {
                    _Log.Fatal("Server shutdown is still in progress, can't restart the server");
                    // The bare exception is caught by the catch at the end of this method, so the
                    // only visible effect is the fatal message plus a generic error log, and
                    // nothing after this point runs.
                    throw new Exception();
                }

                // The customer cache is filled before the per-customer session factories are built
                // and before the loop over customer databases below.
                CustomerCache.Singleton.InitializeFromDatabase();

                if (CustomerDatabaseManager.SupportsSeparateCustomerDatabases) {
                    NHibernateHelper.InitializeSessionFactoriesForSeparatedCustomers();
                }

                Dictionary<int, List<ItemNameDict>> dicts = new Dictionary<int, List<ItemNameDict>>();
                // The delegate runs once per customer database and collects that database's item
                // name dictionaries, keyed by the customer id found in the call context.
                MultiCustomerDatabaseIterator.ExecuteForAllCustomerDatabases(false, delegate {
                    // if multitenancy is not supported, we get null here, which is okay
                    int? currentCustomerDatabaseId = CustomerDatabaseManager.CustomerIdInCallContext;
                    using(ReadOnlySessionScope rscope = new ReadOnlySessionScope()) { 
                        // Without multitenancy the id is null and becomes 0, so a single-database
                        // setup yields one entry keyed 0. Dictionary.Add throws on a repeated key,
                        // and that exception would end startup through the outer catch.
                        if (!currentCustomerDatabaseId.HasValue) currentCustomerDatabaseId = 0;
                        dicts.Add(currentCustomerDatabaseId.Value, 
                                  ProjectDataManager.GetAllItemNameDicts());
                    }
                });

                ServiceLocator.Instance.RegisterService(typeof (IFolderTreeService), new ServerSideFolderTreeService());

                // This only runs after the loop has filled dicts for every customer database, so
                // the substitution starts with the full set of keys.
                ItemNameSubstitution.Initialize(dicts);

                _Log.Debug("Startup maintenance...");

                // These maintenance steps run before any channel is registered, so they finish
                // before a remote client can reach a manager.
                ServerMaintenanceManager.EncryptUserPasswords();
                ServerLicenseManager.InitLicenses();

                // clear user login sessions..
                ServerUserManager.RemoveUserSessions();


                if (_registerServices) {
                    // The default port is 9200. Any HttpPort app setting replaces it as a string,
                    // unchanged; a missing setting keeps 9200.
                    string httpPort = "9200";
                    if (ConfigurationManager.AppSettings["HttpPort"] != null) {
                        httpPort = ConfigurationManager.AppSettings["HttpPort"];
                    }
                    _Log.Info("Registering HTTP channel on inbound port " + httpPort);
                    IDictionary props = new Hashtable();
                    props["port"] = httpPort;
                    // The client sink provider is null and the server side uses the shared sink
                    // chain from CreateServerChannelSinkProviderWithCompression.
                    httpChannel = new HttpChannel(props, null, CreateServerChannelSinkProviderWithCompression());
                    // Passing false for ensureSecurity registers the channel without Remoting's
                    // built-in channel security.
                    ChannelServices.RegisterChannel(httpChannel, false);

                    // With CustomErrorsModes.Off, every remote caller, not only local ones,
                    // receives full exception details from these services.
                    RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;

                    _Log.Debug("Registering Services...");
                    // Every manager below is published as a Singleton: one server instance handles
                    // all calls to it. Each URI is INTERFACE_PREFIX plus the manager name plus
                    // ".soap", and a client must use exactly that URI.
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(RequirementManager),
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "RequirementManager.soap",
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(ProjectManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "ProjectManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(UserManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "UserManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(DefectManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "DefectManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(AttachmentManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "AttachmentManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(DependencyManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "DependencyManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(TestCaseManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "TestCaseManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(BaseObjectManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "BaseObjectManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(SearchManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "SearchManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(TestScenarioManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "TestScenarioManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(HistoryManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "HistoryManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(ProcessEngineManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "ProcessEngineManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(ProjectPlanManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "ProjectPlanManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(ReportServices.ReportManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "ReportManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(ExportImportManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "ExportImportManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(NotificationManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "NotificationManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(ConfigCacheManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "ConfigCacheManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(DashboardManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "DashboardManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(UserViewManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "UserViewManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(ErrorManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "ErrorManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(WorkflowManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "WorkflowManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(InfoCenterManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "InfoCenterManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(ItemDescriptionManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "ItemDescriptionManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(ScriptManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "ScriptManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(SimpleHistoryManager),
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "SimpleHistoryManager.soap",
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(SyncConfigurationManager),
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "SyncConfigurationManager.soap",
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(DiscussionManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "DiscussionManager.soap",
                                                                       WellKnownObjectMode.Singleton);
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(PollingManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "PollingManager.soap",
                                                                       WellKnownObjectMode.Singleton);
                }
                else {
                    // This branch sets no properties such as a port and publishes no well-known
                    // services here, but it uses the same compression and formatter sink chain.
                    httpChannel = new HttpChannel(null, null, CreateServerChannelSinkProviderWithCompression());
                    ChannelServices.RegisterChannel(httpChannel, false);
                }

                // Called in both branches, so configured modules and the optional TestManager are
                // registered even when the built-in managers are not.
                RegisterCustomRemotingModules();                


                _Log.Debug("Starting Maintennance Worker...");
                MaintennanceWorker.StartMaintennance();

                // Only the exact string "true" disables the engine; any other value, including
                // "True", starts both controllers.
                if (ConfigurationManager.AppSettings["DisableProcessEngine"] == "true") {
                    _Log.Info("Process engine has been disabled, no test automation possible");
                }
                else {
                    _Log.Debug("Starting ProcessEngine WorkflowController ...");
                    _WorkflowController = new WorkFlowController();
                    _WorkflowController.Start();

                    _PoolController = new PoolController();
                    _PoolController.Start();
                }

                _ProjectPlanSynchronizationController = new ProjectPlanItemSynchronizationController();
                _Log.Debug("Starting Project Plan Synchronization Worker ...");
                _ProjectPlanSynchronizationController.Start();

                _ScheduledTasksController = new ScheduledTasksController();
                _Log.Debug("Starting scheduled tasks controller ...");
                _ScheduledTasksController.Start();

                _Log.Info("Converting data synchronization modules ...");
                #region
                // A non-null HttpContext means the code runs inside ASP.NET, so the site's root
                // web.config is read; otherwise the executable's config file is read.
                Configuration c = null;
                if(System.Web.HttpContext.Current != null)
                    c = WebConfigurationManager.OpenWebConfiguration("~");
                else
                    c = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var syncModulesList = new List<SynchronizationModuleConfiguration>();
                var definedModuleNames = new List<string>();
                var collidingModuleNames = new List<string>();
                // A name seen once goes into definedModuleNames, and each later repeat goes into
                // collidingModuleNames. Every section, repeats included, still goes into
                // syncModulesList. For example, sections named A, B, A give collidingModuleNames =
                // [A].
                foreach(var s in c.Sections) {
                    var configObject = s as SynchronizationModuleConfiguration;
                    if(configObject != null) {
                        string name = configObject.Name;
                        if(definedModuleNames.Contains(name)) {
                            collidingModuleNames.Add(name);
                        } else {
                            definedModuleNames.Add(name);
                        }
                        syncModulesList.Add(configObject);
                    }
                }
                foreach(SynchronizationModuleConfiguration legacyConfig in syncModulesList) {
                    // Every section with a colliding name is skipped, the first one included. In
                    // the A, B, A example only B is converted.
                    if(collidingModuleNames.Contains(legacyConfig.Name)) {
                        _Log.Error("Name collision in synchronization modules. Synchronization won't be started for " + legacyConfig.Name + ". ");
                        continue;
                    }
                    // Every legacy section is converted by an instance of the default module type
                    // registered under "Jira Soap", whatever the section holds.
                    string syncModuleTypeDescriptor = SyncModuleType.GetDefaultSyncModuleType("Jira Soap").TypeDescriptor;
                    // Type.GetType returns null when the type cannot be resolved, which skips this
                    // section instead of failing the whole startup.
                    Type type = Type.GetType(syncModuleTypeDescriptor);
                    if(type == null) {
                        _Log.Error("Cannot find module '" + syncModuleTypeDescriptor + "' for data synchronization. Please ensure the DLL is provided.");
                        continue;
                    }
                    // A public parameterless constructor is required; without one GetConstructor
                    // returns null, and the resulting exception ends startup through the outer
                    // catch.
                    var instantiatedObject =
                        (ISyncModule) type.GetConstructor(Type.EmptyTypes).
                                                   Invoke(new object[] {});
                    instantiatedObject.ConvertAndSaveLegacyConfig(legacyConfig);
                }
                #endregion

                _Log.Info("Server Running.");

            }
            catch (Exception e) {
                _Log.Error("Exception while starting server", e);
            }

            if (fromConsole) {
                Console.ReadLine();
            }
        }

        /// <summary>
        /// Registers the optional TestManager, then loads each module listed in the
        /// "RemotingModules" configuration section and publishes its managers and internal
        /// interfaces.
        /// </summary>
        private static void RegisterCustomRemotingModules() {
            // only for non-production environments..
            if (ConfigurationManager.AppSettings["EnableTesting"] != null) {
                // bool.Parse accepts only "true" or "false" in any letter case. Any other value
                // throws here, and since this method is called from Initialize's try block, that
                // aborts the rest of startup.
                if (bool.Parse(ConfigurationManager.AppSettings["EnableTesting"])) {
                    RemotingConfiguration.RegisterWellKnownServiceType(typeof(TestManager), 
                                                                       InterfaceDefinition.INTERFACE_PREFIX + "TestManager.soap", 
                                                                       WellKnownObjectMode.Singleton);
                }
            }

            RemotingModulesSection rmSection =
              ConfigurationManager.GetSection("RemotingModules") as RemotingModulesSection;

            // A missing section, or one of another type, gives null through the as cast, and no
            // modules are loaded.
            if (rmSection != null) {
                foreach (RemotingModule module in rmSection.RemotingModules) {
                    // The try covers one module at a time, so a module whose DLL or type fails to
                    // load is logged and the next module is still tried.
                    try {
                        Assembly asm = Assembly.Load(module.DllPath);
                        // The true and false arguments make GetType throw when the class is
                        // missing and match the class name case-sensitively.
                        Type moduleType = asm.GetType(module.ModuleProviderClass, true, false);
                        IRemotingModuleProvider moduleProvider = (IRemotingModuleProvider) moduleType.GetConstructor(
                                                                                             new Type[] { })
          .Invoke(null);
                        moduleProvider.Startup();
                        _Log.InfoFormat("Successfully started module {0}", module.ModuleProviderClass);
                        // The provider is recorded right after Startup succeeds, before its
                        // managers are registered. If a later step for this module throws,
                        // ShutDown will still call its Shutdown.
                        _RemotingModules.Add(moduleProvider);
                        foreach (RemotingModuleDescriptor moduleDescriptor in moduleProvider.GetModules()) {
                            string uri = 
                            InterfaceDefinition.INTERFACE_PREFIX + moduleDescriptor.UriName;
                            // Module managers share the INTERFACE_PREFIX URI scheme with the
                            // built-in managers and are also published as Singletons.
                            RemotingConfiguration.RegisterWellKnownServiceType(moduleDescriptor.ManagerType,
                                                                               uri, 
                                                                               WellKnownObjectMode.Singleton);
                            _Log.InfoFormat("Successfully registered module {0} with uri {1}",
                                            moduleDescriptor.ManagerType, uri);
                        }

                        foreach (object interfaceInstance in moduleProvider.GetInternalInterfaces()) {
                            ModuleManager.GetSingleton().LoadInternalInterface(interfaceInstance);
                            _Log.InfoFormat("Successfully registered internal interface {0}", 
                                            interfaceInstance.GetType().FullName);
                        }
                    }
                    catch (Exception e) {
                        string msg = string.Format(
                          "Exception occurred when trying to load modules from dll '{0}'", module.DllPath);
                        _Log.Error(msg, e);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the server sink chain used by both channel variants.
        /// </summary>
        private static IServerChannelSinkProvider CreateServerChannelSinkProviderWithCompression() {
            IDictionary properties = new Hashtable();
            // The threshold is passed to the compression provider as the string "1024".
            properties["compressionThreshold"] = "1024";
            IServerChannelSinkProvider serverProvider =
              new CompressionServerChannelSinkProvider(properties, null);
            IServerChannelSinkProvider exceptionProvider = new AquaDecoratorServerSinkProvider();
            // TypeFilterLevel.Full lets the binary formatter deserialize any serializable type
            // that callers send, not only the low-level subset.
            BinaryServerFormatterSinkProvider formatterSinkProvider = new BinaryServerFormatterSinkProvider();
            formatterSinkProvider.TypeFilterLevel = TypeFilterLevel.Full;
            // These three assignments chain the providers in this order: compression, then the
            // binary formatter, then the decorator provider, then whatever the formatter's Next
            // held before. The third assignment has to come after the second, or the decorator
            // would lose the formatter's original successor.
            serverProvider.Next = formatterSinkProvider;
            exceptionProvider.Next = formatterSinkProvider.Next;
            formatterSinkProvider.Next = exceptionProvider;

            return serverProvider;
        }

        /// <summary>
        /// Stops the workers and the loaded modules. The HTTP channel is left open; CloseChannels
        /// closes it.
        /// </summary>
        public static void ShutDown() {
            _Log.Debug("Shutting down...");
            // Raising the flag first makes any Initialize call that starts during or after
            // shutdown refuse to run.
            _ServerShutdownInProgress = true;

            MaintennanceWorker.StopMaintenance();
            
            if (_WorkflowController != null) _WorkflowController.Stop();
            if (_PoolController != null) _PoolController.Stop();
            if (_ProjectPlanSynchronizationController != null) _ProjectPlanSynchronizationController.Stop();
            if (_ScheduledTasksController != null) _ScheduledTasksController.Stop();

            // Modules are shut down in the order they were started. Only providers whose Startup
            // succeeded are in this list.
            foreach (IRemotingModuleProvider moduleProvider in _RemotingModules) {
                moduleProvider.Shutdown();
            }
            _ServerShutdownInProgress = true;
            _Log.Info("Server shut down.");
        }

        /// <summary>
        /// Stops the listener before unregistering the channel from ChannelServices, then drops the
        /// reference.
        /// </summary>
        public static void CloseChannels() {
            _Log.Debug("Stopping channels...");
            httpChannel.StopListening(null);
            ChannelServices.UnregisterChannel(httpChannel);

            httpChannel = null;
            _Log.Debug("Channels stopped.");
        }
    }
}
