using System;
using System.Collections.Generic;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// One test job of a test scenario in a report. <see cref="ValueSet"/> is filled by the server with the name
    /// of the job's test data value set.
    /// </summary>
    [Serializable]
    public class TestJobReportItem
    {
        [NonSerialized]
        private IReportItemResolver _Resolver;

        public TestJobReportItem()
        {
        }

        public TestJobReportItem(TestJob _testJob)
        {
            TestJob = _testJob;
            Index = _testJob.IndexInTestScenario;
            // the designer shows the test case as a sub band, so it is handed out as a list of one
            TestCase = _testJob.TestCase != null ? new List<TestCase> { _testJob.TestCase } : new List<TestCase>();
        }

        public virtual void SetResolver(IReportItemResolver _resolver)
        {
            _Resolver = _resolver;
        }

        public virtual TestJob TestJob { get; set; }

        /// <summary>
        /// Position of the job in the scenario.
        /// </summary>
        public virtual int Index { get; set; }

        /// <summary>
        /// The test case of the job (none or one).
        /// </summary>
        public virtual IList<TestCase> TestCase { get; set; }

        /// <summary>
        /// Name of the test data value set the job runs with; null without one.
        /// </summary>
        public virtual string ValueSet { get; set; }

        public virtual int TestCaseId
        {
            get { return TestJob.TestCaseId; }
        }

        public virtual string TestCaseFormattedId
        {
            get { return aquaThinBaseObject.FormatId(TestJob.TestCaseId, ObjectType.TestCase); }
        }

        public virtual string TestCaseName
        {
            get { return TestCase.Count > 0 ? TestCase[0].Name : null; }
        }

        public virtual string Tester
        {
            get
            {
                if (TestJob.Tester == null) return null;
                return _Resolver != null ? _Resolver.GetUserName(TestJob.Tester) : TestJob.Tester.FullName;
            }
        }

        public virtual string TestedVersion
        {
            get { return TestJob.TestedVersion; }
        }

        public virtual string LastExecutionStatus
        {
            get
            {
                return _Resolver != null ? _Resolver.GetTestCaseExecutionStatusName(TestJob.TSLastExecutionStatus) : TestJob.TSLastExecutionStatus.ToString();
            }
        }

        public virtual DateTime? LastExecutionDate
        {
            get { return TestJob.TSLastExecutionDate; }
        }
    }
}
