using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Interfaces;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// A test scenario: an ordered set of test jobs (test cases to run) with its schedules and the
    /// summary of its last run.
    /// </summary>
    [Serializable]
    public class TestScenario : aquaBaseObject, IAttachable, IObjectWithId
    {
        public TestScenario()
        {
            ObjectType = ObjectType.TestScenario;
        }

        #region Properties

        public virtual IList<TestJob> TestJobs { get; set; } = new List<TestJob>();

        public virtual IList<TestScenarioSchedule> Schedules { get; set; } = new List<TestScenarioSchedule>();

        public virtual bool HasSchedules { get; set; }

        public virtual bool HasMindMap { get; set; }

        public virtual int NumberOfTestJobs { get; set; }

        /// <summary>
        /// Ids of the testers of the jobs, separated by ';'.
        /// </summary>
        public virtual string Testers { get; set; }

        public virtual DateTime? LastExecutionDate { get; set; }

        public virtual TestCaseRunStatus LastExecutionStatus { get; set; }

        public virtual int NumTJNotRun { get; set; }

        public virtual int NumTJNotCompleted { get; set; }

        public virtual int NumTJPassed { get; set; }

        public virtual int NumTJFailed { get; set; }

        public virtual int NumTJBlocked { get; set; }

        public virtual int NumTJNotApplicable { get; set; }

        #endregion

        /// <summary>
        /// A copy gets jobs of its own and no schedules, so jobs and schedules stay with this scenario.
        /// </summary>
        public override void OnCreatingCopy(User _user)
        {
            base.OnCreatingCopy(_user);
            TestJobs = TestJobs?.Select(job => job.GetTransientCopy(this)).ToList();
            Schedules = new List<TestScenarioSchedule>();
        }

        /// <summary>
        /// True if one of the jobs has the given id.
        /// </summary>
        public virtual bool ContainsTestJobWithId(int _testJobId)
        {
            return TestJobs != null && TestJobs.Any(tj => tj.Id == _testJobId);
        }

        /// <summary>
        /// Takes over the last-run columns read separately from the scenario.
        /// </summary>
        public virtual void MergeLastExecutionInfo(TestScenarioLastExecutionInfo _info)
        {
            if (_info == null)
            {
                return;
            }
            LastExecutionDate = _info.LastExecutionDate;
            LastExecutionStatus = _info.LastExecutionStatus;
        }

        /// <summary>
        /// The last run of a scenario from the last runs of its jobs: the date is the latest job
        /// date; the status is NOT_RUN if no job ran, FAILED if a job failed, else BLOCKED if one is
        /// blocked, else NOT_COMPLETED if one did not run or complete, else PASSED if one passed,
        /// else NOT_APPLICABLE.
        /// </summary>
        public static TestScenarioLastExecutionInfo CalculateRunStatus(IList<TestJob> _testJobs)
        {
            TestScenarioLastExecutionInfo result = new TestScenarioLastExecutionInfo { LastExecutionStatus = TestCaseRunStatus.NOT_RUN };
            if (_testJobs == null || _testJobs.Count == 0)
            {
                return result;
            }
            List<TestCaseRunStatus> statuses = _testJobs.Select(tj => tj.TSLastExecutionStatus).ToList();
            result.LastExecutionDate = _testJobs.Max(tj => tj.TSLastExecutionDate);
            if (statuses.All(s => s == TestCaseRunStatus.NOT_RUN))
            {
                result.LastExecutionStatus = TestCaseRunStatus.NOT_RUN;
            }
            else if (statuses.Contains(TestCaseRunStatus.FAILED))
            {
                result.LastExecutionStatus = TestCaseRunStatus.FAILED;
            }
            else if (statuses.Contains(TestCaseRunStatus.BLOCKED))
            {
                result.LastExecutionStatus = TestCaseRunStatus.BLOCKED;
            }
            else if (statuses.Contains(TestCaseRunStatus.NOT_COMPLETED) || statuses.Contains(TestCaseRunStatus.NOT_RUN))
            {
                result.LastExecutionStatus = TestCaseRunStatus.NOT_COMPLETED;
            }
            else if (statuses.Contains(TestCaseRunStatus.PASSED))
            {
                result.LastExecutionStatus = TestCaseRunStatus.PASSED;
            }
            else
            {
                result.LastExecutionStatus = TestCaseRunStatus.NOT_APPLICABLE;
            }
            return result;
        }
    }
}
