using System;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// Status of a test job execution as the execution lists count it.
    /// </summary>
    [Serializable]
    public enum TestRunStatus
    {
        NotRun,
        Incomplete,
        Failed,
        Pass,
        Blocked,
        Queued,
        InProgress,
        Aborted,
        Waiting,
        NotApplicable,
    }
}
