// Small stand-in for the RemotingCompression library (.NET Remoting channel sinks that compress the
// message stream), written from this project's callers.
using System.Collections;
using System.Runtime.Remoting.Channels;

namespace RemotingCompression
{
    /// <summary>
    /// Server channel sink provider that places a <see cref="CompressionServerChannelSink"/> between
    /// the transport and the formatter. Property "compressionThreshold": responses longer than this
    /// many bytes are sent compressed to clients that announced they understand it.
    /// </summary>
    public class CompressionServerChannelSinkProvider : IServerChannelSinkProvider
    {
        private readonly int _compressionThreshold;

        public CompressionServerChannelSinkProvider()
            : this(null, null)
        {
        }

        public CompressionServerChannelSinkProvider(IDictionary properties, ICollection providerData)
        {
            _compressionThreshold = CompressionHelper.ReadThreshold(properties);
        }

        public IServerChannelSinkProvider Next { get; set; }

        public void GetChannelData(IChannelDataStore channelData)
        {
        }

        public IServerChannelSink CreateSink(IChannelReceiver channel)
        {
            IServerChannelSink next = Next == null ? null : Next.CreateSink(channel);
            return new CompressionServerChannelSink(next, _compressionThreshold);
        }
    }
}
