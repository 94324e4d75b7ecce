using System;
using System.Collections;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Serialization.Formatters;
using aqua.BusinessLogic;
using aqua.BusinessLogic.Channel;
using aqua.BusinessLogic.Lifecycle;
using aqua.DataAccess;
using aqua.Interfaces;
using aqua.Remoting;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using RemotingCompression;

namespace aqua.Server
{
    /// <summary>
    /// Starts the server: builds the service container from the data access and business logic
    /// registrations (the latter also gives Quartz its job factory, which resolves the jobs from
    /// the container), starts the server lifecycle (database, customers, Quartz jobs), then opens
    /// the .NET Remoting HTTP channel and registers every [ExposeRemoting] class of the business
    /// logic as a well-known singleton. <see cref="Stop"/> undoes it in reverse order.
    /// </summary>
    public class ServerHost
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerHost));

        /// <summary>Port of the HTTP channel when the app setting HttpPort is not set.</summary>
        public const int DefaultHttpPort = 9200;

        private ServiceProvider _ServiceProvider;
        private IServerLifecycleService _LifecycleService;
        private HttpChannel _Channel;

        /// <summary>The port the remoting channel listens on once started.</summary>
        public int HttpPort { get; private set; }

        public void Start()
        {
            _Log.Info("Starting the server");

            var services = new ServiceCollection();
            // What the services log through Microsoft.Extensions.Logging goes to log4net as well.
            services.AddLogging(builder => builder.AddLog4Net(new Log4NetProviderOptions { ExternalConfigurationSetup = true }));
            services.AddDataAccess();
            services.AddBusinessLogic();
            services.AddSingleton<aqua.SyncJira.Common.IJiraHtmlParserService, aqua.SyncJira.Common.JiraHtmlParserService>();
            _ServiceProvider = services.BuildServiceProvider();
            aqua.DI.ServiceLocator.SetServiceProvider(_ServiceProvider);

            // The server's file folders (licences, logs, updates, file repository) under LocalServerBaseDir.
            _ServiceProvider.GetRequiredService<aqua.BusinessLogic.ServerSide.Util.IServerDirectoryHelper>().EnsureDirectoriesExist();
            _LifecycleService = _ServiceProvider.GetRequiredService<IServerLifecycleService>();
            _LifecycleService.StartServer();

            string httpPort = ConfigurationManager.AppSettings["HttpPort"];
            HttpPort = string.IsNullOrEmpty(httpPort) ? DefaultHttpPort : int.Parse(httpPort);
            OpenChannel();
            RegisterServices();
            _Log.InfoFormat("Server listening on http port {0}", HttpPort);
        }

        public void Stop()
        {
            _Log.Info("Stopping the server");
            if (_Channel != null)
            {
                _Channel.StopListening(null);
                ChannelServices.UnregisterChannel(_Channel);
                _Channel = null;
            }
            if (_LifecycleService != null)
            {
                _LifecycleService.StopServer();
                _LifecycleService = null;
            }
            if (_ServiceProvider != null)
            {
                _ServiceProvider.Dispose();
                _ServiceProvider = null;
            }
            _Log.Info("Server stopped");
        }

        /// <summary>
        /// The HTTP channel with the sink chain of the server: compression, then the binary
        /// formatter (TypeFilterLevel.Full), then the customer context (the customer of the
        /// caller's session in the call context) and the decorator sink (session check, logging).
        /// </summary>
        private void OpenChannel()
        {
            IDictionary compressionProperties = new Hashtable();
            compressionProperties["compressionThreshold"] = "1024";
            var compressionProvider = new CompressionServerChannelSinkProvider(compressionProperties, null);
            var formatterProvider = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            var customerContextProvider = new CustomerContextServerSinkProvider();
            // Request statistics off, as no setting asks for them.
            var decoratorProvider = new AquaDecoratorServerSinkProvider(false, 0, 0, 0, false);
            compressionProvider.Next = formatterProvider;
            formatterProvider.Next = customerContextProvider;
            customerContextProvider.Next = decoratorProvider;

            IDictionary channelProperties = new Hashtable();
            channelProperties["port"] = HttpPort.ToString();
            _Channel = new HttpChannel(channelProperties, null, compressionProvider);
            ChannelServices.RegisterChannel(_Channel, false);
            RemotingConfiguration.CustomErrorsMode = CustomErrorsModes.Off;
        }

        private static void RegisterServices()
        {
            var exposed = typeof(BusinessLogicServiceExtensions).Assembly.GetTypes()
                .Select(type => new { Type = type, Attribute = type.GetCustomAttribute<ExposeRemotingAttribute>() })
                .Where(x => x.Attribute != null)
                .OrderBy(x => x.Attribute.SoapUrl);
            foreach (var service in exposed)
            {
                string uri = InterfaceDefinition.INTERFACE_PREFIX + service.Attribute.SoapUrl;
                RemotingConfiguration.RegisterWellKnownServiceType(service.Type, uri, WellKnownObjectMode.Singleton);
                _Log.InfoFormat("Registered {0} at {1}", service.Type.FullName, uri);
            }
        }
    }
}
