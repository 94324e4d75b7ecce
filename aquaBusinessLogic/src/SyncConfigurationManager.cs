/*
 * Exposes two remoting services: one for configuring data synchronizations and one for temporary
 * file uploads. In SyncConfigurationManager, most methods first fetch the caller's rights, then
 * load the sync configuration, and only then check configure permission for that record's customer
 * and project. Each method then returns or changes data, or throws PermissionException carrying
 * the failed check result. Reads run inside ReadOnlySessionScope and writes inside
 * ReadWriteSessionScope, which persist only when Commit is reached. TemporaryUploadManager records
 * uploads stamped with the creating user and only hands a single upload back to that same user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto.DataSynchronization;
using aqua.Dto.RightsManagement;
using aqua.Dto.Security;
using aqua.Dto.Sync;
using aqua.Exceptions;
using aqua.Interfaces;
using aqua.Remoting;
using aqua.Sync;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using NHibernate.Transform;
using ObjectNotFoundException = aqua.Exceptions.ObjectNotFoundException;

namespace aqua.BusinessLogic
{
  /// <summary>
  /// Published over remoting at the SOAP URL given in the attribute; each member is a stateless
  /// call that resolves the caller's rights itself.
  /// </summary>
  [ExposeRemoting(SoapUrl = "SyncConfigurationManager.soap")]
  public class SyncConfigurationManager : MarshalByRefObject, ISyncConfigurationManager
  {
    /// <summary>
    /// Logger for this type, used when SaveSync cannot load a sync module type.
    /// </summary>
    private static log4net.ILog _Log = log4net.LogManager.GetLogger(
        System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    #region ISyncConfigurationManager Members

    IList<SyncModuleType> ISyncConfigurationManager.GetAvaliableModuleTypes()
    {
      // The returned rights are discarded; the call is made only for its side effects, before any
      // session is opened.
      ServerRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();

      using (new ReadOnlySessionScope())
      {
        return SynchronizationDataManager.GetSyncModuleTypes();
      }
    }

    /// <summary>
    /// Access is gated twice: the caller must be allowed to configure some project, and then only
    /// projects passing the per-project check contribute configurations.
    /// </summary>
    IList<SyncModuleConfiguration> ISyncConfigurationManager.GetVisibleSyncModuleConfigurations()
    {
      UserRightsInCustomer allOfMe = ServerRightsManager.GetUserRightsInCustomer();
      if (allOfMe.AllowConfigureAnyProject() == PermissionCheckResult.Allowed)
      {
        using (new ReadOnlySessionScope())
        {
          List<int> projectIds = new List<int>();
          foreach (ProjectUserAssignment assignment in allOfMe.ProjectAssignments)
          {
            if (allOfMe.AllowConfigureProject(assignment.ProjectId) == PermissionCheckResult.Allowed)
            {
              projectIds.Add(assignment.ProjectId);
            }
          }

          // With no qualifying project the data manager is not queried and an empty list is
          // returned instead.
          if (projectIds.Count > 0)
          {
            return SynchronizationDataManager.GetSyncModuleConfigurationByProjectIds(projectIds);
          }

          return new List<SyncModuleConfiguration>();
        }
      }

      throw new PermissionException(allOfMe.AllowConfigureAnyProject());
    }

    /// <summary>
    /// Returns null when nothing had to change and the client's version is current, the stored
    /// record when the client is stale, or the merged record after a real change. For example,
    /// stored Active=true at Version 5: a request (true, 5) returns null, (true, 4) returns the
    /// stored record, and (false, 5) writes the change.
    /// </summary>
    public SyncModuleConfiguration SetSyncActive(int _syncId, int _syncVersion, bool _newState)
    {
      UserRightsInCustomer allOfMe = ServerRightsManager.GetUserRightsInCustomer();
      SyncModuleConfiguration syncModuleConfiguration;
      using (new ReadOnlySessionScope())
      {
        syncModuleConfiguration = SynchronizationDataManager.GetSyncModuleConfigurationById(_syncId);
      }

      // A configuration without a project is checked as project 0.
      if (allOfMe.AllowConfigureProject(syncModuleConfiguration.CustomerId, syncModuleConfiguration.ProjectId ?? 0) == PermissionCheckResult.Allowed)
      {
        if (_newState == syncModuleConfiguration.Active)
        {
          return syncModuleConfiguration.Version != _syncVersion ? syncModuleConfiguration : null;
        }

        // The record was loaded in an earlier read-only scope, so it is detached here and must be
        // merged into the write session.
        using (var scope = new ReadWriteSessionScope())
        {
          syncModuleConfiguration.Active = _newState;
          // Merge returns the session's persistent instance, which is what gets returned instead
          // of the detached input.
          SyncModuleConfiguration sync = scope.Session.Merge(syncModuleConfiguration);
          scope.Commit();
          return sync;
        }
      }

      throw new PermissionException(allOfMe.AllowConfigureProject(syncModuleConfiguration.CustomerId, syncModuleConfiguration.ProjectId ?? 0));
    }

    /// <summary>
    /// Only the configure-any-project check applies here; the result covers the caller's whole
    /// customer, not just permitted projects.
    /// </summary>
    public IList<SyncModuleConfiguration> GetSyncModuleNameIds()
    {
      UserRightsInCustomer allOfMe = ServerRightsManager.GetUserRightsInCustomer();
      if (allOfMe.AllowConfigureAnyProject() == PermissionCheckResult.Allowed)
      {
        using (new ReadOnlySessionScope())
        {
          return SynchronizationDataManager.FindSyncModuleNameIdsByCustomer(allOfMe.CustomerId);
        }
      }

      throw new PermissionException(allOfMe.AllowConfigureAnyProject());
    }

    /// <summary>
    /// Returns null on success, or a list of messages when an update is rejected. The customer id
    /// is always overwritten before the permission check: from the caller's rights for a new sync,
    /// or from the stored record for an existing one, so the client's value does not decide the
    /// check.
    /// </summary>
    public IList<String> SaveSync(SyncModuleConfiguration _sync)
    {
      UserRightsInCustomer allOfMe = ServerRightsManager.GetUserRightsInCustomer();
      if (_sync.Id == 0)
      {
        // New sync: set customer id manually, because the client does not know it and the 
        // client-set customer id will not be saved to prevent customization of another customer.
        _sync.CustomerId = allOfMe.CustomerId;
      }
      else
      {
        using (new ReadOnlySessionScope())
        {
          SyncModuleConfiguration storedSync = SynchronizationDataManager.GetSyncModuleConfigurationById(_sync.Id);
          // When no stored record exists the customer id stays as sent; the lookup further down
          // then throws ObjectNotFoundException.
          if (storedSync != null)
          {
            _sync.CustomerId = storedSync.CustomerId;
          }
        }
      }

      PermissionCheckResult permission = allOfMe.AllowConfigureProject(_sync.CustomerId, _sync.ProjectId ?? 0);
      if (permission == PermissionCheckResult.Allowed)
      {
        if (_sync.Id == 0)
        {
          // New syncs are saved without module-specific validation.
          using (var scope = new ReadWriteSessionScope())
          {
            scope.SaveOrUpdate(_sync);
            scope.Commit();
            return null;
          }
        }

        List<string> errorList = new List<string>();

        SyncModuleConfiguration origSync;
        using (new ReadOnlySessionScope())
        {
          origSync = SynchronizationDataManager.GetSyncModuleConfigurationById(_sync.Id);
        }

        if (origSync != null)
        {
          // Module type and target project are fixed after creation. These errors are collected,
          // not thrown, so the client receives them together with the module's own messages.
          if (origSync.SyncModuleType.Id != _sync.SyncModuleType.Id)
          {
            errorList.Add("Type of sync can not be changed!");
          }
          if (origSync.ProjectId != _sync.ProjectId)
          {
            errorList.Add("Target project of sync can not be changed!");
          }

          // The module type comes from the stored record, not from the client's copy. Type.GetType
          // returns null when the type cannot be resolved, which is logged and raised.
          Type syncType = Type.GetType(origSync.SyncModuleType.TypeDescriptor);
          if (syncType == null)
          {
            string exceptionMessage =
                String.Format(
                    "Cannot find module '" + origSync.SyncModuleType.TypeDescriptor +
                    "' for data synchronization '{0}'. Please ensure the DLL is provided.", _sync.Name);
            _Log.Error(exceptionMessage);
            throw new InvalidOperationException(exceptionMessage);
          }

          // Requires the module type to have a public parameterless constructor and to implement
          // ISyncModule.
          ISyncModule syncModule = (ISyncModule)syncType.GetConstructor(new Type[] { }).Invoke(new object[] { });
          // The module compares the new configuration XML against the stored XML. Any message from
          // it or from the checks above blocks the save.
          errorList.AddRange(syncModule.CheckXmlForUpdate(_sync.ConfigurationXml, origSync.ConfigurationXml));
          if (errorList.Count > 0)
          {
            return errorList;
          }

          using (var scope = new ReadWriteSessionScope())
          {
            // Copies the client's detached object onto the persistent record.
            scope.Session.Merge(_sync);
            scope.Commit();
            return null;
          }
        }

        throw new ObjectNotFoundException(String.Format("There is no sync with the Id {0}.", _sync.Id));
      }

      throw new PermissionException(permission);
    }

    /// <summary>
    /// Soft delete: the record is marked deleted, unnamed and inactive rather than removed. Checks
    /// run in order: existence, permission, and then whether the sync is still running.
    /// </summary>
    public void DeleteSync(int _syncId)
    {
      UserRightsInCustomer allOfMe = ServerRightsManager.GetUserRightsInCustomer();
      using (var scope = new ReadWriteSessionScope())
      {
        // Loaded through the current session inside the write scope, so the property changes below
        // are written on Commit without an explicit save.
        SyncModuleConfiguration sync = NHibernateHelper.GetCurrentSession().Get<SyncModuleConfiguration>(_syncId);
        if (sync == null)
        {
          throw new InvalidOperationException(
              string.Format(
                  "Sync with id {0} does not exist. Cannot delete it.",
                  _syncId));
        }

        PermissionCheckResult permission =
            allOfMe.AllowConfigureProject(sync.CustomerId, sync.ProjectId ?? 0);
        if (permission != PermissionCheckResult.Allowed)
        {
          throw new PermissionException(permission);
        }

        // Deleting is refused while the server sync manager still has a thread running this sync.
        if (ServerSyncManager.Instance.IsThreadForSyncModuleRunning(_syncId))
        {
          throw new InvalidOperationException("The sync you want to delete has not finished running yet. Please try again in a couple of minutes.");
        }

        // The legacy cleanup is keyed by sync name, so it must run before Name is cleared below.
        if (sync.SyncModuleType.LegacyMode)
        {
          SynchronizationDataManager.DeleteFailedSyncItemsBySyncName(sync.Name);
          SynchronizationDataManager.DeleteSyncModuleStateBySyncName(sync.Name);
        }
        // NOTE: it is intended that sync histories remain in the database. 
        sync.Deleted = true;
        sync.Name = null;
        sync.Active = false;
        scope.Commit();
      }
    }

    /// <summary>
    /// The permission check happens after the read scope closes, so the returned record is
    /// detached.
    /// </summary>
    public SyncModuleConfiguration GetSync(int _syncId)
    {
      UserRightsInCustomer allOfMe = ServerRightsManager.GetUserRightsInCustomer();
      SyncModuleConfiguration sync;
      using (new ReadOnlySessionScope())
      {
        sync = SynchronizationDataManager.GetSyncModuleConfigurationById(_syncId);
      }

      PermissionCheckResult permission =
          allOfMe.AllowConfigureProject(sync.CustomerId, sync.ProjectId ?? 0);
      if (permission == PermissionCheckResult.Allowed)
      {
        return sync;
      }

      throw new PermissionException(permission);
    }

    public IList<SyncItem> GetSyncItems(int _syncId, IList<int> _moduleSpecificStatus, int _maxResults)
    {
      aqua.Dto.RightsManagement.UserRightsInCustomer allOfMe = ServerRightsManager.GetUserRightsInCustomer();
      using (new ReadOnlySessionScope())
      {
        SyncModuleConfiguration sync = SynchronizationDataManager.GetSyncModuleConfigurationById(_syncId);
        PermissionCheckResult permission = allOfMe.AllowConfigureProject(sync.CustomerId, sync.ProjectId ?? 0);
        if (permission == PermissionCheckResult.Allowed)
        {
          // The status list is turned into an array for the query; the caller's maximum result
          // count is passed through unchanged.
          return SynchronizationDataManager.GetSyncItemsByStatuses(_syncId, _moduleSpecificStatus.ToArray(), _maxResults);
        }

        throw new PermissionException(permission);
      }
    }

    public IList<FailedSynchronizationItem> GetFailedSynchronizationItems(string _syncName, int _count)
    {
      UserRightsInCustomer allOfMe = ServerRightsManager.GetUserRightsInCustomer();
      using (new ReadOnlySessionScope())
      {
        // The configuration is found by name here rather than by id; deleted syncs have their name
        // cleared, so they cannot be matched this way.
        SyncModuleConfiguration sync = SynchronizationDataManager.GetSyncModuleConfigurationByName(_syncName);
        PermissionCheckResult permission = allOfMe.AllowConfigureProject(sync.CustomerId, sync.ProjectId ?? 0);
        if (permission == PermissionCheckResult.Allowed)
        {
          return SynchronizationDataManager.GetFailedSynchronizationItems(_syncName, _count);
        }

        throw new PermissionException(permission);
      }
    }

    public IList<SyncHistoryEntry> GetLatestSyncHistoryEntries(int _syncId, int _count)
    {
      UserRightsInCustomer allOfMe = ServerRightsManager.GetUserRightsInCustomer();
      using (new ReadOnlySessionScope())
      {
        SyncModuleConfiguration sync = SynchronizationDataManager.GetSyncModuleConfigurationById(_syncId);
        PermissionCheckResult permission = allOfMe.AllowConfigureProject(sync.CustomerId, sync.ProjectId ?? 0);
        if (permission == PermissionCheckResult.Allowed)
        {
          return SynchronizationDataManager.GetLatestSyncHistoryEntries(_syncId, _count);
        }

        throw new PermissionException(permission);
      }
    }

    public void ForceMergeOfFailedSynchronizationItems(string _syncName, IList<int> _ids)
    {
      UserRightsInCustomer allOfMe = ServerRightsManager.GetUserRightsInCustomer();
      // The lookup, permission check and update share one write scope. A permission failure throws
      // before Commit is reached, so nothing is committed.
      using (var scope = new ReadWriteSessionScope())
      {
        SyncModuleConfiguration sync = SynchronizationDataManager.GetSyncModuleConfigurationByName(_syncName);
        PermissionCheckResult permission = allOfMe.AllowConfigureProject(sync.CustomerId, sync.ProjectId ?? 0);
        if (permission != PermissionCheckResult.Allowed)
        {
          throw new PermissionException(permission);
        }

        SynchronizationDataManager.ForceMergeOfFailedSynchronizationItems(sync.Name, _ids);
        scope.Commit();
      }
    }

    public void SetModuleSpecificStatusOfSyncItems(int _syncId, int _status, IList<int> _ids)
    {
      UserRightsInCustomer allOfMe = ServerRightsManager.GetUserRightsInCustomer();
      using (var scope = new ReadWriteSessionScope())
      {
        SyncModuleConfiguration sync = SynchronizationDataManager.GetSyncModuleConfigurationById(_syncId);
        PermissionCheckResult permission = allOfMe.AllowConfigureProject(sync.CustomerId, sync.ProjectId ?? 0);
        if (permission != PermissionCheckResult.Allowed)
        {
          throw new PermissionException(permission);
        }

        // Uses the id of the loaded record, which equals the requested id.
        SynchronizationDataManager.SetModuleSpecificStatusOfSyncItems(sync.Id, _status, _ids);
        scope.Commit();
      }
    }
    #endregion
  }

  /// <summary>
  /// Its collaborators are injected, so tests can supply their own; the parameterless constructor
  /// used by remoting resolves them from the service locator.
  /// </summary>
  [ExposeRemoting(SoapUrl = "TemporaryUploadManager.soap")]
  public class TemporaryUploadManager : MarshalByRefObject, ITemporaryUploadManager
  {
    private readonly ISessionScopeProvider _sessionScopeProvider;
    private readonly IServerRightsManager _serverRightsManager;
    private readonly ITemporaryUploadDataManager _temporaryUploadDataManager;

    public TemporaryUploadManager(ISessionScopeProvider sessionScopeProvider,
      IServerRightsManager serverRightsManager,
      ITemporaryUploadDataManager temporaryUploadDataManager)
    {
      _sessionScopeProvider = sessionScopeProvider;
      _serverRightsManager = serverRightsManager;
      _temporaryUploadDataManager = temporaryUploadDataManager;
    }
    /// <summary>
    /// GetRequiredService throws if a service is not registered, so the instance cannot be created
    /// without all three dependencies.
    /// </summary>
    public TemporaryUploadManager()
      :this(
          aqua.DI.ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>(),
          aqua.DI.ServiceLocator.ServiceProvider.GetRequiredService<IServerRightsManager>(),
          aqua.DI.ServiceLocator.ServiceProvider.GetRequiredService<ITemporaryUploadDataManager>())
    {
    }

    /// <summary>
    /// The client supplies only the file name and size. The id, UTC creation time, creator and
    /// database storage type are set on the server. The upload is returned after the commit.
    /// </summary>
    public aqua.Dto.TemporaryUploads.TemporaryUpload CreateTemporaryUpload(aqua.Dto.TemporaryUploads.TemporaryUploadNew newTemporaryUpload)
    {
      var allOfMe = _serverRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
      using (var scope = _sessionScopeProvider.CreateReadWriteSessionScope())
      {
        var temporaryUpload = new aqua.Dto.TemporaryUploads.TemporaryUpload
        {
          Id = Guid.NewGuid(),
          CreatedAt = DateTime.UtcNow,
          CreatorUserId = allOfMe.UserId,
          FileName = newTemporaryUpload.FileName,
          FileSize = newTemporaryUpload.FileSize,
          StorageType = aqua.Dto.TemporaryUploads.TemporaryUploadStorageType.Database,
        };

        _temporaryUploadDataManager.SaveTemporaryUpload(temporaryUpload);

        scope.Commit();

        return temporaryUpload;
      }
    }

    public IList<aqua.Dto.TemporaryUploads.TemporaryUpload> GetAccessibleTemporaryUploads(
        IList<Guid> ids)
    {
      // Project permissions are not needed; only the caller's user id is used.
      var allOfMe = _serverRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();

      using (_sessionScopeProvider.CreateReadOnlySessionScope())
      {
        // The caller's user id is passed along with the requested ids to the data manager's query.
        return _temporaryUploadDataManager.GetTemporaryUploadsByIds(ids, allOfMe.UserId);
      }
    }

    public aqua.Dto.TemporaryUploads.TemporaryUpload GetTemporaryUploadById(Guid id)
    {
      var allOfMe = _serverRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();

      using (_sessionScopeProvider.CreateReadOnlySessionScope())
      {
        var temporaryUpload = _temporaryUploadDataManager.GetTemporaryUploadById(id);
        // A missing upload and one created by another user produce the same not-found exception,
        // so callers cannot tell the two cases apart.
        if (temporaryUpload == null || temporaryUpload.CreatorUserId != allOfMe.UserId)
        {
          throw new ObjectNotFoundException(string.Format("The {0} {1} does not exist",
              nameof(aqua.Dto.TemporaryUploads.TemporaryUpload),
              id));
        }
        return temporaryUpload;
      }
    }

  }
}
