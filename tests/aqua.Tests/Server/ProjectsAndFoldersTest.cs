/*
 * Tests the project and folder services on the shared "Server" fixture: creating, renaming,
 * copying and deleting projects and folders, browsing items, and favourites. Small helpers build
 * folders and requirements and read requirement counts. WaitFor polls background work such as copy
 * jobs, cross-project moves and asynchronous deletes until it ends. Every project name goes
 * through Unique, so repeated runs against the same database do not collide.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using aqua.BusinessLogic;
using aqua.BusinessLogic.ServerSide.Objects.CopyJob;
using aqua.DataFetch;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.FolderCaching;
using aqua.Dto.Requirements;
using aqua.Dto.Tree;
using aqua.Exceptions;
using aqua.LongRunningTask;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// Projects and their folder trees (ProjectManager): blank and copied projects, folders, copy
    /// jobs and deletes, the item browser, favourites.
    /// </summary>
    [Collection("Server")]
    public class ProjectsAndFoldersTest
    {
        private readonly ServerFixture _Server;
        private readonly ProjectManager _Projects;
        private readonly RequirementManager _Requirements;

        public ProjectsAndFoldersTest(ServerFixture _server)
        {
            _Server = _server;
            Assert.True(_Server.Login());
            _Projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            _Requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
        }

        internal static string Unique(string _name)
        {
            // Appends a space and the first 8 hex digits of a new GUID, so "Blank" becomes a
            // 14-character name.
            return _name + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        private int Folder(int _projectId, string _name, int _parentId = 0)
        {
            // Parent 0 is the project root, the same value the tests pass to
            // GetProjectFolderNamesByParent to list top-level folders.
            return _Projects.CreateProjectFolder(new ProjectFolder { ProjectId = _projectId, Name = _name, ParentProjectFolderId = _parentId });
        }

        private void AddRequirements(int _projectId, int _folderId, params string[] _names)
        {
            foreach (string name in _names)
            {
                _Requirements.SaveRequirement(new Requirement { Name = name, ProjectId = _projectId, ProjectFolderId = _folderId }, true);
            }
        }

        private long Requirements(int _projectId, int _folderId)
        {
            // With the flag true, subfolders are counted too. Folder 0 therefore sums the whole
            // project, as the checks on moved and copied folders rely on.
            return _Projects.GetElementCountForProjectFolder(_projectId, _folderId, true).RequirementsCount;
        }

        private static void WaitFor(Func<bool> _done)
        {
            // At most 120 polls 500 ms apart, about 60 seconds. The final assert re-evaluates the
            // condition, so a timeout fails the test.
            for (int i = 0; i < 120 && !_done(); i++)
            {
                Thread.Sleep(500);
            }
            Assert.True(_done());
        }

        [Fact]
        public void BlankProjectsRenameAndUniqueNames()
        {
            string first = Unique("Blank"), second = Unique("Blank");
            int firstId = _Projects.CreateProject(first, 0, false, false).ProjectId;
            _Projects.CreateProject(second, 0, false, false);
            Assert.False(_Projects.IsProjectNameUnique(first));
            Assert.True(_Projects.IsProjectNameUnique(first + " renamed"));
            // A blank name is never reported as unique.
            Assert.False(_Projects.IsProjectNameUnique(" "));

            Project project = _Projects.GetProjectWithContainersById(firstId, ProjectContainers.ProjectTemplate);
            project.Name = first + " renamed";
            // Saving a renamed existing project returns its own id rather than creating a new
            // project.
            Assert.Equal(firstId, _Projects.SaveProject(project, 0, false));
            Assert.Equal(first + " renamed", _Projects.GetProjectNameById(firstId));
            Assert.Contains(first + " renamed", _Projects.GetProjectNamesListByCustomer());

            Assert.Throws<ArgumentException>(() => _Projects.CreateProject(second, 0, false, false));
            Assert.Throws<ArgumentException>(() => _Projects.CreateProject(" ", 0, false, false));
        }

        [Fact]
        public void FoldersCreateRenameMoveBatchAndContent()
        {
            int projectId = _Projects.CreateProject(Unique("Folders"), 0, false, false).ProjectId;
            int a = Folder(projectId, "A"), b = Folder(projectId, "B");
            // A second "A" at the same level throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => Folder(projectId, "A"));
            Assert.True(_Projects.RenameProjectFolder(a, "A2", projectId));
            // Renaming returns false, without throwing, when a sibling already has the target
            // name; here a was just renamed to "A2".
            Assert.False(_Projects.RenameProjectFolder(b, "A2", projectId));
            Assert.Equal(new[] { "A2", "B" }, _Projects.GetProjectFolderNamesByParent(0, projectId).OrderBy(n => n));

            AddRequirements(projectId, b, "One", "Two");
            ProjectFolderCounts counts = _Projects.GetElementCountForProjectFolder(projectId, b, true);
            Assert.Equal(2, counts.RequirementsCount);
            Assert.Equal(0, counts.DefectsCount);
            Assert.Equal(0, counts.TestCasesCount);

            // B becomes a child of A2, carrying its two requirements with it.
            Assert.True(_Projects.MoveProjectFolder(b, projectId, a));
            Assert.Equal(new[] { "B" }, _Projects.GetProjectFolderNamesByParent(a, projectId));
            // Moving A2 under its own child B is rejected.
            Assert.Throws<ArgumentException>(() => _Projects.MoveProjectFolder(a, projectId, b));

            // Paths are split on '/', so "X/Y" creates Y inside X. b's direct children are then
            // only X and Z.
            _Projects.BatchCreateProjectFolders(projectId, b, new[] { "X", "X/Y", "Z" }, '/');
            Assert.Equal(new[] { "X", "Z" }, _Projects.GetProjectFolderNamesByParent(b, projectId).OrderBy(n => n));
            // A further batch into the same parent b is expected to fail with ArgumentException.
            Assert.Throws<ArgumentException>(() => _Projects.BatchCreateProjectFolders(projectId, b, new[] { "W" }, '/'));

            Assert.Equal(2, _Projects.GetProjectFolderContent(projectId, a, false, true).Count);
            FolderContentResponse content = _Projects.GetProjectFolderContent(ObjectType.Requirement, new FolderContentRequest { ProjectId = projectId, FolderId = a, Recursive = true });
            // A recursive fetch from A2 finds the two requirements that now sit in B below it.
            Assert.Equal(new[] { "One", "Two" }, content.Items.Select(i => i.Item.Name).OrderBy(n => n));

            // moved to another project, the folder leaves its source behind empty and is deleted there
            int otherId = _Projects.CreateProject(Unique("Folders"), 0, false, false).ProjectId;
            var polling = _Server.Service<PollingManager>("PollingManager.soap");
            // The move runs as a long-running task, identified by its Guid, that is polled until
            // it is no longer Running.
            string move = _Projects.MoveProjectFolderBetweenProjects(projectId, a, otherId, 0).Guid;
            WaitFor(() => polling.GetLongRunningTaskStatus(move) != LongRunningTaskStatus.Running);
            Assert.Equal(LongRunningTaskStatus.Succeeded, polling.GetLongRunningTaskStatus(move));
            Assert.Empty(_Projects.GetProjectFolderNamesByParent(0, projectId));
            Assert.Equal(new[] { "A2" }, _Projects.GetProjectFolderNamesByParent(0, otherId));
            // The requirements arrive with the folder; counting recursively from the root of the
            // other project finds both.
            Assert.Equal(2, Requirements(otherId, 0));
        }

        [Fact]
        public void ProjectsFromAnotherProject()
        {
            int sourceId = _Projects.CreateProject(Unique("Source"), 0, false, false).ProjectId;
            AddRequirements(sourceId, Folder(sourceId, "Folder"), "One", "Two");
            int sourceTemplateId = _Projects.GetProjectWithContainersById(sourceId, ProjectContainers.ProjectTemplate).ProjectTemplate.Id;

            // Created from the source with the last flag true, the new project uses the source's
            // template until SeparateProjectTemplate gives it its own.
            int sharedId = _Projects.CreateProject(Unique("Shared"), sourceId, false, true).ProjectId;
            Assert.Equal(sourceTemplateId, _Projects.GetProjectWithContainersById(sharedId, ProjectContainers.ProjectTemplate).ProjectTemplate.Id);
            _Projects.SeparateProjectTemplate(sharedId);
            Assert.NotEqual(sourceTemplateId, _Projects.GetProjectWithContainersById(sharedId, ProjectContainers.ProjectTemplate).ProjectTemplate.Id);

            string copyName = Unique("Copy");
            int copyId = _Projects.CreateProjectAsCopy(copyName, sourceId, false);
            Assert.NotEqual(sourceTemplateId, _Projects.GetProjectWithContainersById(copyId, ProjectContainers.ProjectTemplate).ProjectTemplate.Id);
            // A copy whose name is already taken is rejected, just like a plain create.
            Assert.Throws<ArgumentException>(() => _Projects.CreateProjectAsCopy(copyName, sourceId, false));

            // With the third flag true, items are copied in the background. The returned CopyJobId
            // is non-zero and is polled until it has finished.
            var withItems = _Projects.CreateProject(Unique("With items"), sourceId, true, false);
            Assert.NotEqual(0, withItems.CopyJobId);
            WaitFor(() => _Projects.GetProjectFolderCopyJobInfo(withItems.CopyJobId).Finished);
            Assert.Equal(2, Requirements(withItems.ProjectId, 0));
        }

        [Fact]
        public void FolderCopyJobAndDeletes()
        {
            int projectId = _Projects.CreateProject(Unique("Copy job"), 0, false, false).ProjectId;
            int source = Folder(projectId, "Source"), target = Folder(projectId, "Target");
            AddRequirements(projectId, source, "One", "Two");
            // Copying a folder onto itself is rejected before any job starts.
            Assert.Throws<ArgumentException>(() => _Projects.StartProjectFolderCopyJob(source, projectId, source, projectId, false));

            int jobId = _Projects.StartProjectFolderCopyJob(source, projectId, target, projectId, false);
            WaitFor(() => _Projects.GetProjectFolderCopyJobInfo(jobId).Finished);
            Assert.False(_Projects.GetProjectFolderCopyJobInfo(jobId).Failed);
            Assert.Equal(2, Requirements(projectId, target));

            _Projects.DeleteProjectFolder(target);
            Assert.Equal(new[] { "Source" }, _Projects.GetProjectFolderNamesByParent(0, projectId));

            var polling = _Server.Service<PollingManager>("PollingManager.soap");
            Func<LongRunningTaskInfo, bool> finished = task => polling.GetLongRunningTaskStatus(task.Guid) != LongRunningTaskStatus.Running;
            // Despite the true flag, the call still returns a task to wait for. Source holds two
            // requirements and must survive it.
            LongRunningTaskInfo onlyIfEmpty = _Projects.DeleteProjectFolderAsync(source, true);
            WaitFor(() => finished(onlyIfEmpty));
            Assert.Equal(new[] { "Source" }, _Projects.GetProjectFolderNamesByParent(0, projectId));
            // With the flag false the same delete removes Source and its contents, leaving the
            // root empty.
            LongRunningTaskInfo delete = _Projects.DeleteProjectFolderAsync(source, false);
            WaitFor(() => finished(delete));
            Assert.Empty(_Projects.GetProjectFolderNamesByParent(0, projectId));
        }

        [Fact]
        public void ItemBrowserAndDataFetch()
        {
            int first = _Projects.CreateProject(Unique("Browser"), 0, false, false).ProjectId;
            int second = _Projects.CreateProject(Unique("Browser"), 0, false, false).ProjectId;
            AddRequirements(first, Folder(first, "Folder"), "One", "Two");
            AddRequirements(second, Folder(second, "Folder"), "Three");
            // Invariant culture keeps the results independent of the machine's locale.
            CultureInfo culture = CultureInfo.InvariantCulture;

            Assert.Equal(2, _Projects.GetItemsInProject(ObjectType.Requirement, culture, first, 0, true, false, null, null, null, null).TotalCount);
            IDictionary<ObjectType, BaseObjectDataFetchResult> byType = _Projects.GetItemsInProject(new[] { ObjectType.Requirement, ObjectType.TestCase }, culture, first, 0, true, false, null, null, null, null);
            Assert.Equal(2, byType[ObjectType.Requirement].TotalCount);
            Assert.Equal(0, byType[ObjectType.TestCase].TotalCount);
            // Across both projects the count is 3: two from first and one from second.
            Assert.Equal(3, _Projects.GetItemsInProjects(ObjectType.Requirement, culture, new[] { first, second }, false, null, null, null, null).TotalCount);
            Assert.Equal(2, _Projects.GetGroupInfosInProject(ObjectType.Requirement, culture, first, 0, true, false, null, null).TotalCount);
            Assert.Equal(0, _Projects.GetExecutionsInProject(first, 0, true, false, null, null, null, null).Count);
            // The filter is an expression string; a matching name returns only that item.
            Assert.Equal(new[] { "Two" }, _Projects.GetItemsInProject(ObjectType.Requirement, culture, first, 0, true, false, "[Name] = 'Two'", null, null, null).Items.Select(i => i.Name));
            // An incomplete expression makes the call throw, with no particular exception type
            // checked.
            Assert.ThrowsAny<Exception>(() => _Projects.GetItemsInProject(ObjectType.Requirement, culture, first, 0, true, false, "[Name] = ", null, null, null));

            // FirstResult 1 skips one item and MaxResults 5 caps the page. With two items the page
            // holds only "Two", while TotalCount still reports 2.
            var request = new BaseObjectDataFetchRequest { ObjectTypes = { ObjectType.Requirement }, ProjectId = first, Recursive = true, FirstResult = 1, MaxResults = 5, CultureInfo = culture };
            BaseObjectDataFetchResult page = _Projects.GetItemsInProject(request);
            Assert.Equal(2, page.TotalCount);
            Assert.Equal(new[] { "Two" }, page.Items.Select(i => i.Name));
            // the new project's (seeded) template hides no status
            Assert.Equal(2, _Projects.GetItemsInProjectStatusFiltered(request).TotalCount);
            // the status-filtered form leaves out the items of the statuses hidden in the backlog
            ProjectTemplate template = _Projects.GetTemplateForEdit(first, 0, 0, out _);
            // The chained assignment gives the requirement, test case and defect templates the
            // same status set. Its single value, Id 1 "Done", is hidden in the backlog.
            template.RequirementTemplate.StatusFieldValueSet = template.TestCaseTemplate.StatusFieldValueSet = template.DefectTemplate.StatusFieldValueSet =
                new FieldValueSet { PropertyName = "Status", FieldValues = { new FieldValue { Id = 1, Name = "Done", AgileStatusHideInBacklog = true } } };
            _Projects.SaveProjectTemplateNoWorkflowChanges(template);
            // The new requirement takes status 1 and goes into the folder the paged item came
            // from.
            _Requirements.SaveRequirement(new Requirement { Name = "Done", Status = 1, ProjectId = first, ProjectFolderId = page.Items[0].ProjectFolderId }, true);
            Assert.Equal(3, _Projects.GetItemsInProject(request).TotalCount);
            BaseObjectDataFetchResult shown = _Projects.GetItemsInProjectStatusFiltered(request);
            // The unfiltered total is 3, the filtered one 2: the "Done" item drops out and the
            // page still shows only "Two".
            Assert.Equal(2, shown.TotalCount);
            Assert.Equal(new[] { "Two" }, shown.Items.Select(i => i.Name));
        }

        [Fact]
        public void ProjectAndFolderFavourites()
        {
            int first = _Projects.CreateProject(Unique("Favourite"), 0, false, false).ProjectId;
            int second = _Projects.CreateProject(Unique("Favourite"), 0, false, false).ProjectId;
            // Both projects must be among the returned favourites, which may contain others
            // already present.
            Assert.Subset(new HashSet<int>(_Projects.AddProjectFavourites(new[] { first, second })), new HashSet<int> { first, second });
            IList<int> left = _Projects.DeleteProjectFavourites(new[] { first });
            Assert.DoesNotContain(first, left);
            Assert.Contains(second, _Projects.GetProjectFavourites());

            var one = _Projects.CreateProjectFolderFavourite(new ProjectFolderFavourite { ProjectId = first, FolderId = Folder(first, "One"), Label = "One" });
            var two = _Projects.CreateProjectFolderFavourite(new ProjectFolderFavourite { ProjectId = first, FolderId = Folder(first, "Two"), Label = "Two" });
            // A second favourite for the same folder is refused with ObjectNotUniqueException.
            Assert.Throws<ObjectNotUniqueException>(() => _Projects.CreateProjectFolderFavourite(new ProjectFolderFavourite { ProjectId = first, FolderId = one.FolderId }));
            one.Label = "First";
            Assert.Equal("First", _Projects.UpdateProjectFolderFavourite(one).Label);
            _Projects.DeleteProjectFolderFavourite(two.Id);
            // Filtered to this project, because other tests' favourites may be present. Only the
            // relabelled one is left.
            Assert.Equal(new[] { "First" }, _Projects.GetProjectFolderFavourities().Where(f => f.ProjectId == first).Select(f => f.Label));
            // Deleting an id that is already gone throws ObjectNotFoundException rather than doing
            // nothing.
            Assert.Throws<ObjectNotFoundException>(() => _Projects.DeleteProjectFolderFavourite(two.Id));
        }
    }
}
