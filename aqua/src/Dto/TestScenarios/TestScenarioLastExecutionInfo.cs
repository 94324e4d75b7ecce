using System;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// Date and status of the last run of a test scenario.
    /// </summary>
    [Serializable]
    public class TestScenarioLastExecutionInfo
    {
        public virtual DateTime? LastExecutionDate { get; set; }

        public virtual TestCaseRunStatus LastExecutionStatus { get; set; }
    }
}
