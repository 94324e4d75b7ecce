using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate.Proxy;
using aqua.Dto.Attachments;
using aqua.Dto.Interfaces;
using aqua.Dto.TestData;
using aqua.Dto.TestScenarios;


namespace aqua.Dto.TestCases
{
    /// <summary>
    /// A test case: its steps, test data and the summary of its last execution.
    /// </summary>
    [Serializable]
    public class TestCase : aquaBaseObject, IAttachable, IObjectWithId
    {
        public TestCase()
        {
            ObjectType = ObjectType.TestCase;
        }

        #region Properties

        public virtual IList<TestStep> TestSteps { get; set; } = new List<TestStep>();

        public virtual IList<aqua.Dto.TestData.TestData> TestDataList { get; set; } = new List<aqua.Dto.TestData.TestData>();

        public virtual TestDataSetVersion TestDataSetVersion { get; set; }

        public virtual TestCaseExecutionDefaults ExecutionDefaults { get; set; }

        public virtual bool HasVariables { get; set; }

        public virtual bool HasMindMap { get; set; }

        public virtual string ValidFor { get; set; }

        /// <summary>
        /// For a copy kept for the executions of an older state: the id of the test case it was
        /// taken from.
        /// </summary>
        public virtual int HistoryParentId { get; set; }

        /// <summary>
        /// Comma-separated names of the agent job types the automated steps (also those of nested
        /// test cases) need.
        /// </summary>
        public virtual string RequiredAgents { get; set; }

        public virtual AutomaticExecutionSupport SupportsAutomaticExecution { get; set; }

        /// <summary>
        /// Share of the steps, in percent rounded down, that can run automatically.
        /// </summary>
        public virtual int AutomaticExecutionSupportPercentage { get; set; }

        public virtual DateTime? LastExecutionDate { get; set; }

        public virtual TestCaseRunStatus LastExecutionStatus { get; set; }

        public virtual bool LastExecutionHasAttachment { get; set; }

        public virtual bool LastExecutionIsFinalized { get; set; }

        public virtual int LastExecutionId { get; set; }

        public virtual string LastExecutionTestedVersion { get; set; }

        public virtual string LastExecutionAttachedLabels { get; set; }

        /// <summary>
        /// The statuses of the latest executions, newest first.
        /// </summary>
        public virtual string ExecutionHistory { get; set; }

        #endregion

        /// <summary>
        /// A copy gets steps of its own, so the steps of this test case stay with it.
        /// </summary>
        public override void OnCreatingCopy(User _user)
        {
            base.OnCreatingCopy(_user);
            TestSteps = TestSteps?.Select(step => step.GetTransientCopy()).ToList();
        }

        #region Run status

        /// <summary>
        /// The run status an execution gives its test case (or test job).
        /// </summary>
        public static TestCaseRunStatus ComputeRunStatus(TestJobExecution _execution)
        {
            return ComputeRunStatus(_execution.Status);
        }

        /// <summary>
        /// Maps an execution status to a run status: not yet started is NOT_RUN, started but not
        /// ended NOT_COMPLETED, passed PASSED, failed, ended with an error or canceled FAILED,
        /// escalated BLOCKED, disregarded NOT_APPLICABLE.
        /// </summary>
        public static TestCaseRunStatus ComputeRunStatus(TestJobExecutionStatus _status)
        {
            switch (_status)
            {
                case TestJobExecutionStatus.NotRun:
                    return TestCaseRunStatus.NOT_RUN;
                case TestJobExecutionStatus.Running:
                case TestJobExecutionStatus.RunPaused:
                case TestJobExecutionStatus.MustBeCanceled:
                    return TestCaseRunStatus.NOT_COMPLETED;
                case TestJobExecutionStatus.Passed:
                    return TestCaseRunStatus.PASSED;
                case TestJobExecutionStatus.Failed:
                case TestJobExecutionStatus.Error:
                case TestJobExecutionStatus.Canceled:
                    return TestCaseRunStatus.FAILED;
                case TestJobExecutionStatus.EscalateToProblemFlow:
                    return TestCaseRunStatus.BLOCKED;
                case TestJobExecutionStatus.Disregarded:
                    return TestCaseRunStatus.NOT_APPLICABLE;
                default:
                    throw new ArgumentOutOfRangeException(nameof(_status), _status, "Unknown execution status");
            }
        }

        /// <summary>
        /// Takes over the last-execution columns read separately from the test case.
        /// </summary>
        public virtual void MergeLastExecutionInfo(TestCaseLastExecutionInfo _info)
        {
            if (_info == null)
            {
                return;
            }
            LastExecutionDate = _info.LastExecutionDate;
            LastExecutionStatus = _info.LastExecutionStatus;
            LastExecutionHasAttachment = _info.LastExecutionHasAttachment;
            LastExecutionIsFinalized = _info.LastExecutionIsFinalized;
            LastExecutionId = _info.LastExecutionId;
            LastExecutionTestedVersion = _info.LastExecutionTestedVersion;
            LastExecutionAttachedLabels = _info.LastExecutionAttachedLabels;
            ExecutionHistory = _info.ExecutionHistory;
        }

        #endregion

        #region Nested test cases

        /// <summary>
        /// True if a step calls another test case.
        /// </summary>
        public virtual bool IncludesNestedTestCases()
        {
            return TestSteps != null && TestSteps.Any(IsNestedTestCaseStep);
        }

        private static bool IsNestedTestCaseStep(TestStep _step)
        {
            return _step.StepType == StepType.TEST_CASE && _step.NestedTestCaseId != null && _step.NestedTestCaseId.Value != 0;
        }

        /// <summary>
        /// All test cases this one calls, directly or through other nested test cases, by id. Each
        /// test case is loaded once with <paramref name="_getTestCase"/>, so cycles end. A test case
        /// the function does not find (null) is left out. With <paramref name="_assureLastVersion"/>
        /// a nested test case that is only a lazy-load proxy is loaded again with the function.
        /// </summary>
        public virtual IDictionary<int, TestCase> CalculateNestedTestCasesDeep(Func<int, TestCase> _getTestCase, bool _assureLastVersion)
        {
            Dictionary<int, TestCase> result = new Dictionary<int, TestCase>();
            Queue<TestCase> toVisit = new Queue<TestCase>();
            toVisit.Enqueue(this);
            while (toVisit.Count > 0)
            {
                TestCase current = toVisit.Dequeue();
                if (current.TestSteps == null)
                {
                    continue;
                }
                foreach (TestStep step in current.TestSteps.Where(IsNestedTestCaseStep).ToList())
                {
                    int nestedId = step.NestedTestCaseId.Value;
                    if (nestedId == Id || result.ContainsKey(nestedId))
                    {
                        continue;
                    }
                    TestCase nested = _getTestCase(nestedId);
                    if (nested != null && _assureLastVersion && nested is aqua.LazyLoadSupport.ILazyLoadProxy)
                    {
                        nested = _getTestCase(nestedId) ?? nested;
                    }
                    if (nested == null)
                    {
                        continue;
                    }
                    result.Add(nestedId, nested);
                    toVisit.Enqueue(nested);
                }
            }
            return result;
        }

        /// <summary>
        /// The agent job types the automated steps of this test case need (without nested test cases).
        /// </summary>
        public virtual IEnumerable<AquaAgentJobTypes> GetJobTypesRequiredForAutomation()
        {
            List<AquaAgentJobTypes> jobTypes = new List<AquaAgentJobTypes>();
            if (TestSteps == null)
            {
                return jobTypes;
            }
            foreach (TestStep step in TestSteps)
            {
                if (step.ProcessBuildingBlock != null && step.ProcessBuildingBlock.IsFilled())
                {
                    jobTypes.AddRange(step.ProcessBuildingBlock.GetRequiredTypes());
                }
            }
            return jobTypes.Distinct().ToList();
        }

        /// <summary>
        /// Copies the required agents of each called test case into its nested step
        /// (RequiredAgentsNestedTestCase) and returns the job types all of them need together.
        /// </summary>
        public virtual IList<AquaAgentJobTypes> UpdateNestedStepsRequiredAgents(IDictionary<int, TestCase> _referencedTestCases)
        {
            List<AquaAgentJobTypes> result = new List<AquaAgentJobTypes>();
            if (TestSteps == null)
            {
                return result;
            }
            foreach (TestStep step in TestSteps.Where(IsNestedTestCaseStep))
            {
                TestCase nested;
                if (!_referencedTestCases.TryGetValue(step.NestedTestCaseId.Value, out nested))
                {
                    step.RequiredAgentsNestedTestCase = null;
                    continue;
                }
                step.RequiredAgentsNestedTestCase = nested.RequiredAgents;
                result.AddRange(ParseJobTypes(nested.RequiredAgents));
            }
            return result.Distinct().ToList();
        }

        /// <summary>
        /// Reads a comma-separated list of job type names; unknown names are skipped.
        /// </summary>
        private static IEnumerable<AquaAgentJobTypes> ParseJobTypes(string _jobTypes)
        {
            if (string.IsNullOrWhiteSpace(_jobTypes))
            {
                yield break;
            }
            foreach (string name in _jobTypes.Split(','))
            {
                AquaAgentJobTypes jobType;
                if (Enum.TryParse(name.Trim(), out jobType))
                {
                    yield return jobType;
                }
            }
        }

        #endregion

        #region Copies

        /// <summary>
        /// An unsaved copy with the item columns and the test case's own columns, but without
        /// steps, test data, attachments and other collections (they stay with the original).
        /// </summary>
        public virtual TestCase MakeBareboneTransientClone()
        {
            TestCase clone = (TestCase)GetTransientCopy(false);
            clone.Id = 0;
            clone.Version = 0;
            clone.TestSteps = new List<TestStep>();
            clone.TestDataList = new List<aqua.Dto.TestData.TestData>();
            clone.ExecutionDefaults = null;
            clone.TestDataSetVersion = null;
            clone.ScreenShots = new List<ScreenShotInfo>();
            clone.AttachedFiles = new List<HostedFileInfo>();
            clone.SpecialFiles = new List<HostedFileInfo>();
            clone.MindMaps = new List<aqua.Dto.MindMaps.MindMap>();
            return clone;
        }

        #endregion
    }

    [Serializable]
    public class TestCaseLazyLoadProxy : TestCase, aqua.LazyLoadSupport.ILazyLoadProxy, INHibernateProxy
    {
        /// <summary>
        /// Has a public setter so NHibernate can attach the initializer that loads the test case on
        /// first access.
        /// </summary>
        public ILazyInitializer HibernateLazyInitializer { get; set; }
    }

    [Serializable]
    public class TestCaseExecutionDefaultsLazyLoadProxy : TestCaseExecutionDefaults, aqua.LazyLoadSupport.ILazyLoadProxy, INHibernateProxy
    {


        public ILazyInitializer HibernateLazyInitializer { get; set; }
    }

    [Serializable]
    public class TestCaseLastExecutionInfo
    {

        /// <summary>
        /// Default instances get today's date at midnight and a NotRun status; both constructors
        /// that take values overwrite these, including with a null date.
        /// </summary>
        public DateTime? LastExecutionDate { get; set; } = DateTime.Today;
        public TestCaseRunStatus LastExecutionStatus { get; set; } = TestCaseRunStatus.NotRun;

        #region Constructors
        public TestCaseLastExecutionInfo()
        {
        }
        /// <summary>
        /// Copies the test case's last-run fields but not LastExecutionAttachedLabels, which stays
        /// null. A null test case throws NullReferenceException.
        /// </summary>
        public TestCaseLastExecutionInfo(TestCase _tc)
        {
            TestCaseId = _tc.Id;
            this.LastExecutionDate = _tc.LastExecutionDate;
            this.LastExecutionStatus = _tc.LastExecutionStatus;
            this.LastExecutionHasAttachment = _tc.LastExecutionHasAttachment;
            this.LastExecutionIsFinalized = _tc.LastExecutionIsFinalized;
            this.LastExecutionId = _tc.LastExecutionId;
            this.ExecutionHistory = _tc.ExecutionHistory;
            this.LastExecutionTestedVersion = _tc.LastExecutionTestedVersion;
        }
        /// <summary>
        /// Sets no TestCaseId, so it stays 0 until assigned, and leaves LastExecutionAttachedLabels
        /// null.
        /// </summary>
        public TestCaseLastExecutionInfo(DateTime? _LastExecutionDate, TestCaseRunStatus _LastExecutionStatus, bool _LastExecutionHasAttachment, bool _LastExecutionIsFinalized, int _LastExecutionId, string _ExecutionHistory, string _LastExecutionTestedVersion)
        {
            this.LastExecutionDate = _LastExecutionDate;
            this.LastExecutionStatus = _LastExecutionStatus;
            this.LastExecutionHasAttachment = _LastExecutionHasAttachment;
            this.LastExecutionIsFinalized = _LastExecutionIsFinalized;
            this.LastExecutionId = _LastExecutionId;
            this.ExecutionHistory = _ExecutionHistory;
            this.LastExecutionTestedVersion = _LastExecutionTestedVersion;
        }
        #endregion
        public int TestCaseId { get; set; }
        public bool LastExecutionHasAttachment { get; set; }
        public bool LastExecutionIsFinalized { get; set; }
        public int LastExecutionId { get; set; }
        public string LastExecutionTestedVersion { get; set; }
        public string ExecutionHistory { get; set; }
        /// <summary>
        /// Only set by assigning it directly; neither constructor fills it.
        /// </summary>
        public string LastExecutionAttachedLabels { get; set; }
    }
}
