/*
 * Adds options for test jobs and executions to the shared report options, and converts them into a
 * TestScenarioReportAllowedOptions.
 */
using aqua.Dto.Reports;

namespace aqua.Transfer
{
    public class TestScenarioReportAllowedOptionsTransfer : BaseObjectReportAllowedOptionsTransfer
    {
        public AllowedOption IncludeTestJobs { get; set; }
        public AllowedOption IncludeExecutions { get; set; }

        public TestScenarioReportAllowedOptions ToTestScenarioAllowedOptions()
        {
            // The scenario fields are set first and Populate fills only the base fields, so the
            // order of these two steps does not matter.
            var target = new TestScenarioReportAllowedOptions {IncludeTestJobs = IncludeTestJobs, IncludeExecutions = IncludeExecutions};
            Populate(target);

            return target;
        }
    }
}
