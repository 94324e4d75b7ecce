using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using aqua.BusinessLogic;
using aqua.Dto;
using aqua.Dto.Discussions;
using aqua.Dto.Interfaces;
using aqua.Dto.Requirements;
using aqua.Dto.RightsManagement;
using aqua.Dto.Sync;
using aqua.Dto.Tree;
using aqua.Interfaces;
using aqua.SyncJira.Configuration;
using JiraServer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// A Jira synchronization from the server's start: the test makes a project in the Jira
    /// stand-in and in aqua, saves a sync configuration through the services, and the maintenance
    /// job starts its worker, which moves requirements and Jira tasks both ways.
    /// </summary>
    [Collection("Server")]
    public class JiraSyncTest : IDisposable
    {
        private const string SyncUser = "jirasync";

        private readonly ServerFixture _Server;
        private readonly JiraStandIn _Jira;
        private readonly int _SyncUserId;
        private SyncModuleConfiguration _Sync;

        public JiraSyncTest(ServerFixture _server)
        {
            _Server = _server;
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _Jira = new JiraStandIn(port);
            _Jira.Start();
            _SyncUserId = _Server.Server.AddUser(SyncUser, "sync", (int)CustomerRoleId.Administrator);
        }

        /// <summary>The sync the test made, its worker stopped.</summary>
        public void Dispose()
        {
            if (_Sync != null)
            {
                _Server.Service<SyncConfigurationManager>("SyncConfigurationManager.soap").SetSyncActive(_Sync.Id, _Sync.Version, false);
            }
            _Jira.Dispose();
        }

        [Fact]
        public void SyncRunMovesItemsBothWays()
        {
            Assert.True(_Server.Login());
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            var discussions = _Server.Service<DiscussionManager>("DiscussionManager.soap");
            var syncs = _Server.Service<SyncConfigurationManager>("SyncConfigurationManager.soap");

            Jira("POST", "rest/api/2/project", new JObject { ["key"] = "SYN", ["name"] = "Synced" });
            string issueKey = (string)Jira("POST", "rest/api/2/issue", new JObject { ["fields"] = new JObject {
                ["project"] = new JObject { ["key"] = "SYN" }, ["issuetype"] = new JObject { ["id"] = "3" }, ["summary"] = "Made in Jira" } })["key"];
            Jira("POST", "rest/api/2/issue/" + issueKey + "/comment", new JObject { ["body"] = "Comment in Jira" });

            int projectId = projects.CreateProject("Jira synced " + Guid.NewGuid().ToString("N"), 0, false, false).ProjectId;
            int folderId = projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Folder" });
            projects.SaveUsersAndProjectAssignments(new List<aqua.Dto.UserView.UserWithProfile>(), new List<ProjectUserAssignment> { new ProjectUserAssignment { ProjectId = projectId,
                User = new User { Id = _SyncUserId, UserName = SyncUser }, Role = projects.GetProjectUserAssignmentsForProject(projectId).First().Role } }, null, null, null);
            int first = requirements.SaveRequirement(new Requirement { Name = "Made in aqua 1", ProjectId = projectId, ProjectFolderId = folderId }, true);
            requirements.SaveRequirement(new Requirement { Name = "Made in aqua 2", ProjectId = projectId, ProjectFolderId = folderId }, true);
            discussions.SavePostBaseObject(first, new Post { Content = "Post in aqua", ContentPlainText = "Post in aqua" });

            SyncModuleConfiguration sync = SaveSync(syncs, projectId, folderId, "SYN", "Synced");

            Until(() => Jira("GET", "rest/api/2/search?jql=project%3DSYN")["total"].Value<int>() == 3
                && syncs.GetSyncItems(sync.Id, new[] { 0 }, 10).Count == 3);
            JArray issues = (JArray)Jira("GET", "rest/api/2/search?jql=project%3DSYN&fields=summary,comment")["issues"];
            JToken pushed = issues.Single(i => (string)i["fields"]["summary"] == "Made in aqua 1");
            Assert.Contains("Post in aqua", (string)pushed["fields"]["comment"]["comments"][0]["body"]);
            Assert.Contains(issues, i => (string)i["fields"]["summary"] == "Made in aqua 2");

            SyncItem pulled = syncs.GetSyncItems(sync.Id, new[] { 0 }, 10).Single(s => s.RemoteKey == issueKey);
            int pulledId = int.Parse(pulled.LocalId);
            Assert.Equal("Made in Jira", requirements.GetRequirementById(pulledId).Name);
            Assert.Contains(discussions.GetPostsByBaseObjectId(pulledId), p => p.ContentPlainText.Contains("Comment in Jira"));

            // A change on either side reaches the other on a next pass.
            discussions.SavePostBaseObject(first, new Post { Content = "Later post", ContentPlainText = "Later post" });
            Jira("PUT", "rest/api/2/issue/" + issueKey, new JObject { ["fields"] = new JObject { ["summary"] = "Renamed in Jira" } });
            Until(() => Jira("GET", "rest/api/2/issue/" + pushed["key"] + "?fields=comment")["fields"]["comment"]["comments"].Any(c => ((string)c["body"]).Contains("Later post"))
                && requirements.GetRequirementById(pulledId).Name == "Renamed in Jira");
        }

        /// <summary>
        /// A sync of the aqua folder's requirements with the Jira project's tasks, as the sync user,
        /// names with summaries, every second.
        /// </summary>
        private SyncModuleConfiguration SaveSync(SyncConfigurationManager _syncs, int _projectId, int _folderId, string _jiraKey, string _jiraName)
        {
            var jira = new JiraSyncConfiguration { AquaUserLogin = SyncUser, JiraServer = _Jira.BaseUrl, JiraProjectKey = _jiraKey, JiraProjectName = _jiraName,
                JiraLogin = "admin", JiraPassword = "admin" };
            jira.JiraIssueTypeSyncConfiguration.aquaObjectType = ObjectType.Requirement;
            jira.JiraIssueTypeSyncConfiguration.JiraIssueTypeId = 3;
            jira.JiraIssueTypeSyncConfiguration.JiraIssueTypeName = "Task";
            jira.JiraIssueTypeSyncConfiguration.FieldMappings.Add(new JiraFieldMapping { AquaItemFieldProperty = "Name", JiraItemFieldId = "summary",
                JiraItemFieldName = "Summary", FieldSyncDirection = JiraFieldSyncDirection.Bidirectional });
            string name = "Jira " + _jiraKey + " " + Guid.NewGuid().ToString("N");
            SyncModuleType type = ((ISyncConfigurationManager)_syncs).GetAvaliableModuleTypes().Single(t => t.Name == "Jira Rest");
            Assert.Null(_syncs.SaveSync(new SyncModuleConfiguration { Name = name, SyncModuleType = type, ProjectId = _projectId, FolderId = _folderId, SyncInterval = 1, Active = true,
                ConfigurationXml = jira.ToXml() }));
            _Sync = ((ISyncConfigurationManager)_syncs).GetVisibleSyncModuleConfigurations().Single(s => s.Name == name);
            return _Sync;
        }

        private JToken Jira(string _method, string _path, JObject _body = null)
        {
            using (var client = new WebClient())
            {
                client.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:admin"));
                client.Headers["Content-Type"] = "application/json";
                client.Encoding = Encoding.UTF8;
                string answer = _body == null ? client.DownloadString(_Jira.BaseUrl + _path) : client.UploadString(_Jira.BaseUrl + _path, _method, _body.ToString());
                return answer.Length == 0 ? null : JToken.Parse(answer);
            }
        }

        private static void Until(Func<bool> _done)
        {
            var watch = Stopwatch.StartNew();
            while (!_done())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "The sync did not get there in time");
                Thread.Sleep(500);
            }
        }
    }
}
