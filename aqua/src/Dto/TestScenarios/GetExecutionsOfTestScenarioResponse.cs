using System;
using System.Collections.Generic;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// Runs of a test scenario with the executions of their test jobs, for the client's execution
    /// list.
    /// </summary>
    [Serializable]
    public class GetExecutionsOfTestScenarioResponse
    {
        /// <summary>
        /// The runs, in the order they were added.
        /// </summary>
        public virtual IList<TestScenarioExecution> TestScenarioExecutions { get; set; } = new List<TestScenarioExecution>();

        /// <summary>
        /// The test job executions per run id.
        /// </summary>
        public virtual IDictionary<int, IList<TestJobExecutionHeader>> TestJobExecutions { get; set; } = new Dictionary<int, IList<TestJobExecutionHeader>>();

        /// <summary>
        /// Number of runs that have test job executions.
        /// </summary>
        public virtual int ActualCountOfTSE { get; set; }

        /// <summary>
        /// Number of test job executions of all runs.
        /// </summary>
        public virtual int ActualCountOfTJE { get; set; }

        /// <summary>
        /// Per run id, the number of its test job executions per status.
        /// </summary>
        public virtual IDictionary<int, IDictionary<TestJobExecutionStatus, int>> AggregatedStatistics { get; set; }

        /// <summary>
        /// Adds a run with its test job executions; adding a run again adds to its executions.
        /// </summary>
        public virtual void Add(TestScenarioExecution _execution, IList<TestJobExecutionHeader> _testJobExecutions)
        {
            IList<TestJobExecutionHeader> existing;
            if (TestJobExecutions.TryGetValue(_execution.Id, out existing))
            {
                foreach (TestJobExecutionHeader header in _testJobExecutions)
                {
                    existing.Add(header);
                }
                return;
            }
            TestScenarioExecutions.Add(_execution);
            TestJobExecutions.Add(_execution.Id, new List<TestJobExecutionHeader>(_testJobExecutions));
        }
    }
}
