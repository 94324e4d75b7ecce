/*
 * Routes a message for a process element execution directly to an agent server and returns a bool.
 */
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.AgentServer;

namespace aqua.BusinessLogic.ProcessEngine
{
	public interface IAgentMessageRouter
	{
		bool RouteMessageDirectly(object _msg, ProcessElementExecution _pee, AgentServerBase _asb);
	}
}
