using System;
using aqua.Dto.ProcessEngine;
using aqua.Dto.TestCases;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// The result of one step within an execution of a test job: a copy of the step's texts
    /// together with the actual results and the status.
    /// </summary>
    [Serializable]
    public class TestStepExecution
    {
        public virtual int Id { get; set; }

        public virtual TestJobExecution TestJobExecution { get; set; }

        /// <summary>
        /// The step that was executed.
        /// </summary>
        public virtual TestStep TestStep { get; set; }

        public virtual string Name { get; set; }

        public virtual string Description { get; set; }

        public virtual string ExpectedResults { get; set; }

        public virtual string ActualResults { get; set; }

        /// <summary>
        /// The user who last changed the actual results; null until somebody does.
        /// </summary>
        public virtual User ActualResultsLastUpdatedBy { get; set; }

        public virtual TestStepExecutionStatus Status { get; set; }

        /// <summary>
        /// Set once the pictures of the rich texts have been migrated.
        /// </summary>
        public virtual bool ReqRTFPictMigr { get; set; }

        /// <summary>
        /// Sets the status from the execution of the step's process element: waiting is Pending,
        /// running Running, finished Passed, failed (error, time-out) Failed, aborted Aborted.
        /// </summary>
        public virtual void CalculateStatus(ProcessElementExecution _execution)
        {
            if (_execution == null)
            {
                return;
            }
            switch (_execution.Status)
            {
                case ProcessElementExecutionStatus.Pending:
                    Status = TestStepExecutionStatus.Pending;
                    break;
                case ProcessElementExecutionStatus.EXECUTING:
                    Status = TestStepExecutionStatus.Running;
                    break;
                case ProcessElementExecutionStatus.FINISHED:
                case ProcessElementExecutionStatus.Success:
                case ProcessElementExecutionStatus.FinishedFromClient:
                    Status = TestStepExecutionStatus.Passed;
                    break;
                case ProcessElementExecutionStatus.Failed:
                case ProcessElementExecutionStatus.Error:
                case ProcessElementExecutionStatus.TimedOut:
                    Status = TestStepExecutionStatus.Failed;
                    break;
                case ProcessElementExecutionStatus.ABORTED:
                    Status = TestStepExecutionStatus.Aborted;
                    break;
            }
        }

        /// <summary>
        /// True once the step has ended: its status is neither NotRun, Pending nor Running.
        /// </summary>
        public virtual bool IsFinished()
        {
            return Status != TestStepExecutionStatus.NotRun
                && Status != TestStepExecutionStatus.Pending
                && Status != TestStepExecutionStatus.Running;
        }
    }
}
