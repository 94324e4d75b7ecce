/*
 * Thread-safe map from agent code to a nullable customer id, shared through the static Instance; a
 * stored null is a real entry, distinct from an unknown code.
 */
using System.Collections.Concurrent;
using System.Linq;

namespace aqua.DataAccess.Caching
{
    internal class AgentCustomerIdCache : IAgentCustomerIdCache
    {
        public static AgentCustomerIdCache Instance { get; } = new AgentCustomerIdCache();

        private readonly ConcurrentDictionary<string, int?> _cache = new ConcurrentDictionary<string, int?>();

        internal AgentCustomerIdCache()
        {
        }

        public void AddAgentCode(string agentCode, int? customerId)
        {
            _cache[agentCode] = customerId;
        }

        public void RemoveAgentCode(string agentCode)
        {
            _cache.TryRemove(agentCode, out _);
        }

        public void RemoveAllAgentCodesWithCustomerId(int? customerId)
        {
            // Keys are copied to a list before removal starts; a null customerId matches entries
            // stored with null.
            var keys = _cache.Where(kvp => kvp.Value == customerId).Select(kvp => kvp.Key).ToList();
            foreach (var key in keys)
            {
                _cache.TryRemove(key, out _);
            }
        }

        public void ResetCache()
        {
            _cache.Clear();
        }

        /// <summary>
        /// True with customerId null means the code is known but mapped to no customer.
        /// </summary>
        public bool TryGetCustomerIdByAgentCode(string agentCode, out int? customerId)
        {
            return _cache.TryGetValue(agentCode, out customerId);
        }
    }
}
