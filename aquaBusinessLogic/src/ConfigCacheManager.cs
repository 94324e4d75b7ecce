/*
 * Checks the calling user's rights within their customer before reading or writing configuration
 * entries, then hands the work to ConfigCacheDataManager inside a session scope. Each public
 * method first fetches the caller's rights from ServerRightsManager. Reads run in a
 * ReadOnlySessionScope. Writes run in a ReadWriteSessionScope whose Commit comes last, so any
 * PermissionException thrown earlier leaves the commit unreached. Entries are keyed by customer,
 * optional project and optional owner user. Entries owned by a user may be touched only by that
 * user. Unowned project entries need project-configure rights, and unowned customer-wide entries
 * need customer-role configure rights.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Remoting;
using aqua.Dto.ConfigCache;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess;
using NHibernate.Exceptions;
using aqua.DataAccess.NHibernateSupport;
using aqua.Utils;
using aqua.Dto.ConfigCache.Wrapper;

namespace aqua.BusinessLogic
{
    /// <summary>
    /// Published for remoting under the given SOAP URL. Deriving from MarshalByRefObject makes
    /// remote callers talk to this server-side instance by reference rather than receive a
    /// serialized copy.
    /// </summary>
    [ExposeRemoting(SoapUrl = "ConfigCacheManager.soap")]
    public class ConfigCacheManager : MarshalByRefObject, aqua.Interfaces.IConfigCacheManager
    {

        /// <summary>
        /// Nothing to set up, because the class keeps no fields. Every call reads the caller's
        /// rights and opens its own session.
        /// </summary>
        public ConfigCacheManager()
        {

        }

        /// <summary>
        /// Asks for the caller's rights using the variant without project permissions, then loads
        /// the long-string record described by the info in a read-only session. No project, owner
        /// or customer comparison is made in this method.
        /// </summary>
        public LongStringData GetLongStringData(LongStringDataInfo _info)
        {
            ServerRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
            using (new ReadOnlySessionScope())
            {
                return ConfigCacheDataManager.GetLongStringData(_info);
            }
        }

        /// <summary>
        /// The project and user checks apply only when those ids are supplied. A project id needs
        /// project access, and a user id must equal the caller's own id, so no one can read another
        /// user's private entries.
        /// </summary>
        public IList<ConfigData> GetConfigData(int? _projectId, int? _userId, string _dataPathPrefix, bool _includeExternalData = false)
        {
            UserRightsInCustomer rights = ServerRightsManager.GetUserRightsInCustomer();
            if (_projectId != null && !rights.AllowProjectAccess(_projectId.Value))
            {
                throw new PermissionException("Access denied.");
            }

            if (_userId != null && rights.UserId != _userId.Value)
            {
                throw new PermissionException("Access denied.");
            }

            using (ISessionScope s = new ReadOnlySessionScope())
            {
                // The query always uses the caller's customer id, so entries of other customers
                // are never requested.
                IList<ConfigData> configEntries = ConfigCacheDataManager.GetConfigData(rights.CustomerId, _projectId, _userId, _dataPathPrefix);
                // With external data requested, any ExternalData reference whose runtime type is
                // not LongStringData is replaced by the record loaded by its id from this same
                // session.
                if (_includeExternalData)
                {
                    foreach(ConfigData cd in configEntries)
                    {
                        if(cd.ExternalData != null && !(cd.ExternalData is LongStringData))
                        {
                            cd.ExternalData = s.Session.Get<LongStringData>(cd.ExternalData.Id);
                        }
                    }
                }
                // Results are sorted by ascending Id, so entries with ids 7, 3 and 5 come back as
                // 3, 5 and 7.
                return configEntries.OrderBy(cd => cd.Id).ToList();

            }
        }

        /// <summary>
        /// All entries are validated before the write scope opens, so one rejected entry throws
        /// before anything is saved. For example, an entry with ProjectId 12 and no owner passes if
        /// the caller can access project 12 and AllowConfigureProject(12) returns Allowed. If any
        /// other result comes back, the whole batch is refused.
        /// </summary>
        public void SaveConfigData(IList<ConfigData> _entries, DateTime? _forcedLastModifiedDate)
        {
            UserRightsInCustomer rights = ServerRightsManager.GetUserRightsInCustomer();

            foreach (ConfigData cd in _entries)
            {
                // The customer on the entry must be the caller's customer. The entry is checked as
                // sent, not as stored.
                if (cd.CustomerId != rights.CustomerId)
                {
                    throw new PermissionException("Access denied.");
                }

                if (cd.ProjectId != null)
                {

                    if (!rights.AllowProjectAccess(cd.ProjectId.Value))
                    {
                        throw new PermissionException("Access denied.");
                    }
                }

                // An entry owned by a user may be saved only by that same user. Such entries skip
                // the two configure checks below, which apply only when the owner is null.
                if (cd.OwnerUserId != null)
                {
                    if (rights.UserId != cd.OwnerUserId.Value)
                    {
                        throw new PermissionException("Access denied.");
                    }
                }

                // An unowned project entry is shared by the whole project, so it needs the
                // stronger configure permission, not just project access.
                if (cd.OwnerUserId == null)
                {
                    if (cd.ProjectId != null)
                    {
                        if (rights.AllowConfigureProject(cd.ProjectId.Value) != PermissionCheckResult.Allowed)
                        {
                            throw new PermissionException("Access denied.");
                        }
                    }
                }

                // An entry with neither owner nor project is customer-wide, so only callers
                // allowed to configure customer roles may write it.
                if (cd.OwnerUserId == null)
                {
                    if (cd.ProjectId == null)
                    {
                        if (rights.AllowConfigureCustomerRoles() != PermissionCheckResult.Allowed)
                        {
                            throw new PermissionException("Access denied.");
                        }
                    }
                }
            }

            using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
            {
                // The caller's customer and user id are passed along together with the optional
                // forced modification date.
                ConfigCacheDataManager.SaveConfigData(rights.CustomerId, rights.UserId, _entries, _forcedLastModifiedDate);
                scope.Commit();
            }
        }

        /// <summary>
        /// Deletes one entry by primary key using the same five rules as SaveConfigData. The rules
        /// are applied to the stored record, not to client data.
        /// </summary>
        public void DeleteConfigData(int id)
        {
            UserRightsInCustomer rights = ServerRightsManager.GetUserRightsInCustomer();

            using (ReadWriteSessionScope s = new ReadWriteSessionScope())
            {
                // The entry is loaded in the write session that will delete it, so the checks and
                // the delete see the same row.
                ConfigData cd = s.Session.Get<ConfigData>(id);
                if (cd == null)
                {
                    // A missing id is reported as ObjectNotFoundException rather than being
                    // ignored.
                    throw new ObjectNotFoundException("Config entry " + id + " not found");
                }

                if (cd.CustomerId != rights.CustomerId)
                {
                    throw new PermissionException("Access denied.");
                }

                if (cd.ProjectId != null)
                {

                    if (!rights.AllowProjectAccess(cd.ProjectId.Value))
                    {
                        throw new PermissionException("Access denied.");
                    }
                }

                if (cd.OwnerUserId != null)
                {
                    if (rights.UserId != cd.OwnerUserId.Value)
                    {
                        throw new PermissionException("Access denied.");
                    }
                }

                if (cd.OwnerUserId == null)
                {
                    if (cd.ProjectId != null)
                    {
                        if (rights.AllowConfigureProject(cd.ProjectId.Value) != PermissionCheckResult.Allowed)
                        {
                            throw new PermissionException("Access denied.");
                        }
                    }
                }

                if (cd.OwnerUserId == null)
                {
                    if (cd.ProjectId == null)
                    {
                        if (rights.AllowConfigureCustomerRoles() != PermissionCheckResult.Allowed)
                        {
                            throw new PermissionException("Access denied.");
                        }
                    }
                }

                // The single entry is wrapped in an array because the data manager deletes
                // collections.
                ConfigCacheDataManager.DeleteConfigData(rights.CustomerId, new ConfigData[] { cd });

                s.Commit();
            }
        }

        /// <summary>
        /// Bulk delete by filter. The matching entries are first queried, then every one of them
        /// must pass the same five checks. A single failing entry aborts the whole delete before
        /// anything is removed or committed. If nothing matches, an empty list is deleted and the
        /// scope is still committed.
        /// </summary>
        public void DeleteConfigData(int? _projectId, int? _userId, string _dataPathPrefix)
        {
            UserRightsInCustomer rights = ServerRightsManager.GetUserRightsInCustomer();

            using (ReadWriteSessionScope s = new ReadWriteSessionScope())
            {

                // The filter always includes the caller's customer. Unlike GetConfigData, the
                // project and user arguments are not checked up front; the checks are done per
                // returned entry below.
                IList<ConfigData> cdListAccess = ConfigCacheDataManager.GetConfigData(rights.CustomerId, _projectId, _userId, _dataPathPrefix);
                foreach (ConfigData cd in cdListAccess)
                {
                    if (cd.CustomerId != rights.CustomerId)
                    {
                        throw new PermissionException("Access denied.");
                    }

                    if (cd.ProjectId != null)
                    {
                        if (!rights.AllowProjectAccess(cd.ProjectId.Value))
                        {
                            throw new PermissionException("Access denied.");
                        }
                    }

                    if (cd.OwnerUserId != null)
                    {
                        if (rights.UserId != cd.OwnerUserId.Value)
                        {
                            throw new PermissionException("Access denied.");
                        }
                    }

                    if (cd.OwnerUserId == null)
                    {
                        if (cd.ProjectId != null)
                        {
                            if (rights.AllowConfigureProject(cd.ProjectId.Value) != PermissionCheckResult.Allowed)
                            {
                                throw new PermissionException("Access denied.");
                            }
                        }
                    }

                    if (cd.OwnerUserId == null)
                    {
                        if (cd.ProjectId == null)
                        {
                            if (rights.AllowConfigureCustomerRoles() != PermissionCheckResult.Allowed)
                            {
                                throw new PermissionException("Access denied.");
                            }
                        }
                    }


                }
                // Deletion runs only after the whole list passed the checks above.
                ConfigCacheDataManager.DeleteConfigData(rights.CustomerId, cdListAccess);

                s.Commit();
            }

        }
        /// <summary>
        /// Applies the same up-front project and user checks as GetConfigData. Returns whatever the
        /// data manager finds, which may be null.
        /// </summary>
        public ConfigData GetSingleConfigData(int? _projectId, int? _userId, int? _refId, string _dataPath, bool _includeData)
        {
            UserRightsInCustomer rights = ServerRightsManager.GetUserRightsInCustomer();
            if (_projectId != null && !rights.AllowProjectAccess(_projectId.Value))
            {
                throw new PermissionException("Access denied.");
            }

            if (_userId != null && rights.UserId != _userId.Value)
            {
                throw new PermissionException("Access denied.");
            }

            using (ISessionScope s = new ReadOnlySessionScope())
            {
                ConfigData cd = ConfigCacheDataManager.GetSingleConfigData(rights.CustomerId, _projectId, _userId, _refId, _dataPath);

                // ExternalData is resolved only when the caller asked for the data and the entry
                // exists. Otherwise the reference is returned as loaded.
                if (cd != null && cd.ExternalData != null && !(cd.ExternalData is LongStringData) && _includeData)
                {
                    cd.ExternalData = s.Session.Get<LongStringData>(cd.ExternalData.Id);
                }
                return cd;

            }
        }

        /// <summary>
        /// Creates or updates one entry described by the info. The checks run inside the write
        /// scope but all come before the save, so a refusal throws before Commit.
        /// </summary>
        public ConfigData SaveOrUpdateSingleConfigData(SingleConfigDataInfo singleConfigDataInfo)
        {

            UserRightsInCustomer rights = ServerRightsManager.GetUserRightsInCustomer();


            using (ReadWriteSessionScope s = new ReadWriteSessionScope())
            {
                if (singleConfigDataInfo.ProjectId != null)
                {
                    if (!rights.AllowProjectAccess(singleConfigDataInfo.ProjectId.Value))
                    {
                        throw new PermissionException("Project not allowed.");
                    }
                }
                if (singleConfigDataInfo.UserId != null)
                {
                    if (rights.UserId != singleConfigDataInfo.UserId.Value)
                    {
                        throw new PermissionException("User not allowed.");
                    }
                }

                // With no user the entry is shared. The ternary picks project-configure rights
                // when a project is set and customer-role rights otherwise. For example, ProjectId
                // null and UserId null means AllowConfigureCustomerRoles must return Allowed.
                if (singleConfigDataInfo.UserId == null)
                {
                    PermissionCheckResult pr = singleConfigDataInfo.ProjectId != null ? rights.AllowConfigureProject(singleConfigDataInfo.ProjectId.Value) : rights.AllowConfigureCustomerRoles();
                    if (pr != PermissionCheckResult.Allowed)
                    {
                        throw new PermissionException("Access denied.");
                    }
                }

                // The caller's user id is passed as well as the customer, separately from the
                // info's own UserId.
                ConfigData cd = ConfigCacheDataManager.SaveOrUpdateSingleConfigData(rights.CustomerId, rights.UserId, singleConfigDataInfo);
                s.Commit();
                return cd;
            }

        }
        /// <summary>
        /// Batch form of the method above, run in one transaction. Checks and saves alternate per
        /// item, so a refused item can come after earlier items were already handed to the data
        /// manager. The single Commit at the end is then never reached. The result list keeps input
        /// order.
        /// </summary>
        public IList<ConfigData> SaveOrUpdateSingleConfigData(IList<SingleConfigDataInfo> singleConfigDataInfos)
        {

            UserRightsInCustomer rights = ServerRightsManager.GetUserRightsInCustomer();


            using (ReadWriteSessionScope s = new ReadWriteSessionScope())
            {
                List<ConfigData> cdList = new List<ConfigData>();
                foreach (SingleConfigDataInfo singleConfigDataInfo in singleConfigDataInfos)
                {
                    if (singleConfigDataInfo.ProjectId != null)
                    {
                        if (!rights.AllowProjectAccess(singleConfigDataInfo.ProjectId.Value))
                        {
                            throw new PermissionException("Project not allowed.");
                        }
                    }
                    if (singleConfigDataInfo.UserId != null)
                    {
                        if (rights.UserId != singleConfigDataInfo.UserId.Value)
                        {
                            throw new PermissionException("User not allowed.");
                        }
                    }

                    if (singleConfigDataInfo.UserId == null)
                    {
                        PermissionCheckResult pr = singleConfigDataInfo.ProjectId != null ? rights.AllowConfigureProject(singleConfigDataInfo.ProjectId.Value) : rights.AllowConfigureCustomerRoles();
                        if (pr != PermissionCheckResult.Allowed)
                        {
                            throw new PermissionException("Access denied.");
                        }
                    }

                    ConfigData cd = ConfigCacheDataManager.SaveOrUpdateSingleConfigData(rights.CustomerId, rights.UserId, singleConfigDataInfo);
                    cdList.Add(cd);
                }
                s.Commit();
                return cdList;
            }

        }

        /// <summary>
        /// Replaces the whole set of web configuration entries at one path and scope with new
        /// entries built from _groupEntries. Saving without a user needs configure rights for the
        /// project or, with no project, for customer roles. Saving with a user needs the caller to
        /// be that user and, if a project is given, to have access to it.
        /// </summary>
        public IList<ConfigData> SaveOrUpdateWebConfigData(string _dataPath, int? _projectId, int? _userId, bool _locked, IList<WebConfigDataEntryInfo> _groupEntries)
        {
            UserRightsInCustomer rights = ServerRightsManager.GetUserRightsInCustomer();

            if (_userId == null)
            {
                if (_projectId != null)
                {
                    if (rights.AllowConfigureProject(_projectId.Value) != PermissionCheckResult.Allowed)
                    {
                        throw new PermissionException("Not allowed to configure in project.");
                    }
                }
                else
                {
                    if (rights.AllowConfigureCustomerRoles() != PermissionCheckResult.Allowed)
                    {
                        throw new PermissionException("Not allowed to configure global.");
                    }
                }
            }
            else
            {
                if (rights.UserId != _userId.Value)
                {
                    throw new PermissionException("User not allowed.");
                }
                else if (_projectId != null && !rights.AllowProjectAccess(_projectId.Value))
                {
                    throw new PermissionException("Project not allowed.");
                }
            }

            using (ReadWriteSessionScope s = new ReadWriteSessionScope())
            {
                // A user saving inside a project is refused if any unowned project-level entry is
                // locked. This query passes the project, no owner user, and the path with "$"
                // appended.
                if (_userId != null && _projectId != null)
                {
                    if (ConfigCacheDataManager.GetConfigData(rights.CustomerId, _projectId.Value, default(int?), _dataPath + "$").Any(cd => cd.Locked))
                    {
                        throw new PermissionException("Save not possible - configuration is locked on project level.");
                    }
                }

                // Any save below global level, whether for a project, a user or both, is refused
                // when an unowned, project-less entry for the path is locked. For example, user 5
                // saving in project 12 passes both lock checks only if neither query finds a
                // locked entry.
                if (_projectId != null || _userId != null)
                {
                    if (ConfigCacheDataManager.GetConfigData(rights.CustomerId, default(int?), default(int?), _dataPath + "$").Any(cd => cd.Locked))
                    {
                        throw new PermissionException("Save not possible - configuration is locked on global level.");
                    }
                }
                // save as locked: set configuration on projects, to later load user default
                if (_userId == null && _locked)
                {
                    // This overload queries by customer and path only, so it returns entries of
                    // every project and owner for the path with "$" appended.
                    IList<ConfigData> cdExists = ConfigCacheDataManager.GetConfigData(rights.CustomerId, _dataPath + "$");
                    if (_projectId != null)
                    {

                        // Limited to entries that have an owner and belong to the given project.
                        // Unowned entries are left to the replacement step below.
                        List<ConfigData> cdList = cdExists.Where(cd => cd.ProjectId.HasValue && cd.ProjectId.Value == _projectId.Value && cd.OwnerUserId.HasValue).ToList();
                        //delete project user default sets
                        ConfigCacheDataManager.DeleteConfigData(rights.CustomerId, cdList);
                    }
                    else
                    {
                        //delete  user default sets
                        List<ConfigData> cdList = cdExists.Where(cd => cd.OwnerUserId.HasValue).ToList();
                        // With no project given, user-owned entries of every project are removed,
                        // not only the project-less ones.
                        ConfigCacheDataManager.DeleteConfigData(rights.CustomerId, cdList);
                    }
                }

                //delete 
                IList<ConfigData> cdExistingList = ConfigCacheDataManager.GetConfigData(rights.CustomerId, _projectId, _userId, _dataPath);
                // Clears the existing entries at exactly this project and user scope before
                // inserting the new set. An empty _groupEntries therefore just removes the current
                // configuration.
                ConfigCacheDataManager.DeleteConfigData(rights.CustomerId, cdExistingList);
                List<ConfigData> newList = new List<ConfigData>();

                foreach (WebConfigDataEntryInfo gei in _groupEntries)
                {

                    ConfigData cd = new ConfigData();
                    // Id 0 together with cleared LocalData and ExternalData gives
                    // UpdateConfigDataContentAuto a blank entry to fill from gei.Content.
                    cd.Id = 0;
                    cd.CustomerId = rights.CustomerId;
                    cd.ProjectId = _projectId;
                    cd.OwnerUserId = _userId;
                    cd.RefId = gei.RefId;
                    cd.DataPath = _dataPath;
                    cd.LocalData = null;
                    cd.ExternalData = null;
                    // DateTime.Now is local server time.
                    cd.LastModified = DateTime.Now;
                    cd.LastModifiedBy = rights.UserId;
                    cd.Label = gei.Label;
                    // Every new entry carries the same lock flag, which the lock queries above
                    // look for on later saves.
                    cd.Locked = _locked;
                    ConfigCacheDataManager.UpdateConfigDataContentAuto(cd, gei.Content);
                    newList.Add(cd);
                }

                // Passing a null forced date leaves the modification timestamps to the data
                // manager.
                ConfigCacheDataManager.SaveConfigData(rights.CustomerId, rights.UserId, newList, default(DateTime?));

                s.Commit();

                return newList;
            }
        }

        /// <summary>
        /// Replaces all customer-wide entries at a path with one entry per uploaded string. Only
        /// callers allowed to configure customer roles may do this.
        /// </summary>
        public void UploadCustomerConfigData(string _dataPath, IList<string> _entries)
        {
            UserRightsInCustomer rights = ServerRightsManager.GetUserRightsInCustomer();
            if (rights.AllowConfigureCustomerRoles() != PermissionCheckResult.Allowed)
            {
                throw new PermissionException("Not allowed to configure global.");
            }

            using (ReadWriteSessionScope s = new ReadWriteSessionScope())
            {
                // The query uses no project and no user, so only customer-wide entries at this
                // path are replaced. Project and user entries stay. If _entries is empty, the path
                // is simply cleared.
                IList<ConfigData> cdList = ConfigCacheDataManager.GetConfigData(rights.CustomerId, default(int?), default(int?), _dataPath);
                //delete obsolete ConfigData
                ConfigCacheDataManager.DeleteConfigData(rights.CustomerId, cdList);

                List<ConfigData> cdUploadList = new List<ConfigData>();
                foreach (string data in _entries)
                {
                    // Each string gets its own LongStringData with a fresh hash from
                    // HashUtil.GetUniqueHash. It is saved before the ConfigData that references
                    // it.
                    LongStringData extData = new LongStringData()
                    {
                        Id =0,
                        UniqueHashcode = HashUtil.GetUniqueHash(),
                        Data = data
                    };
                    //save long string
                    s.SaveOrUpdate(extData);

                    // Uploaded entries have no project, owner, reference id or label, and are not
                    // marked locked.
                    ConfigData cdNew = new ConfigData()
                    {
                        Id = 0,
                        CustomerId = rights.CustomerId,
                        ProjectId = default(int?),
                        OwnerUserId = default(int?),
                        RefId = default(int?),
                        LocalData=null,
                        DataPath = _dataPath,
                        LastModified = DateTime.Now,
                        LastModifiedBy = rights.UserId,
                        ExternalData = extData
                    };
                    cdUploadList.Add(cdNew);
                }
                // The new entries are written in the same transaction as the earlier delete, so
                // both take effect together at Commit.
                ConfigCacheDataManager.SaveConfigData(rights.CustomerId, rights.UserId, cdUploadList, default(DateTime?));
                s.Commit();
            }
        }


        /// <summary>
        /// Reading project options needs only project access, not configure rights.
        /// </summary>
        public ProjectOptions GetProjectOptions(int _projectId)
        {
            UserRightsInCustomer rights = ServerRightsManager.GetUserRightsInCustomer();
            if (!rights.AllowProjectAccess(_projectId))
            {
                throw new PermissionException("Not assigned to project!");
            }

            using (new ReadOnlySessionScope())
            {
                ProjectOptions po = ConfigCacheDataManager.GetProjectOptions(rights.CustomerId, _projectId);
                return po;

            }
        }
        /// <summary>
        /// The project id is taken from the options object itself. Writing needs
        /// AllowConfigureProject to return Allowed for that project, and the actual result is
        /// passed along in the exception.
        /// </summary>
        public void SaveProjectOptions(ProjectOptions _projectOptions)
        {
            UserRightsInCustomer rights = ServerRightsManager.GetUserRightsInCustomer();
            PermissionCheckResult pr = rights.AllowConfigureProject(_projectOptions.ProjectId);
            if (pr != PermissionCheckResult.Allowed)
            {
                throw new PermissionException("Not an admin of to project!", pr);
            }


            using (ReadWriteSessionScope s = new ReadWriteSessionScope())
            {

                // Saved under the caller's customer and user, then committed in the same scope.
                ConfigCacheDataManager.SaveProjectOptions(rights.CustomerId, rights.UserId, _projectOptions);

                s.Commit();
            }
        }




    }
}
