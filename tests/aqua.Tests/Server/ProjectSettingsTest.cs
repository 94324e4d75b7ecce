/*
 * Tests the per-project and per-user settings services on the shared "Server" fixture, logging in
 * before each test. Most tests create their own uniquely named project through NewProject, so runs
 * never collide on names. The configuration-data test isolates its records under a random path
 * prefix and deletes by that prefix at the end. The integration test counts rows in
 * IntegrationConfig directly, through OwnProfileTest.Scalar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic;
using aqua.DataAccess.Application;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.ConfigCache;
using aqua.Dto.ConfigCache.Wrapper;
using aqua.Dto.Integrations;
using aqua.Dto.Tree;
using aqua.Exceptions;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// What is configured per project or user: sprints, field rules, configuration data, project
    /// options, integrations, workflows (ProjectManager, ConfigCacheManager, WorkflowManager).
    /// </summary>
    [Collection("Server")]
    public class ProjectSettingsTest
    {
        private readonly ServerFixture _Server;
        private readonly ProjectManager _Projects;
        private readonly ConfigCacheManager _Config;

        public ProjectSettingsTest(ServerFixture _server)
        {
            _Server = _server;
            Assert.True(_Server.Login());
            _Projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            _Config = _Server.Service<ConfigCacheManager>("ConfigCacheManager.soap");
        }

        /// <summary>
        /// Source project 0 with both flags false is the same call the blank-project test uses.
        /// Unique appends a random suffix to the name.
        /// </summary>
        private int NewProject(string _name)
        {
            return _Projects.CreateProject(ProjectsAndFoldersTest.Unique(_name), 0, false, false).ProjectId;
        }

        [Fact]
        public void Sprints()
        {
            int projectId = NewProject("Sprints");
            // The first sprint has dates and the second has none, so start and end are optional.
            int first = _Projects.SaveSprint(new Sprint { Name = "First", ProjectId = projectId, Active = true, Start = DateTime.Today, End = DateTime.Today.AddDays(14) });
            int second = _Projects.SaveSprint(new Sprint { Name = "Second", ProjectId = projectId, Active = true });
            // A second sprint named "First" in the same project is rejected.
            Assert.Throws<ObjectNameNotUniqueException>(() => _Projects.SaveSprint(new Sprint { Name = "First", ProjectId = projectId, Active = true }));
            Assert.Equal(new[] { "First", "Second" }, _Projects.GetSprintsForMultipleProjects(new[] { projectId }, false)[projectId].Select(s => s.Name).OrderBy(n => n));
            Assert.Equal("First", _Projects.GetSprintById(first).Name);
            Assert.Empty(_Projects.GetItemsInSprints(new[] { first, second }));
            Assert.NotNull(_Projects.GetItemStatisticInSprint(first));

            _Projects.DeleteSprint(second);
            // With the flag false the deleted sprint is gone. With it true the same project still
            // lists 2 sprints, the deleted one included.
            Assert.Equal(new[] { "First" }, _Projects.GetSprintsForMultipleProjects(new[] { projectId }, false)[projectId].Select(s => s.Name));
            Assert.Equal(2, _Projects.GetSprintsForMultipleProjects(new[] { projectId }, true)[projectId].Count);
            Assert.Throws<ObjectNotFoundException>(() => _Projects.DeleteSprint(-1));
        }

        [Fact]
        public void FieldRules()
        {
            int projectId = NewProject("Field rules");
            _Projects.SaveFieldRules(projectId, new[] { new FieldRules { ObjectType = ObjectType.Requirement }, new FieldRules { ObjectType = ObjectType.Defect } });
            // Types are compared as sorted names, so "Defect" comes before "Requirement"
            // regardless of save order.
            Assert.Equal(new[] { "Defect", "Requirement" }, _Projects.GetFieldRulesByProject(projectId).Select(r => r.ObjectType.ToString()).OrderBy(t => t));
            Assert.Equal(ObjectType.Requirement, _Projects.GetFieldRulesByProjectAndObjectType(projectId, ObjectType.Requirement).ObjectType);

            // With the last flag true the new project shares the source's template, as
            // ProjectsFromAnotherProject checks. Saving field rules for such a project is refused.
            int sharingId = _Projects.CreateProject(ProjectsAndFoldersTest.Unique("Sharing"), projectId, false, true).ProjectId;
            Assert.Throws<PermissionException>(() => _Projects.SaveFieldRules(sharingId, new[] { new FieldRules { ObjectType = ObjectType.TestCase } }));
        }

        [Fact]
        public void ConfigDataAndLongStrings()
        {
            int userId = _Server.Service<UserManager>("UserManager.soap").GetCurrentUserId();
            // A random GUID prefix keeps this test's data paths apart from any other. Every later
            // read and delete is scoped by it.
            string prefix = "test." + Guid.NewGuid().ToString("N") + ".";

            ConfigData created = _Config.SaveOrUpdateSingleConfigData(new SingleConfigDataInfo { DataPath = prefix + "long", UserId = userId, ExternalData = "first" });
            // The same DataPath and UserId update the existing record instead of adding one, so
            // both calls return the same Id.
            ConfigData updated = _Config.SaveOrUpdateSingleConfigData(new SingleConfigDataInfo { DataPath = prefix + "long", UserId = userId, ExternalData = "second" });
            Assert.Equal(created.Id, updated.Id);
            Assert.Equal("second", _Config.GetLongStringData(updated.ExternalData).Data);
            // The last argument true makes the returned ExternalData a LongStringData that holds
            // the text itself.
            Assert.Equal("second", ((LongStringData)_Config.GetSingleConfigData(null, userId, null, prefix + "long", true).ExternalData).Data);

            _Config.SaveOrUpdateSingleConfigData(new[] { "a", "b" }.Select(n => new SingleConfigDataInfo { DataPath = prefix + n, UserId = userId, ExternalData = n }).ToList());
            int customerId = _Server.Service<UserManager>("UserManager.soap").ReloadUserRights().CustomerId;
            // This record keeps its value in LocalData rather than ExternalData, and it is stored
            // through the bulk SaveConfigData call.
            _Config.SaveConfigData(new[] { new ConfigData { CustomerId = customerId, OwnerUserId = userId, DataPath = prefix + "local", LocalData = "value" } }, null);
            IList<ConfigData> all = _Config.GetConfigData(null, userId, prefix, true);
            // Paths are stripped of the prefix and sorted, giving a, b, local, long: the two
            // list-saved records, the local one and the updated one, which was not duplicated.
            Assert.Equal(new[] { "a", "b", "local", "long" }, all.Select(cd => cd.DataPath.Substring(prefix.Length)).OrderBy(p => p));
            Assert.Equal("value", all.Single(cd => cd.DataPath == prefix + "local").LocalData);

            _Config.DeleteConfigData(all.Single(cd => cd.DataPath == prefix + "local").Id);
            // Two entries, one of them a 300-character string, are written under one web path. The
            // check below expects one record per entry.
            _Config.SaveOrUpdateWebConfigData(prefix + "web", null, userId, false, new[] { new WebConfigDataEntryInfo { RefId = 1, Content = "one" }, new WebConfigDataEntryInfo { RefId = 2, Content = new string('x', 300) } });
            Assert.Equal(2, _Config.GetConfigData(null, userId, prefix + "web", true).Count);
            // Deleting by prefix removes everything this test created, which the following empty
            // read confirms.
            _Config.DeleteConfigData(null, userId, prefix);
            Assert.Empty(_Config.GetConfigData(null, userId, prefix, false));

            Assert.Throws<ObjectNotFoundException>(() => _Config.DeleteConfigData(-1));
            // Reading for the nonexistent user -1 is refused with PermissionException rather than
            // returning an empty list.
            Assert.Throws<PermissionException>(() => _Config.GetConfigData(null, -1, prefix, false));
        }

        [Fact]
        public void ProjectOptions()
        {
            int projectId = NewProject("Options");
            var options = new ProjectOptions { ProjectId = projectId };
            options.Options["first"] = "1";
            options.Options["second"] = "2";
            _Config.SaveProjectOptions(options);
            // The same options object is saved again with "second" changed. "first" must survive
            // and "second" must be overwritten.
            options.Options["second"] = "two";
            _Config.SaveProjectOptions(options);
            IDictionary<string, string> read = _Config.GetProjectOptions(projectId).Options;
            Assert.Equal("1", read["first"]);
            Assert.Equal("two", read["second"]);
        }

        [Fact]
        public void Integrations()
        {
            int projectId = NewProject("Integrations");
            int customerId = _Server.Service<UserManager>("UserManager.soap").ReloadUserRights().CustomerId;
            // The condition text is pasted into the SQL, while the customer id is bound as @id.
            // PostgreSQL's count(*) is a bigint, hence the cast to long.
            Func<string, long> count = condition => (long)OwnProfileTest.Scalar("select count(*) from IntegrationConfig where CustomerId = @id and " + condition, customerId);
            _Projects.SaveIntegrationsCustomer(new[] { new IntegrationConfig(), new IntegrationConfig() });
            _Projects.SaveIntegrationsCustomer(new[] { new IntegrationConfig(), new IntegrationConfig() });
            // Two saves of two configs each leave 2 customer-level rows, not 4, so each save
            // replaces the customer's whole set.
            Assert.Equal(2, count("ProjectId is null"));
            _Projects.SaveIntegrationsProject(projectId, new[] { new IntegrationConfig() });
            _Projects.SaveIntegrationsProject(projectId, new[] { new IntegrationConfig() });
            Assert.Equal(1, count("ProjectId = " + projectId));
            // Saving at project level replaces that project's set (1 row) and leaves the 2
            // customer-level rows alone.
            Assert.Equal(2, count("ProjectId is null"));
        }

        [Fact]
        public void WorkflowsOfProjectsAndTemplates()
        {
            int first = NewProject("Workflows");
            // This project shares the template of first, so it adds no key of its own below.
            int sharing = _Projects.CreateProject(ProjectsAndFoldersTest.Unique("Workflows"), first, false, true).ProjectId;
            int other = NewProject("Workflows");
            Func<int, int> templateOf = projectId => _Projects.GetProjectWithContainersById(projectId, ProjectContainers.ProjectTemplate).ProjectTemplate.Id;
            var workflows = _Server.Service<WorkflowManager>("WorkflowManager.soap");

            IDictionary<int, IList<aqua.Dto.Workflow.WorkflowDefinition>> byProjects = workflows.GetAllWorkflowsInProjects(new[] { first, sharing, other });
            // Results are keyed by template id: three projects but two templates, since first and
            // sharing share one.
            Assert.Equal(new[] { templateOf(first), templateOf(other) }.OrderBy(id => id), byProjects.Keys.OrderBy(id => id));
            var holders = new[] { first, other }.Select(id => new ProjectIdAndProjectTemplateIdHolder { ProjectId = id, ProjectTemplateId = templateOf(id) }).ToList();
            IDictionary<int, IList<aqua.Dto.Workflow.WorkflowDefinition>> byTemplates = workflows.GetAllWorkflowsInProjectTemplates(holders);
            Assert.Equal(byProjects.Keys.OrderBy(id => id), byTemplates.Keys.OrderBy(id => id));
            Assert.Equal(byProjects[templateOf(first)].Count, byTemplates[templateOf(first)].Count);

            var mismatch = new ProjectIdAndProjectTemplateIdHolder { ProjectId = first, ProjectTemplateId = templateOf(other) };
            // Pairing a project with a template that is not its own is refused with
            // PermissionException.
            Assert.Throws<PermissionException>(() => workflows.GetAllWorkflowsInProjectTemplates(new[] { mismatch }));
        }
    }
}
