/*
 * Holds the client-side .NET Remoting connection state: the server host, port, scheme and a
 * session object that is moved in and out of the call context under the "aquaSessionData" slot.
 * SetServer must run before any manager property is read. It records the endpoint, drops cached
 * proxies and replaces every registered channel with a single HTTP client channel. Each manager
 * property builds its proxy lazily through GetRemoteObject, which first puts the stored session
 * back into the current call context. StoreSession captures whatever session object is currently
 * in the context, so a later SetSession can restore it on a thread that lacks it.
 */
using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Messaging;

using aqua;
using aqua.Dto;
using aqua.Dto.Security;
using aqua.Interfaces;
using aqua.Remoting;

using RemotingCompression;

namespace aquaSyncConfiguration.ManagerClasses
{
    public static class InterfaceManager
    {
        private static IUserManager _userManager;

        private static IProjectManager _projectManager;
        private static ISyncConfigurationManager _syncManager;

        private static string _ServerUrl;
        private static int _ServerPort;
        private static bool _UseHttps;

        private static LogicalCallContextData _SessionData;

        /// <summary>
        /// Stores the session from a call context to a variable
        /// </summary>
        public static void StoreSession()
        {
            // A null slot yields null here. A slot holding another type throws
            // InvalidCastException.
            _SessionData =(LogicalCallContextData) CallContext.GetData("aquaSessionData");
        }

        /// <summary>
        /// Restores the last session
        /// </summary>
        public static void SetSession()
        {
            // If nothing has been stored yet, the slot is set to null.
            CallContext.SetData("aquaSessionData", _SessionData);
        }

        /// <summary>
        /// Clears the session from call context
        /// </summary>
        public static void ClearSession()
        {
            // Only the current call context is affected; _SessionData is kept, so SetSession or
            // GetRemoteObject can restore it later.
            CallContext.FreeNamedDataSlot("aquaSessionData");
        }

        /// <summary>
        /// Gets the session data
        /// </summary>
        public static LogicalCallContextData SessionData
        {
            get { return _SessionData; }
        }

        private static RemoteObjectType GetRemoteObject<RemoteObjectType>(string _interface)
        {
            // The session is pushed only when one has been captured, so a cleared slot stays empty
            // until StoreSession has run.
            if (_SessionData != null)
            {
                CallContext.SetData("aquaSessionData", _SessionData);
            }
            if (_UseHttps)
            {
                return (RemoteObjectType)Activator.GetObject(typeof(RemoteObjectType), "https://" + _ServerUrl + ":" + _ServerPort + "/" + InterfaceDefinition.INTERFACE_PREFIX + _interface);
            }
            else
            {
                return (RemoteObjectType)Activator.GetObject(typeof(RemoteObjectType), "http://" + _ServerUrl + ":" + _ServerPort + "/" + InterfaceDefinition.INTERFACE_PREFIX + _interface);
            }
        }

        /// <summary>
        /// Nulling the cached proxies makes each manager property call GetRemoteObject again, this
        /// time with the new address.
        /// </summary>
        private static void ClearManagers()
        {
            _userManager = null;
            _projectManager = null;
            _syncManager = null;
        }

        public static void SetServer(string _serverUrl, int _serverPort, bool _useHttps)
        {
            _ServerUrl = _serverUrl;
            _ServerPort = _serverPort;
            _UseHttps = _useHttps;

            // Reset managers to get the managers from new server connection
            ClearManagers();

            // ERSTMAL ALLE unregistern
            while (ChannelServices.RegisteredChannels.Length > 0)
            {
                // Index 0 is removed on each pass because the array shrinks after every
                // unregister. This drops every channel in the process, not just earlier client
                // channels.
                ChannelServices.UnregisterChannel(ChannelServices.RegisteredChannels[0]);
            }

            // Registered with ensureSecurity false, under the channel name "httpChannel".
            ChannelServices.RegisterChannel(new HttpClientChannel("httpChannel", CreateClientChannelSinkProviderWithCompression()), false);

            // With no default proxy, HTTP requests go directly to the server rather than through a
            // system-configured proxy.
            System.Net.WebRequest.DefaultWebProxy = null;
        }

        /// <summary>
        /// Creates a sink provider for client channel with building in a compression function
        /// </summary>
        /// <returns>client channel sink provider</returns>
        private static IClientChannelSinkProvider CreateClientChannelSinkProviderWithCompression()
        {
            IDictionary props = new Hashtable();
            // The threshold is passed as a string in the property dictionary given to the
            // compression provider.
            props["compressionThreshold"] = "1024";

            BinaryClientFormatterSinkProvider clientFormatterProvider = new BinaryClientFormatterSinkProvider();
            // Client sink order is binary serialization, then the session header sink, then the
            // compression sink, then the HTTP transport.
            clientFormatterProvider.Next = new SessionHeaderClientChannelSinkProvider { Next = new CompressionClientChannelSinkProvider(props, null) };
            return clientFormatterProvider;
        }


        /// <summary>
        /// Created on first read and then reused until SetServer clears it. UserManager and
        /// SyncConfigurationManager follow the same pattern.
        /// </summary>
        public static IProjectManager ProjectManager
        {
            get
            {
                if (_projectManager == null)
                {
                    _projectManager = GetRemoteObject<IProjectManager>("ProjectManager.soap");
                }
                return _projectManager;
            }
        }

        public static IUserManager UserManager
        {
            get
            {
                if (_userManager == null)
                {
                    _userManager = GetRemoteObject<IUserManager>("UserManager.soap");
                }
                return _userManager;
            }
        }

        public static ISyncConfigurationManager SyncConfigurationManager
        {
            get
            {
                if (_syncManager == null)
                {
                    _syncManager = GetRemoteObject<ISyncConfigurationManager>("SyncConfigurationManager.soap");
                }
                return _syncManager;
            }
        }
    }
}
