using System;

namespace aqua.Dto
{
    /// <summary>
    /// State of the execution of a process element (an automated part of a step) on an agent.
    /// </summary>
    [Serializable]
    public enum ProcessElementExecutionStatus
    {
        Pending = 0,
        EXECUTING = 1,
        FINISHED = 2,
        Success = 3,
        Failed = 4,
        Error = 5,
        TimedOut = 6,
        ABORTED = 7,
        /// <summary>The client reported the element as finished.</summary>
        FinishedFromClient = 8,

        Executing = EXECUTING,
        Busy = EXECUTING,
    }
}
