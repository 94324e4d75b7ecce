/*
 * Tests of operations on several items: edit locks and stale-version checks, new item versions,
 * field updates, copies that must not share content with their source, deletion to the recycle
 * bin, and batch operations that the server runs as long-running tasks. Each test makes a new
 * project and folder with ItemsTest.NewFolder, adds requirements with NewRequirements and reads
 * results back as sorted names with Names. A batch call returns task info at once. Finished polls
 * PollingManager until the task reports finished, so assertions after it see the completed work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using aqua.BusinessLogic;
using aqua.Dto;
using aqua.Dto.BaseObject;
using aqua.Dto.Customization;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.Shell;
using aqua.Dto.Requirements;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using aqua.Dto.Tree;
using aqua.Exceptions;
using aqua.Fields.Update;
using aqua.LongRunningTask;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// Operations on several items at once: edit locks, field updates, copy, delete to the recycle
    /// bin, and the batch operations that run as long-running tasks and are polled.
    /// </summary>
    [Collection("Server")]
    public class ItemOperationsTest
    {
        /// <summary>
        /// Fixture shared by the "Server" collection; each test signs in on it first.
        /// </summary>
        private readonly ServerFixture _Server;

        public ItemOperationsTest(ServerFixture _server)
        {
            _Server = _server;
        }

        /// <summary>
        /// Saves one requirement per name in the folder (Item1 is the project id, Item2 the folder
        /// id) and returns the ids in the order of the names.
        /// </summary>
        private int[] NewRequirements(Tuple<int, int> _folder, params string[] _names)
        {
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            return _names.Select(name => requirements.SaveRequirement(new Requirement { Name = name, ProjectId = _folder.Item1, ProjectFolderId = _folder.Item2 }, true)).ToArray();
        }

        /// <summary>
        /// Names are sorted so that asserts don't depend on the server's order; _inRecycleBin lists
        /// the recycle bin of that folder instead.
        /// </summary>
        private string[] Names(Tuple<int, int> _folder, int _folderId, bool _inRecycleBin = false)
        {
            return _Server.Service<ProjectManager>("ProjectManager.soap").GetProjectFolderContent(_folder.Item1, _folderId, _inRecycleBin, false).Select(item => item.Name).OrderBy(name => name).ToArray();
        }

        /// <summary>
        /// Polls at most 300 times at 100 ms, about 30 s, then fails the test if the task has still
        /// not finished; returns the last task info it read.
        /// </summary>
        private LongRunningTaskInfo Finished(LongRunningTaskInfo _task)
        {
            var polling = _Server.Service<PollingManager>("PollingManager.soap");
            // The check runs before the first sleep, so a task that has already finished returns
            // at once without polling.
            for (int i = 0; i < 300 && !_task.IsFinished(); i++)
            {
                Thread.Sleep(100);
                _task = polling.GetLongRunningTaskInfo(_task.Guid);
            }
            Assert.True(_task.IsFinished());
            return _task;
        }

        [Fact]
        public void EditLocksAreTakenAndRefusedForStaleVersions()
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var items = _Server.Service<BaseObjectManager>("BaseObjectManager.soap");
            int[] ids = NewRequirements(folder, "Locked", "Stale");
            // Current version of the first item, needed to take its edit lock.
            int version = items.GetThinBaseObject(ids[0]).Version;

            // The lock succeeds because the version passed is current.
            items.StartEditMode(ids[0], version, false);
            Assert.True(items.GetBaseObjectLockingStatus(ids[0]).LockedForEdit);
            items.CancelEditMode(ids[0]);
            Assert.False(items.GetBaseObjectLockingStatus(ids[0]).LockedForEdit);
            // A version ahead of the one just read is refused, and no lock is left on ids[1].
            Assert.Throws<ObjectModifiedInBetweenException>(() => items.StartEditMode(ids[1], version + 1, false));
            Assert.False(items.GetBaseObjectLockingStatus(ids[1]).LockedForEdit);
        }

        [Fact]
        public void StaleCopiesAreNotSaved()
        {
            Assert.True(_Server.Login());
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            int id = NewRequirements(ItemsTest.NewFolder(_Server), "Shared")[0];
            // stale is read without a lock, fresh with the edit lock; both start at the same
            // version.
            Requirement stale = requirements.GetRequirementById(id);
            Requirement fresh = requirements.GetRequirementByIdStartEditMode(id);

            fresh.Name = "Saved first";
            // Saving fresh moves the item on, so the version in stale is out of date.
            requirements.SaveRequirement(fresh, true);
            stale.Name = "Saved stale";
            Assert.Throws<ObjectModifiedInBetweenException>(() => requirements.SaveRequirement(stale, true));
            // The first save survives the rejected one.
            Assert.Equal("Saved first", requirements.GetRequirementById(id).Name);
        }

        [Fact]
        public void NewVersionsAreFoundByTheirItemVersion()
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            var items = _Server.Service<BaseObjectManager>("BaseObjectManager.soap");
            // The out value is not needed.
            ProjectTemplate template = projects.GetTemplateForEdit(folder.Item1, 0, 0, out _);
            // Two item-version values whose ids, 9201 and 9202, the test picks itself; 2.0 sits at
            // position 1.
            template.ItemVersionFieldValueSet = new FieldValueSet { PropertyName = "ItemVersion", FieldValues = { new FieldValue { Id = 9201, Name = "1.0" }, new FieldValue { Id = 9202, Name = "2.0", Position = 1 } } };
            projects.SaveProjectTemplateNoWorkflowChanges(template);
            int[] ids = NewRequirements(folder, "First", "Second");

            // Asks for a version 9202 copy of ids[0] only.
            items.CreateNewVersionsOfObjects(folder.Item1, new List<int> { ids[0] }, 9202, null);
            // The new version appears in the same folder under the same name "First" but with
            // another id.
            int newVersion = projects.GetProjectFolderContent(folder.Item1, folder.Item2, false, false).Single(item => item.Id != ids[0] && item.Name == "First").Id;
            // The map has one entry, from ids[0] to its new version; ids[1] has none, so it is
            // absent.
            Assert.Equal(new Dictionary<int, int> { { ids[0], newVersion } }, items.GetBaseObjectsWithParticularNewVersion(folder.Item1, ids, 9202));
        }

        [Fact]
        public void NewVersionsAreRefusedForItemsAlreadyAtThatItemVersion()
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            ProjectTemplate template = projects.GetTemplateForEdit(folder.Item1, 0, 0, out _);
            template.ItemVersionFieldValueSet = new FieldValueSet { PropertyName = "ItemVersion", FieldValues = { new FieldValue { Id = 9201, Name = "1.0" }, new FieldValue { Id = 9202, Name = "2.0", Position = 1 } } };
            projects.SaveProjectTemplateNoWorkflowChanges(template);
            // This item is saved already at version 9202.
            int id = _Server.Service<RequirementManager>("RequirementManager.soap").SaveRequirement(new Requirement { Name = "Current", ItemVersion = 9202, ProjectId = folder.Item1, ProjectFolderId = folder.Item2 }, true);

            // A new version at the value the item already has is refused with ArgumentException,
            // and the folder still holds only the one item.
            Assert.Throws<ArgumentException>(() => _Server.Service<BaseObjectManager>("BaseObjectManager.soap").CreateNewVersionsOfObjects(folder.Item1, new List<int> { id }, 9202, null));
            Assert.Equal(new[] { "Current" }, Names(folder, folder.Item2));
        }

        [Fact]
        public void ItemsAreUpdatedCopiedAndDeleted()
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var items = _Server.Service<BaseObjectManager>("BaseObjectManager.soap");
            var testCases = _Server.Service<TestCaseManager>("TestCaseManager.soap");
            // A second folder in the same project that receives the copies.
            int target = _Server.Service<ProjectManager>("ProjectManager.soap").CreateProjectFolder(new ProjectFolder { ProjectId = folder.Item1, Name = "Copies" });
            int[] ids = NewRequirements(folder, "First", "Second");
            int testCaseId = testCases.SaveTestCase(new TestCase
            {
                Name = "Steps", ProjectId = folder.Item1, ProjectFolderId = folder.Item2,
                TestSteps = new List<TestStep> { new TestStep { Name = "One" }, new TestStep { Name = "Two" } }
            }, true);
            var scenarios = _Server.Service<TestScenarioManager>("TestScenarioManager.soap");
            var scenario = new TestScenario { Name = "Suite", ProjectId = folder.Item1, ProjectFolderId = folder.Item2 };
            // The scenario's one job points at the test case, so the copy must repoint it.
            scenario.TestJobs.Add(new TestJob(testCases.GetTestCaseById(testCaseId, false)));
            int scenarioId = scenarios.SaveTestScenario(scenario, true);

            // Updates are keyed by item id, each with its own list of field updaters, and applied
            // in one call.
            var update = new FieldUpdateSet();
            update.Updates[ids[0]] = new List<FieldUpdater> { new FieldUpdater("Name", "First updated") };
            update.Updates[ids[1]] = new List<FieldUpdater> { new FieldUpdater("Name", "Second updated") };
            items.UpdateBaseObjectProperties(update, false);
            // The rename ran first, so the copy of ids[0] carries the name "First updated"; the
            // test case and the scenario are copied along with it.
            items.CopyObjects(new List<int> { ids[0], testCaseId, scenarioId }, folder.Item1, target, folder.Item1, null, null);
            // Judging by the recycle bin listing below, true sends the item to the recycle bin.
            items.DeleteBaseObjects(new List<int> { ids[1] }, true);

            Assert.Equal(new[] { "First updated", "Steps", "Suite" }, Names(folder, folder.Item2));
            Assert.Equal(new[] { "First updated", "Steps", "Suite" }, Names(folder, target));
            Assert.Equal(new[] { "Second updated" }, Names(folder, folder.Item2, true));
            // Names in the target folder are unique, so they can key a dictionary of copy ids.
            var copies = _Server.Service<ProjectManager>("ProjectManager.soap").GetProjectFolderContent(folder.Item1, target, false, false).ToDictionary(item => item.Name, item => item.Id);
            // The copy has its own steps, and the original keeps its steps.
            Assert.Equal(new[] { "One", "Two" }, testCases.GetTestCaseById(copies["Steps"], true).TestSteps.Select(s => s.Name));
            Assert.Equal(new[] { "One", "Two" }, testCases.GetTestCaseById(testCaseId, true).TestSteps.Select(s => s.Name));
            // The copied scenario's job points at the copied test case, while the original
            // scenario still points at the original test case.
            Assert.Equal(new[] { copies["Steps"] }, scenarios.GetTestScenarioById(copies["Suite"]).TestJobs.Select(j => j.TestCaseId));
            Assert.Equal(new[] { testCaseId }, scenarios.GetTestScenarioById(scenarioId).TestJobs.Select(j => j.TestCaseId));
        }

        [Fact]
        public void CopiedScriptsAreEditedWithoutTheirOriginals()
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var scripts = _Server.Service<ScriptManager>("ScriptManager.soap");
            int target = _Server.Service<ProjectManager>("ProjectManager.soap").CreateProjectFolder(new ProjectFolder { ProjectId = folder.Item1, Name = "Copies" });
            int id = scripts.SaveScript(new Script { Name = "Shell", ProjectId = folder.Item1, ProjectFolderId = folder.Item2, ProcessBuildingBlock = new SimpleProcessBuildingBlock { ProcessElement = new UnixShellProcessElement { ScriptContent = "echo one" } } }, null, null, null, true);

            _Server.Service<BaseObjectManager>("BaseObjectManager.soap").CopyObjects(new List<int> { id }, folder.Item1, target, folder.Item1, null, null);
            // The target folder holds only the copy, so Single picks it.
            Script copy = scripts.GetScriptByIdStartEditMode(_Server.Service<ProjectManager>("ProjectManager.soap").GetProjectFolderContent(folder.Item1, target, false, false).Single().Id);
            ((UnixShellProcessElement)copy.ProcessBuildingBlock.ProcessElement).ScriptContent = "echo copy";
            scripts.SaveScript(copy, null, null, null, true);
            // Editing the copy leaves the original script's content as it was.
            Assert.Equal(new[] { "echo one", "echo copy" }, new[] { id, copy.Id }.Select(i => ((UnixShellProcessElement)scripts.GetScriptById(i).ProcessBuildingBlock.ProcessElement).ScriptContent));
        }

        [Fact]
        public void CopiedTestCasesAreEditedWithoutTheirOriginals()
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var testCases = _Server.Service<TestCaseManager>("TestCaseManager.soap");
            int target = _Server.Service<ProjectManager>("ProjectManager.soap").CreateProjectFolder(new ProjectFolder { ProjectId = folder.Item1, Name = "Copies" });
            int id = testCases.SaveTestCase(new TestCase
            {
                Name = "Steps", ProjectId = folder.Item1, ProjectFolderId = folder.Item2,
                TestSteps = new List<TestStep> { new TestStep { Name = "Shell", ProcessBuildingBlock = new SimpleProcessBuildingBlock { ProcessElement = new UnixShellProcessElement { ScriptContent = "echo step" } } } }
            }, true);

            _Server.Service<BaseObjectManager>("BaseObjectManager.soap").CopyObjects(new List<int> { id }, folder.Item1, target, folder.Item1, null, null);
            // The target folder holds only the copy; true is passed to both the fetch and the save
            // of the test case.
            TestCase copy = testCases.GetTestCaseByIdStartEditMode(_Server.Service<ProjectManager>("ProjectManager.soap").GetProjectFolderContent(folder.Item1, target, false, false).Single().Id, true);
            ((UnixShellProcessElement)copy.TestSteps[0].ProcessBuildingBlock.ProcessElement).ScriptContent = "echo step copy";
            testCases.SaveTestCase(copy, true);
            // The copy's step content changed while the original step still reads "echo step".
            Assert.Equal(new[] { "echo step", "echo step copy" }, new[] { id, copy.Id }.Select(i => ((UnixShellProcessElement)testCases.GetTestCaseById(i, true).TestSteps[0].ProcessBuildingBlock.ProcessElement).ScriptContent));
        }

        [Fact]
        public void BatchOperationsRunAsPolledTasks()
        {
            Assert.True(_Server.Login());
            var folder = ItemsTest.NewFolder(_Server);
            var items = _Server.Service<BaseObjectManager>("BaseObjectManager.soap");
            var polling = _Server.Service<PollingManager>("PollingManager.soap");
            int target = _Server.Service<ProjectManager>("ProjectManager.soap").CreateProjectFolder(new ProjectFolder { ProjectId = folder.Item1, Name = "Target" });
            // One request for the three requirements A, B and C, reused by every batch call below.
            var request = new BatchOperationByItemListRequest { ProjectId = folder.Item1, ObjectType = ObjectType.Requirement, ItemIds = NewRequirements(folder, "A", "B", "C").ToList() };

            // Each batch call is waited on before the next one starts.
            Finished(items.BatchOperationUpdateItemsProperties(request, new List<FieldUpdater> { new FieldUpdater("ImplementedIn", "5.0") }));
            // "copy" is appended to each name, so A yields "A copy".
            Finished(items.BatchOperationCopyItemsInProject(request, target, "copy"));
            // The originals move into the target too, so it then holds all six items.
            Finished(items.BatchOperationMoveItemsInProject(request, target));
            Assert.Equal(new[] { "A", "A copy", "B", "B copy", "C", "C copy" }, Names(folder, target));
            // 5.0, set by the batch update, is the only version value in the project.
            Assert.Equal(new[] { "5.0" }, _Server.Service<RequirementManager>("RequirementManager.soap").GetRequirementAheadVersionsForProject(folder.Item1));

            // The request still lists the ids of A, B and C, which now sit in the target folder.
            LongRunningTaskInfo deleted = Finished(items.BatchOperationDeleteItems(request));
            Assert.Equal(LongRunningTaskType.DeleteItemsByItemList, deleted.TaskType);
            // The status the polling service reports matches the one in the finished task info.
            Assert.Equal(deleted.Status, polling.GetLongRunningTaskStatus(deleted.Guid));
            Assert.Equal(new[] { "A copy", "B copy", "C copy" }, Names(folder, target));
            // An unknown task GUID throws instead of returning a status.
            Assert.Throws<ObjectNotFoundException>(() => polling.GetLongRunningTaskStatus(Guid.NewGuid().ToString()));
        }
    }
}
