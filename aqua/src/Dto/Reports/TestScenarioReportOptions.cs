/*
 * Chosen test scenario report options; IncludeTestJobs makes TestScenarioReportItem build its job
 * list.
 */
using System;
using aqua.Dto.Reports.Store;

namespace aqua.Dto.Reports
{
    [Serializable]
    public class TestScenarioReportOptions : BaseObjectReportOptions
    {
        public virtual bool IncludeTestJobs { get; set; }
        public virtual bool IncludeExecutions { get; set; }
    }
}
