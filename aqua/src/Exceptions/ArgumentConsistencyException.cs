using System;
using System.Runtime.Serialization;

namespace aqua.Exceptions
{
    /// <summary>
    /// An argument is missing or does not fit the others; names the argument.
    /// </summary>
    [Serializable]
    public class ArgumentConsistencyException : ArgumentException
    {
        public ArgumentConsistencyException(string message, string paramName) : base(message, paramName)
        {
        }

        protected ArgumentConsistencyException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
