using System;
using System.Runtime.Serialization;

namespace aqua.Exceptions
{
    /// <summary>
    /// The object has been deleted and cannot be used any more.
    /// </summary>
    [Serializable]
    public class ObjectDeletedException : Exception
    {
        public ObjectDeletedException(string message) : base(message)
        {
        }


        protected ObjectDeletedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
