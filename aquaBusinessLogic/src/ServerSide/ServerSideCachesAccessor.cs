/*
 * Gives injected callers interface access to four shared singleton caches and managers. Each
 * property reads the type's static Instance on every call instead of holding its own reference.
 */
using aqua.BusinessLogic.ServerSide.LongRunningTask;

namespace aqua.BusinessLogic.ServerSide
{
    internal class ServerSideCachesAccessor : IServerSideCachesAccessor
    {
        public ILongRunningTaskDeleteFolderBlocker DeleteFolderBlocker => LongRunningTaskDeleteFolderBlocker.Instance;

        public IServerLockingPollingCache LockingPollingCache => ServerLockingPollingCache.Instance;

        public IServerPollingCache PollingCache => ServerPollingCache.Instance;

        public IServerSyncManager SyncManager => ServerSyncManager.Instance;
    }
}
