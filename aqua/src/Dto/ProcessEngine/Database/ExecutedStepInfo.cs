/*
 * Describes a step an agent executed: the ids of its test case, scenario, job execution and step
 * execution, its status, and the permission results for viewing each. Only CanViewTestScenario is
 * nullable, so it can stay unset while the other two checks always hold a value.
 */
using System;
using aqua.Dto.RightsManagement;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.ProcessEngine.DataBase
{
    [Serializable]
    public class ExecutedStepInfo
    {
        /// <summary>A step an agent executed, with what the user may see of it.</summary>
        public virtual int ProjectId { get; set; }
        public virtual int TestCaseId { get; set; }
        public virtual int TestScenarioId { get; set; }
        public virtual int TestJobExecutionId { get; set; }
        public virtual int TestStepExecutionId { get; set; }
        public virtual TestStepExecutionStatus TestStepExecutionStatus { get; set; }
        public virtual PermissionCheckResult CanViewTestCase { get; set; }
        public virtual PermissionCheckResult? CanViewTestScenario { get; set; }
        public virtual PermissionCheckResult CanViewTestJobExecution { get; set; }
    }
}
