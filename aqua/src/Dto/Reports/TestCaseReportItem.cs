using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Export;
using aqua.Dto.TestCases;
using aqua.Dto.TestData;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// A test case in a report, with its steps (when requested) and executions (when requested).
    /// </summary>
    [Serializable]
    public class TestCaseReportItem : BaseObjectReportItem
    {
        public TestCaseReportItem()
        {
        }

        /// <summary>
        /// _executions is null when executions were not requested.
        /// </summary>
        public TestCaseReportItem(TestCase _testCase, ReportOptions _options, IList<ReportTestJobExecutionWithRelatedDefects> _executions)
        {
            TestCase = _testCase;
            Executions = _executions;
            if (_options?.TestCaseOptions != null && _options.TestCaseOptions.IncludeTestSteps && _testCase.TestSteps != null)
            {
                TestSteps = _testCase.TestSteps.Select((step, i) => new TestStepReportItem(step, i + 1)).ToList();
            }
        }

        public virtual TestCase TestCase { get; set; }

        /// <summary>
        /// The steps (nested test cases resolved); null when steps were not requested.
        /// </summary>
        public virtual List<TestStepReportItem> TestSteps { get; set; }

        /// <summary>
        /// The executions with their related defects; null when executions were not requested.
        /// </summary>
        public virtual IList<ReportTestJobExecutionWithRelatedDefects> Executions { get; set; }

        public override aquaBaseObject GetBaseObject()
        {
            return TestCase;
        }

        public virtual TestCaseRunStatus? ExecutionStatusValue
        {
            get { return TestCase.LastExecutionStatus; }
        }

        public virtual string LastExecutionStatus
        {
            get
            {
                var resolver = GetResolver();
                return resolver != null ? resolver.GetTestCaseExecutionStatusName(ExecutionStatusValue) : ExecutionStatusValue?.ToString();
            }
        }

        public virtual DateTime? LastExecutionDate
        {
            get { return TestCase.LastExecutionDate; }
        }

        public override void SetResolver(IReportItemResolver _resolver)
        {
            base.SetResolver(_resolver);
            TestSteps?.ForEach(s => s.SetResolver(_resolver));
        }

        public override IEnumerable<object> GetSubItems(ImportExportSpecialFieldType _type)
        {
            if (_type == ImportExportSpecialFieldType.TestStep && TestSteps != null)
                return TestSteps;
            return base.GetSubItems(_type);
        }
    }
}
