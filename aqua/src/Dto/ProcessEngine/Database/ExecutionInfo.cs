using System;

namespace aqua.Dto.ProcessEngine.Database
{
    [Serializable]
    public class ExecutionInfo
    {
        /// <summary>Where an execution belongs, as sent to the agent.</summary>
        public virtual int ProjectId { get; set; }
        public virtual int TestCaseId { get; set; }
        public virtual int? TestScenarioId { get; set; }
        public virtual int TestExecutionId { get; set; }
        public virtual int? TestScenarioExecutionId { get; set; }
    }
}
