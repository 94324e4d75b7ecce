using System;
using System.Collections;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Messaging;
using aqua.Utils;

namespace aqua.Logger
{
    /// <summary>
    /// Log helpers for the server's remoting sink: a session is logged by a hash of its id (never the id itself),
    /// and a call by its parameters (binary parameters such as encrypted credentials only by their length).
    /// </summary>
    public static class SinkHelper
    {
        public const string SESSION_HEADER = "AquaSessionId";
        private const int MAX_PARAMETER_LENGTH = 100;

        /// <summary>
        /// Short hash of the request's session id; "no-session" without one.
        /// </summary>
        public static string GetSessionHash(ITransportHeaders _headers)
        {
            string sessionId = _headers?[SESSION_HEADER] as string;
            if (string.IsNullOrEmpty(sessionId))
                return "no-session";
            return HashUtil.GetCorrectMD5Hash(sessionId).Substring(0, 8);
        }

        /// <summary>
        /// The call's arguments as "a, b, ..." (each cut to 100 characters).
        /// </summary>
        public static string GetMethodParametersDump(IMessage _message)
        {
            var call = _message as IMethodMessage;
            if (call?.Args == null)
                return "";
            return string.Join(", ", call.Args.Select(Dump));
        }

        private static string Dump(object _arg)
        {
            if (_arg == null)
                return "null";
            if (_arg is byte[] bytes)
                return "byte[" + bytes.Length + "]";
            string text = _arg is ICollection collection && !(_arg is string)
                ? _arg.GetType().Name + "[" + collection.Count + "]"
                : Convert.ToString(_arg, System.Globalization.CultureInfo.InvariantCulture);
            return text.Length > MAX_PARAMETER_LENGTH ? text.Substring(0, MAX_PARAMETER_LENGTH) + "..." : text;
        }
    }
}
