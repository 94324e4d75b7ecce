/*
 * Test case report options, adding whether steps, executions and test data are included.
 */
using System;
using aqua.Dto.Reports.Store;

namespace aqua.Dto.Reports
{
    [Serializable]
    public class TestCaseReportOptions : BaseObjectReportOptions
    {
        /// <summary>
        /// Read by the TestCaseReportItem constructor, which builds the numbered step list only
        /// when this is true.
        /// </summary>
        public virtual bool IncludeTestSteps { get; set; }
        public virtual bool IncludeExecutions { get; set; }
        public virtual bool IncludeTestData { get; set; }
    }
}
