using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Attachments;
using aqua.Dto.Interfaces;
using aqua.Dto.Label;
using aqua.Dto.TestCases;
using Newtonsoft.Json;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// One execution of a test job (a test case within a test scenario run), with the results of
    /// its steps; the header columns come from <see cref="TestJobExecutionHeader"/>.
    /// </summary>
    [Serializable]
    public class TestJobExecution : TestJobExecutionHeader, IAttachable, IObjectWithId
    {
        #region Properties

        public virtual Guid Guid { get; set; }

        public virtual TestJobExecutionType TestJobExecutionType { get; set; }

        public virtual IList<TestStepExecution> ExecutedTestSteps { get; set; } = new List<TestStepExecution>();

        public virtual User LastEditor { get; set; }

        public virtual User Tester { get; set; }

        public virtual string IrrelevantReason { get; set; }

        public virtual int? IrrelevantFlaggedBy { get; set; }

        public virtual DateTime? IrrelevantFlaggedAt { get; set; }

        /// <summary>
        /// Values of the custom fields by field name; stored as <see cref="CustomFieldsJSON"/>.
        /// </summary>
        public virtual IDictionary<string, string> CustomFields { get; set; }

        /// <summary>
        /// The custom field values as stored (JSON).
        /// </summary>
        public virtual string CustomFieldsJSON { get; set; }

        public virtual IList<HostedFileInfo> AttachedFiles { get; set; } = new List<HostedFileInfo>();

        public virtual IList<ScreenShotInfo> ScreenShots { get; set; } = new List<ScreenShotInfo>();

        /// <summary>
        /// <see cref="AttachedLabelsJSON"/> read and written as a list; null when there are none.
        /// </summary>
        public virtual IList<LabelAttached> AttachedLabels
        {
            get
            {
                return string.IsNullOrWhiteSpace(AttachedLabelsJSON) ? null : JsonConvert.DeserializeObject<List<LabelAttached>>(AttachedLabelsJSON);
            }
            set
            {
                AttachedLabelsJSON = value == null ? null : JsonConvert.SerializeObject(value);
            }
        }

        #endregion

        /// <summary>
        /// Derives the status of the execution from the statuses of its steps. Before any step
        /// ended: Pending if a step waits, else NotRun. While a step runs, or waits after another
        /// one ended: Running; if the remaining steps are just not run yet: RunPaused. Once all
        /// ended: Failed if one failed, Canceled if one was aborted, EscalateToProblemFlow if one
        /// is blocked, Passed if one passed (the others passed or do not apply), else Disregarded.
        /// Without steps the status stays as it is.
        /// </summary>
        public virtual void CalculateStatus()
        {
            if (ExecutedTestSteps == null || ExecutedTestSteps.Count == 0)
            {
                return;
            }
            List<TestStepExecutionStatus> statuses = ExecutedTestSteps.Select(s => s.Status).ToList();
            bool anyEnded = ExecutedTestSteps.Any(s => s.IsFinished());
            if (statuses.Contains(TestStepExecutionStatus.Running)
                || (anyEnded && statuses.Any(s => s == TestStepExecutionStatus.Pending || s == TestStepExecutionStatus.NotRun)))
            {
                Status = statuses.Contains(TestStepExecutionStatus.Running) || statuses.Contains(TestStepExecutionStatus.Pending)
                    ? TestJobExecutionStatus.Running
                    : TestJobExecutionStatus.RunPaused;
            }
            else if (!anyEnded)
            {
                Status = statuses.Contains(TestStepExecutionStatus.Pending) ? TestJobExecutionStatus.Pending : TestJobExecutionStatus.NotRun;
            }
            else if (statuses.Contains(TestStepExecutionStatus.Failed))
            {
                Status = TestJobExecutionStatus.Failed;
            }
            else if (statuses.Contains(TestStepExecutionStatus.Aborted))
            {
                Status = TestJobExecutionStatus.Canceled;
            }
            else if (statuses.Contains(TestStepExecutionStatus.Blocked))
            {
                Status = TestJobExecutionStatus.EscalateToProblemFlow;
            }
            else if (statuses.Contains(TestStepExecutionStatus.Passed))
            {
                Status = TestJobExecutionStatus.Passed;
            }
            else
            {
                Status = TestJobExecutionStatus.Disregarded;
            }
        }
    }
}
