// Small stand-in for the RemotingCompression library (.NET Remoting channel sinks that compress the
// message stream), written from this project's callers.
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;

namespace RemotingCompression
{
    /// <summary>
    /// Client channel sink: compresses request streams above the threshold (marked by the
    /// "X-Compress" transport header), announces that compressed responses are understood, and
    /// decompresses responses that the server marked.
    /// </summary>
    public class CompressionClientChannelSink : BaseChannelSinkWithProperties, IClientChannelSink
    {
        private readonly IClientChannelSink _next;
        private readonly int _compressionThreshold;

        public CompressionClientChannelSink(IClientChannelSink next, int compressionThreshold)
        {
            _next = next;
            _compressionThreshold = compressionThreshold;
        }

        public IClientChannelSink NextChannelSink
        {
            get { return _next; }
        }

        public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream,
            out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            requestStream = PrepareRequest(requestHeaders, requestStream);
            _next.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out responseStream);
            responseStream = ReadResponse(responseStream, responseHeaders);
        }

        public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
        {
            stream = PrepareRequest(headers, stream);
            sinkStack.Push(this, null);
            _next.AsyncProcessRequest(sinkStack, msg, headers, stream);
        }

        public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
        {
            stream = ReadResponse(stream, headers);
            sinkStack.AsyncProcessResponse(headers, stream);
        }

        /// <summary>
        /// The request is compressed as a whole, so the formatter writes into a stream of its own.
        /// </summary>
        public Stream GetRequestStream(IMessage msg, ITransportHeaders headers)
        {
            return null;
        }

        /// <summary>
        /// Decompresses a marked response, copies any other; either way the transport's stream is
        /// closed, which frees the HTTP connection (the formatter never closes it).
        /// </summary>
        private static Stream ReadResponse(Stream stream, ITransportHeaders headers)
        {
            Stream plain = CompressionHelper.DecompressIfMarked(stream, headers);
            if (stream == null || plain != stream)
            {
                return plain;
            }
            using (stream)
            {
                return CompressionHelper.Buffer(stream);
            }
        }

        private Stream PrepareRequest(ITransportHeaders headers, Stream stream)
        {
            headers[CompressionHelper.AcceptCompressionHeader] = CompressionHelper.GZip;
            return CompressionHelper.CompressIfOverThreshold(stream, headers, _compressionThreshold);
        }
    }
}
