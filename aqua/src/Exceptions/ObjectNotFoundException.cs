/*
 * Signals that a looked-up object is missing, and can be serialized along with its message.
 */
using System;
using System.Runtime.Serialization;

namespace aqua.Exceptions
{
    /// <summary>
    /// The requested object does not exist (any more).
    /// </summary>
    [Serializable]
    public class ObjectNotFoundException : Exception
    {
        /// <summary>
        /// Without a message, the base Exception supplies its default text.
        /// </summary>
        public ObjectNotFoundException() : base()
        {
        }

        public ObjectNotFoundException(string message) : base(message)
        {
        }


        /// <summary>
        /// Rebuilds the exception on deserialization; the class has no fields of its own, so the
        /// base restores everything.
        /// </summary>
        protected ObjectNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
