/*
 * Wraps the next server channel sink in a .NET Remoting pipeline. Each incoming call is first
 * checked for a valid session, unless its method name is on the session-free list. It is then
 * logged, optionally recorded in request statistics, and passed to the next sink. When the next
 * sink returns, any SignalR cache-change events gathered in the call context are serialized to
 * JSON into a response header and then cleared. The elapsed time is logged and recorded. Only the
 * synchronous ProcessMessage path does any work; the asynchronous response hooks do nothing or
 * refuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Messaging;
using System.Security.Cryptography.X509Certificates;
using aqua.BusinessLogic.ServerSide;
using aqua.Dto;
using aqua.Utils;
using log4net;
using aqua.Exceptions;
using aqua.Logger;
using aqua.DataAccess.SignalR;
using Newtonsoft.Json;
using aqua.Remoting;

namespace aqua.BusinessLogic.Channel
{
    internal class AquaDecoratorServerSink : IServerChannelSink
    {
        private static ILog _Log = LogManager.GetLogger(typeof(AquaDecoratorServerSink));
        /// <summary>
        /// Method names a caller may invoke without an AquaSessionId header. Matching is exact and
        /// case-sensitive, and a null method name never matches, so such a call needs a session.
        /// </summary>
        private static String[] _MethodsAllowedWithoutSession = new String[] { "Login", "LoginSAML", "ReLogin", "ReLoginSAML", "GetServerDescriptor", "CheckVersion", "CheckWebNGVersion", "GetServerVersion", "SingleSignOn", "IsSingleSignOnSupported", "HasMultiTenants", "ResetPasswordByUser", "ReportError", "Reinitialize", "LoginAsAgent", "SendKeepAlive", "GetCustomers", "LoginAsTrustedClient", "MountNewCustomer", "ApplyNewCustomerLicense" };
        /// <summary>
        /// Method names whose begin and end Debug lines are suppressed. An end line is still
        /// written for them when the call takes more than 1000 ms.
        /// </summary>
        private static String[] _MethodsNotIntendedForLogging = new String[] { "LoginAsAgent", "GetAndDeleteMessagForAgent", "EnqueueMessageToServerNoResponse", "GetServerVersion", "ClearPendingExecutionRequests", "SendKeepAlive", "Poll" };

        /// <summary>
        /// Built in the constructor from the statistics settings. Its Enabled flag decides whether
        /// begin and end entries are recorded for each call.
        /// </summary>
        private RequestStatistics _RequestStatistics = null;

        public AquaDecoratorServerSink(IChannelReceiver receiver, IServerChannelSink nextSink, bool statisticsEnabled, long windowSize, long overallLimit, long requestLimit, bool logAll)
        {
            this.NextChannelSink = nextSink;
            this._RequestStatistics = new RequestStatistics(null, statisticsEnabled, windowSize, overallLimit, requestLimit, logAll);
        }


        public IDictionary Properties { get; private set; }

        /// <summary>
        /// The session check runs first and throws PermissionException before anything is logged or
        /// forwarded, so a call without a valid session never reaches the next sink.
        /// </summary>
        public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
        {
            // Stays "no-customer" for session-free methods, because only the session branch
            // replaces it with the session's customer ID.
            String customerId = "no-customer";

            Boolean methodToBeLogged = MethodToBeLogged(requestMsg.Properties["__MethodName"] as String);

            if (!MethodAllowedWithoutSession(requestMsg.Properties["__MethodName"] as String)) {
                try {
                    // A missing header and an ID with no known session are treated the same way;
                    // the exception is logged at Info and rethrown to the caller.
                    if ((requestHeaders["AquaSessionId"] == null) || 
                        (SecurityManager.GetSessionById(requestHeaders["AquaSessionId"] as String) == null)) {
                        throw new PermissionException(PermissionExceptionType.InvalidSession);
                    }

                    customerId = SecurityManager.GetSessionById(requestHeaders["AquaSessionId"] as String).CustomerId.ToString();

                } catch (PermissionException) {
                    _Log.Info("Got request without valid session which should have one");
                    throw;
                }
            }

            string sessionHash = SinkHelper.GetSessionHash(requestHeaders);

            long startTime = DateTime.Now.Ticks;

            // A new GUID for each call, used only to pair its "going to be processed" and "has
            // been processed" log lines.
            var guid = Guid.NewGuid().ToString();
            String parametersDump = SinkHelper.GetMethodParametersDump(requestMsg);
            String clientIdentity = requestHeaders["RemotingClientIdentity"] as String;
            String clientType = requestHeaders["RemotingClientType"] as String;
            
            // stored to tie subsequent server calls back to them
            CallContextDataHelper.RemotingClientIdentity = clientIdentity;

            String statsOperationName = null;
            // The same operation name, built from the method name and the parameter dump, is
            // passed to both LogRequestBegin and LogRequestEnd so the two entries describe one
            // operation.
            if (this._RequestStatistics.Enabled) {

                statsOperationName = $"{requestMsg.Properties["__MethodName"] as String}({parametersDump})";
                this._RequestStatistics.LogRequestBegin(sessionHash, CallContextDataHelper.EndToEndGuidInCallContext, statsOperationName);
            }

            if (methodToBeLogged) {

                _Log.DebugFormat("message [{0}] is going to be processed. CustomerId: [{1}] Session-hash: [{2}] Guid: [{3}] " +
                                 "RemotingClientType: [{4}] RemotingClientIdentity: [{5}] Parameter values: [{6}]",
                                 requestMsg.Properties["__MethodName"], customerId, sessionHash, guid,
                                 clientType ?? "none", clientIdentity ?? "none", parametersDump);
            }

            var result = this.NextChannelSink.ProcessMessage(sinkStack,
                requestMsg,
                requestHeaders,
                requestStream,
                out responseMsg,
                out responseHeaders,
                out responseStream);

            // Events raised while the next sink handled the call are sent back in a JSON header.
            // Response headers are created if the next sink left them null.
            var signalREvents = SignalRCachedContentChangedManager.GetInstanceInCallContext().GetAllSignalREvents();
            if (signalREvents != null)
            {
                if (responseHeaders == null)
                {
                    responseHeaders = new TransportHeaders();
                }
                responseHeaders["CachedContentChangedSignalREvents"] = JsonConvert.SerializeObject(signalREvents);
            }
            // Cleared after each forwarded call, whether or not any events were found.
            SignalRCachedContentChangedManager.GetInstanceInCallContext().ClearEvents();

            // A tick is 100 ns, so TicksPerMillisecond is 10,000. For example, 15,000,000 elapsed
            // ticks give 1500 ms, which is over 1000 and is logged even for a method on the
            // no-logging list.
            long duration = (DateTime.Now.Ticks - startTime) / TimeSpan.TicksPerMillisecond;

            if (methodToBeLogged || duration > 1000) {

                _Log.DebugFormat("message [{0}] has been processed." +
                                 " CustomerId: [{1}] Session-hash: [{2}]. Guid: [{3}]" +
                                 "RemotingClientType: [{4}] RemotingClientIdentity: [{5}] " +
                                 "Time: [{6}] ms ",
                                 responseMsg.Properties["__MethodName"], customerId, sessionHash, guid,
                                 clientType ?? "none", clientIdentity ?? "none", duration);
            }
            if (this._RequestStatistics.Enabled) {
                this._RequestStatistics.LogRequestEnd(sessionHash, CallContextDataHelper.EndToEndGuidInCallContext, statsOperationName, duration);
            }

            return result;
        }

        /// <summary>
        /// Left empty; this sink handles only synchronous processing through ProcessMessage.
        /// </summary>
        public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack,
            object state,
            IMessage msg,
            ITransportHeaders headers,
            Stream stream)
        {
        }

        /// <summary>
        /// Always throws NotSupportedException; this sink provides no response stream.
        /// </summary>
        public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack,
            object state,
            IMessage msg,
            ITransportHeaders headers)
        {
            throw new NotSupportedException();
        }

        public IServerChannelSink NextChannelSink { get; private set; }

        private Boolean MethodAllowedWithoutSession(String _methodName)
        {
            return _MethodsAllowedWithoutSession.Contains(_methodName);
        }

        private Boolean MethodToBeLogged(String _methodName)
        {
            return !_MethodsNotIntendedForLogging.Contains(_methodName);
        }

    }
}
