using System;
using System.Runtime.Serialization;

namespace aqua.Dto.Welcome
{
    /// <summary>
    /// A change would leave the system without an active administrator.
    /// </summary>
    [Serializable]
    public class SystemLockOutException : Exception
    {
        public SystemLockOutException() { }

        public SystemLockOutException(string message) : base(message) { }

        public SystemLockOutException(string message, Exception innerException) : base(message, innerException) { }

        protected SystemLockOutException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
