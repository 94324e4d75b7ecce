using System;
using System.Collections.Generic;
using aqua.Dto.Reports.Store;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.TestData
{
    /// <summary>
    /// An execution in a report, with the defects related to it.
    /// </summary>
    [Serializable]
    public class ReportTestJobExecutionWithRelatedDefects
    {
        public virtual TestJobExecution TestJobExecution { get; set; }

        public virtual IList<ReportTJERelatedDefect> RelatedDefects { get; set; }
    }
}
