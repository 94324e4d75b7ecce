/*
 * Copies the caller's session id into a transport header on each outgoing remoting request. The
 * provider wraps the sink that the next provider creates. The wrapper sets the header before
 * passing the message on, in both the synchronous and the asynchronous path. It passes responses
 * back unchanged.
 */
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using aqua.Dto.Security;
using aqua.Logger;

namespace aqua.Remoting
{
    /// <summary>
    /// Client channel sink provider (between formatter and transport) that sends the session kept in
    /// the call context ("aquaSessionData") in the transport header the server's sinks read
    /// (<see cref="SinkHelper.SESSION_HEADER"/>).
    /// </summary>
    public class SessionHeaderClientChannelSinkProvider : IClientChannelSinkProvider
    {
        public IClientChannelSinkProvider Next { get; set; }

        /// <summary>
        /// Next must be set before CreateSink runs; otherwise this throws a NullReferenceException.
        /// </summary>
        public IClientChannelSink CreateSink(IChannelSender channel, string url, object remoteChannelData)
            => new SessionHeaderClientChannelSink(Next.CreateSink(channel, url, remoteChannelData));

        private class SessionHeaderClientChannelSink : BaseChannelSinkWithProperties, IClientChannelSink
        {
            public SessionHeaderClientChannelSink(IClientChannelSink next)
            {
                NextChannelSink = next;
            }

            public IClientChannelSink NextChannelSink { get; }

            public void ProcessMessage(IMessage msg, ITransportHeaders requestHeaders, Stream requestStream, out ITransportHeaders responseHeaders, out Stream responseStream)
            {
                // The header must be set before the call goes on, because the transport sends the
                // headers with the request.
                SetSessionHeader(msg, requestHeaders);
                NextChannelSink.ProcessMessage(msg, requestHeaders, requestStream, out responseHeaders, out responseStream);
            }

            public void AsyncProcessRequest(IClientChannelSinkStack sinkStack, IMessage msg, ITransportHeaders headers, Stream stream)
            {
                SetSessionHeader(msg, headers);
                NextChannelSink.AsyncProcessRequest(sinkStack, msg, headers, stream);
            }

            /// <summary>
            /// Responses need no change, so they go straight to the next sink on the stack.
            /// </summary>
            public void AsyncProcessResponse(IClientResponseChannelSinkStack sinkStack, object state, ITransportHeaders headers, Stream stream)
                => sinkStack.AsyncProcessResponse(headers, stream);

            public Stream GetRequestStream(IMessage msg, ITransportHeaders headers) => NextChannelSink.GetRequestStream(msg, headers);

            private static void SetSessionHeader(IMessage msg, ITransportHeaders headers)
            {
                // Any step may be null: a message without call context or without session data
                // adds no header, and the request is sent as it is.
                string sessionId = ((msg as IMethodMessage)?.LogicalCallContext?.GetData("aquaSessionData") as LogicalCallContextData)?.SessionId;
                if (sessionId != null)
                    headers[SinkHelper.SESSION_HEADER] = sessionId;
            }
        }
    }
}
