/*
 * Reads and writes ConfigData rows and their LongStringData payloads through the NHibernate
 * session returned by NHibernateHelper.GetCurrentSession. Rows are filtered by customer and,
 * depending on the method, by project, owner user, ref id and DataPath. The save paths stamp
 * modification data and persist LongStringData before the ConfigData that references it. Changes
 * to rows without an owner user are collected and registered as a single SignalR cache-change
 * event per call, through the manager bound to the call context. Project options are ConfigData
 * rows under a common prefix, grouped per project and wrapped in ProjectOptions.
 */
namespace aqua.DataAccess {

    using System;
    using System.Collections.Generic;
    using System.Linq;

    using aqua.Aspects;
    using aqua.DataAccess.SignalR;
    using aqua.Dto.ConfigCache;
    using NHibernate;
    using log4net;
    using aqua.Utils;
    using aqua.Dto.ConfigCache.Wrapper;
    using aqua.SignalR.BackEnd;
    using aqua.DataAccess.Util;

    /// <summary>
    /// Stateless static facade; its only field is the logger declared at the end, and all methods
    /// work inside whatever session or transaction the caller has open.
    /// </summary>
    public static class ConfigCacheDataManager
    {

        /// <summary>
        /// Both Id and UniqueHashcode must match; UniqueResult yields null when nothing matches. It
        /// is also passed as the resolver to GetTransientCopy in
        /// CopyProjectConfigElementsToNewProject.
        /// </summary>
        public static LongStringData GetLongStringData(LongStringDataInfo _info)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            return session.CreateCriteria(typeof(LongStringData))
                .Add(NHibernate.Criterion.Restrictions.Eq("Id", _info.Id))
                .Add(NHibernate.Criterion.Restrictions.Eq("UniqueHashcode", _info.UniqueHashcode))
                .UniqueResult<LongStringData>();
        }

        public static void SaveLongStringDataIfNecessary(LongStringDataInfo _longStringData)
        {
            // Only the LongStringData entity type is persisted; an argument that is merely a
            // LongStringDataInfo is ignored without error.
            if (_longStringData is LongStringData)
            {
                ISession session = NHibernateHelper.GetCurrentSession();
                session.SaveOrUpdate(_longStringData);
            }
        }

        /// <summary>
        /// A null project or user id is matched with IS NULL, so it selects shared rows, not rows
        /// of every project or user.
        /// </summary>
        public static IList<ConfigData> GetConfigData(int _customerId, Nullable<int> _projectId, Nullable<int> _userId, string dataPathPrefix)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            NHibernate.ICriteria cri = session.CreateCriteria(typeof(ConfigData))
                .Add(NHibernate.Criterion.Restrictions.Eq("CustomerId", _customerId));

            // A trailing "$" marks an exact path: "a.b$" becomes DataPath = "a.b", while "a.b"
            // becomes LIKE "a.b%" and also matches "a.bc".
            if (dataPathPrefix.EndsWith("$"))
            {
                cri = cri.Add(NHibernate.Criterion.Restrictions.Eq("DataPath", dataPathPrefix.Substring(0, dataPathPrefix.Length - 1)));
            }
            else
            {
                cri = cri.Add(NHibernate.Criterion.Restrictions.Like("DataPath", dataPathPrefix + "%"));
            }

            if (_projectId.HasValue)
            {
                cri.Add(NHibernate.Criterion.Restrictions.Eq("ProjectId", _projectId.Value));
            }
            else
            {
                cri.Add(NHibernate.Criterion.Restrictions.IsNull("ProjectId"));
            }

            if (_userId.HasValue)
            {
                cri.Add(NHibernate.Criterion.Restrictions.Eq("OwnerUserId", _userId.Value));
            }
            else
            {
                cri.Add(NHibernate.Criterion.Restrictions.IsNull("OwnerUserId"));
            }
            return cri.List<ConfigData>();
        }

        /// <summary>
        /// Same path matching as the overload above, but with no project or owner filter, so rows
        /// of every project and every owner, including user-owned rows, are returned.
        /// </summary>
        public static IList<ConfigData> GetConfigData(int _customerId, string dataPathPrefix)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            NHibernate.ICriteria cri = session.CreateCriteria(typeof(ConfigData))
                .Add(NHibernate.Criterion.Restrictions.Eq("CustomerId", _customerId));

            if (dataPathPrefix.EndsWith("$"))
            {
                cri = cri.Add(NHibernate.Criterion.Restrictions.Eq("DataPath", dataPathPrefix.Substring(0, dataPathPrefix.Length - 1)));
            }
            else
            {
                cri = cri.Add(NHibernate.Criterion.Restrictions.Like("DataPath", dataPathPrefix + "%"));
            }

            return cri.List<ConfigData>();
        }

        public static IList<ConfigData> GetConfigDataList(int _customerId, IList<int> configDataIds)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // The lambda queries ConfigData of this customer whose Id is in the ids it is handed,
            // so ids of another customer's rows yield nothing.
            return configDataIds.RetrieveWithInClause(
                partialIds => session.QueryOver<ConfigData>()
                    .Where(cd => cd.CustomerId == _customerId)
                    .AndRestrictionOn(cd => cd.Id).IsInG(partialIds)
                    .List());
        }

        [Aspects.HotPath]
        public static IList<ConfigData> GetNonUserConfigData(int _customerId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // OwnerUserId == null is translated to IS NULL; project and DataPath are not
            // restricted, so project-level and customer-level shared rows are both returned.
            NHibernate.IQueryOver<ConfigData, ConfigData> queryOver = session.QueryOver<ConfigData>()
                .Where(cd => cd.CustomerId == _customerId && cd.OwnerUserId == null);

            return queryOver.List();
        }

        /// <summary>
        /// Existing rows (Id not 0) are merged into the session, new rows are saved, and their
        /// LongStringData is written first so the row can reference its Id.
        /// </summary>
        public static void SaveConfigData(int _customerId, int _currentUserId, IList<ConfigData> dataList, Nullable<DateTime> _forcedLastModifiedDate)
        {
            // collect all changes and send one signalR event afterwards.
            List<int> AddedConfigDataIds = new List<int>();
            List<int> ModifiedConfigDataIds = new List<int>();
            foreach (ConfigData config in dataList)
            {
                // With no forced date, DateTime.Now is read per row, so rows in one call can carry
                // slightly different timestamps.
                config.LastModified = _forcedLastModifiedDate == null ? DateTime.Now : _forcedLastModifiedDate.Value;
                config.LastModifiedBy = _currentUserId;
                config.CustomerId = _customerId;

                ISession session = NHibernateHelper.GetCurrentSession();

                // The type check already rules out null; only LongStringData instances are handled
                // here.
                if (config.ExternalData != null && config.ExternalData is LongStringData)
                {
                    var longString = config.ExternalData as LongStringData;
                    if (config.ExternalData.Id == 0)
                    {
                        session.SaveOrUpdate(longString); // ID should be set afterwards

                    }
                    else
                    {
                        // The passed instance is not attached; its Data and hash are copied onto
                        // the session's instance. If no row with that Id exists, Get returns null
                        // and this line throws.
                        LongStringData _cache = session.Get<LongStringData>(longString.Id);
                        _cache.Data = longString.Data;
                        _cache.UniqueHashcode = longString.UniqueHashcode;
                        session.SaveOrUpdate(_cache);
                    }
                }

                if (config.Id == 0)
                {
                    session.SaveOrUpdate(config);
                    // The Id is read after SaveOrUpdate has assigned it. User-owned rows are not
                    // reported because the event only concerns shared data.
                    if (!config.OwnerUserId.HasValue) AddedConfigDataIds.Add(config.Id);
                }
                else
                {
                    // Merge copies the state onto a persistent instance and returns it; the return
                    // value is discarded, so the passed object stays detached.
                    session.Merge(config);
                    if (!config.OwnerUserId.HasValue) ModifiedConfigDataIds.Add(config.Id);
                }
            }
            // An empty list, or one with only user-owned rows, registers no event.
            if (AddedConfigDataIds.Count > 0 || ModifiedConfigDataIds.Count > 0)
            {
                SignalRCachedContentChangedManager manager = SignalRCachedContentChangedManager.GetInstanceInCallContext();
                manager.RegisterEvent(new CachedContentChangedConfigDataSignalREvent(_customerId)
                {
                    Added = AddedConfigDataIds,
                    Modified = ModifiedConfigDataIds
                });   // project agnostic anyway because no project config data here. 
            }

        }


        /// <summary>
        /// Copies only the shared (no owner) grid layout rows of the source project into the new
        /// project as transient copies; no SignalR event is registered.
        /// </summary>
        public static void CopyProjectConfigElementsToNewProject(int _customerId, int newProjectId, int sourceProjectId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            IList<ConfigData> cdProject = session.CreateCriteria(typeof(ConfigData))
                .Add(NHibernate.Criterion.Restrictions.Eq("CustomerId", _customerId))
                .Add(NHibernate.Criterion.Restrictions.Eq("ProjectId", sourceProjectId))
                .List<ConfigData>()
                .Where(cd =>
                {
                    // Both layout keys are accepted only when the row has no owner user; every
                    // other DataPath is excluded by the final return false.
                    if (cd.DataPath == ConfigDataKeys.KEY_RICHCLIENT_GRID_TESTJOB_PREVIEW_LAYOUT)
                    {
                        return (!cd.OwnerUserId.HasValue);
                    }

                    if (cd.DataPath == ConfigDataKeys.KEY_RICHCLIENT_GRID_TESTJOB_EDIT_LAYOUT)
                    {
                        return (!cd.OwnerUserId.HasValue);
                    }

                    return false;
                })
                .Select(cd =>
                {
                    // NOTE: Use ConfigCacheDataManager.GetLongStringData as resolver for 'ExternalData'
                    //       We cannot use Nhibernate because the 'ExternalData' within the GetTransientCopy will be new.
                    //       The resolver will check for an instance in the IMemoryConfigCache so that we do not recreate unnecessary rows
                    //       in the LongStringData-Table.
                    ConfigData newCd = cd.GetTransientCopy(GetLongStringData);
                    // The copy is re-targeted to the new project; customer is set again so the
                    // insert does not depend on what the copy carried over.
                    newCd.ProjectId = newProjectId;
                    newCd.CustomerId = _customerId;
                    return newCd;
                })
                .ToList();

            cdProject.ToList()
                .ForEach(cd =>
                {
                    // A copy whose ExternalData resolved to an existing row keeps that row's Id
                    // and is shared; only new payloads (Id 0) are inserted, before the row that
                    // points to them.
                    if (cd.ExternalData != null && cd.ExternalData.Id == 0)
                    {
                        // ValueTypes <-> string: We need to save new ExternalData
                        session.Save(cd.ExternalData as LongStringData);  // ID should be set afterwards
                    }
                    // Save inserts unconditionally, since every copy here is transient.
                    session.Save(cd);
                });
        }

        public static ProjectOptions GetProjectOptions(int _customerId, int _projectId)
        {
            // Passing null for the user restricts to shared options rows of this project.
            IList<ConfigData> cdRow = GetConfigData(_customerId, _projectId, null, ConfigDataKeys.PREFIX_COMMON_PROJECTOPTIONS);
            return new ProjectOptions(_projectId, cdRow);
        }

        [Aspects.HotPath]
        public static IList<ProjectOptions> GetProjectOptions(int _customerId)
        {
            // ProjectId.Value throws InvalidOperationException if any row under the prefix has no
            // project. Example: rows for projects 3, 3 and 8 give two ProjectOptions, with 2 and 1
            // rows.
            IEnumerable<IGrouping<int, ConfigData>> groups =
                                GetConfigData(_customerId, ConfigDataKeys.PREFIX_COMMON_PROJECTOPTIONS)
                                .GroupBy(cd => cd.ProjectId.Value);


            List<ProjectOptions> result = new List<ProjectOptions>();
            foreach (var group in groups)
            {
                int projectId = group.Key;
                var configData = group.ToList();
                result.Add(new ProjectOptions(projectId, configData));
            }
            return result;
        }

        public static void SaveProjectOptions(int _customerId, int _currentUserId, ProjectOptions _projectOptions)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            IList<ConfigData> configDataRow =
                GetConfigData(_customerId, _projectOptions.ProjectId, null, ConfigDataKeys.PREFIX_COMMON_PROJECTOPTIONS).ToList();

            // Existing rows are handed to UpdateConfigData together with a factory for new rows,
            // pre-filled with customer, project and the requested path.
            _projectOptions.UpdateConfigData(configDataRow,
                    (dataPath) => new ConfigData()
                    {
                        CustomerId = _customerId,
                        ProjectId = _projectOptions.ProjectId,
                        DataPath = dataPath
                    });

            // SaveConfigData registers its own ConfigData event for the shared rows, so this
            // method registers two events: that one and the project-options event below.
            SaveConfigData(_customerId, _currentUserId, configDataRow, null);

            ProjectOptions projectOptionsNow = _projectOptions;
            var manager = SignalRCachedContentChangedManager.GetInstanceInCallContext();
            var eventToFire = new CachedContentChangedProjectOptionsSignalREvent(_customerId)
            {
                ModifiedProjects = new[] { projectOptionsNow.ProjectId }
            };
            manager.RegisterEvent(eventToFire);
        }

        /// <summary>
        /// Each null argument for project, user or ref id becomes IS NULL, so the lookup is exact
        /// on all five keys.
        /// </summary>
        public static ConfigData GetSingleConfigData(int _customerId, Nullable<int> _projectId, Nullable<int> _userId, Nullable<int> _refId, string _dataPath)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            NHibernate.ICriteria cri = session.CreateCriteria(typeof(ConfigData))
                .Add(NHibernate.Criterion.Restrictions.Eq("CustomerId", _customerId))
                .Add(NHibernate.Criterion.Restrictions.Eq("DataPath", _dataPath));

            if (_projectId.HasValue)
            {
                cri.Add(NHibernate.Criterion.Restrictions.Eq("ProjectId", _projectId.Value));
            }
            else
            {
                cri.Add(NHibernate.Criterion.Restrictions.IsNull("ProjectId"));
            }

            if (_userId.HasValue)
            {
                cri.Add(NHibernate.Criterion.Restrictions.Eq("OwnerUserId", _userId.Value));
            }
            else
            {
                cri.Add(NHibernate.Criterion.Restrictions.IsNull("OwnerUserId"));
            }

            if (_refId.HasValue)
            {
                cri.Add(NHibernate.Criterion.Restrictions.Eq("RefId", _refId.Value));
            }
            else
            {
                cri.Add(NHibernate.Criterion.Restrictions.IsNull("RefId"));
            }

            IList<ConfigData> allConfigDatas = cri.List<ConfigData>();
            // Duplicates are logged and the row with the highest Id wins. Example: Ids 5, 9 and 7
            // reduce pairwise to 9.
            if(allConfigDatas != null && allConfigDatas.Count() > 1)
            {
                _Log.ErrorFormat("Multiple ConfigData (Ids: {0}) see DF038293. Parameters customerId: {1}, projectId: {2} , userId: {3}, refId: {4}, dataPath: '{5}'", 
                    string.Join(", ", allConfigDatas.Select(a => a.Id)), _customerId, _projectId, _userId, _refId, _dataPath);

                // Return the one with highest id
                return allConfigDatas.Aggregate(
                    (ConfigData itemWithHighestId, ConfigData itemToCheck) => { return itemWithHighestId.Id > itemToCheck.Id ? itemWithHighestId : itemToCheck; });
            }

            // No match yields null; a single match is returned as is.
            return allConfigDatas.FirstOrDefault();
        }

        /// <summary>
        /// Upsert keyed by the same five values as GetSingleConfigData; no SignalR event is
        /// registered and LocalData is left untouched.
        /// </summary>
        public static ConfigData SaveOrUpdateSingleConfigData(int _customerId, int _currentUserId, SingleConfigDataInfo singleConfigDataInfo)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            ConfigData result = GetSingleConfigData(
                                    _customerId,
                                    singleConfigDataInfo.ProjectId,
                                    singleConfigDataInfo.UserId,
                                    singleConfigDataInfo.RefId,
                                    singleConfigDataInfo.DataPath);

            if(result == null)
            {
                result = new ConfigData()
                {
                    Id = 0,
                    DataPath = singleConfigDataInfo.DataPath,
                    ProjectId = singleConfigDataInfo.ProjectId ?? (Nullable<int>)null,
                    OwnerUserId = singleConfigDataInfo.UserId ?? (Nullable<int>)null,
                    RefId = singleConfigDataInfo.RefId ?? (Nullable<int>)null,
                    ExternalData = new LongStringData()
                    {
                        Data = singleConfigDataInfo.ExternalData
                    },
                    Label = singleConfigDataInfo.Label,
                    Locked = false
                };
                // The LongStringData is saved explicitly before the row, because saving the row
                // does not save it.
                session.SaveOrUpdate(result.ExternalData);  // as no cascade is done right now...
            }
            else
            {
                // The payload is reloaded by the Id of the row's current ExternalData and only
                // Data is replaced; an existing row without ExternalData would throw here.
                LongStringData _LongStringData = session.Get<LongStringData>(result.ExternalData.Id);
                _LongStringData.Data = singleConfigDataInfo.ExternalData;
                result.ExternalData = _LongStringData;
                session.SaveOrUpdate(_LongStringData);
            }
            result.LastModified = DateTime.Now;
            result.LastModifiedBy = _currentUserId;
            result.CustomerId = _customerId;

            session.SaveOrUpdate(result);

            return result;
        }

        /// <summary>
        /// An empty or null list returns before any event work.
        /// </summary>
        public static void DeleteConfigData(int customerId, IList<ConfigData> configDataList)
        {
            if (configDataList == null || configDataList.Count == 0)
                return;
            List<int> DeletedConfigDataIds = new List<int>();
            foreach (ConfigData configData in configDataList)
            {
                // The check runs per row while deleting, so rows before a foreign-customer entry
                // have already been deleted in the session when the exception is thrown.
                if (configData.CustomerId != customerId)
                {
                    throw new ArgumentException("Unexpected entry: customerId: " + configData.CustomerId);
                }
                // Only shared rows are reported, matching the add/modify reporting in
                // SaveConfigData.
                if (!configData.OwnerUserId.HasValue) DeletedConfigDataIds.Add(configData.Id);
                DeleteConfigData(configData);
            }
            if (DeletedConfigDataIds.Count > 0)
            {
                SignalRCachedContentChangedManager manager = SignalRCachedContentChangedManager.GetInstanceInCallContext();
                manager.RegisterEvent(new CachedContentChangedConfigDataSignalREvent(customerId)
                {
                    Deleted = DeletedConfigDataIds,
                });   // project agnostic anyway because no project config data here. 
            }
        }

        /// <summary>
        /// The payload is deleted before the row that references it.
        /// </summary>
        static void DeleteConfigData(ConfigData configData)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            if (configData.ExternalData != null)
            {
                session.Delete(configData.ExternalData);
            }
            session.Delete(configData);
        }

        /// <summary>
        /// Moves content between LocalData and a LongStringData payload based on length; the
        /// ConfigData itself is not saved here. Example: 300 characters go to ExternalData and
        /// clear LocalData; 255 characters or null go to LocalData.
        /// </summary>
        public static void UpdateConfigDataContentAuto(ConfigData configData, string newContent)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            bool configDataAlreadyHasExternalData = configData.ExternalData != null;
            if (newContent != null && newContent.Length > 255)
            {
                if (configDataAlreadyHasExternalData)
                {
                    // The session-loaded instance is changed in place, so the update is written
                    // when the session flushes.
                    LongStringData _cache = session.Get<LongStringData>(configData.ExternalData.Id);
                    _cache.Data = newContent;
                }
                else
                {
                    // A fresh payload with Id 0 and a new hash; SaveConfigData inserts such Id-0
                    // payloads before the row.
                    configData.ExternalData = new LongStringData()
                    {
                        Id = 0,
                        UniqueHashcode = HashUtil.GetUniqueHash(),
                        Data = newContent
                    };
                }

                configData.LocalData = null;
            }
            else
            {
                if (configDataAlreadyHasExternalData)
                {
                    // Short or null content drops the existing payload row, then the reference is
                    // cleared.
                    session.Delete(configData.ExternalData);
                }
                configData.ExternalData = null;
                configData.LocalData = newContent;
            }
        }

        /// <summary>
        /// Used by GetSingleConfigData to log duplicate rows.
        /// </summary>
        private static ILog _Log = LogManager.GetLogger(typeof(ConfigCacheDataManager));
    }
}
