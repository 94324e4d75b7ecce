/*
 * Exercises the process-engine service from both the administrator's side and an agent's side,
 * over the shared server fixture. Tests set up agents and pools with SaveAgentServers and read
 * them back with GetAgentServerList. Agents act through LoginAsAgent, SendKeepAlive,
 * GetAndDeleteMessagForAgent and the status-update call. RunOnNewShellAgent and RunLoadTestOnPool
 * build a project, test case and scenario, log the agent in and start the scenario, after which
 * NextStep polls the agent's queue for the step it is given. An agent logs in before it polls or
 * reports, and logs in again after administrator calls made in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using aqua.BusinessLogic;
using aqua.BusinessLogic.ProcessEngine;
using aqua.Dto;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.Dto.ProcessEngine.Database;
using aqua.Dto.ProcessEngine.DataBase;
using aqua.Dto.ProcessEngine.JMeter;
using aqua.Dto.ProcessEngine.LoadTest;
using aqua.Dto.ProcessEngine.Shell;
using aqua.Dto.RightsManagement;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using aqua.Dto.UserView;
using aqua.Exceptions;
using Npgsql;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// Agents of a project, as an administrator sets them up, then as the agents use them: login and
    /// first keep-alive (behind the agent licence; an agent executing shows busy), polling their queue
    /// through their pool, the administrator asking what an agent runs.
    /// </summary>
    [Collection("Server")]
    public class ProcessEngineTest
    {
        /// <summary>
        /// Shared across the "Server" collection, so each test logs in itself before it uses any
        /// service.
        /// </summary>
        private readonly ServerFixture _Server;

        public ProcessEngineTest(ServerFixture _server)
        {
            _Server = _server;
        }

        /// <summary>
        /// Two agents, both in one pool, send different capabilities and statuses in their first
        /// keep-alive. The administrator must read these back as the agents' supported types and as
        /// Idle and Busy.
        /// </summary>
        [Fact]
        public void AgentsLogInKeepAlivePollAndReportTheirTask()
        {
            Assert.True(_Server.Login());
            int projectId = _Server.Service<ProjectManager>("ProjectManager.soap").CreateProject("Agents " + Guid.NewGuid().ToString("N"), 0, false, false).ProjectId;
            var engine = _Server.Service<ProcessEngineManager>("ProcessEngineManager.soap");
            // The agents are saved and read back first, so the pool is built from saved agents
            // that carry their ids and codes.
            engine.SaveAgentServers(new List<AgentServerBase> { new SingleAgentServer { Name = "Agent A", ProjectId = projectId }, new SingleAgentServer { Name = "Agent B", ProjectId = projectId } }, new List<AgentServerBase>());
            // Sorted by name, so index 0 is Agent A and index 1 is Agent B, in step with the
            // capability and status arrays.
            var agents = engine.GetAgentServerList(new[] { projectId }).OfType<SingleAgentServer>().OrderBy(a => a.Name).ToList();
            engine.SaveAgentServers(new List<AgentServerBase> { new AgentServerPool { Name = "Pool", ProjectId = projectId, AgentList = agents } }, new List<AgentServerBase>());

            var capabilities = new[] { AquaAgentJobTypes.UnixShell, AquaAgentJobTypes.PowerShell };
            var statuses = new[] { AgentServerExecutionStatus.OK, AgentServerExecutionStatus.Executing };
            // Agent A reports UnixShell and OK; Agent B reports PowerShell and Executing.
            for (int i = 0; i < agents.Count; i++)
            {
                string code = agents[i].Code;
                engine.LoginAsAgent(code);
                engine.SendKeepAlive(code, new KeepAlive { AgentCode = code, Capability = capabilities[i], Status = statuses[i] });
                // No step has been scheduled, so the queue answers null.
                Assert.Null(engine.GetAndDeleteMessagForAgent(code, typeof(ProcessElementExecution)));
            }
            // An unknown agent code is refused with PermissionException.
            Assert.Throws<PermissionException>(() => engine.LoginAsAgent("not an agent"));

            // A new proxy is taken for reading back as administrator after the agent calls.
            engine = _Server.Service<ProcessEngineManager>("ProcessEngineManager.soap");
            var saved = engine.GetAgentServerList(new[] { projectId }).OfType<SingleAgentServer>().OrderBy(a => a.Name).ToList();
            // Each saved agent's SupportedType is the capability it sent.
            Assert.Equal(capabilities.ToList(), saved.Select(a => a.SupportedType).ToList());
            // A keep-alive status of OK reads back as Idle, and Executing as Busy.
            Assert.Equal(new List<AgentServerSimpleStatus> { AgentServerSimpleStatus.Idle, AgentServerSimpleStatus.Busy }, saved.Select(a => a.SimpleStatus).ToList());
            // No run was started, so neither agent has a current task.
            Assert.All(saved, a => Assert.Null(engine.GetCurrentlyExecutedTaskForAgent(a.Id)));
        }

        /// <summary>
        /// The database connections of a project are saved by who may edit its agents; a user whose role may only
        /// view them is refused.
        /// </summary>
        [Fact]
        public void ConnectionsAreNotSavedWithTheRightToViewAgentsOnly()
        {
            Assert.True(_Server.Login());
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            int projectId = projects.CreateProject(ProjectsAndFoldersTest.Unique("Connections"), 0, false, false).ProjectId;
            string roleName = ProjectsAndFoldersTest.Unique("Agent viewer"), userName = ProjectsAndFoldersTest.Unique("viewer").Replace(" ", "");
            // The role grants project access and viewing agent servers, nothing more.
            var role = new Role { Name = roleName, Permissions = new Permissions(new[] { Permission.ProjectAccess, Permission.ViewAgentServer }) };
            // The user and the role are saved in one call; both are then read back to get their
            // ids.
            projects.SaveUsersAndProjectAssignments(new[] { UsersAndRolesTest.NewUser(userName) }, null, new[] { role }, null, null, false);
            User viewer = _Server.Service<UserManager>("UserManager.soap").GetUsers().Single(u => u.UserName == userName);
            role = projects.GetProjectRoles().Single(r => r.Name == roleName);
            // Assigns the viewer to the new project under that role.
            projects.SaveUsersAndProjectAssignments(new List<UserWithProfile>(), new[] { new ProjectUserAssignment(projectId, 0, viewer, role) }, null, null, null, false);
            projects.SetUserPassword(viewer.Id, "Viewer-Secret-2026");
            var engine = _Server.Service<ProcessEngineManager>("ProcessEngineManager.soap");
            // This connection, saved by the administrator, is the one expected to remain.
            engine.SaveConnectionsInProject(projectId, new[] { new DatabaseConnection { Name = "By the administrator" } });

            // From here on, the fixture's session belongs to the viewer.
            Assert.True(_Server.Login(userName, "Viewer-Secret-2026"));
            try
            {
                var viewersEngine = _Server.Service<ProcessEngineManager>("ProcessEngineManager.soap");
                // The viewer's save must throw PermissionException.
                Assert.Throws<PermissionException>(() => viewersEngine.SaveConnectionsInProject(projectId, new[] { new DatabaseConnection { Name = "By the viewer" } }));
            }
            finally
            {
                // Logging back in as administrator inside finally leaves the shared fixture with
                // that session for later tests, even when the assertion above fails.
                Assert.True(_Server.Login());
            }
            // Only the administrator's connection is stored, so the refused call saved nothing.
            Assert.Equal(new[] { "By the administrator" }, _Server.Service<ProcessEngineManager>("ProcessEngineManager.soap").GetConnectionsForProject(projectId).Select(c => c.Name));
        }

        /// <summary>
        /// An automated run of a scenario whose test case has two shell steps, handed to the agent that the run
        /// names: the agent polls for each step and reports its result, which AgentMessageQueueJob (every second)
        /// takes in and moves the run on with; a result sent under another agent's name is refused. While the agent
        /// reports the first step running, the administrator is told that step as the agent's current task.
        /// </summary>
        [Fact]
        public void AgentRunsAnAutomatedScenarioAndReportsItsResults()
        {
            // One shell step per script; the agent receives them in this order.
            string[] scripts = { "make", "make install" };
            AgentServerBase agent;
            int scenarioId;
            int executionId = RunOnNewShellAgent(scripts, out agent, out scenarioId);
            string code = agent.Code;
            var engine = _Server.Service<ProcessEngineManager>("ProcessEngineManager.soap");
            engine.LoginAsAgent(code);
            // The first step reports Success and the second Failed, so the run is expected to end
            // as Failed.
            var results = new[] { ProcessElementExecutionStatus.Success, ProcessElementExecutionStatus.Failed };
            for (int i = 0; i < scripts.Length; i++)
            {
                // The 30-second budget of the current-task wait below starts here, before the step
                // is fetched.
                var watch = System.Diagnostics.Stopwatch.StartNew();
                // Each poll takes the next shell step execution from the agent's queue.
                ProcessElementExecution step = NextStep(engine, code, typeof(UnixShellProcessElementExecution));
                // Steps arrive in script order, so step i carries scripts[i].
                Assert.Equal(scripts[i], ((UnixShellProcessElement)step.ProcessingElement).ScriptContent);
                if (i == 0)
                {
                    // Reporting the first step as Executing is what the administrator's
                    // current-task query is then expected to show.
                    engine.EnqueuePEStatusUpdateMessageToServerNoResponse(code, new ProcessElementStatusUpdate { ProcessElementExecutionId = step.Id, Agent = code, ExecutionStatus = ProcessElementExecutionStatus.Executing });
                    var admin = _Server.Service<ProcessEngineManager>("ProcessEngineManager.soap");
                    ExecutedStepInfo task = null;
                    // Polls as administrator every half second until the agent has a current task
                    // or the budget runs out.
                    while ((task = admin.GetCurrentlyExecutedTaskForAgent(agent.Id)) == null && watch.Elapsed < TimeSpan.FromSeconds(30))
                    {
                        Thread.Sleep(500);
                    }
                    // The current task names the scenario and the step's test step execution.
                    Assert.Equal(new[] { scenarioId, step.TestStepExecution.Id }, new[] { task.TestScenarioId, task.TestStepExecutionId });
                    // The agent logs in again before its next reports, after the administrator's
                    // calls in between.
                    engine.LoginAsAgent(code);
                }
                var update = new ProcessElementStatusUpdate { ProcessElementExecutionId = step.Id, Agent = code, ExecutionStatus = results[i] };
                // The same update sent under another agent's code is refused.
                Assert.Throws<PermissionException>(() => engine.EnqueuePEStatusUpdateMessageToServerNoResponse("another agent", update));
                engine.EnqueuePEStatusUpdateMessageToServerNoResponse(code, update);
            }

            var scenarios = _Server.Service<TestScenarioManager>("TestScenarioManager.soap");
            var run = System.Diagnostics.Stopwatch.StartNew();
            // Waits up to 30 seconds for the scenario execution to reach Failed, which the failed
            // second step leads to.
            while (scenarios.GetStatusOfTestScenarioExecution(executionId) != TestJobExecutionStatus.Failed && run.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(500);
            }
            // The single test job execution of this scenario run.
            var done = scenarios.GetTestJobExecutionsByTestScenarioExecutionId(scenarioId, executionId).Single();
            // Step statuses follow the reported results: Success gives Passed and Failed gives
            // Failed.
            Assert.Equal(new List<TestStepExecutionStatus> { TestStepExecutionStatus.Passed, TestStepExecutionStatus.Failed }, scenarios.GetTestJobExecution(done.Id, true, false).ExecutedTestSteps.Select(s => s.Status).ToList());
        }

        /// <summary>
        /// A run aborted by the user while its agent executes the first step: the agent's next poll brings the
        /// Abort request for that step, and the run is no longer Running.
        /// </summary>
        [Fact]
        public void AbortedRunSendsItsAgentTheAbortRequest()
        {
            AgentServerBase agent;
            int scenarioId;
            int executionId = RunOnNewShellAgent(new[] { "make", "make install" }, out agent, out scenarioId);
            string code = agent.Code;
            var engine = _Server.Service<ProcessEngineManager>("ProcessEngineManager.soap");
            engine.LoginAsAgent(code);
            var watch = System.Diagnostics.Stopwatch.StartNew();
            ProcessElementExecution step = NextStep(engine, code, typeof(UnixShellProcessElementExecution));
            // The first step is reported as executing, and the loop waits until the administrator
            // sees it as the agent's current task, so the abort below meets a running step.
            engine.EnqueuePEStatusUpdateMessageToServerNoResponse(code, new ProcessElementStatusUpdate { ProcessElementExecutionId = step.Id, Agent = code, ExecutionStatus = ProcessElementExecutionStatus.Executing });
            var admin = _Server.Service<ProcessEngineManager>("ProcessEngineManager.soap");
            while (admin.GetCurrentlyExecutedTaskForAgent(agent.Id) == null && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(500);
            }

            var scenarios = _Server.Service<TestScenarioManager>("TestScenarioManager.soap");
            // The single test job execution of this run is the one aborted.
            int runId = scenarios.GetTestJobExecutionsByTestScenarioExecutionId(scenarioId, executionId).Single().Id;
            scenarios.AbortTestCaseExecution(runId);
            engine.LoginAsAgent(code);
            // The abort reaches the agent's queue as an ExecutionRequest.
            var request = (ExecutionRequest)engine.GetAndDeleteMessagForAgent(code, typeof(ExecutionRequest));
            // The null-conditional reads turn a missing request into a failed comparison with
            // nulls.
            Assert.Equal(new object[] { step.Id, ExecutionRequestType.Abort }, new object[] { request?.ProcessElementExecutionId, request?.Type });
            // A new proxy reads the run's status after the abort.
            Assert.NotEqual(TestJobExecutionStatus.Running, _Server.Service<TestScenarioManager>("TestScenarioManager.soap").GetTestJobExecution(runId, true, false).Status);
        }

        /// <summary>
        /// A load test run on a pool: its JMeter step waits in the pool's queue until JMeterAgentPoolJob (every
        /// second) hands it to the pool's agent that runs JMeter.
        /// </summary>
        [Fact]
        public void LoadTestReachesTheAgentOfItsPool()
        {
            int testCaseId;
            LoadTestProcessElementExecution load = RunLoadTestOnPool(out testCaseId);
            // The file name comes from the JMX file that RunLoadTestOnPool names "plan.jmx".
            Assert.Equal("plan.jmx", ((JMeterProcessElement)load.ProcessingElement).JMXFileName);
        }

        /// <summary>
        /// A test case edited while its load test runs: the save pins the run's step execution to a frozen copy
        /// of the step's block, whose JMeter files are rows of its own.
        /// </summary>
        [Fact]
        public void LoadTestEditedWhileItRunsIsSavedAndTheRunKeepsAFrozenBlock()
        {
            int testCaseId;
            // The run is left in progress: its JMeter step has only been handed to the agent.
            RunLoadTestOnPool(out testCaseId);
            var testCases = _Server.Service<TestCaseManager>("TestCaseManager.soap");
            TestCase edited = testCases.GetTestCaseByIdStartEditMode(testCaseId, true);
            edited.TestSteps.Single().Name = "Peak load";
            // The save must succeed while the run is still in progress.
            testCases.SaveTestCase(edited, true);

            Assert.Equal("Peak load", testCases.GetTestCaseById(testCaseId, true).TestSteps.Single().Name);
            // The step execution's row is read straight from the database, with the connection
            // string taken from the test settings.
            using (var connection = new NpgsqlConnection(NotificationTest.Setting("Database")))
            {
                connection.Open();
                // For the run's execution of the edited step, the first column is true when a
                // building block is linked, and LazyExecution must be false.
                var select = new NpgsqlCommand("select a.ProcessBuildingBlock_Id is not null, a.LazyExecution from AutomatedTestStepExecution a join TestStepExecution e on e.Id = a.Id where e.TestStep_Id = @step", connection);
                select.Parameters.AddWithValue("step", edited.TestSteps.Single().Id);
                using (var reader = select.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal(new object[] { true, false }, new object[] { reader.GetBoolean(0), reader.GetBoolean(1) });
                }
            }
        }

        /// <summary>
        /// Logs in and runs a new scenario, whose test case 'Load' has one JMeter step, on a new pool whose JMeter
        /// agent has logged in: the step execution that the agent gets, within 30 seconds.
        /// </summary>
        private LoadTestProcessElementExecution RunLoadTestOnPool(out int _testCaseId)
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var testCases = _Server.Service<TestCaseManager>("TestCaseManager.soap");
            var scenarios = _Server.Service<TestScenarioManager>("TestScenarioManager.soap");
            var engine = _Server.Service<ProcessEngineManager>("ProcessEngineManager.soap");
            // One agent named JMeter in the new folder's project; in the folder tuple, Item1 is
            // the project id and Item2 the folder id.
            engine.SaveAgentServers(new List<AgentServerBase> { new SingleAgentServer { Name = "JMeter", ProjectId = folder.Item1 } }, new List<AgentServerBase>());
            var agent = (SingleAgentServer)engine.GetAgentServerList(new[] { folder.Item1 }).Single();
            // The collection initializer adds the saved agent to the pool's AgentList.
            engine.SaveAgentServers(new List<AgentServerBase> { new AgentServerPool { Name = "Load", ProjectId = folder.Item1, AgentList = { agent } } }, new List<AgentServerBase>());
            var testCase = new TestCase
            {
                Name = "Load", ProjectId = folder.Item1, ProjectFolderId = folder.Item2,
                TestSteps = new List<TestStep> { new TestStep { Name = "Load", StepType = StepType.Step, ProcessBuildingBlock = new SimpleProcessBuildingBlock { ProcessElement = new JMeterProcessElement { JMXFile = new JMeterDataFile { Name = "plan.jmx", Data = new byte[] { 1 } } } } } }
            };
            // Saves one step whose building block holds a JMeter element with a one-byte JMX file
            // named plan.jmx.
            _testCaseId = testCases.SaveTestCase(testCase, true);
            var scenario = new TestScenario { Name = "Load test", ProjectId = folder.Item1, ProjectFolderId = folder.Item2 };
            // The scenario's only job is built from the test case as read back after saving.
            scenario.TestJobs.Add(new TestJob(testCases.GetTestCaseById(_testCaseId, false)));
            int scenarioId = scenarios.SaveTestScenario(scenario, true);
            engine.LoginAsAgent(agent.Code);
            // The keep-alive offers JMeter as the agent's capability; no status is sent.
            engine.SendKeepAlive(agent.Code, new KeepAlive { AgentCode = agent.Code, Capability = AquaAgentJobTypes.JMeter });

            // In both helpers, the second argument matches the name of the agent server that the
            // run is meant for: here the pool "Load".
            _Server.Service<TestScenarioManager>("TestScenarioManager.soap").ExecuteTestScenarioById(scenarioId, "Load", true);
            // The agent logs in again after the scenario call, before it polls.
            engine.LoginAsAgent(agent.Code);
            return (LoadTestProcessElementExecution)NextStep(engine, agent.Code, typeof(LoadTestProcessElementExecution));
        }

        /// <summary>
        /// Logs in and runs a new scenario, whose test case has one shell step per script, on a new agent of a
        /// new project that has logged in and offered shell: the scenario execution's id.
        /// </summary>
        private int RunOnNewShellAgent(string[] _scripts, out AgentServerBase _agent, out int _scenarioId)
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var testCases = _Server.Service<TestCaseManager>("TestCaseManager.soap");
            var scenarios = _Server.Service<TestScenarioManager>("TestScenarioManager.soap");
            var engine = _Server.Service<ProcessEngineManager>("ProcessEngineManager.soap");
            engine.SaveAgentServers(new List<AgentServerBase> { new SingleAgentServer { Name = "Shell", ProjectId = folder.Item1 } }, new List<AgentServerBase>());
            _agent = engine.GetAgentServerList(new[] { folder.Item1 }).Single();
            string code = _agent.Code;
            var testCase = new TestCase
            {
                Name = "Build", ProjectId = folder.Item1, ProjectFolderId = folder.Item2,
                TestSteps = _scripts.Select(script => new TestStep { Name = script, StepType = StepType.Step, ProcessBuildingBlock = new SimpleProcessBuildingBlock { ProcessElement = new UnixShellProcessElement { ScriptContent = script } } }).ToList()
            };
            var scenario = new TestScenario { Name = "Nightly build", ProjectId = folder.Item1, ProjectFolderId = folder.Item2 };
            // The test case is saved, read back and wrapped in the scenario's only job.
            scenario.TestJobs.Add(new TestJob(testCases.GetTestCaseById(testCases.SaveTestCase(testCase, true), false)));
            _scenarioId = scenarios.SaveTestScenario(scenario, true);
            engine.LoginAsAgent(code);
            // The agent offers UnixShell, the type of every step in this test case.
            engine.SendKeepAlive(code, new KeepAlive { AgentCode = code, Capability = AquaAgentJobTypes.UnixShell });
            // Starts the scenario on the agent named "Shell" and returns the new execution's id.
            return _Server.Service<TestScenarioManager>("TestScenarioManager.soap").ExecuteTestScenarioById(_scenarioId, "Shell", true);
        }

        /// <summary>The next step of the given execution type that the agent polls, within 30 seconds.</summary>
        private static ProcessElementExecution NextStep(ProcessEngineManager _engine, string _code, Type _executionType)
        {
            // Reading a message deletes it, so each step is handed out once. Polls every half
            // second and returns null if no message arrives within 30 seconds.
            ProcessElementExecution step = null;
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while ((step = (ProcessElementExecution)_engine.GetAndDeleteMessagForAgent(_code, _executionType)) == null && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(500);
            }
            return step;
        }
    }
}
