/*
 * Exercises user administration through the ProjectManager and UserManager services, with each
 * test logged in as the fixture's administrator by the constructor. Users get one active hosted
 * profile and are saved through SaveUsersAndProjectAssignments, then read back by name. The
 * argument slots of that call also carry project assignments, new roles and role replacements. The
 * tests cover unique user names, the read paths for assignments, replacing a user's profile list,
 * activation status, login tokens, logging in with a set password, and deleting a role while
 * moving its assignments to another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic;
using aqua.Dto;
using aqua.Dto.Bookmark;
using aqua.Dto.Dynamic;
using aqua.Dto.RightsManagement;
using aqua.Dto.UserView;
using aqua.Exceptions;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// The customer's users, their profiles, project assignments and roles (ProjectManager, UserManager).
    /// </summary>
    [Collection("Server")]
    public class UsersAndRolesTest
    {
        private readonly ServerFixture _Server;
        private readonly ProjectManager _Projects;
        private readonly UserManager _Users;

        public UsersAndRolesTest(ServerFixture _server)
        {
            _Server = _server;
            // xUnit builds a new instance for every test, so each test starts with a fresh
            // administrator login on the shared fixture.
            Assert.True(_Server.Login());
            _Projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            _Users = _Server.Service<UserManager>("UserManager.soap");
        }

        /// <summary>
        /// The user name doubles as the surname and as the local part of the email address, so
        /// distinct names give distinct addresses.
        /// </summary>
        internal static UserWithProfile NewUser(string _userName)
        {
            return new UserWithProfile
            {
                User = new User { UserName = _userName, FirstName = "New", Surname = _userName, Email = _userName + "@example.org", UserStatus = UserStatus.Active },
                AssignedProfiles = new List<UserAssignedProfile> { new UserAssignedProfile { ProfileCode = HostedServer.ProfileCode, Status = UserStatus.Active } }
            };
        }

        /// <summary>Two new users of the customer, by the administrator's own screen.</summary>
        private IList<User> CreateUsers()
        {
            // Two Unique names with spaces removed; the count check in UsersAndProjectAssignments
            // would catch it if both read back as one.
            string[] names = { ProjectsAndFoldersTest.Unique("user").Replace(" ", ""), ProjectsAndFoldersTest.Unique("user").Replace(" ", "") };
            _Projects.SaveUsersAndProjectAssignments(names.Select(NewUser).ToList(), null, null, null, null, false);
            // Ordered by user name, so users[0] is the alphabetically first name rather than the
            // first one created.
            return _Users.GetUsers().Where(u => names.Contains(u.UserName)).OrderBy(u => u.UserName).ToList();
        }

        [Fact]
        public void UsersAndProjectAssignments()
        {
            IList<User> users = CreateUsers();
            Assert.Equal(2, users.Count);
            Assert.True(_Users.ExistsUserWithSameUsername(users[0].UserName));
            Assert.False(_Users.ExistsUserWithSameUsername(users[0].UserName + "x"));
            // The list holds a new object, but its name is already taken, so the save is refused.
            Assert.Throws<UsernameNotUniqueException>(() => _Projects.SaveUsersAndProjectAssignments(new[] { NewUser(users[0].UserName) }, null, null, null, null, false));

            int projectId = _Projects.CreateProject(ProjectsAndFoldersTest.Unique("Assignments"), 0, false, false).ProjectId;
            Role role = _Projects.GetProjectRoles().First();
            // An empty user list with only assignments: both users get the first project role on
            // the new project.
            _Projects.SaveUsersAndProjectAssignments(new List<UserWithProfile>(), users.Select(u => new ProjectUserAssignment(projectId, 0, u, role)).ToList(), null, null, null, false);

            IList<ProjectUserAssignment> assignments = _Projects.GetProjectUserAssignmentsForProject(projectId);
            // The same assignments are checked through every read path: per project, project
            // users, manageable users with and without assignments, and one managed user.
            Assert.All(users, u => Assert.Contains(assignments, a => a.User.Id == u.Id && a.Role.Id == role.Id));
            Assert.All(users, u => Assert.Contains(_Users.GetProjectsUsers(), p => p.Id == u.Id));
            Assert.All(users, u => Assert.Contains(_Projects.GetManageableUsersWithProjectAssignments().ManagedUsers, m => m.Id == u.Id));
            Assert.Contains(_Projects.GetManageableUserWithProjectAssignments(users[1].Id).ProjectUserAssignments, a => a.ProjectId == projectId);
            Assert.All(users, u => Assert.Contains(_Projects.GetManageableUsers().ManagedUsers, m => m.Id == u.Id));
        }

        [Fact]
        public void ProfilesActivationPasswordAndLoginToken()
        {
            IList<User> users = CreateUsers();
            foreach (User user in users)
            {
                Assert.Equal(new[] { HostedServer.ProfileCode }, _Projects.GetUserAssignedProfiles(user.Id).Select(p => p.ProfileCode));
            }
            // Saving an empty list removes every profile and saving a one-item list restores it,
            // so the call replaces the whole set.
            _Projects.SaveUserAssignedProfiles(users[0].Id, new List<UserAssignedProfile>());
            Assert.Empty(_Projects.GetUserAssignedProfiles(users[0].Id));
            _Projects.SaveUserAssignedProfiles(users[0].Id, new[] { new UserAssignedProfile { ProfileCode = HostedServer.ProfileCode, Status = UserStatus.Active } });
            Assert.Single(_Projects.GetUserAssignedProfiles(users[0].Id));
            // An unknown user id gives PermissionException here, while the user manager calls
            // below answer ObjectNotFoundException for the same id.
            Assert.Throws<PermissionException>(() => _Projects.SaveUserAssignedProfiles(-1, new List<UserAssignedProfile>()));

            _Users.SetUserActivationStatus(users[0].Id, UserStatus.Inactive);
            Assert.Equal(UserStatus.Inactive, _Users.GetUsers().Single(u => u.Id == users[0].Id).UserStatus);
            _Users.SetUserActivationStatus(users[0].Id, UserStatus.Active);
            Assert.Equal(UserStatus.Active, _Users.GetUsers().Single(u => u.Id == users[0].Id).UserStatus);
            Assert.Throws<ObjectNotFoundException>(() => _Users.SetUserActivationStatus(-1, UserStatus.Active));

            // One token per user; each must be non-empty and the two must differ.
            string[] tokens = users.Select(u => _Users.AddNewLoginToken(u.Id)).ToArray();
            Assert.All(tokens, t => Assert.False(string.IsNullOrEmpty(t)));
            Assert.NotEqual(tokens[0], tokens[1]);
            Assert.Throws<ObjectNotFoundException>(() => _Users.AddNewLoginToken(-1));

            _Projects.SetUserPassword(users[1].Id, "Their-Secret-2026");
            // Logging in with the new password proves it was stored, and the current user id from
            // a freshly fetched service shows the session switched to that user.
            Assert.True(_Server.Login(users[1].UserName, "Their-Secret-2026"));
            Assert.Equal(users[1].Id, _Server.Service<UserManager>("UserManager.soap").GetCurrentUserId());
            // The fixture is shared by the whole Server collection, so the administrator login is
            // restored before the test ends.
            Assert.True(_Server.Login());
        }

        [Fact]
        public void ProjectRoles()
        {
            string[] names = { ProjectsAndFoldersTest.Unique("Role"), ProjectsAndFoldersTest.Unique("Role") };
            var permissions = new Permissions(new[] { Permission.ProjectAccess });
            _Projects.SaveUsersAndProjectAssignments(new List<UserWithProfile>(), null, names.Select(n => new Role { Name = n, Permissions = permissions }).ToList(), null, null, false);
            // Roles are matched by name and sorted by their position in names, so roles[0] and
            // roles[1] line up with the names as given.
            IList<Role> roles = _Projects.GetProjectRoles().Where(r => names.Contains(r.Name)).OrderBy(r => Array.IndexOf(names, r.Name)).ToList();
            Assert.Equal(names, roles.Select(r => r.Name));

            IList<User> users = CreateUsers();
            int projectId = _Projects.CreateProject(ProjectsAndFoldersTest.Unique("Roles"), 0, false, false).ProjectId;
            _Projects.SaveUsersAndProjectAssignments(new List<UserWithProfile>(), users.Select(u => new ProjectUserAssignment(projectId, 0, u, roles[0])).ToList(), null, null, null, false);
            // The replacement deletes roles[0] and moves every assignment that used it to
            // roles[1], which the next two asserts check.
            _Projects.SaveUsersAndProjectAssignments(new List<UserWithProfile>(), null, null, new[] { new RoleReplacement { RoleToDelete = roles[0], ReplacementRole = roles[1] } }, null, false);
            Assert.DoesNotContain(_Projects.GetProjectRoles(), r => r.Id == roles[0].Id);
            Assert.All(_Projects.GetProjectUserAssignmentsForProject(projectId).Where(a => users.Any(u => u.Id == a.User.Id)), a => Assert.Equal(roles[1].Id, a.Role.Id));

            var unknownRole = new Role { Id = -5, Name = "unknown", Permissions = permissions };
            // No role has id -5; any exception is accepted, as the test does not fix which type
            // the server throws.
            Assert.ThrowsAny<Exception>(() => _Projects.SaveUsersAndProjectAssignments(new List<UserWithProfile>(), new[] { new ProjectUserAssignment(projectId, 0, users[0], unknownRole) }, null, null, null, false));
        }
    }
}
