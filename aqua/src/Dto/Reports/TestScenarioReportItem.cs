using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Export;
using aqua.Dto.TestData;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// A test scenario in a report, with its test jobs (when requested) and executions (when requested).
    /// </summary>
    [Serializable]
    public class TestScenarioReportItem : BaseObjectReportItem
    {
        public TestScenarioReportItem()
        {
        }

        /// <summary>
        /// _executions is null when executions were not requested.
        /// </summary>
        public TestScenarioReportItem(TestScenario _testScenario, ReportOptions _options, IList<ReportTestJobExecutionWithRelatedDefects> _executions)
        {
            TestScenario = _testScenario;
            Executions = _executions;
            if (_options?.TestScenarioOptions != null && _options.TestScenarioOptions.IncludeTestJobs && _testScenario.TestJobs != null)
            {
                TestJobs = _testScenario.TestJobs.Select(job => new TestJobReportItem(job)).ToList();
            }
        }

        public virtual TestScenario TestScenario { get; set; }

        /// <summary>
        /// The test jobs; null when test jobs were not requested.
        /// </summary>
        public virtual List<TestJobReportItem> TestJobs { get; set; }

        /// <summary>
        /// The job executions with their related defects; null when executions were not requested.
        /// </summary>
        public virtual IList<ReportTestJobExecutionWithRelatedDefects> Executions { get; set; }

        public override aquaBaseObject GetBaseObject()
        {
            return TestScenario;
        }

        /// <summary>
        /// Summed up from the last run of the jobs when the jobs are loaded, otherwise from the scenario's last
        /// run status; null for a scenario without jobs.
        /// </summary>
        public virtual TestScenarioRunStatus? ExecutionStatusValue
        {
            get
            {
                if (TestJobs != null)
                    return TestScenarioRunStatusHelper.Compute(TestJobs.Select(j => j.TestJob.TSLastExecutionStatus));
                return TestScenarioRunStatusHelper.Compute(new[] { TestScenario.LastExecutionStatus });
            }
        }

        public virtual string LastExecutionStatus
        {
            get
            {
                var resolver = GetResolver();
                return resolver != null ? resolver.GetTestScenarioExecutionStatusName(ExecutionStatusValue) : ExecutionStatusValue?.ToString();
            }
        }

        public virtual DateTime? LastExecutionDate
        {
            get { return TestScenario.LastExecutionDate; }
        }

        public override void SetResolver(IReportItemResolver _resolver)
        {
            base.SetResolver(_resolver);
            TestJobs?.ForEach(j => j.SetResolver(_resolver));
        }

        public override IEnumerable<object> GetSubItems(ImportExportSpecialFieldType _type)
        {
            if (_type == ImportExportSpecialFieldType.TestJob && TestJobs != null)
                return TestJobs;
            return base.GetSubItems(_type);
        }
    }
}
