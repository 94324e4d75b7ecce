/*
 * Groups four server-side services: the folder-deletion blocker, the locking polling cache, the
 * polling cache and the sync manager.
 */
using aqua.BusinessLogic.ServerSide.LongRunningTask;

namespace aqua.BusinessLogic.ServerSide
{
	internal interface IServerSideCachesAccessor
	{
		ILongRunningTaskDeleteFolderBlocker DeleteFolderBlocker { get; }

		IServerLockingPollingCache LockingPollingCache { get; }

		IServerPollingCache PollingCache { get; }

		IServerSyncManager SyncManager { get; }
	}
}
