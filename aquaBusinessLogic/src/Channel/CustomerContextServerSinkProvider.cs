/*
 * Puts a CustomerContextServerSink in front of the sink built by the next provider. Next must be
 * set before CreateSink runs, because CreateSink calls Next without checking it.
 */
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using aqua.Utils;

namespace aqua.BusinessLogic.Channel
{
	internal class CustomerContextServerSinkProvider : IServerChannelSinkProvider
	{
		public IServerChannelSinkProvider Next { get; set; }

		public IServerChannelSink CreateSink(IChannelReceiver channel) => new CustomerContextServerSink(Next.CreateSink(channel));

		public void GetChannelData(IChannelDataStore channelData) { }
	}
}
