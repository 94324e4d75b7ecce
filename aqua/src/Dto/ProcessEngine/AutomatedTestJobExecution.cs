using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using aqua.Services.Lookup;

namespace aqua.Dto.ProcessEngine
{
    [Serializable]
    public class AutomatedTestJobExecution : TestJobExecution
    {
        /// <summary>Loads the steps with their building blocks and the element executions.</summary>
        public virtual void FullyInitialize()
        {
            NHibernateUtil.Initialize(ExecutedTestSteps);
            foreach (var step in ExecutedTestSteps)
            {
                (step as AutomatedTestStepExecution)?.BuildingBlock?.InitializeFully();
            }
            NHibernateUtil.Initialize(ElementExecutions);
        }

        /// <summary>Final statuses an automated run may end with by itself.</summary>
        public static readonly TestJobExecutionStatus[] AcceptedAutomatedFinishStatuses =
            Enum.GetValues(typeof(TestJobExecutionStatus)).Cast<TestJobExecutionStatus>().Where(TestJobExecutionHeader.CheckStatusIsFinished).ToArray();

        public AutomatedTestJobExecution()
        {
            TestJobExecutionType = TestJobExecutionType.Automated;
        }

        /// <summary>
        /// A new automated execution of the job: one pending step execution per step of the test
        /// case, the steps of nested test cases (taken from _calledTestCases) in place of the step
        /// that calls them.
        /// </summary>
        public AutomatedTestJobExecution(TestJob _testJob, TestScenario _testScenario, IDictionary<int, TestCase> _calledTestCases, ILookupService _lookupService, ITestDataLookupService _testDataLookupService)
            : this()
        {
            TestJobId = _testJob.Id;
            TestCase = _testJob.TestCase;
            TestScenario = _testScenario;
            TestedVersion = _testJob.TestedVersion;
            Tester = _testJob.Tester;
            AgentToUse = _testJob.AgentToUse;
            ExecutionDate = DateTime.Now;
            Guid = System.Guid.NewGuid();
            AddStepExecutions(_testJob.TestCase, _calledTestCases, new HashSet<int>());
            CalculateStatus();
        }

        private void AddStepExecutions(TestCase _testCase, IDictionary<int, TestCase> _calledTestCases, HashSet<int> _path)
        {
            if (_testCase?.TestSteps == null || !_path.Add(_testCase.Id))
            {
                return;
            }
            foreach (TestStep step in _testCase.TestSteps)
            {
                TestCase nested;
                if (step.NestedTestCaseId.HasValue && _calledTestCases != null && _calledTestCases.TryGetValue(step.NestedTestCaseId.Value, out nested))
                {
                    AddStepExecutions(nested, _calledTestCases, _path);
                    continue;
                }
                ExecutedTestSteps.Add(new AutomatedTestStepExecution
                {
                    TestJobExecution = this,
                    TestStep = step,
                    Name = step.Name,
                    Description = step.Description,
                    ExpectedResults = step.ExpectedResults,
                    Status = TestStepExecutionStatus.Pending,
                    BuildingBlock = step.ProcessBuildingBlock,
                });
            }
            _path.Remove(_testCase.Id);
        }

        /// <summary>Agent (code) or pool the steps are to be run on.</summary>
        public virtual string AgentToUse { get; set; }
        public virtual IList<VariableValue> TestCaseVariables { get; set; } = new List<VariableValue>();
        public virtual IList<ProcessElementExecution> ElementExecutions { get; set; } = new List<ProcessElementExecution>();

        public virtual int ProjectId
        {
            get { return TestScenario != null ? TestScenario.ProjectId : (TestCase != null ? TestCase.ProjectId : 0); }
        }

        /// <summary>Index of the first step still pending, null if there is none.</summary>
        public virtual int? FindNextNotExecutedTestStep()
        {
            for (int i = 0; i < ExecutedTestSteps.Count; i++)
            {
                if (ExecutedTestSteps[i].Status == TestStepExecutionStatus.Pending)
                {
                    return i;
                }
            }
            return null;
        }

        /// <summary>
        /// True if a step after the given step execution has already left Pending, i.e. the run has
        /// already moved on past it.
        /// </summary>
        public virtual bool CheckSubsequentAutomatedStepAlreadyHandled(int _testStepExecutionId)
        {
            bool after = false;
            foreach (var step in ExecutedTestSteps)
            {
                if (after && step.Status != TestStepExecutionStatus.Pending)
                {
                    return true;
                }
                if (step.Id == _testStepExecutionId)
                {
                    after = true;
                }
            }
            return false;
        }

        /// <summary>A run blocked by a failed dependency: no pending step will be run.</summary>
        public virtual void SetBlockByDependency()
        {
            foreach (var step in ExecutedTestSteps)
            {
                if (step.Status == TestStepExecutionStatus.Pending)
                {
                    step.Status = TestStepExecutionStatus.WontExecute;
                }
            }
            CalculateStatus();
        }
    }
}
