using System;
using System.Runtime.Serialization;

namespace aqua.Exceptions
{
    /// <summary>
    /// The object was saved by someone else since the caller loaded it.
    /// </summary>
    [Serializable]
    public class ObjectModifiedInBetweenException : Exception
    {
        public ObjectModifiedInBetweenException(string message) : base(message)
        {
        }


        protected ObjectModifiedInBetweenException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
