/*
 * Contract whose single operation stops all syncs.
 */
namespace aqua.BusinessLogic.ServerSide
{
	public interface IServerSyncManager
	{
		void StopAllSyncs();
	}
}
