/*
 * Carries the reason a long running task could not start, and keeps it through serialization:
 * GetObjectData writes FailureType under its property name, and the serialization constructor
 * reads it back under the same name.
 */
using System;
using System.Runtime.Serialization;

namespace aqua.LongRunningTask
{
    /// <summary>
    /// A long running task could not be started.
    /// </summary>
    [Serializable]
    public class LongRunningTaskStartFailureException : Exception
    {
        public LongRunningTaskStartFailureType FailureType { get; private set; }

        public LongRunningTaskStartFailureException(LongRunningTaskStartFailureType _failureType)
            : base("The long running task cannot be started: " + _failureType)
        {
            FailureType = _failureType;
        }

        protected LongRunningTaskStartFailureException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one GetObjectData writes, or the value is not found on
            // deserialization.
            FailureType = (LongRunningTaskStartFailureType)info.GetValue(nameof(FailureType), typeof(LongRunningTaskStartFailureType));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(FailureType), FailureType);
        }
    }
}
