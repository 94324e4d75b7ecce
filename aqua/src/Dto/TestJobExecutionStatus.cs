using System;

namespace aqua.Dto
{
    /// <summary>
    /// State of one execution of a test job. Stored as its number. A run waiting to be started is
    /// NotRun, which the automated runs of a scenario call Pending.
    /// </summary>
    [Serializable]
    public enum TestJobExecutionStatus
    {
        NotRun = 0,
        Pending = NotRun,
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
