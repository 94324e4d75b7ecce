using System;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// One run of a test scenario; its test job executions refer to it.
    /// </summary>
    [Serializable]
    public class TestScenarioExecution
    {
        public virtual int Id { get; set; }

        public virtual int TestScenarioId { get; set; }

        /// <summary>
        /// Identifies a run that is not saved yet, so the executions sent with it can be matched.
        /// </summary>
        public virtual Guid Guid { get; set; }

        public virtual DateTime ExecutionDate { get; set; }

        public virtual DateTime LastModified { get; set; }

        /// <summary>
        /// Run the jobs one after the other rather than side by side.
        /// </summary>
        public virtual bool SequentialExecution { get; set; }

        /// <summary>
        /// Name of the schedule that started the run, if any.
        /// </summary>
        public virtual string ScheduleName { get; set; }

        /// <summary>
        /// Number of test job executions of the run.
        /// </summary>
        public virtual int TJECount { get; set; }
    }
}
