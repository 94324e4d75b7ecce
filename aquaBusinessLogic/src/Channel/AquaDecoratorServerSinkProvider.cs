/*
 * Builds the server-side remoting sink that wraps the rest of the channel's sink chain, handing it
 * the statistics, window size, overall and per-request limits, and log-all settings fixed at
 * construction. CreateSink first asks the next provider, if there is one, for its sink, and then
 * passes that sink to the new AquaDecoratorServerSink as its inner sink.
 */
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using aqua.Utils;

namespace aqua.BusinessLogic.Channel
{
	/// <summary>
	/// provides <code>AquaDecoratorServerSink</code>.
	/// </summary>
	internal class AquaDecoratorServerSinkProvider : IServerChannelSinkProvider
	{
		private bool _StatisticsEnabled;
		private long _WindowSize;
		private long _OverallLimit;
		private long _RequestLimit;
		private bool _LogAll;

		public AquaDecoratorServerSinkProvider(bool statisticsEnabled, long windowSize, long overallLimit, long requestLimit, bool logAll)
		{
			_StatisticsEnabled = statisticsEnabled;
			_WindowSize = windowSize;
			_OverallLimit = overallLimit;
			_RequestLimit = requestLimit;
			_LogAll = logAll;
		}

		#region IServerChannelSinkProvider
		public void GetChannelData(IChannelDataStore channelData)
		{
		}

		public IServerChannelSink CreateSink(IChannelReceiver channel)
		{
			IServerChannelSink sink = null;
			// With no next provider, the decorator is built with a null inner sink.
			if (_Next != null)
				sink = _Next.CreateSink(channel);

			return new AquaDecoratorServerSink(channel, sink, _StatisticsEnabled, _WindowSize, _OverallLimit, _RequestLimit, _LogAll);
		}

		public IServerChannelSinkProvider Next { get { return _Next; } set { _Next = value; } }
		#endregion

		#region private
		private IServerChannelSinkProvider _Next;
		#endregion
	}
}
