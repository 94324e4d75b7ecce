using System;
using System.Runtime.Serialization;

namespace aqua.Exceptions
{
    /// <summary>
    /// The folder is locked (e.g. by a long running task).
    /// </summary>
    [Serializable]
    public class FolderLockedException : Exception
    {
        public FolderLockedException(string message) : base(message)
        {
        }


        protected FolderLockedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
