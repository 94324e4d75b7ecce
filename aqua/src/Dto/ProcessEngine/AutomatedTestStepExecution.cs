using System;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.ProcessEngine
{
    [Serializable]
    public class AutomatedTestStepExecution : TestStepExecution
    {
        /// <summary>The block the step runs; null for a lazy step, which reads it from the test step when it runs.</summary>
        public virtual ProcessBuildingBlock BuildingBlock { get; set; }
        public virtual bool LazyExecution { get; set; }
        /// <summary>Name of the agent that reported the step's status last.</summary>
        public virtual string AgentsUsed { get; set; }

        /// <summary>A pending step with something to run.</summary>
        public virtual bool IsValidForExecution()
        {
            if (Status != TestStepExecutionStatus.Pending)
            {
                return false;
            }
            if (LazyExecution)
            {
                // Made lazy only for a filled block; the step may be an id-only proxy here (the run reloads it).
                return TestStep != null;
            }
            var simple = BuildingBlock as SimpleProcessBuildingBlock;
            return simple != null ? simple.IsFilled() : BuildingBlock != null;
        }
    }
}
