// Small stand-in for the RemotingCompression library (.NET Remoting channel sinks that compress the
// message stream), written from this project's callers.
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace RemotingCompression
{
    /// <summary>
    /// Server channel sink: decompresses requests marked by the "X-Compress" transport header and
    /// compresses responses above the threshold when the client announced ("X-Accept-Compress")
    /// that it reads them.
    /// </summary>
    public class CompressionServerChannelSink : BaseChannelSinkWithProperties, IServerChannelSink
    {
        private readonly IServerChannelSink _next;
        private readonly int _compressionThreshold;

        public CompressionServerChannelSink(IServerChannelSink next, int compressionThreshold)
        {
            _next = next;
            _compressionThreshold = compressionThreshold;
        }

        public IServerChannelSink NextChannelSink
        {
            get { return _next; }
        }

        public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg,
            ITransportHeaders requestHeaders, Stream requestStream,
            out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            bool clientAcceptsCompression = CompressionHelper.IsMarked(requestHeaders, CompressionHelper.AcceptCompressionHeader);
            requestStream = CompressionHelper.DecompressIfMarked(requestStream, requestHeaders);

            // The state tells AsyncProcessResponse whether the answer may be compressed.
            sinkStack.Push(this, clientAcceptsCompression);
            ServerProcessing processing = _next.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream,
                out responseMsg, out responseHeaders, out responseStream);

            if (processing == ServerProcessing.Complete)
            {
                sinkStack.Pop(this);
                responseStream = PrepareResponse(clientAcceptsCompression, responseHeaders, responseStream);
            }
            return processing;
        }

        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg,
            ITransportHeaders headers, Stream stream)
        {
            stream = PrepareResponse(state is bool && (bool)state, headers, stream);
            sinkStack.AsyncProcessResponse(msg, headers, stream);
        }

        /// <summary>
        /// The response is compressed as a whole, so the formatter writes into a stream of its own.
        /// </summary>
        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
        {
            return null;
        }

        private Stream PrepareResponse(bool clientAcceptsCompression, ITransportHeaders headers, Stream stream)
        {
            if (!clientAcceptsCompression || headers == null)
            {
                return stream;
            }
            return CompressionHelper.CompressIfOverThreshold(stream, headers, _compressionThreshold);
        }
    }
}
