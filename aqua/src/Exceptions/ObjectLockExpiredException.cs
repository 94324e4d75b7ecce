using System;
using System.Runtime.Serialization;

namespace aqua.Exceptions
{
    /// <summary>
    /// The lock the caller expected to hold is gone.
    /// </summary>
    [Serializable]
    public class ObjectLockExpiredException : Exception
    {
        public ObjectLockExpiredException(string message) : base(message)
        {
        }


        protected ObjectLockExpiredException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
