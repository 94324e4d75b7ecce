using aqua.BusinessLogic.Sync;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.DataSynchronization;
using aqua.Dto.Sync;
using aqua.Utils;
using log4net;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Keeps one SyncWorker per sync module configuration, with both dictionaries sharing keys.
    /// Legacy modules are never added to either.
    /// </summary>
    public class ServerSyncManager : IServerSyncManager
    {
        #region Instance and ctor

        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerSyncManager));

        private Dictionary<int, SyncModuleConfiguration> _SyncModuleConfigurationsById;
        private Dictionary<int, SyncWorker> _SyncWorkersById;

        private ServerSyncManager()
        {
            _SyncModuleConfigurationsById = new Dictionary<int, SyncModuleConfiguration>();
            _SyncWorkersById = new Dictionary<int, SyncWorker>();
        }

        private static DbSpecificSingleton<ServerSyncManager> _DbSpecificSingleton =
            new DbSpecificSingleton<ServerSyncManager>(() => new ServerSyncManager());

        public static ServerSyncManager Instance => _DbSpecificSingleton.Instance;

        #endregion

        #region public Methods

        /// <summary>
        /// This method reads all available SyncModules from DB.
        /// It checks every single one of them for changes and updates them as needed (to refresh the settings after a configuration change for example).
        /// </summary>
        internal void MaintainSyncModules()
        {
            #region read SyncModuleConfigurations from DB

            IList<SyncModuleConfiguration> syncModuleConfigurations;

            using (new ReadOnlySessionScope())
            {
                syncModuleConfigurations = SynchronizationDataManager.GetSyncModuleConfigurations();
            }

            #endregion

            #region iterate through DB values and check for changes

            // Ids still in this set after the loop are cached but gone from the database. A legacy
            // module is never cached, so every pass sends it to AddSync again and, if active, logs
            // again.
            HashSet<int> unhandled_ids = new HashSet<int>(_SyncModuleConfigurationsById.Keys);

            foreach (SyncModuleConfiguration syncModule in syncModuleConfigurations)
            {
                if (unhandled_ids.Remove(syncModule.Id))
                {
                    UpdateSync(syncModule);
                }
                else
                {
                    AddSync(syncModule);
                }
            }

            #endregion

            #region remove config that is no longer present in DB

            foreach (int id in unhandled_ids)
            {
                // Stopped before removal, because StopSync looks up the cached configuration.
                StopSync(id);
                _SyncModuleConfigurationsById.Remove(id);
                _SyncWorkersById.Remove(id);
            }

            #endregion
        }

        /// <summary>
        /// This method updates a running Sync module.
        /// </summary>
        private void UpdateSync(SyncModuleConfiguration _updatedSyncModule)
        {
            SyncModuleConfiguration cached_module;
            // Only a changed Version restarts the worker, reusing the same object. A module now in
            // legacy mode keeps its old cached configuration.
            if (_SyncModuleConfigurationsById.TryGetValue(_updatedSyncModule.Id, out cached_module))
            {
                //CHECK IF MODULE CHANGED
                if (cached_module.Version != _updatedSyncModule.Version && !_updatedSyncModule.SyncModuleType.LegacyMode)
                {
                    SyncWorker worker = _SyncWorkersById[_updatedSyncModule.Id];

                    if (worker.Active)
                    {
                        worker.Stop();
                    }

                    // Init runs even when the new configuration is inactive, leaving the worker
                    // stopped but configured.
                    worker.Init(_updatedSyncModule);

                    if (_updatedSyncModule.Active)
                    {
                        worker.Start();
                    }

                    // The cache is updated only here, so the next pass compares against this
                    // version.
                    _SyncModuleConfigurationsById[_updatedSyncModule.Id] = _updatedSyncModule;
                }
            }
        }

        /// <summary>
        /// This method adds and starts a new Sync module.
        /// </summary>
        private void AddSync(SyncModuleConfiguration _syncModuleConfig)
        {
            // Legacy modules are never started or cached. Only active ones log an error.
            if (_syncModuleConfig.SyncModuleType.LegacyMode)
            {
                if (_syncModuleConfig.Active)
                {
                    _Log.ErrorFormat("The Jira SOAP Sync is no longer supported. The sync {0} has not been started. Please contact the support for assistance.", _syncModuleConfig.Id);
                }
                return;
            }

            // The worker is cached even when inactive, but initialized only when active. Adding an
            // id twice throws, which MaintainSyncModules avoids by routing cached ids to
            // UpdateSync.
            SyncWorker worker = new SyncWorker();
            _SyncModuleConfigurationsById.Add(_syncModuleConfig.Id, _syncModuleConfig);
            _SyncWorkersById.Add(_syncModuleConfig.Id, worker);
            if (_syncModuleConfig.Active)
            {
                worker.Init(_syncModuleConfig);
                worker.Start();
            }
        }

        /// <summary>
        /// This method enables automatic mode firstTimeMerge.
        /// </summary>
        private void EnableFirstTimeMerge(string _syncName)
        {
            using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
            {
                SynchronizationModuleState state = SynchronizationDataManager.GetModuleConfig(_syncName);

                if (state != null)
                {
                    state.AutoMerge = true;
                    scope.Commit();
                }
            }
        }

        /// <summary>
        /// This method stops a running Sync module.
        /// </summary>
        private void StopSync(int _syncModuleId)
        {
            SyncModuleConfiguration syncModuleConfig;
            if (_SyncModuleConfigurationsById.TryGetValue(_syncModuleId, out syncModuleConfig))
            {
                if (syncModuleConfig.SyncModuleType.LegacyMode == false)
                {
                    SyncWorker syncWorker = _SyncWorkersById[_syncModuleId];
                    if (syncWorker.Active)
                    {
                        syncWorker.Stop();
                    }
                }
            }
            else
            {
                // An unknown id is logged rather than thrown, so stopping continues for other
                // modules.
                _Log.ErrorFormat("Trying to stop sync with id {0}, which doesn't exist in Cache", _syncModuleId);
            }
        }

        /// <summary>
        /// This method stops all running Sync modules.
        /// </summary>
        public void StopAllSyncs()
        {
            // async(UpdateCheck) and sync(StopSync) when updating
            // also new Syncmodules are created nor stopped
            foreach (int id in _SyncModuleConfigurationsById.Keys)
            {
                // Configurations and workers stay cached, so a later maintenance pass treats them
                // as known.
                StopSync(id);
            }
        }

        public bool IsThreadForSyncModuleRunning(int _syncModuleId)
        {
            // The order matters. The cache check prevents a missing key, and the legacy check
            // skips modules that have no worker.
            return (_SyncModuleConfigurationsById.ContainsKey(_syncModuleId)
                && !_SyncModuleConfigurationsById[_syncModuleId].SyncModuleType.LegacyMode
                && _SyncWorkersById[_syncModuleId].ThreadRunning);
        }

        /// <summary>
        /// This method saves a SyncHistoryEntry from the given arguments.
        /// If there is already an unresolved Entry for the given error, it will reuse it and just update LastTime.
        /// </summary>
        public static void SaveSyncHistoryEntryForSyncItem(SyncItem _syncItem, Exception _exception)
        {
            // The full ToString, stack trace included, is hashed, so the same error from different
            // call paths gives separate entries.
            string message = _exception.ToString();
            SaveSyncHistoryEntryForSyncItem(_syncItem, message);
        }

        /// <summary>
        /// This method saves a SyncHistoryEntry from the given arguments.
        /// </summary>
        public static void SaveSyncHistoryEntryForSyncItem(SyncItem _syncItem, string _message)
        {
            // calculate hash
            string hash = HashUtil.GetCorrectMD5Hash(_message);

            // load historyEntry, based on logHash
            SyncHistoryEntry syncHistoryEntry = SynchronizationDataManager.GetUnresolvedSyncHistoryEntryForSyncItem(_syncItem.Id, hash);

            // create new entry if neccessairy
            if (syncHistoryEntry == null)
            {
                syncHistoryEntry = new SyncHistoryEntry();
                syncHistoryEntry.SyncModuleId = _syncItem.SyncModuleConfigurationId;
                syncHistoryEntry.SyncItemId = _syncItem.Id;
                // Status, ids and message are taken from the first occurrence and not refreshed by
                // repeats.
                syncHistoryEntry.Status = _syncItem.SyncStatus;
                syncHistoryEntry.FirstTime = DateTime.Now;
                syncHistoryEntry.LocalItemId = _syncItem.LocalId;
                syncHistoryEntry.RemoteItemId = _syncItem.RemoteId;
                syncHistoryEntry.LogMessage = _message;
                syncHistoryEntry.LogHash = hash;
            }

            // update time
            syncHistoryEntry.LastTime = DateTime.Now;
            NHibernateHelper.GetCurrentSession().SaveOrUpdate(syncHistoryEntry);
        }

        /// <summary>
        /// This method saves a SyncHistoryEntry from the given arguments.
        /// If there is already an unresolved Entry for the given error, it will reuse it and just update LastTime.
        /// </summary>
        public static void SaveSyncHistoryEntryForSyncModuleConfiguration(SyncModuleConfiguration _syncModuleConfiguration, Exception _exception)
        {
            string message = _exception.ToString();
            SaveSyncHistoryEntryForSyncModuleConfiguration(_syncModuleConfiguration, message);
        }

        /// <summary>
        /// This method saves a SyncHistoryEntry from the given arguments.
        /// </summary>
        public static void SaveSyncHistoryEntryForSyncModuleConfiguration(SyncModuleConfiguration _syncModuleConfiguration, string _message)
        {
            // calculate hash
            string hash = HashUtil.GetCorrectMD5Hash(_message);

            // load historyEntry, based on logHash
            SyncHistoryEntry syncHistoryEntry = SynchronizationDataManager.GetUnresolvedSyncHistoryEntryForSyncModule(_syncModuleConfiguration.Id, hash);

            // create new entry if neccessairy
            if (syncHistoryEntry == null)
            {
                // Module-level entries have no item ids and set Notified and Resolved to false
                // explicitly.
                syncHistoryEntry = new SyncHistoryEntry();
                syncHistoryEntry.SyncModuleId = _syncModuleConfiguration.Id;
                syncHistoryEntry.SyncItemId = null;
                syncHistoryEntry.Status = _syncModuleConfiguration.Status;
                syncHistoryEntry.FirstTime = DateTime.Now;
                syncHistoryEntry.LocalItemId = null;
                syncHistoryEntry.RemoteItemId = null;
                syncHistoryEntry.LogMessage = _message;
                syncHistoryEntry.LogHash = hash;
                syncHistoryEntry.Notified = false;
                syncHistoryEntry.Resolved = false;
            }

            // update time
            syncHistoryEntry.LastTime = DateTime.Now;
            NHibernateHelper.GetCurrentSession().SaveOrUpdate(syncHistoryEntry);
        }

        /// <summary>
        /// This method returns SyncModuleConfigurations by ProjectId
        /// </summary>
        public static IList<SyncModuleConfiguration> GetSyncModuleConfigurationByProjectId(int _projectId)
        {
            return SynchronizationDataManager.GetSyncModuleConfigurationByProjectIds(new List<int> { _projectId });
        }

        #endregion
    }
}
