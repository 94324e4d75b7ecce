/*
 * Exception for a failure while finalizing an automated test job execution. The constructors
 * follow the standard exception pattern, and the protected one rebuilds the exception from
 * SerializationInfo when it is deserialized.
 */
using System.Runtime.Serialization;
using System;

namespace aqua.Dto.ProcessEngine.LoadTest
{
    [Serializable]
    public class FinalizeAutomatedTestJobExecutionException : Exception
    {
        public FinalizeAutomatedTestJobExecutionException() { }

        public FinalizeAutomatedTestJobExecutionException(string message) : base(message) { }

        public FinalizeAutomatedTestJobExecutionException(string message, Exception innerException) : base(message, innerException) { }

        protected FinalizeAutomatedTestJobExecutionException(SerializationInfo info, StreamingContext context) : base(info, context) { }

    }
}
