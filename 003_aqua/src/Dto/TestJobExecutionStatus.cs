using System;

namespace aqua.Dto
{
    /// <summary>
    /// State of one execution of a test job. Stored as its number.
    /// </summary>
    [Serializable]
    public enum TestJobExecutionStatus
    {
        NotRun = 0,
        Pending = 1,
        Running = 2,
        RunPaused = 3,
        MustBeCanceled = 4,
        Canceled = 5,
        Passed = 6,
        Failed = 7,
        Error = 8,
        Disregarded = 9,
        EscalateToProblemFlow = 10,
        Success = Passed,
    }
}
