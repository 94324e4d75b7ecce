using System;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// The last-run columns of a test job (its test case's last run within the scenario).
    /// </summary>
    [Serializable]
    public class TestJobLastExecutionInfo
    {
        public virtual int TestJobId { get; set; }

        public virtual DateTime? TSLastExecutionDate { get; set; }

        public virtual TestCaseRunStatus TSLastExecutionStatus { get; set; }

        public virtual bool TSLastExecutionHasAttachment { get; set; }

        public virtual bool TSLastExecutionIsFinalized { get; set; }

        public virtual int TSLastExecutionId { get; set; }

        public virtual string TSExecutionHistory { get; set; }
    }
}
