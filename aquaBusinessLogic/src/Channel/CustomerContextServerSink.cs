using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects.Security;
using aqua.DataAccess.Databases;
using log4net;

namespace aqua.BusinessLogic.Channel
{
	/// <summary>
	/// Runs each remoting call in the database of the customer whose session made it: the customer
	/// of the session in the "AquaSessionId" header is put into the call context before the call
	/// and taken out afterwards. Calls without a known session run without a customer context.
	/// </summary>
	internal class CustomerContextServerSink : IServerChannelSink
	{
		private static readonly ILog _Log = LogManager.GetLogger(typeof(CustomerContextServerSink));

		private readonly IServerChannelSink _Next;

		public CustomerContextServerSink(IServerChannelSink next)
		{
			_Next = next;
		}

		public IServerChannelSink NextChannelSink => _Next;

		public IDictionary Properties => null;

		public ServerProcessing ProcessMessage(IServerChannelSinkStack sinkStack, IMessage requestMsg, ITransportHeaders requestHeaders, Stream requestStream, out IMessage responseMsg, out ITransportHeaders responseHeaders, out Stream responseStream)
		{
			int? previousCustomerId = CustomerDatabaseManager.CustomerIdInCallContextNoCheck;
			string sessionId = requestHeaders != null ? requestHeaders["AquaSessionId"] as string : null;
			SessionInfo session = string.IsNullOrEmpty(sessionId) ? null : SecurityManager.GetSessionById(sessionId);
			if (session != null)
			{
				CustomerDatabaseManager.CustomerIdInCallContextNoCheck = session.CustomerId;
			}
			try
			{
				return _Next.ProcessMessage(sinkStack, requestMsg, requestHeaders, requestStream, out responseMsg, out responseHeaders, out responseStream);
			}
			finally
			{
				if (session != null)
				{
					CustomerDatabaseManager.CustomerIdInCallContextNoCheck = previousCustomerId;
				}
			}
		}

		public void AsyncProcessResponse(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers, Stream stream)
		{
			_Next.AsyncProcessResponse(sinkStack, state, msg, headers, stream);
		}

		public Stream GetResponseStream(IServerResponseChannelSinkStack sinkStack, object state, IMessage msg, ITransportHeaders headers)
		{
			return _Next.GetResponseStream(sinkStack, state, msg, headers);
		}
	}
}
