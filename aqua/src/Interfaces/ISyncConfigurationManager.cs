using System;
using System.Collections.Generic;
using aqua.Dto.DataSynchronization;
using aqua.Dto.Sync;

namespace aqua.Interfaces
{
    /// <summary>
    /// Remoting interface of the server's SyncConfigurationManager (exposed at "SyncConfigurationManager.soap"); the client calls it through
    /// Activator.GetObject. Holds the methods that the callers use.
    /// </summary>
    public interface ISyncConfigurationManager
    {
        void DeleteSync(int _syncId);

        void ForceMergeOfFailedSynchronizationItems(string _syncName, IList<int> _ids);

        IList<SyncModuleType> GetAvaliableModuleTypes();

        IList<FailedSynchronizationItem> GetFailedSynchronizationItems(string _syncName, int _count);

        IList<SyncModuleConfiguration> GetSyncModuleNameIds();

        IList<SyncModuleConfiguration> GetVisibleSyncModuleConfigurations();

        IList<String> SaveSync(SyncModuleConfiguration _sync);

        SyncModuleConfiguration SetSyncActive(int _syncId, int _syncVersion, bool _newState);
    }
}
