/*
 * Builds a LoggingContext for server-side log events from values kept in the remoting CallContext.
 * Ids are taken from the "aquaSessionData" slot when present, otherwise from three fallback slots
 * that SetFallbackData writes. For the fallback to apply, SetFallbackData must have run in the
 * same call context before GetLoggingContext reads it.
 */
using aqua.DataAccess.Databases;
using aqua.Dto.Security;
using aqua.Logging;
using aqua.Remoting;

namespace aqua.BusinessLogic.ServerSide.Logging
{
    /// <summary>
    ///     Server-side helper populating LoggingContext from CallContext.
    /// </summary>
    public class ServerSideLoggingContextHelper : ILoggingContextHelper
    {
        /// <summary>
        /// These keys are shared by the reads in GetLoggingContext and the writes in
        /// SetFallbackData, so both sides must use the same constants.
        /// </summary>
        private const string _customerIdContextName = "ServerSideLoggingEventEnricherCustomerId";
        private const string _sessionIdContextName = "ServerSideLoggingEventEnricherSessionId";
        private const string _userIdContextName = "ServerSideLoggingEventEnricherUserId";

        public LoggingContext GetLoggingContext()
        {
            // A missing slot yields null, which the null-conditional accesses below pass on to the
            // fallback slots.
            var aquaContextData = (LogicalCallContextData)System.Runtime.Remoting.Messaging.CallContext.GetData("aquaSessionData");
            var loggingContext = new LoggingContext();

            int? customerId = CustomerDatabaseManager.CustomerIdInCallContextNoCheck;
            // The customer id comes from the first non-null source: CustomerDatabaseManager, then
            // the session data, then the fallback slot. If all three are null, CustomerId stays
            // null.
            loggingContext.CustomerId = customerId ?? aquaContextData?.CustomerId ?? (int?)System.Runtime.Remoting.Messaging.CallContext.GetData(_customerIdContextName);

            loggingContext.SessionId = aquaContextData?.SessionId ?? (string)System.Runtime.Remoting.Messaging.CallContext.GetData(_sessionIdContextName);

            loggingContext.TraceId = CallContextDataHelper.EndToEndGuidInCallContext;

            loggingContext.UserId = aquaContextData?.UserId ?? (int?)System.Runtime.Remoting.Messaging.CallContext.GetData(_userIdContextName);

            return loggingContext;
        }

        /// <summary>
        ///     Set customer, session and user id fallback values to be used if
        ///     no CallContext is available (e.g. Task thread).
        /// </summary>
        public static void SetFallbackData(int? customerId, string sessionId, int? userId)
        {
            // A null argument is stored as null, so that id falls through to null unless session
            // data supplies it.
            System.Runtime.Remoting.Messaging.CallContext.SetData(_customerIdContextName, customerId);
            System.Runtime.Remoting.Messaging.CallContext.SetData(_sessionIdContextName, sessionId);
            System.Runtime.Remoting.Messaging.CallContext.SetData(_userIdContextName, userId);
        }
    }
}
