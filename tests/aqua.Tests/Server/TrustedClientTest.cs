/*
 * Checks the trusted-client path from start to finish. As the fixture's administrator it creates a
 * project and users, then fetches the customer's trusted key. It shows that an altered key is
 * refused and the real one accepted. It then checks that the trusted client reads back every
 * created user with a matching name and email, plus the fixture's own user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic;
using aqua.Dto;
using aqua.Exceptions;
using Xunit;

namespace aqua.Tests.Server
{
    /// <summary>
    /// A trusted back-end client: the customer administrator hands out the key, the client logs in with it and
    /// reads the customer's users.
    /// </summary>
    [Collection("Server")]
    public class TrustedClientTest
    {
        private readonly ServerFixture _Server;

        public TrustedClientTest(ServerFixture _server)
        {
            _Server = _server;
        }

        [Fact]
        public void TrustedClientReadsTheUsersWithTheirData()
        {
            Assert.True(_Server.Login());
            int projectId = _Server.Service<ProjectManager>("ProjectManager.soap").CreateProject("Trusted " + Guid.NewGuid().ToString("N"), 0, false, false).ProjectId;
            IList<User> created = NotificationTest.CreateUsers(_Server, projectId);
            var trusted = _Server.Service<TrustedClientManager>("TrustedClientManager.soap");
            string key = trusted.GetTrustedClientKey();
            // Single() fails the test unless the login sees exactly one customer.
            int customerId = trusted.GetCustomers().Single();

            // Appending a character gives a key that differs from the real one, so this login must
            // fail before the valid attempt.
            Assert.Throws<InvalidTrustedKeyException>(() => trusted.LoginAsTrustedClient(customerId, key + "0"));
            trusted.LoginAsTrustedClient(customerId, key);
            IList<User> users = trusted.GetUsers();
            foreach (User user in created)
            {
                User read = users.Single(u => u.Id == user.Id);
                Assert.Equal(user.UserName, read.UserName);
                Assert.Equal(user.Email, read.Email);
            }
            Assert.Contains(users, u => u.UserName == ServerFixture.UserName);
            trusted.LogOutTrustedClient();
        }
    }
}
