using System;
using System.Runtime.Remoting.Messaging;

namespace aqua.Remoting
{
    /// <summary>
    /// Values that travel with the current (remoting) call in the logical call context.
    /// </summary>
    public static class CallContextDataHelper
    {
        private const string END_TO_END_GUID_SLOT = "aquaEndToEndGuid";
        private const string REMOTING_CLIENT_IDENTITY_SLOT = "aquaRemotingClientIdentity";

        /// <summary>
        /// The id that ties together all log entries and statistics of one request. Created on first read
        /// and kept for the rest of the call (including the threads it flows to).
        /// </summary>
        public static string EndToEndGuidInCallContext
        {
            get
            {
                string guid = CallContext.LogicalGetData(END_TO_END_GUID_SLOT) as string;
                if (guid == null)
                {
                    guid = Guid.NewGuid().ToString();
                    CallContext.LogicalSetData(END_TO_END_GUID_SLOT, guid);
                }
                return guid;
            }
            set { CallContext.LogicalSetData(END_TO_END_GUID_SLOT, value); }
        }

        /// <summary>
        /// The identity the remoting client sent with its request (header "RemotingClientIdentity").
        /// </summary>
        public static string RemotingClientIdentity
        {
            get { return CallContext.LogicalGetData(REMOTING_CLIENT_IDENTITY_SLOT) as string; }
            set { CallContext.LogicalSetData(REMOTING_CLIENT_IDENTITY_SLOT, value); }
        }
    }
}
