/*
 * Extends the shared allowed report options with three test-case-only choices: test steps,
 * executions and test data.
 */
using System;

namespace aqua.Dto.Reports
{
    [Serializable]
    public class TestCaseReportAllowedOptions : BaseObjectReportAllowedOptions
    {
        public virtual AllowedOption IncludeTestSteps { get; set; }
        public virtual AllowedOption IncludeExecutions { get; set; }
        public virtual AllowedOption IncludeTestData { get; set; }
    }
}
