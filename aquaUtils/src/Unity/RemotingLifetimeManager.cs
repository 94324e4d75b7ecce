using System;
using System.Web;
using System.Runtime.Remoting;
using Unity;
using log4net;
using Unity.Lifetime;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;

namespace aqua.Utils.Unity
{
    public class RemotingLifetimeManager<I> : LifetimeManager, ITypeLifetimeManager
    {
        private string uri;

        public RemotingLifetimeManager(String uri)
        {
            this.uri = uri;

            // The name check stops each new manager instance from registering a second channel
            // under the same name, which ChannelServices rejects.
            if (ChannelServices.GetChannel("httpChannel") == null)
            {
                HttpClientChannel httpChannel = new HttpClientChannel("httpChannel", CreateClientChannelSinkProviderWithCompression());
                ChannelServices.RegisterChannel(httpChannel, false);
            }

            if (ChannelServices.GetChannel("tcpChannel") == null)
            {
                TcpClientChannel tcpChannel = new TcpClientChannel("tcpChannel", CreateClientChannelSinkProviderWithCompression());
                ChannelServices.RegisterChannel(tcpChannel, false);
            }
        }

        /// <summary>
        /// Builds the client sink chain as a single binary formatter sink, so calls go out in
        /// binary form over both HTTP and TCP.
        /// </summary>
        private static IClientChannelSinkProvider CreateClientChannelSinkProviderWithCompression()
        {
            IClientChannelSinkProvider provider = new BinaryClientFormatterSinkProvider();

            return provider;
        }

        #region LifetimeManager Members

        public override object GetValue(ILifetimeContainer container = null)
        {
            // The URI scheme decides which registered channel carries the calls, and the cast
            // checks the proxy against I.
            return (I)Activator.GetObject(typeof(I), uri);
        }

        /// <summary>
        /// The value comes only from the URI, so Unity can neither clear nor store one here.
        /// </summary>
        public override void RemoveValue(ILifetimeContainer container = null)
        {
            throw new NotSupportedException();
        }

        public override void SetValue(object newValue, ILifetimeContainer container = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unity asks for a fresh manager per registration; it points at the same URI.
        /// </summary>
        protected override LifetimeManager OnCreateLifetimeManager()
        {
            return new RemotingLifetimeManager<I>(uri);
        }

        #endregion

    }
}
