/*
 * Signals a rejected trusted client key by message alone. The protected constructor restores it
 * from serialized data.
 */
using System;
using System.Runtime.Serialization;

namespace aqua.Exceptions
{
    /// <summary>
    /// The trusted client key is invalid.
    /// </summary>
    [Serializable]
    public class InvalidTrustedKeyException : Exception
    {
        public InvalidTrustedKeyException(string message) : base(message)
        {
        }


        protected InvalidTrustedKeyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
