/*
 * Session contract: reads the session, checks a login and returns its id as an out parameter, logs
 * in as an agent, and removes a customer's sessions.
 */
using aqua.BusinessLogic.ServerSide.Objects.Security;

namespace aqua.BusinessLogic.ServerSide
{
	public interface ISecurityManager
	{
		SessionInfo GetSession();
		SessionInfo checkAquaLogin(out string sessionId);
		void LoginAsAgent(int _customerId, string _agentCode);
		void RemoveSessionsByCustomer(int customerId);
	}
}
