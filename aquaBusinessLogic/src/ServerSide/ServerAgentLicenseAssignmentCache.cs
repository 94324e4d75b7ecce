/*
 * Tracks which agents hold a license, keyed first by customer id and then by agent code, each
 * entry recording job type and last-seen time. EnsureAgentHasLicenseAssigned grants a free slot
 * while the customer's agents of that job type are below the licensed count. Once the slots are
 * full, it takes over the slot of the least recently seen agent of that type if that agent has
 * been idle longer than the customer's timeout, and otherwise throws PermissionException. Grants
 * for one customer are serialized by locking that customer's inner dictionary, while lookups and
 * RemoveAgent do not lock.
 */
using aqua.BusinessLogic.ServerSide.Objects.Licensing;
using aqua.Dto;
using aqua.Exceptions;
using log4net;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using aqua.DI;
using aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.ServerSide
{
    public class ServerAgentLicenseAssignmentCache : IServerAgentLicenseAssignmentCache
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(ServerAgentLicenseAssignmentCache));

        /// <summary>
        /// Singleton instance of the agent license assignment cache
        /// </summary>
        public static ServerAgentLicenseAssignmentCache Instance { get; } = new ServerAgentLicenseAssignmentCache();


        internal ServerAgentLicenseAssignmentCache() { }

        // customerId -> agentCode -> last seen & license job type
        //NOT thread safe, so we lock the 'customer' dictionary for write (for purposes of evaluating customer level availability).
        private readonly ConcurrentDictionary<int, ConcurrentDictionary<string, LicenseAssignment>> _cache = new ConcurrentDictionary<int, ConcurrentDictionary<string, LicenseAssignment>>();

        /// <summary>
        /// A hit also refreshes LastSeen, which keeps an active agent from being picked for
        /// reassignment.
        /// </summary>
        public bool CheckAgentHasLicenseAssigned(int customerId, string agentCode)
        {
            if (_cache.TryGetValue(customerId, out var customerCache)
                && customerCache.TryGetValue(agentCode, out var license))
            {
                license.LastSeen = DateTime.Now;
                return true;
            }
            return false;
        }

        public void EnsureAgentHasLicenseAssigned(int customerId, string agentCode, AquaAgentJobTypes jobType)
        {
            // This lock-free fast path covers agents that already hold a slot.
            if (CheckAgentHasLicenseAssigned(customerId, agentCode))
            {
                return;
            }

            var customerCache = _cache.GetOrAdd(customerId, _ => new ConcurrentDictionary<string, LicenseAssignment>());
            //Lock the customerCache so two assignments cannot happen at the same time.
            lock (customerCache)
            {
                // The check is repeated under the lock because another thread may have assigned
                // this agent between the fast path and taking the lock.
                if (customerCache.TryGetValue(agentCode, out var existingLicense))
                {
                    existingLicense.LastSeen = DateTime.Now;
                    return;
                }

                var licenseManager = ServiceLocator.ServiceProvider.GetRequiredService<IServerLicenseManager>();
                var customerLicenseInfo = licenseManager.GetLicenseInfoForCustomerReadOnly(customerId);
                // A job type licensed for zero agents is rejected at once, before any counting or
                // reassignment.
                if (customerLicenseInfo.NumberOfAgentsPerJobType[jobType] == 0)
                {
                    throw new PermissionException(string.Format("No agent license: The {0} automation is not licensed. Agent {1} has been rejected", jobType, agentCode), PermissionCheckResult.NoLicense);
                }

                // Check for number of agents in use.
                if (customerCache.Values.Count(la => la.JobType == jobType) < customerLicenseInfo.NumberOfAgentsPerJobType[jobType])
                {
                    _log.InfoFormat("Assigning free license to {0} agent {1} (customer={2}).", jobType.ToString(), agentCode, customerId);
                    customerCache[agentCode] = new LicenseAssignment(agentCode, jobType, DateTime.Now);
                    DumpCaches();
                }
                else
                {
                    // If no free license check for reassignable license.
                    var reassignableLicenseAssignment = customerCache.Values.Where(la => la.JobType == jobType).OrderBy(la => la.LastSeen).First();
                    // For example, with a timeout of 10 minutes and an oldest entry last seen 15
                    // minutes ago, the slot is reassigned; at 5 minutes the request is rejected.
                    if (DateTime.Now - reassignableLicenseAssignment.LastSeen > customerLicenseInfo.AgentLicenseAssignmentTimeout)
                    {
                        _log.InfoFormat("Reassigning {0} agent license from {1} (last seen {2}) to {3} (customer={4}).",
                            jobType.ToString(),
                            reassignableLicenseAssignment.AgentCode,
                            reassignableLicenseAssignment.LastSeen,
                            agentCode,
                            customerId);
                        // The old holder is removed before the new one is added, so the number of
                        // slots for this job type stays at the licensed count.
                        customerCache.TryRemove(reassignableLicenseAssignment.AgentCode, out var oldLicense);
                        customerCache[agentCode] = new LicenseAssignment(agentCode, jobType, DateTime.Now);
                        DumpCaches();
                    }
                    else
                    {
                        _log.InfoFormat("No free license for {0} agent {1} (customer={2}).", jobType.ToString(), agentCode, customerId);
                        throw new PermissionException(string.Format("No agent license: All {0} agent licenses are in use. Agent {1} has been rejected", jobType, agentCode), PermissionCheckResult.NoLicense);
                    }
                }
            }
        }

        public void ResetCache()
        {
            _cache.Clear();
        }

        public void ResetCacheForCustomer(int customerId)
        {
            // GetOrAdd leaves an empty dictionary behind for a customer that had none, and the
            // lock matches the one used while granting.
            var customerCache = _cache.GetOrAdd(customerId, _ => new ConcurrentDictionary<string, LicenseAssignment>());
            lock (customerCache)
            {
                customerCache.Clear();
            }
        }

        public void RemoveAgent(int customerId, string agentCode)
        {
            if (!_cache.TryGetValue(customerId, out var customerCache))
            {
                return;
            }
            // An unknown customer or agent is ignored.
            customerCache.TryRemove(agentCode, out var _);
        }

        /// <summary>
        /// LastSeen is changed in place on every hit, so the same instance stays in the dictionary.
        /// </summary>
        private sealed class LicenseAssignment
        {
            public LicenseAssignment(string agentCode, AquaAgentJobTypes jobType, DateTime lastSeen)
            {
                AgentCode = agentCode;
                JobType = jobType;
                LastSeen = lastSeen;
            }

            public string AgentCode { get; }

            public AquaAgentJobTypes JobType { get; }

            public DateTime LastSeen { get; set; }
        }

        private void DumpCaches()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Dump of license cache:");
            // Customers are listed in ascending id order, but agents within a customer appear in
            // no defined order.
            foreach (var customerId in _cache.Keys.OrderBy(id => id))
            {
                if (_cache.TryGetValue(customerId, out var customerDictionary))
                {
                    foreach (var assignment in customerDictionary.Values)
                    {
                        sb.AppendLine($"{assignment.AgentCode} ({assignment.JobType}, customerId={customerId}): {assignment.LastSeen}");
                    }
                }
            }
            _log.Info(sb.ToString());
        }
    }
}
