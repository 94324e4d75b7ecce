/*
 * Tests of e-mail notifications. Each test starts a local SMTP server on the configured port,
 * triggers mail through NotificationManager or by changing an item, and waits in Received for the
 * mails to arrive. The constructor signs in and keeps the project and notification services that
 * all three tests use. CreateUsers makes two new active users with addresses, assigns them to the
 * project under its first role, and returns them sorted by user name. The tests compare sorted
 * lists of ids or addresses. Project and item names carry GUID parts, so subject filters pick out
 * only a test's own mails.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using aqua.BusinessLogic;
using aqua.Dto;
using aqua.Dto.Notification;
using aqua.Dto.Requirements;
using aqua.Dto.RightsManagement;
using aqua.Dto.Tree;
using aqua.Dto.UserView;
using aqua.Exceptions;
using netDumbster.smtp;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// E-mail notifications as the server's jobs send them (NotificationRoutingJob, NotificationSendingJob) to the
    /// SMTP server that App.config names, served here by netDumbster: a custom e-mail, the change of an item's CC
    /// list, mailed with the default template to the users it adds, and later changes to its CC list and by a folder
    /// rule to the users of the whole project.
    /// </summary>
    [Collection("Server")]
    public class NotificationTest
    {
        private readonly ServerFixture _Server;
        private readonly ProjectManager _Projects;
        /// <summary>
        /// Built once per test instance by the constructor, after sign-in.
        /// </summary>
        private readonly NotificationManager _Notifications;

        public NotificationTest(ServerFixture _server)
        {
            _Server = _server;
            // Signing in here means every test runs as the signed-in user.
            Assert.True(_Server.Login());
            _Projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            _Notifications = _Server.Service<NotificationManager>("NotificationManager.soap");
        }

        /// <summary>Two new users with e-mail addresses, assigned to the project.</summary>
        internal static IList<User> CreateUsers(ServerFixture _server, int _projectId)
        {
            var projects = _server.Service<ProjectManager>("ProjectManager.soap");
            // Eight hex characters of a new GUID keep the user names unique between runs.
            string[] names = { "mail" + Guid.NewGuid().ToString("N").Substring(0, 8), "mail" + Guid.NewGuid().ToString("N").Substring(0, 8) };
            // The first call creates the two users with the hosted profile.
            projects.SaveUsersAndProjectAssignments(names.Select(n => new UserWithProfile
            {
                User = new User { UserName = n, FirstName = "First", Surname = n, Email = n + "@example.org", UserStatus = UserStatus.Active },
                AssignedProfiles = new List<UserAssignedProfile> { new UserAssignedProfile { ProfileCode = HostedServer.ProfileCode, Status = UserStatus.Active } }
            }).ToList(), null, null, null, null, false);
            // Read back to get the ids the server gave the users.
            IList<User> users = _server.Service<UserManager>("UserManager.soap").GetUsers().Where(u => names.Contains(u.UserName)).OrderBy(u => u.UserName).ToList();
            // Both users get the first role the server lists.
            Role role = projects.GetProjectRoles().First();
            // The second call passes no new users, only the project assignments.
            projects.SaveUsersAndProjectAssignments(new List<UserWithProfile>(), users.Select(u => new ProjectUserAssignment(_projectId, 0, u, role)).ToList(), null, null, null, false);
            return users;
        }

        private int CreateProject()
        {
            // "N" formats the GUID without hyphens.
            return _Projects.CreateProject("Notifications " + Guid.NewGuid().ToString("N"), 0, false, false).ProjectId;
        }

        /// <summary>Waits for the sending job to deliver the number of mails whose subject holds the text (it runs every 3 s).</summary>
        private static IList<SmtpMessage> Received(SimpleSmtpServer _smtp, int _count, string _subject = "")
        {
            // Re-run on each call so that mails received since the last check are counted; an
            // empty subject matches every mail.
            Func<IList<SmtpMessage>> mails = () => _smtp.ReceivedEmail.Where(m => m.Subject.Contains(_subject)).ToList();
            var watch = Stopwatch.StartNew();
            // Waits until enough mails arrive or 30 s pass; it can return fewer, and the caller's
            // assert then fails.
            while (mails().Count < _count && watch.Elapsed < TimeSpan.FromSeconds(30))
            {
                Thread.Sleep(200);
            }
            return mails();
        }

        /// <summary>A setting of the tests' config file (System.Web, once used in this AppDomain, hides it from ConfigurationManager.AppSettings under Mono).</summary>
        internal static string Setting(string _key)
        {
            // The config file is read from the test assembly's base directory by its own path.
            var file = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "aqua.Tests.dll.config") };
            return ConfigurationManager.OpenMappedExeConfiguration(file, ConfigurationUserLevel.None).AppSettings.Settings[_key].Value;
        }

        private static SimpleSmtpServer StartSmtp()
        {
            // The port comes from the config, so the server's sending job and this listener meet
            // on the same port.
            return SimpleSmtpServer.Start(int.Parse(Setting("NotificationEmailSmtpPort")));
        }

        [Fact]
        public void CustomEmailReachesItsRecipients()
        {
            IList<User> users = CreateUsers(_Server, CreateProject());
            // Disposing ends the SMTP server at the end of the block.
            using (SimpleSmtpServer smtp = StartSmtp())
            {
                _Notifications.SendCustomEmailNotification(users.Select(u => u.Id).ToList(), "Release notes", "Version 2 is out.");
                // An unknown user id is refused with PermissionException.
                Assert.Throws<PermissionException>(() => _Notifications.SendCustomEmailNotification(new[] { -1 }, "Nobody", "No such user."));

                // One mail per user, each with a single recipient.
                IList<SmtpMessage> mails = Received(smtp, 2);
                Assert.Equal(users.Select(u => u.Email).OrderBy(e => e), mails.Select(m => m.ToAddresses.Single().Address).OrderBy(e => e));
                Assert.All(mails, m => Assert.Equal("Release notes", m.Subject));
                // The text is looked for in the first message part.
                Assert.All(mails, m => Assert.Contains("Version 2 is out.", m.MessageParts[0].BodyData));
            }
        }

        [Fact]
        public void UsersAddedToTheCcListAreMailedTheChange()
        {
            int projectId = CreateProject();
            IList<User> users = CreateUsers(_Server, projectId);
            int folderId = _Projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Folder" });
            string name = "Watched " + Guid.NewGuid().ToString("N").Substring(0, 8);
            int requirementId = _Server.Service<RequirementManager>("RequirementManager.soap").SaveRequirement(new Requirement { Name = name, ProjectId = projectId, ProjectFolderId = folderId }, true);

            using (SimpleSmtpServer smtp = StartSmtp())
            {
                // Both users are added to the CC list of the one requirement.
                _Notifications.ModifyCCListForBaseObjects(new[] { requirementId }, users.Select(u => u.Id).ToList(), null);
                // The single-item and list overloads both return one rule per added user.
                Assert.Equal(users.Select(u => u.Id).OrderBy(id => id), _Notifications.GetBaseObjectNotificationRules(requirementId).Select(r => r.OwnerUserId).OrderBy(id => id));
                Assert.Equal(users.Select(u => u.Id).OrderBy(id => id), _Notifications.GetBaseObjectNotificationRules(new[] { requirementId }).Select(r => r.OwnerUserId).OrderBy(id => id));
                // An unknown item id makes the call fail with some exception.
                Assert.ThrowsAny<Exception>(() => _Notifications.ModifyCCListForBaseObjects(new[] { -1 }, users.Select(u => u.Id).ToList(), null));

                // The subject filter picks the mails about this item's change.
                IList<SmtpMessage> mails = Received(smtp, 2, "changed: " + name);
                Assert.Equal(users.Select(u => u.Email).OrderBy(e => e), mails.Select(m => m.ToAddresses.Single().Address).OrderBy(e => e));

                // a later change of the item reaches its CC list
                var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
                // The rename needs the edit lock, then saves.
                Requirement edited = requirements.GetRequirementByIdStartEditMode(requirementId);
                edited.Name = name + " renamed";
                requirements.SaveRequirement(edited, true);
                // The new name is in the subject, so mails from the CC change above are not
                // counted again.
                mails = Received(smtp, 2, "changed: " + edited.Name);
                Assert.Equal(users.Select(u => u.Email).OrderBy(e => e), mails.Select(m => m.ToAddresses.Single().Address).OrderBy(e => e));
            }
        }

        [Fact]
        public void UsersOfTheWholeProjectAreMailedByItsFolderRule()
        {
            int projectId = CreateProject();
            IList<User> users = CreateUsers(_Server, projectId);
            // A recursive rule for requirements that always applies, saved as the project's
            // default before the folder exists.
            _Notifications.SaveDefaultFolderNotificationRules(projectId, new[] { new FolderNotificationRule { ProjectId = projectId, Scope = FolderNotificationScope.Requirement, FilterType = NotificationFilterType.Always, Recursive = true, IgnoreIfOwnerAction = true } });
            int folderId = _Projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Folder" });
            string name = "Created " + Guid.NewGuid().ToString("N").Substring(0, 8);

            using (SimpleSmtpServer smtp = StartSmtp())
            {
                // Creating a requirement in the new folder triggers the rule.
                _Server.Service<RequirementManager>("RequirementManager.soap").SaveRequirement(new Requirement { Name = name, ProjectId = projectId, ProjectFolderId = folderId }, true);
                // Both project users are mailed about the creation.
                IList<SmtpMessage> mails = Received(smtp, 2, "created: " + name);
                Assert.Equal(users.Select(u => u.Email).OrderBy(e => e), mails.Select(m => m.ToAddresses.Single().Address).OrderBy(e => e));
            }
        }
    }
}
