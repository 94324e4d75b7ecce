using System;
using System.Runtime.Serialization;

namespace aqua.Exceptions
{
    /// <summary>
    /// A super label cannot be assigned to another super label.
    /// </summary>
    [Serializable]
    public class NestedSuperlabelsException : Exception
    {
        public NestedSuperlabelsException() : base()
        {
        }


        protected NestedSuperlabelsException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
