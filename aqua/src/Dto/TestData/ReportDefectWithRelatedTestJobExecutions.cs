using System;
using System.Collections.Generic;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.TestData
{
    /// <summary>
    /// A defect in a report, with the executions related to it.
    /// </summary>
    [Serializable]
    public class ReportDefectWithRelatedTestJobExecutions
    {
        public virtual Defect Defect { get; set; }

        public virtual IList<TestJobExecution> RelatedTestJobExecutions { get; set; }
    }
}
