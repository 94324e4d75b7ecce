using System.Runtime.Serialization;
using System;

namespace aqua.Dto.ProjectPermissions
{
    [Serializable]
    public class ProjectMaxNumberReachedException : Exception
    {
        public ProjectMaxNumberReachedException() { }

        public ProjectMaxNumberReachedException(string message) : base(message) { }

        public ProjectMaxNumberReachedException(string message, Exception innerException) : base(message, innerException) { }

        protected ProjectMaxNumberReachedException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    }
}
