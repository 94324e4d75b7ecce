using System;
using System.Collections.Generic;
using aqua.Dto.Interfaces;
using aqua.Dto.TestScenarios;
using aqua.Services.Lookup;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// An execution of a test job by a tester.
    /// </summary>
    [Serializable]
    public class ManualTestJobExecution : TestJobExecution, IAttachable, IObjectWithId
    {
        public ManualTestJobExecution()
        {
            TestJobExecutionType = TestJobExecutionType.Manual;
        }

        /// <summary>
        /// A new, not yet run execution of the job: one step execution per step of the job's test
        /// case, where a step that calls a nested test case is replaced by the steps of that test
        /// case (looked up in <paramref name="_nestedTestCases"/>, at any depth; a nested test case
        /// that is missing there adds no steps).
        /// </summary>
        public ManualTestJobExecution(TestJob _testJob, IDictionary<int, TestCase> _nestedTestCases, ILookupService _lookupService, ITestDataLookupService _testDataLookupService)
            : this()
        {
            TestCase = _testJob.TestCase;
            TestJobId = _testJob.Id;
            TestScenario = _testJob.TestScenario;
            TestedVersion = _testJob.TestedVersion;
            Tester = _testJob.Tester;
            Status = TestJobExecutionStatus.NotRun;
            ExecutionDate = DateTime.Now;
            LastModified = ExecutionDate;
            Guid = Guid.NewGuid();
            ExecutedTestSteps = new List<TestStepExecution>();
            AddStepExecutions(_testJob.TestCase, _nestedTestCases ?? new Dictionary<int, TestCase>(), new HashSet<int>());
        }

        private void AddStepExecutions(TestCase _testCase, IDictionary<int, TestCase> _nestedTestCases, HashSet<int> _visiting)
        {
            if (_testCase == null || _testCase.TestSteps == null || !_visiting.Add(_testCase.Id))
            {
                return;
            }
            foreach (TestStep step in _testCase.TestSteps)
            {
                if (step.StepType == StepType.TEST_CASE)
                {
                    TestCase nested;
                    if (step.NestedTestCaseId != null && _nestedTestCases.TryGetValue(step.NestedTestCaseId.Value, out nested))
                    {
                        AddStepExecutions(nested, _nestedTestCases, _visiting);
                    }
                    continue;
                }
                ExecutedTestSteps.Add(new TestStepExecution
                {
                    TestJobExecution = this,
                    TestStep = step,
                    Name = step.Name,
                    Description = step.Description,
                    ExpectedResults = step.ExpectedResults,
                    Status = TestStepExecutionStatus.NotRun,
                });
            }
            _visiting.Remove(_testCase.Id);
        }

        /// <summary>
        /// Time the tester spent, in hours.
        /// </summary>
        public virtual decimal ExecutionDuration { get; set; }

        /// <summary>
        /// <see cref="ExecutionDuration"/> in minutes.
        /// </summary>
        public virtual decimal ExecutionDurationInMinutes
        {
            get { return ExecutionDuration * 60; }
        }
    }
}
