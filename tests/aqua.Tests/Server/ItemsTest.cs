/*
 * Tests of basic item work over the remoting services: requirement trees, edits and deletes of
 * defects and scripts, script content, and the lists of versions that items name. NewFolder makes
 * a uniquely named project with one folder and returns both ids as a tuple; ItemOperationsTest
 * uses it as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic;
using aqua.Dto;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.Shell;
using aqua.Dto.Requirements;
using aqua.Dto.TestCases;
using aqua.Dto.Tree;
using aqua.Exceptions;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// Requirements, defects and scripts made, read and changed over remoting by a signed-in user.
    /// </summary>
    [Collection("Server")]
    public class ItemsTest
    {
        /// <summary>
        /// Fixture shared by the "Server" collection; each test signs in first.
        /// </summary>
        private readonly ServerFixture _Server;

        public ItemsTest(ServerFixture _server)
        {
            _Server = _server;
        }

        /// <summary>A new project with one folder; returns the project id and the folder id.</summary>
        internal static Tuple<int, int> NewFolder(ServerFixture _server)
        {
            var projects = _server.Service<ProjectManager>("ProjectManager.soap");
            // The GUID in the name gives every call its own project.
            int projectId = projects.CreateProject("Items " + Guid.NewGuid(), 0, false, false).ProjectId;
            // Item1 is the project id, Item2 the folder id.
            return Tuple.Create(projectId, projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Folder" }));
        }

        [Fact]
        public void RequirementsFormATreeAndTakeEdits()
        {
            Assert.True(_Server.Login());
            var folder = NewFolder(_Server);
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            // ids follow the order Top, First, Second.
            int[] ids = new[] { "Top", "First", "Second" }
                .Select(name => requirements.SaveRequirement(new Requirement { Name = name, ProjectId = folder.Item1, ProjectFolderId = folder.Item2 }, true)).ToArray();
            // First and Second become children of Top.
            requirements.SetParentRequirement(new List<int> { ids[1], ids[2] }, ids[0]);

            // Asked from the child ids[2], the service returns the whole tree from its top.
            IList<RequirementsTreeElement> tree = requirements.GetRequirementsTopLevelTree(ids[2]);
            Assert.Equal(new[] { "Top", "First", "Second" }, tree.Select(e => e.Name));
            // The top element has ParentId 0, and both children point at ids[0].
            Assert.Equal(new[] { 0, ids[0], ids[0] }, tree.Select(e => e.ParentId));

            // The edit lock is taken before changing the item, then saved.
            Requirement edited = requirements.GetRequirementByIdStartEditMode(ids[1]);
            edited.Name = "First edited";
            requirements.SaveRequirement(edited, true);
            Assert.Equal("First edited", requirements.GetRequirementById(ids[1]).Name);
            // Saving the edit keeps the parent link.
            Assert.Equal(ids[0], requirements.GetRequirementById(ids[1]).Parent.Id);
        }

        [Fact]
        public void DefectsAndScriptsAreEditedAndDeleted()
        {
            Assert.True(_Server.Login());
            var folder = NewFolder(_Server);
            var defects = _Server.Service<DefectManager>("DefectManager.soap");
            var scripts = _Server.Service<ScriptManager>("ScriptManager.soap");
            int[] defectIds = new[] { "Crash", "Typo" }.Select(name => defects.SaveDefect(new Defect { Name = name, ProjectId = folder.Item1, ProjectFolderId = folder.Item2 }, true)).ToArray();
            // Scripts are saved with null for the three extra arguments.
            int[] scriptIds = new[] { "Login", "Logout" }.Select(name => scripts.SaveScript(new Script { Name = name, ProjectId = folder.Item1, ProjectFolderId = folder.Item2 }, null, null, null, true)).ToArray();

            Defect defect = defects.GetDefectByIdStartEditMode(defectIds[0]);
            defect.Name = "Crash on start";
            defects.SaveDefect(defect, true);
            Script script = scripts.GetScriptByIdStartEditMode(scriptIds[1]);
            script.Name = "Logout twice";
            scripts.SaveScript(script, null, null, null, true);
            Assert.Equal("Crash on start", defects.GetDefectById(defectIds[0]).Name);
            Assert.Equal("Logout twice", scripts.GetScriptById(scriptIds[1]).Name);

            // false is passed to each delete; the reads after them show the items are gone.
            defects.DeleteDefect(defectIds[1], false);
            scripts.DeleteScript(scriptIds[0], false);
            Assert.Throws<ObjectNotFoundException>(() => defects.GetDefectById(defectIds[1]));
            Assert.Throws<ObjectNotFoundException>(() => scripts.GetScriptById(scriptIds[0]));
        }

        [Fact]
        public void ScriptsKeepTheirContent()
        {
            Assert.True(_Server.Login());
            var folder = NewFolder(_Server);
            var scripts = _Server.Service<ScriptManager>("ScriptManager.soap");
            // Builds a process block around a shell script with the given content.
            Func<string, SimpleProcessBuildingBlock> block = content => new SimpleProcessBuildingBlock { ProcessElement = new UnixShellProcessElement { ScriptContent = content } };
            // One script is saved with content and one without.
            int[] ids = { scripts.SaveScript(new Script { Name = "Shell", ProjectId = folder.Item1, ProjectFolderId = folder.Item2, ProcessBuildingBlock = block("echo one") }, null, null, null, true),
                scripts.SaveScript(new Script { Name = "Empty", ProjectId = folder.Item1, ProjectFolderId = folder.Item2 }, null, null, null, true) };

            Script empty = scripts.GetScriptByIdStartEditMode(ids[1]);
            // The empty script is given a block while it holds the edit lock.
            empty.ProcessBuildingBlock = block("echo two");
            scripts.SaveScript(empty, null, null, null, true);
            // Both scripts read back with their own content.
            Assert.Equal(new[] { "echo one", "echo two" }, ids.Select(id => ((UnixShellProcessElement)scripts.GetScriptById(id).ProcessBuildingBlock.ProcessElement).ScriptContent));
        }

        [Fact]
        public void AheadVersionsListTheVersionsOfTheItems()
        {
            Assert.True(_Server.Login());
            var folder = NewFolder(_Server);
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            var defects = _Server.Service<DefectManager>("DefectManager.soap");
            var testCases = _Server.Service<TestCaseManager>("TestCaseManager.soap");
            // R1 names two versions through two fields, ValidFor and ImplementedIn.
            requirements.SaveRequirement(new Requirement { Name = "R1", ProjectId = folder.Item1, ProjectFolderId = folder.Item2, ImplementedIn = "1.2", ValidFor = "1.0" }, true);
            requirements.SaveRequirement(new Requirement { Name = "R2", ProjectId = folder.Item1, ProjectFolderId = folder.Item2, ImplementedIn = "1.10" }, true);
            defects.SaveDefect(new Defect { Name = "D1", ProjectId = folder.Item1, ProjectFolderId = folder.Item2, FoundBuild = "2.0", ImplementedIn = "2.1" }, true);
            testCases.SaveTestCase(new TestCase { Name = "T1", ProjectId = folder.Item1, ProjectFolderId = folder.Item2, ValidFor = "3.0" }, true);

            // The order is 1.0, 1.2, 1.10, by the numbers in each part; a plain ordinal string
            // sort would put "1.10" before "1.2".
            Assert.Equal(new[] { "1.0", "1.2", "1.10" }, requirements.GetRequirementAheadVersionsForProject(folder.Item1));
            // Defect versions come from FoundBuild and ImplementedIn.
            Assert.Equal(new[] { "2.0", "2.1" }, defects.GetDefectAheadVersionsForProject(folder.Item1));
            // Test case versions come from ValidFor.
            Assert.Equal(new[] { "3.0" }, testCases.GetTestCaseAheadVersionsForProject(folder.Item1));
        }
    }
}
