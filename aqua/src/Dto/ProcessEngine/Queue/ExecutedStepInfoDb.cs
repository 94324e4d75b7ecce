/*
 * Ids and status of an executed step. It has the same fields as ExecutedStepInfo, without
 * ProjectId and the view permission results.
 */
using System;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.ProcessEngine.Queue
{
    [Serializable]
    public class ExecutedStepInfoDb
    {
        public virtual int TestCaseId { get; set; }
        public virtual int TestScenarioId { get; set; }
        public virtual int TestJobExecutionId { get; set; }
        public virtual int TestStepExecutionId { get; set; }
        public virtual TestStepExecutionStatus TestStepExecutionStatus { get; set; }
    }
}
