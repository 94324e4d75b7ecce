/*
 * Counts a run's test job executions, one counter per status bucket, as kept per run id in
 * TestJobExecutionDataFetchResult.Statistics. The counters are independent and start at zero;
 * nothing here ties their sum to the run's execution count.
 */
using System;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// Number of test job executions of a run per status.
    /// </summary>
    [Serializable]
    public class TestScenarioExecutionStatistics
    {
        public virtual int Aborted { get; set; }

        public virtual int Blocked { get; set; }

        public virtual int Failed { get; set; }

        public virtual int InProgress { get; set; }

        public virtual int Incomplete { get; set; }

        public virtual int NotApplicable { get; set; }

        public virtual int NotRun { get; set; }

        public virtual int Pass { get; set; }

        public virtual int Queued { get; set; }

        public virtual int Waiting { get; set; }
    }
}
