/*
 * Exercises test cases, their steps and test data, scenarios with jobs and schedules, and manual
 * runs, all through the test-case and scenario services. Each test logs in and gets a folder from
 * ItemsTest.NewFolder, passed on as a (project id, folder id) pair. It builds unsaved objects with
 * the two helpers below, saves them, and then reads them back to check order, content and status.
 * The ids that saves return are what link cases to scenario jobs and to runs. Several tests also
 * check the exception the server raises for input it must reject.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using aqua.BusinessLogic;
using aqua.Dto;
using aqua.Dto.TestCases;
using aqua.Dto.TestData;
using aqua.Dto.TestScenarios;
using aqua.Exceptions;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// Test cases with steps and test data, scenarios with test jobs and schedules, and their
    /// manual runs, over remoting by a signed-in user.
    /// </summary>
    [Collection("Server")]
    public class TestRunsTest
    {
        private readonly ServerFixture _Server;

        public TestRunsTest(ServerFixture _server)
        {
            _Server = _server;
        }

        /// <summary>
        /// Builds an unsaved case in the given folder, with one plain step per name in the order
        /// given. Passing no names gives a case without steps.
        /// </summary>
        private static TestCase NewTestCase(Tuple<int, int> _folder, string _name, params string[] _steps)
        {
            return new TestCase
            {
                Name = _name, ProjectId = _folder.Item1, ProjectFolderId = _folder.Item2,
                TestSteps = _steps.Select(step => new TestStep { Name = step, StepType = StepType.Step }).ToList()
            };
        }

        /// <summary>
        /// Builds internal test data whose value sets form a JSON array with one object per name,
        /// each with a new Guid, plus a single variable named user. For Small and Large the array
        /// reads [{"Name":"Small","Guid":"…"},{"Name":"Large","Guid":"…"}]. Names are inserted
        /// without escaping, so they must not contain quotes.
        /// </summary>
        private static TestData NewTestData(params string[] _valueSets)
        {
            return new TestData
            {
                Type = TestDataType.INTERNAL,
                ValueSetsJSON = "[" + string.Join(",", _valueSets.Select(name => "{\"Name\":\"" + name + "\",\"Guid\":\"" + Guid.NewGuid() + "\"}")) + "]",
                VariablesJSON = "[{\"Name\":\"user\"}]"
            };
        }

        [Fact]
        public void TestCasesKeepTheirStepsInOrderAndTheirTestData()
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var testCases = _Server.Service<TestCaseManager>("TestCaseManager.soap");
            TestCase login = NewTestCase(folder, "Login", "Open", "Type", "Submit");
            // The test data is attached before the case's first save and is stored with it.
            login.TestDataList.Add(NewTestData("Small", "Large"));
            int loginId = testCases.SaveTestCase(login, true);
            int logoutId = testCases.SaveTestCase(NewTestCase(folder, "Logout", "Click", "Confirm"), true);

            // The case is opened in edit mode before it is changed and saved again.
            TestCase edited = testCases.GetTestCaseByIdStartEditMode(loginId, true);
            // The steps start as Open, Type, Submit. Removing index 1 leaves Open, Submit, and
            // inserting Start at the front gives Start, Open, Submit, the order checked below.
            edited.TestSteps.RemoveAt(1);
            edited.TestSteps.Insert(0, new TestStep { Name = "Start", StepType = StepType.Step });
            testCases.SaveTestCase(edited, true);

            Assert.Equal(new[] { "Start", "Open", "Submit" }, testCases.GetTestCaseById(loginId, true).TestSteps.Select(s => s.Name));
            // The other case must keep its own steps, untouched by the edit.
            Assert.Equal(new[] { "Click", "Confirm" }, testCases.GetTestCaseById(logoutId, true).TestSteps.Select(s => s.Name));
            // The value sets come back in the order they were written.
            Assert.Equal(new[] { "Small", "Large" }, testCases.GetTestDataSet(loginId).TestDataList.Single().GetParsedValueSets().Select(v => v.Name));

            TestCase twice = NewTestCase(folder, "Twice");
            twice.TestDataList.Add(NewTestData("Same", "same"));
            // Test data with value sets named Same and same must be refused with
            // ArgumentConsistencyException.
            Assert.Throws<ArgumentConsistencyException>(() => testCases.SaveTestCase(twice, true));
        }

        [Fact]
        public void ScenariosKeepTheirTestJobsAndSchedules()
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var testCases = _Server.Service<TestCaseManager>("TestCaseManager.soap");
            var scenarios = _Server.Service<TestScenarioManager>("TestScenarioManager.soap");
            // Each case is saved and then read back, so every job is built from the stored case
            // and carries its id.
            TestCase[] cases = new[] { "Open", "Close" }.Select(name => testCases.GetTestCaseById(testCases.SaveTestCase(NewTestCase(folder, name, "Step"), true), false)).ToArray();
            var scenario = new TestScenario { Name = "Smoke", ProjectId = folder.Item1, ProjectFolderId = folder.Item2 };
            for (int i = 0; i < cases.Length; i++)
            {
                // The job index follows list order: Open gets 0 and Close gets 1.
                scenario.TestJobs.Add(new TestJob(cases[i]) { IndexInTestScenario = i });
            }
            int scenarioId = scenarios.SaveTestScenario(scenario, true);
            // The schedule is attached by scenario id in a call of its own, with a start one day
            // ahead.
            scenarios.SaveTestScenarioSchedule(new TestScenarioSchedule { Name = "Nightly", StartTime = DateTime.Now.AddDays(1) }, scenarioId);

            TestScenario edited = scenarios.GetTestScenarioByIdStartEditMode(scenarioId);
            // The jobs come back in index order, each one pointing at its saved case.
            Assert.Equal(new[] { cases[0].Id, cases[1].Id }, edited.TestJobs.Select(j => j.TestCaseId));
            // Dropping the first job leaves only Close, and the schedule must survive this second
            // save of the scenario.
            edited.TestJobs.RemoveAt(0);
            scenarios.SaveTestScenario(edited, true);
            TestScenario read = scenarios.GetTestScenarioById(scenarioId);
            Assert.Equal(new[] { cases[1].Id }, read.TestJobs.Select(j => j.TestCaseId));
            Assert.Equal("Nightly", read.Schedules.Single().Name);

            scenarios.DeleteTestScenario(scenarioId, false);
            // A deleted scenario must raise ObjectNotFoundException when read.
            Assert.Throws<ObjectNotFoundException>(() => scenarios.GetTestScenarioById(scenarioId));
        }

        [Fact]
        public void ManualRunsOfTestCasesAreSavedListedAndMarkedIrrelevant()
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var testCases = _Server.Service<TestCaseManager>("TestCaseManager.soap");
            var scenarios = _Server.Service<TestScenarioManager>("TestScenarioManager.soap");
            TestCase testCase = testCases.GetTestCaseById(testCases.SaveTestCase(NewTestCase(folder, "Print", "Load", "Print"), true), true);

            // One finalized run is saved per status, and every step of a run takes that run's
            // status: all steps pass in the first run and all fail in the second.
            int[] runIds = new[] { TestStepExecutionStatus.Passed, TestStepExecutionStatus.Failed }.Select(status =>
            {
                var run = new ManualTestJobExecution { TestCase = testCase, Guid = Guid.NewGuid(), ExecutionDate = DateTime.Now, IsFinalized = true };
                run.ExecutedTestSteps = testCase.TestSteps.Select(step => new TestStepExecution { TestStep = step, Name = step.Name, Status = status }).ToList();
                return scenarios.SaveTestJobExecution(run, true);
            }).ToArray();
            // Marking a run irrelevant records a reason, and the run stays in the listing.
            scenarios.MarkIrrelevant(runIds[0], "Wrong build");

            // SqlDateTime's maximum and minimum values bound the search so that no stored date is
            // excluded. The limit of 10 is above the two runs.
            var listed = scenarios.GetExecutionsOfTestCase(testCase.Id, SqlDateTime.MaxValue.Value, SqlDateTime.MinValue.Value, 10, false);
            Assert.Equal(runIds.OrderBy(id => id), listed.Executions.Select(e => e.Id).OrderBy(id => id));
            TestJobExecution first = scenarios.GetTestJobExecution(runIds[0], true, false);
            Assert.True(first.Irrelevant);
            // No run status was set on the object, yet the stored status matches that of its
            // steps.
            Assert.Equal(TestJobExecutionStatus.Passed, first.Status);
            Assert.Equal(new[] { "Load", "Print" }, first.ExecutedTestSteps.Select(s => s.Name));
            Assert.Equal(TestJobExecutionStatus.Failed, scenarios.GetTestJobExecution(runIds[1], true, false).Status);

            var again = (ManualTestJobExecution)scenarios.GetTestJobExecution(runIds[1], true, false);
            // Saving an already stored, finalized run a second time must fail with
            // TestExecutionException.
            Assert.Throws<TestExecutionException>(() => scenarios.SaveTestJobExecution(again, true));
        }

        [Fact]
        public void ScenarioExecutionsRunTheirTestJobs()
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var testCases = _Server.Service<TestCaseManager>("TestCaseManager.soap");
            var scenarios = _Server.Service<TestScenarioManager>("TestScenarioManager.soap");
            var scenario = new TestScenario { Name = "Regression", ProjectId = folder.Item1, ProjectFolderId = folder.Item2 };
            foreach (string name in new[] { "Buy", "Pay" })
            {
                // Each index is the number of jobs added so far, which gives 0 and 1.
                scenario.TestJobs.Add(new TestJob(testCases.GetTestCaseById(testCases.SaveTestCase(NewTestCase(folder, name, name + " step"), true), true)) { IndexInTestScenario = scenario.TestJobs.Count });
            }
            // The scenario is reloaded so its jobs carry the ids that the runs need for TestJobId.
            scenario = scenarios.GetTestScenarioById(scenarios.SaveTestScenario(scenario, true));

            // Both runs share this one scenario execution, so they are stored under a single
            // execution.
            var execution = new TestScenarioExecution { Guid = Guid.NewGuid(), TestScenarioId = scenario.Id, ExecutionDate = DateTime.Now, LastModified = DateTime.Now };
            var runs = scenario.TestJobs.Select(job => new ManualTestJobExecution
            {
                TestCase = testCases.GetTestCaseById(job.TestCaseId, true), TestScenario = scenario, TestJobId = job.Id,
                TestScenarioExecution = execution, Guid = Guid.NewGuid(), ExecutionDate = DateTime.Now, Status = TestJobExecutionStatus.Passed
            }).ToList();
            // Both runs are saved in a single call, which returns their ids.
            IList<int> runIds = scenarios.SaveTestJobExecutions(runs, true, false);

            // Single requires the scenario to have exactly one execution, the one just saved.
            int executionId = scenarios.GetTestScenarioExecutionsByTestScenario(scenario.Id).Single().Id;
            Assert.Equal(runIds.OrderBy(id => id), scenarios.GetTestJobExecutionsByTestScenarioExecutionId(scenario.Id, executionId).Select(e => e.Id).OrderBy(id => id));
            // Every run passed, so the execution as a whole reports Passed.
            Assert.Equal(TestJobExecutionStatus.Passed, scenarios.GetStatusOfTestScenarioExecution(executionId));
        }

        [Fact]
        public void MostRecentRunsOfATestCaseAreListed()
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var testCases = _Server.Service<TestCaseManager>("TestCaseManager.soap");
            var scenarios = _Server.Service<TestScenarioManager>("TestScenarioManager.soap");
            TestCase testCase = testCases.GetTestCaseById(testCases.SaveTestCase(NewTestCase(folder, "Export", "Export"), true), true);
            var run = new ManualTestJobExecution { TestCase = testCase, Guid = Guid.NewGuid(), ExecutionDate = DateTime.Now, IsFinalized = true };
            run.ExecutedTestSteps = testCase.TestSteps.Select(step => new TestStepExecution { TestStep = step, Name = step.Name, Status = TestStepExecutionStatus.Passed }).ToList();
            int runId = scenarios.SaveTestJobExecution(run, true);

            // The overload with a count lists the case's runs. The case has only this one, so
            // exactly its id is expected.
            Assert.Equal(new[] { runId }, scenarios.GetExecutionsOfTestCase(testCase.Id, 5).Executions.Select(e => e.Id));
        }

        [Fact]
        public void RunningATestCaseWithoutStepsStartsNoRun()
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var testCases = _Server.Service<TestCaseManager>("TestCaseManager.soap");
            var scenarios = _Server.Service<TestScenarioManager>("TestScenarioManager.soap");
            // Saved with no step names, so the case has no steps.
            int testCaseId = testCases.SaveTestCase(NewTestCase(folder, "Empty"), true);

            // Executing a case without steps must return 0; apart from the name Agent, every
            // optional argument is null.
            Assert.Equal(0, scenarios.ExecuteTestCaseByTestCaseId(testCaseId, null, "Agent", null, null, null, null));
        }
    }
}
