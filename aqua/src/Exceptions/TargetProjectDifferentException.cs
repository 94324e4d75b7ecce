using System;
using System.Runtime.Serialization;

namespace aqua.Exceptions
{
    /// <summary>
    /// The target of the operation belongs to another project.
    /// </summary>
    [Serializable]
    public class TargetProjectDifferentException : Exception
    {
        public TargetProjectDifferentException() : base()
        {
        }


        protected TargetProjectDifferentException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
