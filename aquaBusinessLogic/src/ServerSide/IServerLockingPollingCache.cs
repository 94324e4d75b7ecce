/*
 * Locking polling cache that offers only an initialization step.
 */
namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerLockingPollingCache
	{
		void Initialize();
	}
}
