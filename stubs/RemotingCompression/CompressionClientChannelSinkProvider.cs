// Small stand-in for the RemotingCompression library (.NET Remoting channel sinks that compress the
// message stream), written from this project's callers.
using System.Collections;
using System.Runtime.Remoting.Channels;

namespace RemotingCompression
{
    /// <summary>
    /// Client channel sink provider that places a <see cref="CompressionClientChannelSink"/> between
    /// the formatter and the transport. Property "compressionThreshold": requests longer than this
    /// many bytes are sent compressed.
    /// </summary>
    public class CompressionClientChannelSinkProvider : IClientChannelSinkProvider
    {
        private readonly int _compressionThreshold;

        public CompressionClientChannelSinkProvider()
            : this(null, null)
        {
        }

        public CompressionClientChannelSinkProvider(IDictionary properties, ICollection providerData)
        {
            _compressionThreshold = CompressionHelper.ReadThreshold(properties);
        }

        public IClientChannelSinkProvider Next { get; set; }

        public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
        {
            IClientChannelSink next = Next == null ? null : Next.CreateSink(channel, url, remoteChannelData);
            return new CompressionClientChannelSink(next, _compressionThreshold);
        }
    }
}
