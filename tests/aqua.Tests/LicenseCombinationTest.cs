/*
 * Checks how ServerLicenseManager adds up one customer's licences into user counts per profile.
 * Build connects the manager to handlers that return one new customer and that customer's licence
 * files. It then asks for that customer's licence info. Each test reads the summed NamedUsers and
 * FloatingUsers of profile QA. The License helper sets every date relative to the same instant the
 * clock reports, so "expired N days ago" means exactly N days whenever the test runs.
 */
using System;
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Licensing;
using aqua.BusinessLogic.ServerSide.Objects.Licensing;
using aqua.DataAccess.Caching;
using aqua.Dto.RightsManagement;
using Xunit;

namespace aqua.Tests
{
    /// <summary>
    /// How the licences of a customer add up (ServerLicenseManager): licences of one profile add
    /// their users, only the newest licence set counts, and a licence expired for longer than the
    /// grace period (3 days) counts no more.
    /// </summary>
    public class LicenseCombinationTest
    {
        /// <summary>
        /// One instant shared by FixedClock and by every licence date, so the manager measures
        /// expiry against the same value the licences were built from.
        /// </summary>
        private static readonly DateTime Now = new DateTime(2026, 6, 1, 12, 0, 0);

        private class FixedClock : IDateTimeService
        {
            public DateTime Now => LicenseCombinationTest.Now;
        }

        /// <summary>
        /// expiredDaysAgo defaults to -30, which gives ExpiryTime = Now.AddDays(30), a licence
        /// still valid for 30 days. A value of 2 puts ExpiryTime two days before Now. Every licence
        /// has account "acme" and profile code "QA", so all of them land in the single "QA" entry.
        /// </summary>
        private static AquaLicense License(string id, int named, int floating, int set = 1, int expiredDaysAgo = -30)
        {
            return new AquaLicense
            {
                Id = id,
                UniqueId = id,
                CustomerAccount = "acme",
                StartTime = Now.AddYears(-1),
                ExpiryTime = Now.AddDays(-expiredDaysAgo),
                CreatedTime = Now.AddYears(-1),
                LicenseSetNumber = set,
                ProfileCode = "QA",
                ProfileName = "Tester",
                Permissions = new List<Permission> { Permission.LoginDesktop, Permission.RequirementView },
                NamedUsers = named,
                FloatingUsers = floating
            };
        }

        /// <summary>
        /// Start value for customer ids. Build increments it atomically, so the first case gets
        /// 4001 and no two cases share an id.
        /// </summary>
        private static int _NextCustomerId = 4000;

        private static CustomerLicensesInfo Build(params License[] licenses)
        {
            // The manager keeps the info per customer id for the process, so each case gets its own.
            var customer = new Customer { Id = System.Threading.Interlocked.Increment(ref _NextCustomerId), Name = "Acme", Account = "acme" };
            var files = new CustomerLicenseFilesInfo { LastChange = Now };
            foreach (var l in licenses)
            {
                // Keyed by UniqueId, which License sets equal to the id passed in.
                files.Licenses.Add(l.UniqueId, l);
            }
            // The handler returns the case's customer for GetCustomerById and null for any other
            // call.
            var customerCache = new InterfaceFake<ICustomerCache>((m, a) => m.Name == "GetCustomerById" ? customer : null);
            var fileManager = new InterfaceFake<IServerLicenseFileManager>((m, a) => m.Name == "GetLicenseFilesInfo" ? files : null);
            var agentCache = new InterfaceFake<IServerAgentLicenseAssignmentCache>();
            // The agent assignment cache gets no handler. FixedClock makes the manager's current
            // time equal Now.
            IServerLicenseManager manager = new ServerLicenseManager(customerCache.Instance, new FixedClock(), agentCache.Instance, fileManager.Instance);
            return manager.GetLicenseInfoForCustomer(customer.Id, true);
        }

        [Fact]
        public void LicencesOfOneProfileAddTheirUsers()
        {
            // Both licences share set 1 and profile QA, so 5+3 named and 2+0 floating give 8 and
            // 2.
            var info = Build(License("a", 5, 2), License("b", 3, 0));

            Assert.Equal(8, info.AquaLicenseProfileInstances["QA"].NamedUsers);
            Assert.Equal(2, info.AquaLicenseProfileInstances["QA"].FloatingUsers);
        }

        [Fact]
        public void OnlyTheNewestLicenceSetCounts()
        {
            // Set 2 is newer, so the 50/50 of set 1 is dropped rather than added: the result is 5
            // and 1, not 55 and 51.
            var info = Build(License("old", 50, 50, set: 1), License("new", 5, 1, set: 2));

            Assert.Equal(5, info.AquaLicenseProfileInstances["QA"].NamedUsers);
            Assert.Equal(1, info.AquaLicenseProfileInstances["QA"].FloatingUsers);
        }

        [Fact]
        public void ExpiredLicenceCountsOnlyWithinGracePeriod()
        {
            // With a three-day grace period, "grace" (expired 2 days ago) still counts and "gone"
            // (expired 4 days ago) does not, so the result is 5 rather than 12.
            var info = Build(License("grace", 5, 0, expiredDaysAgo: 2), License("gone", 7, 0, expiredDaysAgo: 4));

            Assert.Equal(5, info.AquaLicenseProfileInstances["QA"].NamedUsers);
        }

        [Fact]
        public void NoLicenceGivesNoProfiles()
        {
            var info = Build();

            Assert.Empty(info.AquaLicenseProfileInstances);
        }
    }
}
