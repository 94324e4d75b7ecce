/*
 * Keeps one lazily created instance that caches the available sync module types and the visible
 * sync module configurations. RefreshSyncs reloads both from the server through RemoteCall.
 * ToggleSyncActive and DeleteSync send single changes to the server without retries.
 * ToggleSyncActive then updates the local wrapper from the server's reply, while DeleteSync leaves
 * the cached list unchanged until the next RefreshSyncs.
 */
using System.Collections.Generic;
using System.Linq;

using aqua.Dto.Sync;
using aquaSyncConfiguration.Connectivity.Remote;
using aquaSyncConfiguration.Do;

namespace aquaSyncConfiguration.ManagerClasses
{
    public class SyncSyncManager
    { 
        // Singleton pattern
        private static SyncSyncManager _Instance;

        private IList<SyncModuleType> _SyncModuleTypes;
        private Dictionary<int, SyncModuleType> _SyncModuleTypesById;
        private List<DoSyncModuleConfiguration> _SyncModuleConfigurations;

        public IList<SyncModuleType> SyncModuleTypes
        {
            get { return _SyncModuleTypes; }
        }

        public List<DoSyncModuleConfiguration> SyncModuleConfigurations
        {
            get { return _SyncModuleConfigurations; }
        }

        public Dictionary<int, SyncModuleType> SyncModuleTypesById
        {
            get { return _SyncModuleTypesById; }
        }

        // Avoid external instantiation
        private SyncSyncManager()
        {
            // Both collections exist from construction, so their properties are non-null before
            // any refresh. SyncModuleTypes stays null until RefreshSyncs runs.
            _SyncModuleConfigurations = new List<DoSyncModuleConfiguration>();
            _SyncModuleTypesById = new Dictionary<int, SyncModuleType>();
        }

        /// <summary>
        /// Returns a singleton instance
        /// </summary>
        /// <returns></returns>
        public static SyncSyncManager GetInstance()
        {
            if (_Instance == null)
            {
                _Instance = new SyncSyncManager();
            }

            return _Instance;
        }

        public void RefreshSyncs()
        {
            _SyncModuleTypes = RemoteCall.Execute(() => InterfaceManager.SyncConfigurationManager.GetAvaliableModuleTypes());
            // A new dictionary replaces the old one. Duplicate type Ids throw ArgumentException.
            _SyncModuleTypesById = _SyncModuleTypes.ToDictionary(modType => modType.Id);

            IList<SyncModuleConfiguration> syncModuleConfigs = RemoteCall.Execute(()=> InterfaceManager.SyncConfigurationManager.GetVisibleSyncModuleConfigurations());
            // The same list object is cleared and refilled, so callers holding
            // SyncModuleConfigurations see the new wrappers.
            _SyncModuleConfigurations.Clear();
            _SyncModuleConfigurations.AddRange(syncModuleConfigs.Select(syncModuleConfiguration => new DoSyncModuleConfiguration(syncModuleConfiguration)));
        }

        internal void ToggleSyncActive(DoSyncModuleConfiguration doSync)
        {
            // The requested state is the negation of the local flag, so a wrapper showing Active
            // true sends false, along with its current Id and Version.
            SyncModuleConfiguration config = RemoteCall.Execute(() => InterfaceManager.SyncConfigurationManager.SetSyncActive(doSync.Id, doSync.Version, !doSync.Active), RemoteCallParameters.NoRetries);
            // When the server returns null, the local wrapper keeps its previous state.
            if (config != null)
            {
                doSync.Update(config);
            }
        }

        public void DeleteSync(int _syncId)
        {
            // The cached configuration list still contains the deleted entry until RefreshSyncs
            // runs.
            RemoteCall.Execute(() => InterfaceManager.SyncConfigurationManager.DeleteSync(_syncId),RemoteCallParameters.NoRetries);
        }
    }
}
