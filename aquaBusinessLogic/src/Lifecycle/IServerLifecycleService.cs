/*
 * Contract for starting and stopping the server.
 */
namespace aqua.BusinessLogic.Lifecycle
{
	public interface IServerLifecycleService
	{
		void StartServer();
		void StopServer();
	}
}
