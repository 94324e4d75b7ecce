/*
 * Signals a missing project folder. The protected constructor rebuilds it from serialized data,
 * which carries only the base exception's fields.
 */
using System;
using System.Runtime.Serialization;

namespace aqua.Exceptions
{
    /// <summary>
    /// The project folder does not exist.
    /// </summary>
    [Serializable]
    public class FolderNotFoundException : Exception
    {
        public FolderNotFoundException() : base()
        {
        }

        public FolderNotFoundException(string message) : base(message)
        {
        }


        protected FolderNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
