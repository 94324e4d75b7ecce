/*
 * Finds a nullable customer id by agent code, and saves an agent server while deleting the listed
 * agent ids.
 */
using System.Collections.Generic;
using aqua.Dto.ProcessEngine.AgentServer;

namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerProcessEngineManager
	{
		int? FindCustomerIdByAgentCode(string agentCode);
		void SaveServerAgent(AgentServerBase _agentToSave, List<int> _agentIdsToDelete);
	}
}
