using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// Result of the last run of a test scenario in a report, summed up from the last run status of its test jobs.
    /// </summary>
    [Serializable]
    public enum TestScenarioRunStatus
    {
        NOT_RUN = 0,
        NOT_COMPLETED = 1,
        PASSED = 2,
        FAILED = 3,
        BLOCKED = 4,
    }

    /// <summary>
    /// Computes a <see cref="TestScenarioRunStatus"/> from the run statuses of the jobs of a scenario.
    /// </summary>
    public static class TestScenarioRunStatusHelper
    {
        /// <summary>
        /// Null for a scenario without jobs. A failed job makes the scenario failed, then a blocked one blocked;
        /// all jobs passed (or not applicable) give passed, no job run gives not run, anything else not completed.
        /// </summary>
        public static TestScenarioRunStatus? Compute(IEnumerable<TestCaseRunStatus> _jobStatuses)
        {
            List<TestCaseRunStatus> statuses = _jobStatuses == null ? new List<TestCaseRunStatus>() : _jobStatuses.ToList();
            if (statuses.Count == 0)
                return null;
            if (statuses.Contains(TestCaseRunStatus.FAILED))
                return TestScenarioRunStatus.FAILED;
            if (statuses.Contains(TestCaseRunStatus.BLOCKED))
                return TestScenarioRunStatus.BLOCKED;
            if (statuses.All(s => s == TestCaseRunStatus.PASSED || s == TestCaseRunStatus.NOT_APPLICABLE))
                return TestScenarioRunStatus.PASSED;
            if (statuses.All(s => s == TestCaseRunStatus.NOT_RUN))
                return TestScenarioRunStatus.NOT_RUN;
            return TestScenarioRunStatus.NOT_COMPLETED;
        }
    }
}
