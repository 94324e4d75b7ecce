using System;
using System.Runtime.Serialization;

namespace aqua.Exceptions
{
    /// <summary>
    /// The object (or the value looked for) is not unique.
    /// </summary>
    [Serializable]
    public class ObjectNotUniqueException : Exception
    {
        public ObjectNotUniqueException(string message) : base(message)
        {
        }


        protected ObjectNotUniqueException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
