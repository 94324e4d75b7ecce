/*
 * Runs a series of xUnit tests against the shared server fixture of the "Server" collection. Each
 * test calls the user service's SOAP proxy and checks the result through that service, or through
 * Scalar where the value is only visible in the database. xUnit builds a new instance for each
 * test, so the constructor logs in before every one. Tests that change the password or end the
 * session restore it and log in again, so later tests in the collection still find a working
 * login.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using aqua.BusinessLogic;
using aqua.Dto.Attachments;
using aqua.Dto.Bookmark;
using aqua.Dto.Requirements;
using aqua.Dto.Security;
using aqua.Dto.Tree;
using aqua.Dto.Welcome;
using aqua.Exceptions;
using aquaSyncConfiguration.ManagerClasses;
using Npgsql;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// The signed-in user's own profile, settings and the customer's activity overviews (UserManager).
    /// </summary>
    [Collection("Server")]
    public class OwnProfileTest
    {
        /// <summary>
        /// Shared by every test class in the "Server" collection, so any session or password it
        /// holds carries over between tests.
        /// </summary>
        private readonly ServerFixture _Server;
        private readonly UserManager _Users;

        /// <summary>
        /// Logging in before taking the proxy means each test starts with a valid session, even
        /// after an earlier test logged out.
        /// </summary>
        public OwnProfileTest(ServerFixture _server)
        {
            _Server = _server;
            Assert.True(_Server.Login());
            _Users = _Server.Service<UserManager>("UserManager.soap");
        }

        /// <summary>A value the test reads from the database where no service hands it back.</summary>
        internal static object Scalar(string _sql, int _id)
        {
            // Maps the config file beside the test assembly explicitly instead of the host
            // process's own configuration. Its "Database" app setting is used as the Npgsql
            // connection string.
            var settings = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "aqua.Tests.dll.config") };
            using (var connection = new NpgsqlConnection(ConfigurationManager.OpenMappedExeConfiguration(settings, ConfigurationUserLevel.None).AppSettings.Settings["Database"].Value))
            {
                connection.Open();
                var command = new NpgsqlCommand(_sql, connection);
                // The SQL must use the placeholder @id, because that is the only parameter bound.
                // ExecuteScalar returns the first column of the first row, or null when no row
                // matches.
                command.Parameters.AddWithValue("id", _id);
                return command.ExecuteScalar();
            }
        }

        [Fact]
        public void CurrentUserKeepAliveRightsAndInfo()
        {
            int userId = _Users.GetCurrentUserId();
            Assert.Equal(ServerFixture.UserName, _Users.GetCurrentUser().UserName);
            _Users.KeepAlive();
            Assert.Equal(userId, _Users.ReloadUserRights().UserId);
            // Two different values are written in turn, so the second check proves an overwrite
            // and not just a first set.
            foreach (string position in new[] { "Tester", "Lead" })
            {
                _Users.SetUserInfo(new UserInfo { Position = position });
                Assert.Equal(position, _Users.GetCurrentUser().Position);
            }
            Assert.Throws<ArgumentNullException>(() => _Users.SetUserInfo(null));
        }

        [Fact]
        public void EmailPasswordAndUserData()
        {
            int userId = _Users.GetCurrentUserId();
            _Users.ChangeUserEmail(userId, "Tester@Example.org");
            Assert.Equal("tester@example.org", _Users.GetCurrentUser().Email);
            Assert.Throws<ArgumentException>(() => _Users.ChangeUserEmail(userId, "no address"));

            // A wrong current password makes the call return false instead of throwing. Both
            // values travel encrypted through EncryptionContainer.
            Assert.False(_Users.ChangeUserPassword(new EncryptionContainer("wrong").EncryptedValue(), new EncryptionContainer("other").EncryptedValue()));
            // The password is changed and then changed back, so the fixture's stored password
            // stays valid for every later login.
            Assert.True(_Users.ChangeUserPassword(new EncryptionContainer(ServerFixture.Password).EncryptedValue(), new EncryptionContainer("changed").EncryptedValue()));
            Assert.True(_Users.ChangeUserPassword(new EncryptionContainer("changed").EncryptedValue(), new EncryptionContainer(ServerFixture.Password).EncryptedValue()));
            Assert.True(_Server.Login());

            _Server.Service<UserManager>("UserManager.soap").SaveUserData("desktop");
            _Server.Service<UserManager>("UserManager.soap").SaveUserDataWeb("web");
            // UserData and UserDataWeb are read straight from the "User" table, since no service
            // call returns them.
            Assert.Equal("desktop", Scalar("select UserData from \"User\" where Id = @id", userId));
            Assert.Equal("web", Scalar("select UserDataWeb from \"User\" where Id = @id", userId));
        }

        [Fact]
        public void UserPhoto()
        {
            foreach (string name in new[] { "first.png", "second.png" })
            {
                // Each upload gets a fresh random checksum. The second file name must then replace
                // the first as the current picture.
                _Users.ChangeUserPhoto(new ScreenShot { FileName = name, FileExtension = "png", CheckSum = Guid.NewGuid().ToString("N"), Image = new byte[] { 1, 2, 3 } });
                Assert.Equal(name, _Users.GetCurrentUser().Picture.FileName);
            }
        }

        [Fact]
        public void WelcomePageAndBookmarks()
        {
            // Falls back to a new config when none is stored yet, so the save below always has
            // something to write.
            WelcomePageConfig config = _Users.GetWelcomePageConfig() ?? new WelcomePageConfig();
            _Users.SaveWelcomePageConfig(config);
            WelcomePageConfig saved = _Users.GetWelcomePageConfig();
            Assert.Equal(_Users.GetCurrentUserId(), saved.UserId);
            // Saving the read-back config again must keep its Id, so a repeated save updates the
            // stored record instead of adding one.
            _Users.SaveWelcomePageConfig(saved);
            Assert.Equal(saved.Id, _Users.GetWelcomePageConfig().Id);

            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");
            int projectId = projects.CreateProject("Bookmarks " + Guid.NewGuid().ToString("N"), 0, false, false).ProjectId;
            int folderId = projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Folder" });
            // ToList runs the Select once, so each requirement is saved exactly once. Enumerating
            // a bare Select twice would save new requirements again.
            var bookmarks = new[] { "One", "Two" }.Select(name => new UserItemBookmark
            {
                ProjectId = projectId,
                ObjectId = requirements.SaveRequirement(new Requirement { Name = name, ProjectId = projectId, ProjectFolderId = folderId }, true)
            }).ToList();
            _Users.AddUserItemBookmarks(bookmarks);
            Assert.Equal(bookmarks.Select(b => b.ObjectId).OrderBy(id => id), _Users.GetUserItemBookmarks(new[] { projectId }).Select(b => b.ObjectId).OrderBy(id => id));
            // Deletes the records as returned by the server, filtered to the first requirement,
            // and leaves only the second bookmark.
            _Users.DeleteUserItemBookmarks(_Users.GetUserItemBookmarks(new[] { projectId }).Where(b => b.ObjectId == bookmarks[0].ObjectId).ToList());
            Assert.Equal(new[] { bookmarks[1].ObjectId }, _Users.GetUserItemBookmarks(new[] { projectId }).Select(b => b.ObjectId));
            Assert.Empty(_Users.GetUserItemBookmarks(new[] { -1 }));
        }

        [Fact]
        public void ActivityLicenceUsageLoginIncidentsAndItemNames()
        {
            int userId = _Users.GetCurrentUserId();
            // Lower bound for the incident query, taken before the failed logins so both of them
            // fall inside the window.
            DateTime start = DateTime.Now.AddSeconds(-1);
            // Points the static InterfaceManager client at this fixture's local port, so the
            // failed logins reach the same server.
            InterfaceManager.SetServer("127.0.0.1", _Server.Port, false);
            foreach (string password in new[] { "wrong", "other" })
            {
                var wrong = new LoginContainer(ServerFixture.UserName, password);
                // Each wrong password throws PermissionException. These are the two failed
                // incidents counted further down.
                Assert.Throws<PermissionException>(() => InterfaceManager.UserManager.Login(wrong.EncryptedUsername(), wrong.EncryptedValue(), true, "admin"));
            }
            Assert.True(_Server.Login());
            var users = _Server.Service<UserManager>("UserManager.soap");

            Assert.Contains(users.GetLoggedInUsersLastActivityInfo(), a => a.UserId == userId);
            Assert.Contains(users.GetAllUsersLastActivityInfo(), a => a.UserId == userId);
            var page = users.FetchUsersLastActivityInfo(null, null, 0, 10);
            Assert.Contains(page.Items, a => a.UserId == userId);
            Assert.True(page.TotalCount >= 1);
            IList<aqua.BusinessLogic.ServerSide.Objects.Security.LoginIncident> incidents = users.GetLoginIncidents(userId, start, null);
            // Exactly two failures since start; this holds because tests in one xUnit collection
            // run one after another.
            Assert.Equal(2, incidents.Count(i => !i.LoginSuccessfull));
            Assert.Empty(users.GetLoginIncidents(-1, null, null));
            // With no user filter, page 0 of size 10 still reports at least the two failures in
            // its total.
            Assert.True(users.GetLoginIncidents(null, null, 0, 10).TotalCount >= 2);
            Assert.NotNull(users.GetLicenseMaxUsage(DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1)));
            Assert.NotNull(users.GetItemNameDicts());
        }

        [Fact]
        public void LogOut()
        {
            int userId = _Users.GetCurrentUserId();
            // The text passed to LogOut ends up in the UserData column. After that the session is
            // gone, so the next call is refused and the test logs in again for later tests.
            _Users.LogOut("on logout");
            Assert.Equal("on logout", Scalar("select UserData from \"User\" where Id = @id", userId));
            Assert.Throws<PermissionException>(() => _Users.GetCurrentUserId());
            Assert.True(_Server.Login());
        }
    }
}
