/*
 * Reads and writes the synchronization bookkeeping (module states, failed items, module
 * configurations, sync items, history entries and queue items) through the current NHibernate
 * session from NHibernateHelper.GetCurrentSession. Each method runs one Criteria, QueryOver, named
 * query, HQL delete or raw SQL update on that shared session, so transactions and flushing belong
 * to whoever owns the session. Id lists that may be long are cut into blocks of
 * SafeInClauseWrapper.DefaultMaxElementCountInClause, with one statement per block and the partial
 * results concatenated. Apart from the static methods, the only member is an explicit
 * ISynchronizationDataManager.FillSyncStatusForItem that forwards to its static twin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.DataAccess.Util;
using aqua.Dto.DataSynchronization;
using aqua.Dto.Sync;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using NHibernate.Type;

namespace aqua.DataAccess
{
    public class SynchronizationDataManager : ISynchronizationDataManager
    {
        #region SynchronizationManager methods

        public static SynchronizationModuleState GetModuleConfig(string _name)
        {
            // UniqueResult returns null when no state row has this module name and throws when
            // more than one does, so the name is expected to be unique.
            return NHibernateHelper.GetCurrentSession().CreateCriteria<SynchronizationModuleState>().Add(Restrictions.Eq("SynchronizationModuleName", _name)).UniqueResult<SynchronizationModuleState>();
        }

        public static IList<FailedSynchronizationItem> GetFailedSynchronizationItems(string _name)
        {
            // Only items flagged for Retry or ForceMerge come back; failed items with both flags
            // false are left out, unlike GetAllFailedSynchronizationItems below.
            return NHibernateHelper.GetCurrentSession().CreateCriteria<FailedSynchronizationItem>().Add(Restrictions.Eq("SynchronizationModuleName", _name)).Add(Restrictions.Or(Restrictions.Eq("Retry", true), Restrictions.Eq("ForceMerge", true))).List<FailedSynchronizationItem>();
        }

        public static IList<FailedSynchronizationItem> GetAllFailedSynchronizationItems(string _name)
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria<FailedSynchronizationItem>().Add(Restrictions.Eq("SynchronizationModuleName", _name)).List<FailedSynchronizationItem>();
        }

        /// <summary>
        /// Newest failures come first by LastFailedSyncTime, and at most _count of them are
        /// returned.
        /// </summary>
        public static IList<FailedSynchronizationItem> GetFailedSynchronizationItems(string _syncName, int _count)
        {
            return NHibernateHelper.GetCurrentSession().QueryOver<FailedSynchronizationItem>()
                .Where(fsi => fsi.SynchronizationModuleName == _syncName)
                .OrderBy(fsi => fsi.LastFailedSyncTime).Desc
                .Take(_count)
                .List();
        }

        /// <summary>
        /// Same pattern for history entries, keyed by module id rather than name and ordered newest
        /// LastTime first.
        /// </summary>
        public static IList<SyncHistoryEntry> GetLatestSyncHistoryEntries(int _syncId, int _count)
        {
            return NHibernateHelper.GetCurrentSession().QueryOver<SyncHistoryEntry>()
                .Where(she => she.SyncModuleId == _syncId)
                .OrderBy(she => she.LastTime).Desc
                .Take(_count)
                .List();
        }

        /// <summary>
        /// No Retry or ForceMerge filter here, so inactive failed items of the object are included
        /// too.
        /// </summary>
        public static IList<FailedSynchronizationItem> GetFailedSynchronizationItemsForObject(string _name, string _id, FailedSynchronizationDirection _direction)
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria<FailedSynchronizationItem>().Add(Restrictions.Eq("SynchronizationModuleName", _name)).Add(Restrictions.Eq("ObjectId", _id)).Add(Restrictions.Eq("Direction", _direction)).List<FailedSynchronizationItem>();
        }

        /// <summary>
        /// The failed items of the object and direction that are still active, i.e. marked for
        /// retry or forced merge.
        /// </summary>
        public static IList<FailedSynchronizationItem> GetActiveFailedSynchronizationItemsForObject(string _name, string _id, FailedSynchronizationDirection _direction)
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria<FailedSynchronizationItem>()
                .Add(Restrictions.Eq("SynchronizationModuleName", _name))
                .Add(Restrictions.Eq("ObjectId", _id))
                .Add(Restrictions.Eq("Direction", _direction))
                .Add(Restrictions.Or(Restrictions.Eq("Retry", true), Restrictions.Eq("ForceMerge", true)))
                .List<FailedSynchronizationItem>();
        }

        /// <summary>
        /// True when the module has a failed item with Retry false whose ObjectId matches either
        /// side of the pair, local or remote; ForceMerge is not checked. Only the Id is projected
        /// and at most one row is fetched, so SingleOrDefault&lt;int?&gt; yields null for no match
        /// and HasValue turns that into the result.
        /// </summary>
        public static bool ExistFailedSynchronizationItemForSyncPair(string _moduleName, string _localId, string _remoteId)
        {
            return NHibernateHelper.GetCurrentSession().QueryOver<FailedSynchronizationItem>()
                .Where(fsi => fsi.SynchronizationModuleName == _moduleName)
                .Where(fsi => fsi.ObjectId == _localId || fsi.ObjectId == _remoteId)
                .Where(fsi => fsi.Retry == false)
                .Select(fsi => fsi.Id)
                .Take(1)
                .SingleOrDefault<int?>()
                .HasValue;
        }

        /// <summary>
        /// The query text comes from the mapping under this name; the enum is passed as its int
        /// value and no module name is given.
        /// </summary>
        public static IList<string> GetFailedSynchronizatonBaseObjectIds(bool _retry, FailedSynchronizationDirection _direction)
        {
            IQuery query = NHibernateHelper.GetCurrentSession().GetNamedQuery("GetFailedSynchronizatonObjectIds");
            query.SetBoolean("retry", _retry);
            query.SetInt32("direction", (int)_direction);
            return query.List<string>();
        }

        public static IList<SyncModuleType> GetSyncModuleTypes()
        {
            return NHibernateHelper.GetCurrentSession().QueryOver<SyncModuleType>().List();
        }

        public static SyncModuleType GetSyncModuleTypeByName(string _name)
        {
            // UniqueResult returns null for an unknown name and throws if two types share it.
            return NHibernateHelper.GetCurrentSession().CreateCriteria<SyncModuleType>().Add(Restrictions.Eq("Name", _name)).UniqueResult<SyncModuleType>();
        }

        public static IList<SyncModuleConfiguration> GetSyncModuleConfigurations()
        {
            // Soft-deleted configurations are excluded; Active is not checked, so inactive ones
            // are returned.
            return NHibernateHelper.GetCurrentSession().QueryOver<SyncModuleConfiguration>().Where(smc => smc.Deleted == false).List();
        }

        public static IList<SyncModuleConfiguration> GetSyncModuleConfigurationByProjectIds(List<int> _projectIds)
        {
            var session = NHibernateHelper.GetCurrentSession();

            // Splitting _projectIds is left to the RetrieveWithInClause extension, which is handed
            // a callback that queries one partial id list at a time; deleted configurations are
            // filtered out in each call.
            return _projectIds.RetrieveWithInClause(partialIds => session.CreateCriteria(typeof(SyncModuleConfiguration))
                                .Add(Restrictions.In("ProjectId", partialIds.ToArray()))
                                .Add(Restrictions.Eq("Deleted", false))
                                .List<SyncModuleConfiguration>());
        }

        public static SyncModuleConfiguration GetSyncModuleConfigurationById(int _syncId)
        {
            // A criteria query on Id rather than session.Get, so it always goes to the database;
            // null when no row matches.
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(SyncModuleConfiguration)).Add(Restrictions.Eq("Id", _syncId)).UniqueResult<SyncModuleConfiguration>();
        }

        public static SyncModuleConfiguration GetSyncModuleConfigurationByName(string _name)
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria<SyncModuleConfiguration>().Add(Restrictions.Eq("Name", _name)).UniqueResult<SyncModuleConfiguration>();
        }

        public static IList<SyncModuleConfiguration> FindSyncModuleNameIdsByCustomer(int _customerId)
        {
            // Only Id and Name are projected, and AliasToBean builds new SyncModuleConfiguration
            // objects from those two columns. They are not session entities: every other property
            // keeps its default and changes to them are not tracked.
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(SyncModuleConfiguration))
                .SetProjection(Projections.ProjectionList()
                .Add(Projections.Property("Id"), "Id")
                .Add(Projections.Property("Name"), "Name"))
                .SetResultTransformer(Transformers.AliasToBean(typeof(SyncModuleConfiguration)))
                .Add(Restrictions.Eq("CustomerId", _customerId))
                .Add(Restrictions.Eq("Deleted", false)).List<SyncModuleConfiguration>();
        }

        public static IList<SyncModuleConfiguration> GetActiveSyncModuleConfigurationByModuleTypeAndProjectFolders(int _moduleTypeId, int _projectId, List<int> _folderIds)
        {
            var session = NHibernateHelper.GetCurrentSession();
            var result = new List<SyncModuleConfiguration>();
            var maxItemsForInClause = SafeInClauseWrapper.DefaultMaxElementCountInClause;

            // Folder ids are consumed block by block; an empty list issues no query and returns an
            // empty result. If the block size were 1000, 2500 ids would give three queries with
            // 1000, 1000 and 500 ids. _folderIds is reassigned to a new list, so the caller's list
            // is not changed.
            while (_folderIds.Count > 0)
            {
                var idsInClause = _folderIds.Take(maxItemsForInClause).ToList();
                _folderIds = _folderIds.Skip(maxItemsForInClause).ToList();

                // The filter is Active rather than Deleted, so a configuration that is active but
                // marked deleted would still match.
                var partialResult = session.CreateCriteria(typeof(SyncModuleConfiguration))
                    .Add(Restrictions.Eq("SyncModuleType.Id", _moduleTypeId))
                    .Add(Restrictions.Eq("Active", true))
                    .Add(Restrictions.Eq("ProjectId", _projectId))
                    .Add(Restrictions.In("FolderId", idsInClause.ToArray()))
                    .List<SyncModuleConfiguration>();

                result.AddRange(partialResult);
            }

            return result;
        }

        public static IList<SyncModuleConfiguration> GetActiveSyncModuleConfigurationByModuleTypeAndProjectId(int _moduleTypeId, int _projectId)
        {
            // Same filter as the folder variant without the folder restriction, in a single query.
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(SyncModuleConfiguration))
                .Add(Restrictions.Eq("SyncModuleType.Id", _moduleTypeId))
                .Add(Restrictions.Eq("Active", true))
                .Add(Restrictions.Eq("ProjectId", _projectId))
                .List<SyncModuleConfiguration>();
        }

        public static void UpdateSyncModuleStatus(int _syncModuleConfigurationId, SyncItemStatus _newStatus)
        {
            // Raw SQL skips the session's entity state: a SyncModuleConfiguration already loaded
            // in this session keeps its old Status in memory.
            NHibernateHelper.GetCurrentSession().CreateSQLQuery("update SyncModuleConfiguration set Status=:status where id = :id")
                .SetInt32("id", _syncModuleConfigurationId)
                .SetParameter<SyncItemStatus>("status", _newStatus)
                .ExecuteUpdate();
        }

        public static void SaveSyncModuleConfiguration(SyncModuleConfiguration _syncModuleConfiguration)
        {
            // SaveOrUpdate inserts or updates depending on whether the object already has an
            // identifier.
            NHibernateHelper.GetCurrentSession().SaveOrUpdate(_syncModuleConfiguration);
        }

        public static IList<SyncItem> GetSyncItemsByRemoteIds(int _syncModuleConfigurationId, List<string> _remoteIdList)
        {
            var result = new List<SyncItem>();
            var session = NHibernateHelper.GetCurrentSession();

            // Split the list into blocks
            do
            {
                var maxItemsForInClause = SafeInClauseWrapper.DefaultMaxElementCountInClause;
                var idsInClause = _remoteIdList.Take(maxItemsForInClause).ToList();
                _remoteIdList = _remoteIdList.Skip(maxItemsForInClause).ToList();

                // Deleted items are not filtered out here, unlike GetSyncItemsByLocalId.
                var partialResult = session.CreateCriteria(typeof(SyncItem))
                    .Add(Restrictions.Eq("SyncModuleConfigurationId", _syncModuleConfigurationId))
                    .Add(Restrictions.In("RemoteId", idsInClause.ToArray())).List<SyncItem>();

                result.AddRange(partialResult);
            } while (_remoteIdList.Count > 0);

            return result;
        }

        public static void SaveSyncItem(SyncItem _syncItem)
        {
            NHibernateHelper.GetCurrentSession().SaveOrUpdate(_syncItem);
        }

        public static IList<SyncItem> GetSyncItemsByLocalIds(int _syncModuleConfigurationId, IList<int> _itemIds)
        {
            var result = new List<SyncItem>();
            var session = NHibernateHelper.GetCurrentSession();

            // Split the list into blocks
            do
            {
                var maxItemsForInClause = SafeInClauseWrapper.DefaultMaxElementCountInClause;
                var idsInClause = _itemIds.Take(maxItemsForInClause).ToList();
                _itemIds = _itemIds.Skip(maxItemsForInClause).ToList();

                // LocalId is compared as a string, so each int id is converted with ToString
                // before going into the IN clause.
                var partialResult = session.CreateCriteria(typeof(SyncItem))
                    .Add(Restrictions.Eq("SyncModuleConfigurationId", _syncModuleConfigurationId))
                    .Add(Restrictions.In("LocalId", idsInClause.Select(id => id.ToString()).ToList())).List<SyncItem>();

                result.AddRange(partialResult);
            } while (_itemIds.Count > 0);

            return result;
        }

        public static IList<SyncItem> GetSyncItemsByLocalId(string _itemId)
        {
            // Matches across every module configuration; deleted sync items are excluded.
            return NHibernateHelper.GetCurrentSession().QueryOver<SyncItem>()
                .Where(si => si.LocalId == _itemId)
                .Where(si => si.Deleted == false).List();
        }

        public static SyncItem GetSyncItemById(int _syncItemId)
        {
            // Get returns null when no row exists, and may return the instance already held by the
            // session without querying.
            return NHibernateHelper.GetCurrentSession().Get<SyncItem>(_syncItemId);
        }

        public static void UpdateLastLocalSync(int _syncModuleId, DateTime _lastLocalSync)
        {
            // Raw SQL like UpdateSyncModuleStatus, so loaded configurations in the session keep
            // their old LastLocalSync value.
            NHibernateHelper.GetCurrentSession().CreateSQLQuery("update SyncModuleConfiguration set LastLocalSync=:lastLocalSync where id = :id")
                .SetInt32("id", _syncModuleId)
                .SetDateTime("lastLocalSync", _lastLocalSync)
                .ExecuteUpdate();
        }

        public static void FillSyncStatusForItem(aquaThinBaseObject _item)
        {
            // Collects the SyncStatus of every non-deleted sync item linked to this object's id,
            // limited by the subquery to configurations that are active and not deleted. The id is
            // compared as a string because LocalId is stored as text.
            var query = NHibernateHelper.GetCurrentSession().QueryOver<SyncItem>()
                .Where(si => si.LocalId == _item.Id.ToString() && si.Deleted == false)
                .WithSubquery
                .WhereProperty(a => a.SyncModuleConfigurationId)
                .In(QueryOver.Of<SyncModuleConfiguration>()
                    .Select(a => a.Id)
                    .Where(a => !a.Deleted && a.Active))
                .Select(a => a.SyncStatus);

            var itemSyncStatuses = query.List<SyncItemStatus>();

            // compute composed sync status, based on syncitem states
            _item.SyncStatus = itemSyncStatuses.AggregateSyncStatus();
        }

        void ISynchronizationDataManager.FillSyncStatusForItem(aquaThinBaseObject _item)
        {
            // Explicit interface implementation so instance callers of ISynchronizationDataManager
            // reach the static method.
            FillSyncStatusForItem(_item);
        }

        public static void UpdateLastRemoteSync(int _syncModuleId, DateTime _lastRemoteSync)
        {
            NHibernateHelper.GetCurrentSession().CreateSQLQuery("update SyncModuleConfiguration set LastRemoteSync=:lastRemoteSync where id = :id")
                .SetInt32("id", _syncModuleId)
                .SetDateTime("lastRemoteSync", _lastRemoteSync)
                .ExecuteUpdate();
        }

        public static IList<SyncItem> GetSyncItemsByStatuses(int _syncModuleId, int[] _FailedStatuses)
        {
            var criteria = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(SyncItem))
                .Add(Restrictions.Eq("SyncModuleConfigurationId", _syncModuleId))
                .Add(Restrictions.Eq("Deleted", false));

            // A null or empty status array drops the status filter, so all non-deleted items of
            // the module are returned.
            if (_FailedStatuses != null && _FailedStatuses.Length != 0)
            {
                criteria.Add(Restrictions.In("ModuleSpecificStatus", _FailedStatuses));
            }

            return criteria.List<SyncItem>();
        }

        public static IList<SyncItem> GetSyncItemsByStatuses(int _syncModuleId, int[] _FailedStatuses, int _maxResults)
        {
            var query = NHibernateHelper.GetCurrentSession().QueryOver<SyncItem>()
                .Where(si => si.SyncModuleConfigurationId == _syncModuleId)
                .Where(si => si.Deleted == false);

            if (_FailedStatuses != null && _FailedStatuses.Length != 0)
            {
                query.WhereRestrictionOn(si => si.ModuleSpecificStatus).IsIn(_FailedStatuses);
            }

            // Ordering by Id ascending makes the capped subset deterministic: with no statuses and
            // _maxResults 50, the 50 non-deleted items with the lowest Ids come back.
            query.OrderBy(si => si.Id).Asc();

            // Zero means no limit; any other value caps the row count.
            if (_maxResults != 0)
            {
                query.Take(_maxResults);
            }

            return query.List();
        }

        public static void ResolveSyncHistoryEntriesForSyncItem(int _syncItemId)
        {
            // Marks every history entry of the sync item as resolved, including ones already
            // resolved.
            NHibernateHelper.GetCurrentSession().CreateSQLQuery("UPDATE SyncHistoryEntry set Resolved=1 where SyncItemId=:siid")
                .SetInt32("siid", _syncItemId)
                .ExecuteUpdate();
        }

        public static void ResolveSyncHistoryEntriesForSyncModule(int _syncModuleConfigurationId)
        {
            // Module-level entries are those with no SyncItemId, so entries tied to individual
            // sync items are left as they are.
            NHibernateHelper.GetCurrentSession().CreateSQLQuery("UPDATE SyncHistoryEntry set Resolved=1 where SyncModuleId=:smid and SyncItemId is null")
                .SetInt32("smid", _syncModuleConfigurationId)
                .ExecuteUpdate();
        }

        public static SyncHistoryEntry GetUnresolvedSyncHistoryEntryForSyncItem(int _syncItemId, string _logHash)
        {
            // SingleOrDefault returns null when there is no match and throws if more than one
            // unresolved entry shares the item and hash, so at most one is expected.
            return NHibernateHelper.GetCurrentSession().QueryOver<SyncHistoryEntry>()
                .Where(she => she.SyncItemId.Value == _syncItemId)
                .Where(she => she.LogHash == _logHash)
                .Where(she => she.Resolved == false)
                .SingleOrDefault();
        }

        public static SyncHistoryEntry GetUnresolvedSyncHistoryEntryForSyncModule(int _syncModuleConfigurationId, string _logHash)
        {
            // Module-level counterpart: SyncItemId == null selects entries not tied to a sync
            // item.
            return NHibernateHelper.GetCurrentSession().QueryOver<SyncHistoryEntry>()
                .Where(she => she.SyncModuleId == _syncModuleConfigurationId)
                .Where(she => she.SyncItemId == null)
                .Where(she => she.LogHash == _logHash)
                .Where(she => she.Resolved == false)
                .SingleOrDefault();
        }

        public static void DeleteFailedSyncItemsBySyncName(string _syncModuleName)
        {
            // This session Delete overload loads each matching FailedSynchronizationItem and
            // deletes it as an entity, so mapped cascades apply and every row is a separate
            // delete.
            NHibernateHelper.GetCurrentSession().Delete("from FailedSynchronizationItem where SynchronizationModuleName = ?", _syncModuleName, NHibernateUtil.String);
        }

        public static void DeleteSyncModuleStateBySyncName(string _syncModuleName)
        {
            // Same load-then-delete behaviour for the module's state rows.
            NHibernateHelper.GetCurrentSession().Delete("from SynchronizationModuleState where SynchronizationModuleName = ?", _syncModuleName, NHibernateUtil.String);
        }

        public static void DeleteFailedSyncItemsByObjectId(string _syncModuleName, IList<string> _objectIds)
        {
            var session = NHibernateHelper.GetCurrentSession();

            // One HQL delete per object id, each scoped to the module name; an empty list deletes
            // nothing.
            foreach (var id in _objectIds)
            {
                session.Delete("FROM FailedSynchronizationItem WHERE SynchronizationModuleName = ? and ObjectId = ?", new object[] { _syncModuleName, id }, new IType[] { NHibernateUtil.String, NHibernateUtil.String });
            }
        }

        public static void ForceMergeOfFailedSynchronizationItems(string _syncName, IList<int> _ids)
        {
            var session = NHibernateHelper.GetCurrentSession();

            // Split the list into blocks
            do
            {
                var maxItemsForInClause = SafeInClauseWrapper.DefaultMaxElementCountInClause;
                var idsInClause = _ids.Take(maxItemsForInClause).ToList();
                _ids = _ids.Skip(maxItemsForInClause).ToList();

                // SetParameterList expands :ids into one parameter per id in the current block,
                // which is why the block limit matters.
                session.CreateSQLQuery("UPDATE FailedSynchronizationItem set ForceMerge=1 where SynchronizationModuleName=:name and Id in (:ids)")
                .SetParameter<string>("name", _syncName)
                .SetParameterList("ids", idsInClause)
               .ExecuteUpdate();
            } while (_ids.Count > 0);
        }

        public static void SetModuleSpecificStatusOfSyncItems(int _syncId, int _status, IList<int> _ids)
        {
            var session = NHibernateHelper.GetCurrentSession();

            // Split the list into blocks
            do
            {
                var maxItemsForInClause = SafeInClauseWrapper.DefaultMaxElementCountInClause;
                var idsInClause = _ids.Take(maxItemsForInClause).ToList();
                _ids = _ids.Skip(maxItemsForInClause).ToList();

                session.CreateSQLQuery("UPDATE SyncItem set ModuleSpecificStatus=:status where SyncModuleConfigurationId=:syncId and Id in (:ids)")
                .SetParameter<int>("status", _status)
                .SetParameter<int>("syncId", _syncId)
                .SetParameterList("ids", idsInClause)
               .ExecuteUpdate();
            } while (_ids.Count > 0);
        }

        public static IList<SyncQueueItem> GetPendingSyncQueueItems(int _syncModuleConfigurationId)
        {
            // All queue items of the configuration are returned, in no set order.
            return NHibernateHelper.GetCurrentSession().QueryOver<SyncQueueItem>()
                .Where(item => item.SyncModuleConfigurationId == _syncModuleConfigurationId)
                .List();
        }

        public static void SaveSyncQueueItem(SyncQueueItem _syncQueueItem)
        {
            NHibernateHelper.GetCurrentSession().SaveOrUpdate(_syncQueueItem);
        }

        public static void DeleteSyncQueueItem(SyncQueueItem _syncQueueItem)
        {
            NHibernateHelper.GetCurrentSession().Delete(_syncQueueItem);
        }

        public static void DeleteSyncQueueItemsByRemoteId(int _syncConfigId, string _remoteId)
        {
            // Deletes every queued item of the configuration carrying this remote id, loading each
            // one through the session first.
            NHibernateHelper.GetCurrentSession().Delete("FROM SyncQueueItem sqi WHERE sqi.SyncModuleConfigurationId = ? and sqi.RemoteId = ?",
                new object[] { _syncConfigId, _remoteId },
                new IType[] { NHibernateUtil.Int32, NHibernateUtil.String });
        }

        #endregion
    }
}
