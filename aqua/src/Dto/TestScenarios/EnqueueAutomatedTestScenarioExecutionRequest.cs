using System;
using System.Collections.Generic;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// A request to queue the automated run of the jobs of a test scenario.
    /// </summary>
    [Serializable]
    public class EnqueueAutomatedTestScenarioExecutionRequest
    {
        public virtual IList<EnqueueAutomatedTestScenarioExecutionRequestTestJobEntry> TestJobToExecute { get; set; }

        public virtual bool SequentialExecution { get; set; }

        public virtual int TestScenarioExecutionId { get; set; }

        public virtual int TestScenarioId { get; set; }
    }
}
