/*
 * Contract for the health check performed at server startup.
 */
namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerHealthChecker
	{
		void PerformStartupHealthCheck();
	}
}
