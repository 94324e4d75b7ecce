/*
 * Adds options for test steps, executions and test data to the shared report options, and converts
 * them into a TestCaseReportAllowedOptions.
 */
using aqua.Dto.Reports;

namespace aqua.Transfer
{
    public class TestCaseReportAllowedOptionsTransfer : BaseObjectReportAllowedOptionsTransfer
    {
        public AllowedOption IncludeTestSteps { get; set; }
        public AllowedOption IncludeExecutions { get; set; }
        public AllowedOption IncludeTestData { get; set; }

        public TestCaseReportAllowedOptions ToTestCaseAllowedOptions()
        {
            // The three test case options are set in the initializer and Populate then adds the
            // shared ones; Populate does not touch these three.
            var target = new TestCaseReportAllowedOptions(){IncludeTestSteps = IncludeTestSteps, IncludeExecutions = IncludeExecutions, IncludeTestData = IncludeTestData};
            Populate(target);

            return target;
        }
    }
}
