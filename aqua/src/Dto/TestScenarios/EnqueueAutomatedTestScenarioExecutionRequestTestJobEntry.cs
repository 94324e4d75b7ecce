using System;
using System.Collections.Generic;
using aqua.Dto.Label;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// One test job of an automated scenario run to be queued.
    /// </summary>
    [Serializable]
    public class EnqueueAutomatedTestScenarioExecutionRequestTestJobEntry
    {
        public virtual int TestJobId { get; set; }

        public virtual int TestCaseId { get; set; }

        public virtual string TestedVersion { get; set; }

        public virtual string AgentName { get; set; }

        /// <summary>
        /// Labels to attach to the execution; null for none.
        /// </summary>
        public virtual IList<LabelInfo> Labels { get; set; }
    }
}
