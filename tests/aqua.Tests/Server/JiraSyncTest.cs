/*
 * Runs end-to-end checks of the Jira synchronization against the shared server fixture and a
 * separate HTTP process that answers the Jira REST calls. xUnit makes a new instance per test, so
 * each test starts that process on its own free loopback port in the constructor and ends it in
 * Dispose. Dispose first deactivates the sync that SaveSync last recorded in _Sync. A test logs
 * in, builds matching projects with NewProjects, and seeds items on one or both sides through the
 * Jira helper and the SOAP services. It then saves an active sync with SaveSync and polls with
 * Until until the expected state shows on both sides.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using aqua.BusinessLogic;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Attachments;
using aqua.Dto.Customization;
using aqua.Dto.Discussions;
using aqua.Dto.Interfaces;
using aqua.Dto.Requirements;
using aqua.Dto.RightsManagement;
using aqua.Dto.Sync;
using aqua.Dto.Tree;
using aqua.Dto.UserView;
using aqua.Interfaces;
using aqua.SyncJira.Common;
using aqua.SyncJira.Configuration;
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
        /// <summary>
        /// Shared across the tests of the "Server" collection, so each test logs in itself before
        /// it uses any service.
        /// </summary>
        private readonly ServerFixture _Server;
        /// <summary>The Jira stand-in (stubs/JiraServer), a process of its own on a free port.</summary>
        private readonly Process _Jira;
        /// <summary>
        /// Base address with a trailing slash, so the Jira helper and the attachment upload append
        /// REST paths such as "rest/api/2/issue" directly.
        /// </summary>
        private readonly string _JiraUrl;
        /// <summary>
        /// A fresh user name per test instance: "jirasync" plus the first 8 hex digits of a new
        /// GUID. NewProjects creates the user only on its first call in a test; a second call, as
        /// in the module-status test, only adds the existing user to the next project.
        /// </summary>
        private readonly string _SyncUser = "jirasync" + Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// The sync saved last by SaveSync, which Dispose deactivates. A test that deletes its sync
        /// sets this to null so that Dispose leaves the deleted sync alone.
        /// </summary>
        private SyncModuleConfiguration _Sync;

        public JiraSyncTest(ServerFixture _server)
        {
            _Server = _server;
            // Binding to port 0 lets the operating system pick a free loopback port. The listener
            // is stopped at once so the port is released before the child process, which gets it
            // as its command-line argument, binds it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            _JiraUrl = "http://127.0.0.1:" + port + "/";
            // The executable is run through mono from the test output folder, with standard input
            // and output redirected. Standard input is what Dispose writes to when it ends the
            // process.
            _Jira = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "JiraServer.exe") + "\" " + port)
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            // Blocks until the process writes its first output line, so no REST call below is made
            // before that line has appeared.
            _Jira.StandardOutput.ReadLine();
        }

        /// <summary>The sync the test made, its worker stopped.</summary>
        public void Dispose()
        {
            // Sets the recorded sync inactive so its worker no longer runs it once the test is
            // over. The current Version is read first because SetSyncActive takes it as an
            // argument.
            if (_Sync != null)
            {
                var syncs = _Server.Service<SyncConfigurationManager>("SyncConfigurationManager.soap");
                syncs.SetSyncActive(_Sync.Id, syncs.GetSync(_Sync.Id).Version, false);
            }
            // An empty line is written to the process's standard input; if the process has not
            // exited 10 seconds later, it is killed.
            _Jira.StandardInput.WriteLine();
            if (!_Jira.WaitForExit(10000))
            {
                _Jira.Kill();
            }
        }

        /// <summary>Requirement statuses of the test's projects (mapped to Open, In Progress, Resolved).</summary>
        private const int New = 9101, InProgress = 9102, Done = 9103;

        /// <summary>
        /// Seeds one Jira task that has a comment and an attachment, and two requirements: one
        /// InProgress with a post, one New. A first pass must leave three tasks and three sync
        /// items. A later pass must carry edits made on each side to the other.
        /// </summary>
        [Fact]
        public void SyncRunMovesItemsBothWays()
        {
            Assert.True(_Server.Login());
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            var discussions = _Server.Service<DiscussionManager>("DiscussionManager.soap");
            var syncs = _Server.Service<SyncConfigurationManager>("SyncConfigurationManager.soap");

            int folderId;
            // Creates Jira project SYN and the matching project and folder; the folder id is the
            // one handed to SaveSync as the sync's folder.
            int projectId = NewProjects("SYN", out folderId);
            // Issue type id "3" is the one SaveSync maps to Task for requirement syncs; the new
            // issue's key is read from the response and reused in later calls.
            string issueKey = (string)Jira("POST", "rest/api/2/issue", new JObject { ["fields"] = new JObject {
                ["project"] = new JObject { ["key"] = "SYN" }, ["issuetype"] = new JObject { ["id"] = "3" }, ["summary"] = "Made in Jira" } })["key"];
            Jira("POST", "rest/api/2/issue/" + issueKey + "/comment", new JObject { ["body"] = "Comment in Jira" });
            // The attachment is posted by hand as multipart/form-data with the boundary "part":
            // one file part, log.txt, whose body is "log of Jira". Jira's attachment endpoint
            // expects the X-Atlassian-Token header on such uploads.
            using (var client = new WebClient())
            {
                client.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:admin"));
                client.Headers["X-Atlassian-Token"] = "nocheck";
                client.Headers["Content-Type"] = "multipart/form-data; boundary=part";
                client.UploadData(_JiraUrl + "rest/api/2/issue/" + issueKey + "/attachments",
                    Encoding.UTF8.GetBytes("--part\r\nContent-Disposition: form-data; name=\"file\"; filename=\"log.txt\"\r\n\r\nlog of Jira\r\n--part--\r\n"));
            }
            // The InProgress requirement is checked later to arrive in Jira as "In Progress". The
            // New one is checked through its sync item's RemoteKey.
            int first = requirements.SaveRequirement(new Requirement { Name = "Made in aqua 1", Status = InProgress, ProjectId = projectId, ProjectFolderId = folderId }, true);
            int second = requirements.SaveRequirement(new Requirement { Name = "Made in aqua 2", Status = New, ProjectId = projectId, ProjectFolderId = folderId }, true);
            // This post is expected as the first comment on the issue pushed for "Made in aqua 1".
            discussions.SavePostBaseObject(first, new Post { Content = "Post in aqua", ContentPlainText = "Post in aqua" });

            // Saved active with a one-second interval, so the worker starts passes with everything
            // above already in place on both sides.
            SyncModuleConfiguration sync = SaveSync(syncs, projectId, folderId, "SYN", "admin");

            // The first run: both aqua items become Jira tasks (the one in progress moved along the
            // workflow, each sync item with its Jira key), the Jira task an aqua item, each with its
            // comments and posts (and the Jira attachment).
            Until(() => Jira("GET", "rest/api/2/search?jql=project%3DSYN")["total"].Value<int>() == 3
                && syncs.GetSyncItems(sync.Id, new[] { 0 }, 10).Count == 3);
            // Only summary, comment and status are requested, which is all that the checks below
            // read.
            JArray issues = (JArray)Jira("GET", "rest/api/2/search?jql=project%3DSYN&fields=summary,comment,status")["issues"];
            JToken pushed = issues.Single(i => (string)i["fields"]["summary"] == "Made in aqua 1");
            // InProgress is mapped to Jira status "3", named "In Progress", so the pushed task
            // must have been moved to that status rather than left at its starting one.
            Assert.Equal("In Progress", (string)pushed["fields"]["status"]["name"]);
            Assert.Contains("Post in aqua", (string)pushed["fields"]["comment"]["comments"][0]["body"]);
            string secondKey = (string)issues.Single(i => (string)i["fields"]["summary"] == "Made in aqua 2")["key"];
            // A sync item pairs LocalId, the requirement id as a string, with RemoteKey, the Jira
            // key. The second requirement's item must carry the key of the task that has its
            // summary.
            Assert.Equal(secondKey, syncs.GetSyncItems(sync.Id, new[] { 0 }, 10).Single(s => s.LocalId == second.ToString()).RemoteKey);
            // The pulled requirement is found through the sync item whose RemoteKey is the issue
            // created at the start of the test.
            int pulledId = int.Parse(syncs.GetSyncItems(sync.Id, new[] { 0 }, 10).Single(s => s.RemoteKey == issueKey).LocalId);
            Requirement pulled = requirements.GetRequirementById(pulledId);
            Assert.Equal("Made in Jira", pulled.Name);
            // The pulled status must be New, the value that the status mapping pairs with Jira
            // status "1" (Open).
            Assert.Equal(New, pulled.Status);
            Assert.Contains(discussions.GetPostsByBaseObjectId(pulledId), p => p.ContentPlainText.Contains("Comment in Jira"));
            // The single attached file must be the one uploaded through the multipart request.
            Assert.Equal("log.txt", pulled.AttachedFiles.Single().FileName);

            // A change on either side reaches the other on a next pass: names, statuses, posts.
            Requirement edited = requirements.GetRequirementByIdStartEditMode(second);
            // Edits on the aqua side: a rename and a move to Done, which the wait below expects in
            // Jira as the name and "Resolved" (status "5").
            edited.Name = "Renamed in aqua";
            edited.Status = Done;
            requirements.SaveRequirement(edited, true);
            // A second post on the first requirement; the wait below expects it among the comments
            // of that requirement's issue.
            discussions.SavePostBaseObject(first, new Post { Content = "Later post", ContentPlainText = "Later post" });
            // Edits on the Jira side: a new summary and transition "11". The wait below expects
            // the pulled requirement renamed and at InProgress.
            Jira("PUT", "rest/api/2/issue/" + issueKey, new JObject { ["fields"] = new JObject { ["summary"] = "Renamed in Jira" } });
            Jira("POST", "rest/api/2/issue/" + issueKey + "/transitions", new JObject { ["transition"] = new JObject { ["id"] = "11" } });
            // All conditions are read again on every poll, so one wait covers both directions. Any
            // that never holds fails the test after Until's 60 seconds.
            Until(() =>
            {
                JToken secondIssue = Jira("GET", "rest/api/2/issue/" + secondKey + "?fields=summary,status")["fields"];
                Requirement pulledNow = requirements.GetRequirementById(pulledId);
                return (string)secondIssue["summary"] == "Renamed in aqua" && (string)secondIssue["status"]["name"] == "Resolved"
                    && Jira("GET", "rest/api/2/issue/" + pushed["key"] + "?fields=comment")["fields"]["comment"]["comments"].Any(c => ((string)c["body"]).Contains("Later post"))
                    && pulledNow.Name == "Renamed in Jira" && pulledNow.Status == InProgress;
            });
        }

        /// <summary>
        /// Pulls an issue that has one comment, then edits that comment and adds a second one in
        /// Jira. The pulled requirement must end with exactly two posts, holding the edited text
        /// and the new text, and the sync must have no history entry.
        /// </summary>
        [Fact]
        public void PulledIssueBringsBothItsComments()
        {
            Assert.True(_Server.Login());
            var discussions = _Server.Service<DiscussionManager>("DiscussionManager.soap");
            var syncs = _Server.Service<SyncConfigurationManager>("SyncConfigurationManager.soap");
            int folderId;
            int projectId = NewProjects("COM", out folderId);
            string issueKey = (string)Jira("POST", "rest/api/2/issue", new JObject { ["fields"] = new JObject {
                ["project"] = new JObject { ["key"] = "COM" }, ["issuetype"] = new JObject { ["id"] = "3" }, ["summary"] = "Two comments" } })["key"];
            // The comment id from the response is needed to edit this same comment later through
            // its own URL.
            string commentId = (string)Jira("POST", "rest/api/2/issue/" + issueKey + "/comment", new JObject { ["body"] = "First comment" })["id"];
            SyncModuleConfiguration sync = SaveSync(syncs, projectId, folderId, "COM", "admin");
            // One sync item means the issue was pulled; its LocalId is the requirement that holds
            // the posts.
            Until(() => syncs.GetSyncItems(sync.Id, new[] { 0 }, 10).Count == 1);
            int pulledId = int.Parse(syncs.GetSyncItems(sync.Id, new[] { 0 }, 10).Single().LocalId);

            // A next pass pulls the edited comment onto the post it made (read, and given the
            // comment's mentions anew) and the new comment as a second post.
            Jira("PUT", "rest/api/2/issue/" + issueKey + "/comment/" + commentId, new JObject { ["body"] = "First comment, edited" });
            Jira("POST", "rest/api/2/issue/" + issueKey + "/comment", new JObject { ["body"] = "Second comment" });
            // Stops waiting when both posts exist or as soon as any history entry appears. A
            // logged failure therefore ends the wait early and is reported by the next assertion
            // rather than by a timeout.
            Until(() => discussions.GetPostsByBaseObjectId(pulledId).Count == 2 || syncs.GetLatestSyncHistoryEntries(sync.Id, 5).Any());
            Assert.Empty(syncs.GetLatestSyncHistoryEntries(sync.Id, 5));
            // Texts are trimmed and sorted before comparing, so post order and surrounding
            // whitespace do not matter. An edit pulled as an extra post would give three texts and
            // fail.
            Assert.Equal(new[] { "First comment, edited", "Second comment" }, discussions.GetPostsByBaseObjectId(pulledId).Select(p => p.ContentPlainText.Trim()).OrderBy(c => c));
        }

        /// <summary>
        /// A second sync on another project is saved only to get a different sync id. Setting a
        /// module status under that id on the first sync's item must leave the first sync's item
        /// list as it was.
        /// </summary>
        [Fact]
        public void ModuleStatusIsSetOnlyOnTheItemsOfTheNamedSync()
        {
            Assert.True(_Server.Login());
            var syncs = _Server.Service<SyncConfigurationManager>("SyncConfigurationManager.soap");
            int folderId, otherFolderId;
            int projectId = NewProjects("STA", out folderId);
            int otherProjectId = NewProjects("ST2", out otherFolderId);
            // One issue in STA gives the first sync exactly one item to pull.
            Jira("POST", "rest/api/2/issue", new JObject { ["fields"] = new JObject {
                ["project"] = new JObject { ["key"] = "STA" }, ["issuetype"] = new JObject { ["id"] = "3" }, ["summary"] = "Pulled" } });
            SyncModuleConfiguration sync = SaveSync(syncs, projectId, folderId, "STA", "admin");
            Until(() => syncs.GetSyncItems(sync.Id, new[] { 0 }, 10).Count == 1);
            string otherName = "Other " + Guid.NewGuid();
            // SaveSync returns null when it accepts the configuration. This sync is saved without
            // Active set and without field mappings; only its id is used.
            Assert.Null(syncs.SaveSync(new SyncModuleConfiguration { Name = otherName, SyncModuleType = sync.SyncModuleType, ProjectId = otherProjectId, FolderId = otherFolderId,
                SyncInterval = 60, ConfigurationXml = new JiraSyncConfiguration { JiraProjectKey = "ST2" }.ToXml() }));
            // Found by its GUID-based name, which only this sync carries.
            int otherId = ((ISyncConfigurationManager)syncs).GetVisibleSyncModuleConfigurations().Single(s => s.Name == otherName).Id;

            // The item id comes from the first sync, while the sync id passed is the second
            // sync's.
            syncs.SetModuleSpecificStatusOfSyncItems(otherId, (int)JiraSyncItemStatus.FailedPullNoRetry, new[] { syncs.GetSyncItems(sync.Id, new[] { 0 }, 10).Single().Id });

            // The same query as before must still return the single item.
            Assert.Single(syncs.GetSyncItems(sync.Id, new[] { 0 }, 10));
        }

        /// <summary>
        /// An inactive sync must push nothing, and reactivating it must push what was added
        /// meanwhile. An active sync must refuse deletion, and a deleted one must push nothing
        /// more.
        /// </summary>
        [Fact]
        public void PausedSyncRestsActivatedResumesDeletedStops()
        {
            Assert.True(_Server.Login());
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            var syncs = _Server.Service<SyncConfigurationManager>("SyncConfigurationManager.soap");
            int folderId;
            int projectId = NewProjects("PAU", out folderId);
            // Counts the Jira issues of PAU; each requirement that gets pushed adds one.
            Func<int> issues = () => Jira("GET", "rest/api/2/search?jql=project%3DPAU")["total"].Value<int>();
            Action<string> newRequirement = name => requirements.SaveRequirement(new Requirement { Name = name, ProjectId = projectId, ProjectFolderId = folderId }, true);

            newRequirement("Before the pause");
            SyncModuleConfiguration sync = SaveSync(syncs, projectId, folderId, "PAU", "admin");
            // The first requirement becomes the single PAU issue.
            Until(() => issues() == 1);

            // SetSyncActive returns the updated configuration, whose Version the next
            // SetSyncActive call needs.
            sync = syncs.SetSyncActive(sync.Id, sync.Version, false);
            Assert.False(sync.Active);
            // Together with the sleep below, this gives the one-second sync many intervals to act;
            // a count still at 1 shows that nothing was pushed while it was inactive.
            Thread.Sleep(8000);
            newRequirement("During the pause");
            Thread.Sleep(5000);
            Assert.Equal(1, issues());

            // Once reactivated, the sync must push "During the pause", which brings the count to
            // 2.
            sync = syncs.SetSyncActive(sync.Id, sync.Version, true);
            Until(() => issues() == 2);
            // While the sync is active, DeleteSync throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => syncs.DeleteSync(sync.Id));

            sync = syncs.SetSyncActive(sync.Id, sync.Version, false);
            // Deletion is tried again every half second until it no longer throws, for at most 60
            // seconds.
            Until(() =>
            {
                try
                {
                    syncs.DeleteSync(sync.Id);
                    return true;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            });
            // Dispose must not call SetSyncActive on a sync that no longer exists.
            _Sync = null;
            Assert.DoesNotContain(((ISyncConfigurationManager)syncs).GetVisibleSyncModuleConfigurations(), s => s.Id == sync.Id);
            // With the sync deleted, this requirement must not reach Jira: five seconds later the
            // count must still be 2.
            newRequirement("After the delete");
            Thread.Sleep(5000);
            Assert.Equal(2, issues());
        }

        /// <summary>
        /// A wrong Jira password must lead to an unresolved history entry and the Error status. A
        /// save that changes the Jira project key and issue type must be refused with one message
        /// for each. After only the password is fixed, the item must be pushed, the status must
        /// become OK and all history must be resolved.
        /// </summary>
        [Fact]
        public void FailuresAreWrittenAndSavingKeepsProjectAndIssueType()
        {
            Assert.True(_Server.Login());
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            var syncs = _Server.Service<SyncConfigurationManager>("SyncConfigurationManager.soap");
            int folderId;
            int projectId = NewProjects("FIX", out folderId);
            // OTH exists so that the refused change names a real project; at the end it must still
            // hold no issue.
            NewProjects("OTH", out _);
            requirements.SaveRequirement(new Requirement { Name = "Waits for the right password", ProjectId = projectId, ProjectFolderId = folderId }, true);

            SyncModuleConfiguration sync = SaveSync(syncs, projectId, folderId, "FIX", "wrong");
            // The failure shows as an unresolved history entry whose message contains the login
            // failure text.
            Until(() => syncs.GetLatestSyncHistoryEntries(sync.Id, 5).Any(h => h.LogMessage.Contains("Login to Jira Server failed") && !h.Resolved));
            Assert.Equal(SyncItemStatus.Error, syncs.GetSync(sync.Id).Status);

            sync = syncs.GetSync(sync.Id);
            JiraSyncConfiguration jira = JiraSyncConfiguration.FromXml(sync.ConfigurationXml);
            jira.JiraProjectKey = "OTH";
            jira.JiraIssueTypeSyncConfiguration.JiraIssueTypeId = 1;
            sync.ConfigurationXml = jira.ToXml();
            // When SaveSync refuses, it answers with a list of messages; both changed fields must
            // be named in it.
            IList<string> refused = syncs.SaveSync(sync);
            Assert.Contains("Jira project key can not be changed.", refused);
            Assert.Contains("Jira issue type ID can not be changed.", refused);

            // The password fix starts from the stored configuration rather than from the refused
            // edit, so project key and issue type keep their saved values. A null from SaveSync
            // means the save was accepted.
            jira = JiraSyncConfiguration.FromXml(syncs.GetSync(sync.Id).ConfigurationXml);
            jira.JiraPassword = "admin";
            sync.ConfigurationXml = jira.ToXml();
            Assert.Null(syncs.SaveSync(sync));
            // The wait ends once the one requirement is in FIX and the sync status is back to OK.
            Until(() => Jira("GET", "rest/api/2/search?jql=project%3DFIX")["total"].Value<int>() == 1 && syncs.GetSync(sync.Id).Status == SyncItemStatus.OK);
            // Every entry, including the login failure, must be marked resolved after a successful
            // pass.
            Assert.True(syncs.GetLatestSyncHistoryEntries(sync.Id, 5).All(h => h.Resolved));
            Assert.Equal(0, Jira("GET", "rest/api/2/search?jql=project%3DOTH")["total"].Value<int>());
        }

        /// <summary>
        /// A defect sync with a sprint mapping in place of the status mapping. The defect in the
        /// aqua sprint must reach Jira as a bug in the Jira sprint, with its file, and the Jira bug
        /// must come back as a defect. The Jira task must stay out, and sprint changes must cross
        /// in both directions.
        /// </summary>
        [Fact]
        public void DefectsSyncWithBugsTheirSprintsAndFiles()
        {
            Assert.True(_Server.Login());
            var defects = _Server.Service<DefectManager>("DefectManager.soap");
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            var syncs = _Server.Service<SyncConfigurationManager>("SyncConfigurationManager.soap");
            int folderId;
            int projectId = NewProjects("BUG", out folderId);
            int aquaSprint = projects.SaveSprint(new Sprint { Name = "Sprint in aqua", ProjectId = projectId, Active = true });
            // The first board listed for BUG; the Jira sprint is created on that board so that the
            // mapping can name its id.
            string board = (string)Jira("GET", "rest/agile/1.0/board?projectKeyOrId=BUG")["values"][0]["id"];
            string jiraSprint = (string)Jira("POST", "rest/agile/1.0/sprint", new JObject { ["name"] = "Sprint in Jira", ["originBoardId"] = board })["id"];
            Func<string, string, string> issue = (type, summary) => (string)Jira("POST", "rest/api/2/issue", new JObject { ["fields"] = new JObject {
                ["project"] = new JObject { ["key"] = "BUG" }, ["issuetype"] = new JObject { ["id"] = type }, ["summary"] = summary } })["key"];
            // Issue type "1" is the Bug type that SaveSync uses for defect syncs; the type "3"
            // task below is outside this sync.
            string bugKey = issue("1", "Bug in Jira");
            issue("3", "Task in Jira");
            // FileSize 13 is the byte length of "trace of aqua" in UTF-8. The defect starts in the
            // aqua sprint.
            int defectId = defects.SaveDefect(new Defect { Name = "Defect in aqua", ProjectId = projectId, ProjectFolderId = folderId, Sprint = new Sprint { Id = aquaSprint },
                AttachedFiles = { new HostedFile { FileName = "trace.txt", Data = Encoding.UTF8.GetBytes("trace of aqua"), FileSize = 13, FileDate = DateTime.Now } } }, true);
            // JiraSprint marks this dictionary as sprint values. The second pair links the aqua
            // sprint id with the Jira sprint id.
            var sprints = new JiraDictionaryMapping { JiraSprint = true };
            sprints.JiraDictionaryElementMappings.Add(new JiraDictionaryElementMapping { AquaFieldValueId = -1, JiraFieldValueId = "-1" });
            sprints.JiraDictionaryElementMappings.Add(new JiraDictionaryElementMapping { AquaFieldValueId = aquaSprint, AquaFieldValueName = "Sprint in aqua", JiraFieldValueId = jiraSprint, JiraFieldValueName = "Sprint in Jira" });

            // Passing a field mapping switches SaveSync to defects and bugs, and puts this Sprint
            // mapping on customfield_10000 in place of the status mapping.
            SyncModuleConfiguration sync = SaveSync(syncs, projectId, folderId, "BUG", "admin", new JiraFieldMapping { AquaItemFieldProperty = "Sprint", JiraItemFieldId = "customfield_10000",
                JiraItemFieldName = "Sprint", FieldSyncDirection = JiraFieldSyncDirection.Bidirectional, DictionaryItemMappings = sprints });

            // The aqua defect becomes a bug in the mapped sprint with its file, the bug a defect; the
            // Jira task stays out of a sync of bugs.
            Until(() => syncs.GetSyncItems(sync.Id, new[] { 0 }, 10).Count == 2 && Jira("GET", "rest/api/2/search?jql=project%3DBUG%20and%20type%3D1")["total"].Value<int>() == 2);
            // Searches with the sprint custom field included; the pushed defect is found by its
            // summary.
            JToken pushed = ((JArray)Jira("GET", "rest/api/2/search?jql=project%3DBUG&fields=summary,attachment,customfield_10000")["issues"])
                .Single(i => (string)i["fields"]["summary"] == "Defect in aqua");
            Assert.Equal("trace.txt", (string)pushed["fields"]["attachment"].Single()["filename"]);
            // The agile issue endpoint returns a "sprint" field whose id must be the mapped Jira
            // sprint.
            Assert.Equal(jiraSprint, (string)Jira("GET", "rest/agile/1.0/issue/" + pushed["key"])["fields"]["sprint"]["id"]);
            // The Jira bug's sync item gives the id of the defect that the bug became.
            int pulledId = int.Parse(syncs.GetSyncItems(sync.Id, new[] { 0 }, 10).Single(s => s.RemoteKey == bugKey).LocalId);
            Assert.Equal("Bug in Jira", defects.GetDefectById(pulledId).Name);

            // Sprints moved on either side move on the other: the bug into the sprint, the defect out.
            Jira("POST", "rest/agile/1.0/sprint/" + jiraSprint + "/issue", new JObject { ["issues"] = new JArray(bugKey) });
            // On the aqua side the pushed defect loses its sprint, while on the Jira side the bug
            // was just put into the sprint.
            Defect edited = defects.GetDefectByIdStartEditMode(defectId);
            edited.Sprint = null;
            defects.SaveDefect(edited, true);
            // The pulled defect must end in the aqua sprint mapped from the Jira sprint, and the
            // pushed bug's sprint field must become null.
            Until(() => defects.GetDefectById(pulledId).Sprint?.Id == aquaSprint && Jira("GET", "rest/agile/1.0/issue/" + pushed["key"])["fields"]["sprint"] == null);
        }

        /// <summary>
        /// A Jira project and an aqua project with a folder and requirement statuses; the sync
        /// user, made at the first call, a member of it.
        /// </summary>
        private int NewProjects(string _jiraKey, out int _folderId)
        {
            // The Jira project gets the name "Project " plus its key, the same name that SaveSync
            // writes into the configuration.
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            Jira("POST", "rest/api/2/project", new JObject { ["key"] = _jiraKey, ["name"] = "Project " + _jiraKey });
            // A GUID in the name keeps each project name unique across tests that share the
            // server.
            int projectId = projects.CreateProject("Jira " + _jiraKey + " " + Guid.NewGuid().ToString("N"), 0, false, false).ProjectId;
            _folderId = projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Folder" });
            // The requirement status field gets three values whose ids are the New, InProgress and
            // Done constants, so the status mapping in SaveSync can refer to them. Their Position
            // values order them 0, 1 and 2.
            ProjectTemplate template = projects.GetTemplateForEdit(projectId, 0, 0, out _);
            template.RequirementTemplate.StatusFieldValueSet = new FieldValueSet { PropertyName = "Status", FieldValues = {
                new FieldValue { Id = New, Name = "New" }, new FieldValue { Id = InProgress, Name = "In progress", Position = 1 }, new FieldValue { Id = Done, Name = "Done", Position = 2 } } };
            projects.SaveProjectTemplateNoWorkflowChanges(template);
            var users = _Server.Service<UserManager>("UserManager.soap");
            // Within a test instance the user is created only once, active and with the
            // HostedServer profile.
            if (!users.ExistsUserWithSameUsername(_SyncUser))
            {
                projects.SaveUsersAndProjectAssignments(new[] { new UserWithProfile { User = new User { UserName = _SyncUser, Surname = "Sync", UserStatus = UserStatus.Active },
                    AssignedProfiles = new List<UserAssignedProfile> { new UserAssignedProfile { ProfileCode = HostedServer.ProfileCode, Status = UserStatus.Active } } } },
                    null, null, null, null, false);
            }
            // The sync user joins the project with the role of the project's first existing
            // assignment.
            projects.SaveUsersAndProjectAssignments(new List<UserWithProfile>(), new[] { new ProjectUserAssignment(projectId, 0, users.GetUsers().Single(u => u.UserName == _SyncUser),
                projects.GetProjectUserAssignmentsForProject(projectId).First().Role) }, null, null, null, false);
            return projectId;
        }

        /// <summary>
        /// An active sync of the aqua folder's requirements with the Jira project's tasks (or, given
        /// a sprint mapping, of its defects with the bugs), as the sync user, names with summaries
        /// and statuses (or sprints) mapped, every second.
        /// </summary>
        private SyncModuleConfiguration SaveSync(SyncConfigurationManager _syncs, int _projectId, int _folderId, string _jiraKey, string _jiraPassword, JiraFieldMapping _sprints = null)
        {
            // The sync logs in to Jira as admin with the given password; a wrong one makes every
            // pass fail at login.
            var jira = new JiraSyncConfiguration { AquaUserLogin = _SyncUser, JiraServer = _JiraUrl, JiraProjectKey = _jiraKey, JiraProjectName = "Project " + _jiraKey,
                JiraLogin = "admin", JiraPassword = _jiraPassword };
            // Without a sprint mapping the sync pairs requirements with issue type 3 (Task); with
            // one it pairs defects with type 1 (Bug).
            jira.JiraIssueTypeSyncConfiguration.aquaObjectType = _sprints == null ? ObjectType.Requirement : ObjectType.Defect;
            jira.JiraIssueTypeSyncConfiguration.JiraIssueTypeId = _sprints == null ? 3 : 1;
            jira.JiraIssueTypeSyncConfiguration.JiraIssueTypeName = _sprints == null ? "Task" : "Bug";
            // Name and summary are mapped in both directions in every sync made here.
            jira.JiraIssueTypeSyncConfiguration.FieldMappings.Add(new JiraFieldMapping { AquaItemFieldProperty = "Name", JiraItemFieldId = "summary",
                JiraItemFieldName = "Summary", FieldSyncDirection = JiraFieldSyncDirection.Bidirectional });
            // Status values are paired by id: New with "1" Open, InProgress with "3" In Progress,
            // and Done with "5" Resolved.
            var statuses = new JiraDictionaryMapping { JiraDictionaryType = JiraDictionaryType.Default };
            statuses.JiraDictionaryElementMappings.Add(new JiraDictionaryElementMapping { AquaFieldValueId = New, AquaFieldValueName = "New", JiraFieldValueId = "1", JiraFieldValueName = "Open" });
            statuses.JiraDictionaryElementMappings.Add(new JiraDictionaryElementMapping { AquaFieldValueId = InProgress, AquaFieldValueName = "In progress", JiraFieldValueId = "3", JiraFieldValueName = "In Progress" });
            statuses.JiraDictionaryElementMappings.Add(new JiraDictionaryElementMapping { AquaFieldValueId = Done, AquaFieldValueName = "Done", JiraFieldValueId = "5", JiraFieldValueName = "Resolved" });
            // A given sprint mapping replaces the status mapping, so a defect sync maps only the
            // name and the sprint.
            jira.JiraIssueTypeSyncConfiguration.FieldMappings.Add(_sprints ?? new JiraFieldMapping { AquaItemFieldProperty = "Status", JiraItemFieldId = "status",
                JiraItemFieldName = "Status", FieldSyncDirection = JiraFieldSyncDirection.Bidirectional, DictionaryItemMappings = statuses });
            // The GUID makes the name unique, which the Single lookup below relies on.
            string name = "Jira " + _jiraKey + " " + Guid.NewGuid().ToString("N");
            // The module type is picked by its name, "Jira Rest".
            SyncModuleType type = ((ISyncConfigurationManager)_syncs).GetAvaliableModuleTypes().Single(t => t.Name == "Jira Rest");
            Assert.Null(_syncs.SaveSync(new SyncModuleConfiguration { Name = name, SyncModuleType = type, ProjectId = _projectId, FolderId = _folderId, SyncInterval = 1, Active = true,
                ConfigurationXml = jira.ToXml() }));
            // SaveSync returns no id, so the saved configuration is found by its name. It is also
            // kept in _Sync for Dispose.
            _Sync = ((ISyncConfigurationManager)_syncs).GetVisibleSyncModuleConfigurations().Single(s => s.Name == name);
            return _Sync;
        }

        /// <summary>
        /// Sends one REST call with basic authentication as admin and returns the parsed JSON, or
        /// null for an empty answer. With no body it always issues a GET, whatever _method says;
        /// with a body it sends _method, so POST and PUT calls must pass a body.
        /// </summary>
        private JToken Jira(string _method, string _path, JObject _body = null)
        {
            using (var client = new WebClient())
            {
                client.Headers["Authorization"] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("admin:admin"));
                client.Headers["Content-Type"] = "application/json";
                client.Encoding = Encoding.UTF8;
                string answer = _body == null ? client.DownloadString(_JiraUrl + _path) : client.UploadString(_JiraUrl + _path, _method, _body.ToString());
                return answer.Length == 0 ? null : JToken.Parse(answer);
            }
        }

        /// <summary>
        /// Calls _done every half second until it returns true. Once 60 seconds have passed, the
        /// next false result fails the test with the given message.
        /// </summary>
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
