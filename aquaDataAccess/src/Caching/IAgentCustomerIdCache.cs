/*
 * Declares a map from agent code to customer id. The id is nullable, so a code can be stored
 * without a customer, and lookups use the Try pattern.
 */
using System.Collections.Concurrent;
using System.Linq;

namespace aqua.DataAccess.Caching
{
    /// <summary>
    /// Customer of each agent code.
    /// </summary>
    public interface IAgentCustomerIdCache
    {
        void AddAgentCode(string agentCode, int? customerId);
        void RemoveAgentCode(string agentCode);
        void RemoveAllAgentCodesWithCustomerId(int? customerId);
        void ResetCache();
        bool TryGetCustomerIdByAgentCode(string agentCode, out int? customerId);
    }
}
