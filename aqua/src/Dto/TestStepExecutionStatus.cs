using System;

namespace aqua.Dto
{
    /// <summary>
    /// State of one executed step. Stored as its number.
    /// </summary>
    [Serializable]
    public enum TestStepExecutionStatus
    {
        NotRun = 0,
        Pending = 1,
        Running = 2,
        Passed = 3,
        Failed = 4,
        Blocked = 5,
        NotApplicable = 6,
        Aborted = 7,
        WontExecute = 8,
    }
}
