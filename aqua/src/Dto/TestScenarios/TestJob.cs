using System;
using System.Collections.Generic;
using aqua.Dto.Label;
using aqua.Dto.TestCases;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// A test case within a test scenario, with how to run it and the summary of its last run.
    /// </summary>
    [Serializable]
    public class TestJob : aquaElement
    {
        public TestJob()
        {
        }

        /// <summary>
        /// A new job that runs the given test case.
        /// </summary>
        public TestJob(TestCase _testCase)
        {
            TestCase = _testCase;
            TestCaseId = _testCase.Id;
        }

        #region Properties

        public virtual int Id { get; set; }

        public virtual TestScenario TestScenario { get; set; }

        public virtual TestCase TestCase { get; set; }

        public virtual int TestCaseId { get; set; }

        /// <summary>
        /// The columns of the test case when the job is read without it.
        /// </summary>
        public virtual TestCaseStub TestCaseStub { get; set; }

        public virtual int IndexInTestScenario { get; set; }

        public virtual User Tester { get; set; }

        public virtual string TestedVersion { get; set; }

        /// <summary>
        /// Preferred agent for automated runs; empty for the scenario's agent.
        /// </summary>
        public virtual string AgentToUse { get; set; }

        /// <summary>
        /// Guid of the value set of the test case's test data the job runs with.
        /// </summary>
        public virtual string ValueSetKey { get; set; }

        /// <summary>
        /// Values of the custom fields by field name; stored as <see cref="CustomFieldsJSON"/>.
        /// </summary>
        public virtual IDictionary<string, string> CustomFields { get; set; }

        /// <summary>
        /// The custom field values as stored (JSON).
        /// </summary>
        public virtual string CustomFieldsJSON { get; set; }

        public virtual IList<LabelReference> Labels { get; set; }

        public virtual DateTime? TSLastExecutionDate { get; set; }

        public virtual TestCaseRunStatus TSLastExecutionStatus { get; set; }

        public virtual bool TSLastExecutionHasAttachment { get; set; }

        public virtual bool TSLastExecutionIsFinalized { get; set; }

        public virtual int TSLastExecutionId { get; set; }

        public virtual string TSExecutionHistory { get; set; }

        #endregion

        /// <summary>
        /// An unsaved job with the same content in the given scenario, for a copy of its scenario;
        /// the labels stay with this job.
        /// </summary>
        public virtual TestJob GetTransientCopy(TestScenario _testScenario)
        {
            TestJob copy = (TestJob)MemberwiseClone();
            copy.Id = 0;
            copy.TestScenario = _testScenario;
            copy.Labels = new List<LabelReference>();
            return copy;
        }

        /// <summary>
        /// Takes over the last-run columns read separately from the job.
        /// </summary>
        public virtual void MergeLastExecutionInfo(TestJobLastExecutionInfo _info)
        {
            if (_info == null)
            {
                return;
            }
            TSLastExecutionDate = _info.TSLastExecutionDate;
            TSLastExecutionStatus = _info.TSLastExecutionStatus;
            TSLastExecutionHasAttachment = _info.TSLastExecutionHasAttachment;
            TSLastExecutionIsFinalized = _info.TSLastExecutionIsFinalized;
            TSLastExecutionId = _info.TSLastExecutionId;
            TSExecutionHistory = _info.TSExecutionHistory;
        }
    }
}
