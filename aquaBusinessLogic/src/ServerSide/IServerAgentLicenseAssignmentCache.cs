/*
 * Caches agent license assignments keyed by customer id and agent code: it can check, ensure for a
 * job type, remove, and reset per customer or entirely.
 */
using aqua.Dto;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerAgentLicenseAssignmentCache
	{
		bool CheckAgentHasLicenseAssigned(int customerId, string agentCode);
		void EnsureAgentHasLicenseAssigned(int customerId, string agentCode, AquaAgentJobTypes jobType);
		void RemoveAgent(int customerId, string agentCode);
		void ResetCache();
		void ResetCacheForCustomer(int customerId);
	}
}
