using System;
using System.Collections.Generic;
using aqua.Dto.Relations;
using aqua.Dto.TestCases;
using Newtonsoft.Json;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// The columns of an execution of a test job, without its step results and attachments
    /// (a lighter view of the TestJobExecution table).
    /// </summary>
    [Serializable]
    public class TestJobExecutionHeader
    {
        public virtual int Id { get; set; }

        public virtual int Version { get; set; }

        public virtual TestJobExecutionStatus Status { get; set; }

        public virtual DateTime ExecutionDate { get; set; }

        public virtual DateTime LastModified { get; set; }

        public virtual TestCase TestCase { get; set; }

        /// <summary>
        /// Copy of the test case as it was when this execution ran, if the test case changed since.
        /// </summary>
        public virtual TestCase HistoryTestCase { get; set; }

        public virtual TestScenario TestScenario { get; set; }

        public virtual TestScenarioExecution TestScenarioExecution { get; set; }

        public virtual int TestJobId { get; set; }

        public virtual bool IsFinalized { get; set; }

        public virtual bool HasAttachment { get; set; }

        /// <summary>
        /// An irrelevant execution is left out of the last-execution information.
        /// </summary>
        public virtual bool Irrelevant { get; set; }

        public virtual string TestedVersion { get; set; }

        /// <summary>
        /// The attached labels as JSON.
        /// </summary>
        public virtual string AttachedLabelsJSON { get; set; }

        /// <summary>
        /// Position of the execution within its scenario run; other executions refer to it by it.
        /// </summary>
        public virtual int IndexForRun { get; set; }

        /// <summary>
        /// The executions of the same run this one waits for, as JSON list of RunDependencyEntry.
        /// </summary>
        public virtual string RunDependency { get; set; }

        /// <summary>
        /// <see cref="RunDependency"/> read; null when there is none.
        /// </summary>
        public virtual RunDependencyEntry[] RunDependencyAsArray
        {
            get
            {
                return string.IsNullOrWhiteSpace(RunDependency) ? null : JsonConvert.DeserializeObject<RunDependencyEntry[]>(RunDependency);
            }
        }

        public virtual bool IsFinishedStatus
        {
            get { return CheckStatusIsFinished(Status); }
        }

        /// <summary>
        /// True for the statuses an execution ends with: passed, failed, error, canceled,
        /// disregarded and escalated.
        /// </summary>
        public static bool CheckStatusIsFinished(TestJobExecutionStatus _status)
        {
            switch (_status)
            {
                case TestJobExecutionStatus.Passed:
                case TestJobExecutionStatus.Failed:
                case TestJobExecutionStatus.Error:
                case TestJobExecutionStatus.Canceled:
                case TestJobExecutionStatus.Disregarded:
                case TestJobExecutionStatus.EscalateToProblemFlow:
                    return true;
                default:
                    return false;
            }
        }
    }
}
