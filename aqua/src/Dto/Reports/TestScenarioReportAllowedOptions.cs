/*
 * Says whether a test scenario report may include test jobs and executions.
 */
using System;

namespace aqua.Dto.Reports
{
    [Serializable]
    public class TestScenarioReportAllowedOptions : BaseObjectReportAllowedOptions
    {
        public virtual AllowedOption IncludeTestJobs { get; set; }
        public virtual AllowedOption IncludeExecutions { get; set; }
    }
}
