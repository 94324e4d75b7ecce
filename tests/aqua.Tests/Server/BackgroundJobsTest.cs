/*
 * Runs against a live server from ServerFixture and checks the effects of jobs the server runs on
 * its own timer. It works through the server's SOAP services and its database. Each test logs in
 * and creates a project with a unique name and its own data. It then sets up the condition a job
 * reacts to and waits until the effect shows. Age writes to the database directly so locks look
 * stale without waiting. Eventually and the inline loops poll every 500 ms or 1 s up to a time
 * limit, and the asserts that follow check the final state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using aqua.BusinessLogic;
using aqua.BusinessLogic.ProcessEngine;
using aqua.Dto;
using aqua.Dto.Reports.Plugins;
using aqua.Dto.Reports.Store;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.Dto.ProjectPlan;
using aqua.Dto.ProjectPlan.Synchronization;
using aqua.Dto.Requirements;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using aqua.Dto.Tree;
using aqua.Exceptions;
using Npgsql;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// The background jobs that the server schedules at its start, each on data the test makes: its effect is seen
    /// after the job's interval (maintenance jobs: JobManagement__MaintenanceIntervalSeconds of App.config).
    /// </summary>
    [Collection("Server")]
    public class BackgroundJobsTest
    {
        /// <summary>
        /// Fixture of the "Server" collection: every test of this class talks to the same running
        /// server.
        /// </summary>
        private readonly ServerFixture _Server;

        public BackgroundJobsTest(ServerFixture _server)
        {
            _Server = _server;
        }

        /// <summary>Dates the locks' last touch an hour back, as if their editor had left.</summary>
        private static void Age(string _table, string _idColumn, int[] _ids)
        {
            // Opens a direct connection to the server's database, using the Database setting that
            // NotificationTest reads.
            using (var connection = new NpgsqlConnection(NotificationTest.Setting("Database")))
            {
                connection.Open();
                // Table and column names are joined into the SQL text, while the time and the id
                // array are parameters. any(@ids) matches every id of the array in one statement.
                var update = new NpgsqlCommand("update " + _table + " set TouchTime = @time where " + _idColumn + " = any(@ids)", connection);
                update.Parameters.AddWithValue("time", DateTime.Now.AddHours(-1));
                update.Parameters.AddWithValue("ids", _ids);
                // One updated row per id is required, so a lock row that is missing fails here
                // rather than later in the release check.
                Assert.Equal(_ids.Length, update.ExecuteNonQuery());
            }
        }

        /// <summary>BaseObjectLockMaintenanceJob, ReportDefinitionLockMaintenanceJob: locks untouched for ten minutes go.</summary>
        [Fact]
        public void StaleEditLocksAreReleased()
        {
            Assert.True(_Server.Login());
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            var reports = _Server.Service<ReportManager>("ReportManager.soap");
            var items = _Server.Service<BaseObjectManager>("BaseObjectManager.soap");
            // The GUID in the name keeps projects from repeated runs apart on the same database.
            int projectId = projects.CreateProject("Locks " + Guid.NewGuid().ToString("N"), 0, false, false).ProjectId;
            int folderId = projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Folder" });

            // SaveRequirement returns the new requirement's id, which is collected here for the
            // lock checks and for Age.
            int[] requirementIds = new[] { "A", "B" }.Select(n => requirements.SaveRequirement(new Requirement { Name = "Locked " + n, ProjectId = projectId, ProjectFolderId = folderId }, true)).ToArray();
            int[] reportIds = new[] { "A", "B" }.Select(n => reports.SaveReportDefinition(new ReportDefinition { Name = "Locked " + n, ProjectId = projectId, Definition = new byte[] { 1 } }, false).Id).ToArray();
            foreach (int id in requirementIds)
            {
                requirements.GetRequirementByIdStartEditMode(id);
            }
            foreach (int id in reportIds)
            {
                reports.StartReportDefinitionEditMode(id);
            }
            // An invalid id of -1 is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => reports.StartReportDefinitionEditMode(-1));
            Assert.All(requirementIds, id => Assert.True(items.GetBaseObjectLockingStatus(id).LockedForEdit));
            Assert.All(reportIds, id => Assert.True(reports.GetReportDefinitionLockingStatus(id).LockedForEdit));

            // Moves both lock tables' TouchTime back one hour, well past the ten-minute limit, so
            // the next maintenance run treats these locks as stale.
            Age("ObjectLock", "ObjectId", requirementIds);
            Age("ReportDefinitionLock", "ReportDefinitionId", reportIds);
            // A fixed wait rather than polling. It has to last longer than the maintenance
            // interval set in App.config, or the checks below still see the locks.
            Thread.Sleep(TimeSpan.FromSeconds(5));

            Assert.All(requirementIds, id => Assert.False(items.GetBaseObjectLockingStatus(id).LockedForEdit));
            Assert.All(reportIds, id => Assert.False(reports.GetReportDefinitionLockingStatus(id).LockedForEdit));
        }

        /// <summary>CopyWorkerJob (every 5 s) copies the items of a folder for a copy job the user started.</summary>
        [Fact]
        public void FolderCopyJobCopiesTheItems()
        {
            Assert.True(_Server.Login());
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            int projectId = projects.CreateProject("Copy " + Guid.NewGuid().ToString("N"), 0, false, false).ProjectId;
            int sourceId = projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Source" });
            int targetId = projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Target" });
            foreach (string name in new[] { "Copied A", "Copied B" })
            {
                requirements.SaveRequirement(new Requirement { Name = name, ProjectId = projectId, ProjectFolderId = sourceId }, true);
            }

            // Copying a folder onto itself is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => projects.StartProjectFolderCopyJob(sourceId, projectId, sourceId, projectId, false));
            int copyJobId = projects.StartProjectFolderCopyJob(sourceId, projectId, targetId, projectId, false);
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Polls every 500 ms for up to 30 s. If the job has not finished by then, the checks
            // below report what the job left.
            while (!projects.GetProjectFolderCopyJobInfo(copyJobId).Finished && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(500);
            }

            Assert.False(projects.GetProjectFolderCopyJobInfo(copyJobId).Failed);
            // Lists only the requirements in the target folder. Sorting the names makes the check
            // independent of the order in which the job copied them.
            var copies = projects.GetItemsInProject(ObjectType.Requirement, CultureInfo.InvariantCulture, projectId, targetId, true, false, null, null, null, null).Items;
            Assert.Equal(new[] { "Copied A", "Copied B" }, copies.Select(i => i.Name).OrderBy(n => n).ToArray());
        }

        /// <summary>Waits up to 30 s for a condition a job brings about.</summary>
        private static bool Eventually(Func<bool> _condition)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (!_condition() && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(500);
            }
            // Checked once more after the loop, so a condition that becomes true right at the
            // limit still counts.
            return _condition();
        }

        /// <summary>ProjectPlanSynchronizationJob (every 5 s): renamed items rename the plan activities that follow them.</summary>
        [Fact]
        public void PlanActivitiesFollowTheirItemsNames()
        {
            Assert.True(_Server.Login());
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            var plans = _Server.Service<ProjectPlanManager>("ProjectPlanManager.soap");
            int projectId = projects.CreateProject("Plan sync " + Guid.NewGuid().ToString("N"), 0, false, false).ProjectId;
            int folderId = projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Folder" });
            // Each requirement is read back after saving, so its activity refers to the stored
            // object with its id.
            Requirement[] items = new[] { "A", "B" }.Select(n => requirements.GetRequirementById(requirements.SaveRequirement(new Requirement { Name = "Item " + n, ProjectId = projectId, ProjectFolderId = folderId }, true))).ToArray();
            // Only the first activity (i == 0) synchronizes its name. The second does not, and it
            // shows that only synchronized activities change.
            var activities = items.Select((item, i) => new ProjectPlanActivity { Name = item.Name, Sorting = i, BaseObject = item, SynchronizationInfo = new ProjectPlanActivitySynchronizationInfo { SynchronizeName = i == 0 } }).ToList();
            int planId = plans.SaveProjectPlanWithActivities(new ProjectPlanWithActivities(new ProjectPlan { Name = "Release", Project = projects.GetProjectById(projectId, false), ProjectFolderId = folderId }, activities), true);

            // Both items are renamed through edit mode, so only the synchronized activity should
            // pick up a new name.
            foreach (var item in items)
            {
                Requirement edited = requirements.GetRequirementByIdStartEditMode(item.Id);
                edited.Name += " renamed";
                requirements.SaveRequirement(edited, true);
            }
            // An unknown id throws ObjectNotFoundException.
            Assert.Throws<ObjectNotFoundException>(() => requirements.GetRequirementByIdStartEditMode(-1));

            // The expected activity name is the item's full name, built from its id, its type and
            // the new name, not the bare name.
            string followed = aquaThinBaseObject.GetFullName(items[0].Id, ObjectType.Requirement, "Item A renamed");
            Assert.True(Eventually(() => plans.GetProjectPlanActivities(planId).Any(a => a.Name == followed)));
            // The non-synchronized activity B still holds its original name "Item B" after
            // activity A has changed.
            Assert.Contains("Item B", plans.GetProjectPlanActivities(planId).Select(a => a.Name));
        }

        /// <summary>
        /// TestScenarioSchedulingJob (every 5 s, over the minutes since its last run): a schedule due this minute runs
        /// its scenario if its agent, or an agent of its pool, keeps alive; the schedule on an agent that never did is
        /// left out.
        /// </summary>
        [Fact]
        public void ScheduledScenarioRunsOnItsOnlineAgent()
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var testCases = _Server.Service<TestCaseManager>("TestCaseManager.soap");
            var scenarios = _Server.Service<TestScenarioManager>("TestScenarioManager.soap");
            var engine = _Server.Service<ProcessEngineManager>("ProcessEngineManager.soap");
            // The two single agents are saved first so that Online gets a code and can be put into
            // the pool.
            engine.SaveAgentServers(new List<AgentServerBase> { new SingleAgentServer { Name = "Online", ProjectId = folder.Item1 }, new SingleAgentServer { Name = "Offline", ProjectId = folder.Item1 } }, new List<AgentServerBase>());
            var online = (SingleAgentServer)engine.GetAgentServerList(new[] { folder.Item1 }).Single(a => a.Name == "Online");
            // The pool contains only Online, so the pool's schedule can run while Offline never
            // sends a keep-alive.
            engine.SaveAgentServers(new List<AgentServerBase> { new AgentServerPool { Name = "Pool", ProjectId = folder.Item1, AgentList = { online } } }, new List<AgentServerBase>());
            string code = online.Code;
            var scenario = new TestScenario { Name = "Nightly", ProjectId = folder.Item1, ProjectFolderId = folder.Item2 };
            scenario.TestJobs.Add(new TestJob(testCases.GetTestCaseById(testCases.SaveTestCase(new TestCase { Name = "Login", ProjectId = folder.Item1, ProjectFolderId = folder.Item2 }, true), false)));
            int scenarioId = scenarios.SaveTestScenario(scenario, true);
            // Due one minute ahead, so the job reaches this minute only after all three schedules
            // are saved.
            DateTime due = DateTime.Now.AddMinutes(1);
            foreach (string agent in new[] { "Online", "Offline", "Pool" })
            {
                scenarios.SaveTestScenarioSchedule(new TestScenarioSchedule { Name = "On " + agent, AgentName = agent, StartTime = due }, scenarioId);
            }

            // Only Online logs in and sends a keep-alive, which is what makes its schedule and the
            // pool's schedule runnable.
            engine.LoginAsAgent(code);
            engine.SendKeepAlive(code, new KeepAlive { AgentCode = code, Capability = AquaAgentJobTypes.UnixShell });
            scenarios = _Server.Service<TestScenarioManager>("TestScenarioManager.soap");
            var watch = System.Diagnostics.Stopwatch.StartNew();
            // Polls every second for up to 90 s, enough for the due minute to come and for the job
            // to run, until the first execution appears.
            while (scenarios.GetTestScenarioExecutionsByTestScenario(scenarioId).Count == 0 && watch.Elapsed < TimeSpan.FromSeconds(90))
            {
                Thread.Sleep(1000);
            }
            // Six more seconds, longer than one 5 s job interval, give any other schedule due in
            // the same minute time to start before the count is checked.
            Thread.Sleep(TimeSpan.FromSeconds(6));

            // Exactly the Online and Pool schedules produce executions, and Offline's produces
            // none. Sorting by name makes the check independent of start order.
            Assert.Equal(new[] { "On Online", "On Pool" }, scenarios.GetTestScenarioExecutionsByTestScenario(scenarioId).Select(e => e.ScheduleName).OrderBy(n => n));
        }
    }
}
