using System;

namespace aqua.Dto
{
    /// <summary>
    /// Result of the last run of a test case or test job, as shown in the lists. Stored as its number.
    /// </summary>
    [Serializable]
    public enum TestCaseRunStatus
    {
        NOT_RUN = 0,
        NOT_COMPLETED = 1,
        PASSED = 2,
        FAILED = 3,
        BLOCKED = 4,
        NOT_APPLICABLE = 5,
        NotRun = NOT_RUN,
    }
}
