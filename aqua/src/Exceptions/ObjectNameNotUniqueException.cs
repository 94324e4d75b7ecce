using System;
using System.Runtime.Serialization;

namespace aqua.Exceptions
{
    /// <summary>
    /// Another object of the same kind already has this name.
    /// </summary>
    [Serializable]
    public class ObjectNameNotUniqueException : Exception
    {
        public ObjectNameNotUniqueException() : base()
        {
        }

        public ObjectNameNotUniqueException(string message) : base(message)
        {
        }


        protected ObjectNameNotUniqueException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
