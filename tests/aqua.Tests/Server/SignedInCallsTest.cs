/*
 * Checks that a login through the desktop client's code yields a session that remote calls accept,
 * and that the server refuses the same login when the customer's licence info holds no profile.
 * The refusal test clears the licence in the server's AppDomain and restores it in a finally
 * block, because every other test in the shared Server collection logs in and needs it.
 */
using System;
using System.Linq;
using aqua.BusinessLogic;
using aqua.Dto;
using aqua.Dto.Requirements;
using aqua.Dto.Security;
using aqua.Dto.Tree;
using aqua.Exceptions;
using aquaSyncConfiguration.ManagerClasses;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// A login through the desktop client's own code, then calls that need its session over the
    /// client's channel; without the licence the same login is refused.
    /// </summary>
    [Collection("Server")]
    public class SignedInCallsTest
    {
        private readonly ServerFixture _Server;

        public SignedInCallsTest(ServerFixture _server)
        {
            _Server = _server;
        }

        [Fact]
        public void SignedInUserCreatesProjectsAndRequirements()
        {
            // The login must come before any proxy is fetched, since Service copies the session
            // into the call context.
            Assert.True(_Server.Login());
            var projects = _Server.Service<ProjectManager>("ProjectManager.soap");
            var requirements = _Server.Service<RequirementManager>("RequirementManager.soap");

            // Names of their own, as the database outlives a test run.
            string[] names = { "Signed in A " + Guid.NewGuid(), "Signed in B " + Guid.NewGuid() };
            foreach (string name in names)
            {
                int projectId = projects.CreateProject(name, 0, false, false).ProjectId;
                int folderId = projects.CreateProjectFolder(new ProjectFolder { ProjectId = projectId, Name = "Folder" });
                int requirementId = requirements.SaveRequirement(new Requirement { Name = "Requirement of " + name, ProjectId = projectId, ProjectFolderId = folderId }, true);

                // Reading back by id checks both the name and the link to the project.
                Requirement read = requirements.GetRequirementById(requirementId);
                Assert.Equal("Requirement of " + name, read.Name);
                Assert.Equal(projectId, read.ProjectId);
            }
            // Except leaves any created name that the customer's project list lacks. Projects from
            // earlier runs may also be listed, so only inclusion is checked.
            Assert.Empty(names.Except(projects.GetProjectNamesListByCustomer()));
        }

        [Fact]
        public void LoginWithoutLicenceIsRefused()
        {
            _Server.Server.SetLicensed(false);
            try
            {
                // The login is done step by step, so the test can observe the exception type,
                // which Login's boolean result does not give. The steps are: set the server
                // address, then encrypt the credentials with the server's credential public key.
                InterfaceManager.SetServer("127.0.0.1", _Server.Port, false);
                EncryptionContainer.UseServerKey(InterfaceManager.UserManager.GetServerDescriptor().CredentialPublicKey);
                var login = new LoginContainer(ServerFixture.UserName, ServerFixture.Password);
                var refused = Assert.Throws<PermissionException>(() => InterfaceManager.UserManager.Login(login.EncryptedUsername(), login.EncryptedValue(), true, "admin"));
                // The refusal must give missing licence profiles as its reason.
                Assert.Equal(PermissionExceptionType.NoLicenseProfiles, refused.PermissionExceptionType);
            }
            finally
            {
                // Restored even when an assertion fails, so the other tests of the collection can
                // still log in.
                _Server.Server.SetLicensed(true);
            }
        }
    }
}
