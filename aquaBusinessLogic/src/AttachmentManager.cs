/*
 * Exposes attachment operations to remote clients: screenshots, hosted files, upload and download
 * URLs, document repository items and the file repository. Each public method first checks the
 * caller's rights, so a denied call throws before any data is read. It then opens a session scope,
 * read-only for reads and read-write with an explicit Commit for writes, and delegates to the
 * attachment data and server managers. The document repository methods use the static
 * ServerRightsManager and build their scopes directly, not through the injected providers.
 * Hosted-file reads go through EnsureHasAccess, which tries each possible owner of the file in a
 * fixed order.
 */
using System;
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DI;
using aqua.Dto.Attachments;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.Interfaces;
using aqua.Remoting;
using aqua.Utils.Extensions;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic
{
    /// <summary>
    /// Publishes the class as a remoting endpoint at this SOAP URL; the MarshalByRefObject base
    /// lets calls run on the server instance rather than on a copy.
    /// </summary>
    [ExposeRemoting(SoapUrl = "AttachmentManager.soap")]
    public class AttachmentManager : MarshalByRefObject, IAttachmentManager
    {
        private readonly IAttachmentDataManager _attachmentDataManager;
        private readonly IServerAttachmentManager _serverAttachmentManager;
        private readonly IServerRightsManager _serverRightsManager;
        private readonly ISessionScopeProvider _sessionScopeProvider;

        public AttachmentManager(IAttachmentDataManager attachmentDataManager,
            IServerAttachmentManager serverAttachmentManager,
            IServerRightsManager serverRightsManager,
            ISessionScopeProvider sessionScopeProvider)
        {
            _attachmentDataManager = attachmentDataManager;
            _serverAttachmentManager = serverAttachmentManager;
            _serverRightsManager = serverRightsManager;
            _sessionScopeProvider = sessionScopeProvider;
        }

        /// <summary>
        /// Resolves all four dependencies from the global service provider; GetRequiredService
        /// throws if any of them is not registered.
        /// </summary>
        public AttachmentManager()
            : this(ServiceLocator.ServiceProvider.GetRequiredService<IAttachmentDataManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IServerAttachmentManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IServerRightsManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>())
        {
        }

        public byte[] GetScreenShotImage(int _shotId, string _checksum)
        {
            // The returned rights are discarded, so this call serves only as a customer-level
            // gate; no per-screenshot permission is checked.
            _serverRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
            using (_sessionScopeProvider.CreateReadOnlySessionScope())
            {
                return _attachmentDataManager.GetScreenShotImage(_shotId, _checksum);
            }
        }

        public byte[] GetFileData(int hostedFileId)
        {
            // Access is verified before the session scope opens, so a denied request never touches
            // the data layer.
            EnsureHasAccess(hostedFileId);
            using (_sessionScopeProvider.CreateReadOnlySessionScope())
            {
                return _attachmentDataManager.GetHostedFileData(hostedFileId);
            } 
        }

        public string GetFileDownloadUrl(int hostedFileId, bool download)
        {
            EnsureHasAccess(hostedFileId);
            using (_sessionScopeProvider.CreateReadOnlySessionScope())
            {
                return _serverAttachmentManager.GetHostedFileDownloadUrl(hostedFileId, download);
            }
        }

        public HostedFileUploadUrlInfo CreateFileUploadUrl(string fileName, long fileSize)
        {
            // The caller's user id from these rights is passed on, so the upload URL record is
            // tied to that user.
            var rights = _serverRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();

            using (var scope = _sessionScopeProvider.CreateReadWriteSessionScope())
            {
                var result = _serverAttachmentManager.CreateFileUploadUrl(fileName, fileSize, rights.UserId);
                // If creating the URL throws, Commit is skipped and the using block disposes the
                // scope without committing.
                scope.Commit();
                return result;
            }
        }

        public bool IsFileDownloadUrlSupported()
        {
            // Returns a capability flag only, with no rights check and no session scope.
            return _attachmentDataManager.IsHostedFileDownloadUrlSupported;
        }

        public bool IsFileUploadUrlSupported()
        {
            return _attachmentDataManager.IsHostedFileUploadUrlSupported;
        }

        public IList<ScreenShotInfo> GetScreenShotInfos(List<int> _objectIds)
        {
            // A null or empty list returns an empty result without checking any rights.
            if (_objectIds.IsNullOrEmpty())
                return new List<ScreenShotInfo>();
            else
            {
                // Every id is checked before anything is read; the first one whose result is not
                // Allowed throws with that result. For ids [5, 7] with 7 denied, 5 passes, then
                // the call throws and no screenshot info is returned.
                foreach (int id in _objectIds)
                {
                    PermissionCheckResult permission = _serverRightsManager.GetUserRightsForBaseObjectById(id).AllowViewContent();
                    if (permission != PermissionCheckResult.Allowed)
                        throw new PermissionException(permission);
                }
                using (_sessionScopeProvider.CreateReadOnlySessionScope())
                {
                    return _attachmentDataManager.GetScreenShotInfosByBaseObjectIds(_objectIds);
                }
            }
        }

        public IDictionary<string, ScreenShotInfo> GetScreenShotInfosForCheckSums(IList<string> _checkSums)
        {
            _serverRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();

            using (_sessionScopeProvider.CreateReadOnlySessionScope())
            {
                IDictionary<string, ScreenShotInfo> result = new Dictionary<string, ScreenShotInfo>();
                // A duplicate checksum is looked up again but stored only once. For ["a", "a",
                // "b"] there are three lookups and the dictionary has two entries, keeping the
                // first result for "a".
                foreach (string checkSum in _checkSums)
                {
                    ScreenShotInfo info = _attachmentDataManager.GetScreenShotInfoByCheckSum(checkSum);
                    if (!result.ContainsKey(checkSum))
                        result.Add(checkSum, info);
                }
                return result;
            }
        }

        public IList<DocumentRepositoryItem> GetAvailableDocumentRepositoryItems(IList<int> _projectIds)
        {
            UserRightsInCustomer rights = ServerRightsManager.GetUserRightsInCustomer();
            // Any project the caller cannot access denies the whole request. An empty list passes
            // and is forwarded unchanged.
            foreach (int projectID in _projectIds)
            {
                if (!rights.AllowProjectAccess(projectID))
                    throw new PermissionException(PermissionCheckResult.Denied);
            }

            using (new ReadOnlySessionScope())
            {
                return _attachmentDataManager.GetDocumentRepositoryItems(rights.CustomerId, _projectIds);
            }
        }

        public void SaveDocumentRepositoryItems(IList<DocumentRepositoryItem> _items)
        {
            UserRightsInCustomer rights = ServerRightsManager.GetUserRightsInCustomer();
            // First pass checks the values the caller sent. An item without a project needs
            // customer-role or any-project configure rights, and an item with a project needs
            // configure rights on that project.
            foreach (DocumentRepositoryItem item in _items)
            {
                if (!item.ProjectId.HasValue &&
                    rights.AllowConfigureCustomerRoles() != PermissionCheckResult.Allowed &&
                    rights.AllowConfigureAnyProject() != PermissionCheckResult.Allowed)
                    // only customer or system admin can configure customer-wide document repo items
                    throw new PermissionException(PermissionCheckResult.Denied);
                if (item.ProjectId.HasValue && rights.AllowConfigureProject(item.CustomerId, item.ProjectId.Value) != PermissionCheckResult.Allowed)
                    throw new PermissionException(PermissionCheckResult.Denied);
            }

            using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
            {
                // Ids above zero mark items that already exist. Zero or negative ids are new items
                // and have no stored version to check.
                List<int> existingIds = new List<int>();
                foreach (DocumentRepositoryItem item in _items)
                {
                    if (item.Id > 0)
                        existingIds.Add(item.Id);
                }
                // Second pass repeats the same rule against the stored versions. This way an item
                // cannot be moved out of a project the caller may not configure just by changing
                // its ProjectId in the request.
                foreach (DocumentRepositoryItem stored in _attachmentDataManager.GetDocumentRepositoryItemsByIds(existingIds))
                {
                    if (!stored.ProjectId.HasValue &&
                        rights.AllowConfigureCustomerRoles() != PermissionCheckResult.Allowed &&
                        rights.AllowConfigureAnyProject() != PermissionCheckResult.Allowed)
                        // only customer or system admin can configure customer-wide document repo items
                        throw new PermissionException(PermissionCheckResult.Denied);
                    if (stored.ProjectId.HasValue && rights.AllowConfigureProject(stored.CustomerId, stored.ProjectId.Value) != PermissionCheckResult.Allowed)
                        throw new PermissionException(PermissionCheckResult.Denied);
                }

                foreach (DocumentRepositoryItem item in _items)
                {
                    // Null or non-HostedFile values fail the type test and are not uploaded; only
                    // a HostedFile is uploaded before the item is merged.
                    if (item.HostedFile is HostedFile)
                        _attachmentDataManager.UploadHostedFile(item.HostedFile as HostedFile);
                    scope.Session.Merge(item);
                }

                // Every check above runs before this single Commit, so a denial anywhere leaves
                // nothing committed.
                scope.Commit();
            }
        }

        public void DeleteDocumentRepositoryItems(IList<int> _itemIds)
        {
            UserRightsInCustomer rights = ServerRightsManager.GetUserRightsInCustomer();
            using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
            {
                // Ids with no stored item are not returned here and are silently skipped. Checks
                // are interleaved with deletes, but a denial throws before Commit is reached.
                foreach (DocumentRepositoryItem item in _attachmentDataManager.GetDocumentRepositoryItemsByIds(_itemIds))
                {
                    if (!item.ProjectId.HasValue &&
                        rights.AllowConfigureCustomerRoles() != PermissionCheckResult.Allowed &&
                        rights.AllowConfigureAnyProject() != PermissionCheckResult.Allowed)
                        // only customer or system admin can configure customer-wide document repo items
                        throw new PermissionException(PermissionCheckResult.Denied);
                    if (item.ProjectId.HasValue && rights.AllowConfigureProject(item.CustomerId, item.ProjectId.Value) != PermissionCheckResult.Allowed)
                        throw new PermissionException(PermissionCheckResult.Denied);

                    scope.Session.Delete(item);
                }
                scope.Commit();
            }
        }

        public System.Tuple<string, byte[]> GetFileFromRepository(string _fileGuid)
        {
            // Only the customer-level rights lookup precedes the fetch; its result is not used.
            ServerRightsManager.GetUserRightsInCustomer();
            return ServerFileRepositoryManager.GetFromRepository(_fileGuid);
        }

        /// <summary>
        /// Tries the owners of a hosted file in order: document repository item, base object, then
        /// test job execution. It stops at the first source that gives an answer.
        /// </summary>
        private void EnsureHasAccess(int hostedFileId)
        {
            if (_serverRightsManager.IsDocumentRepositoryItemAllowed(hostedFileId))
                return;

            var forBaseObject = _serverRightsManager.GetUserRightsForBaseObjectByHostedFile(hostedFileId);
            // A non-null result means the file belongs to a base object, and that object's view
            // permission alone decides access.
            if (forBaseObject != null)
            {
                var result = forBaseObject.AllowViewContent();
                if (result != PermissionCheckResult.Allowed)
                {
                    throw new PermissionException(result);
                }
                return;
            }

            // False means no owner was found at all, so the file is reported as not existing
            // rather than as forbidden.
            if (!_serverRightsManager.GetUserRightsForBaseObjectByTestJobExecutionHostedFileId(hostedFileId, out var forResult,
                out var forFixation, out var executionType))
            {
                throw new ObjectNotFoundException($"Hosted file with id {hostedFileId} does not exist");
            }

            // Starts from Denied and combines each available result or fixation view permission
            // with UserRightsContainer.Or. Any outcome other than Allowed throws with the combined
            // result.
            var granted = PermissionCheckResult.Denied;
            if (forResult != null)
                granted = UserRightsContainer.Or(granted, forResult.AllowViewContent());
            if (forFixation != null)
                granted = UserRightsContainer.Or(granted, forFixation.AllowViewContent());

            if (granted != PermissionCheckResult.Allowed)
            {
                throw new PermissionException(granted);
            }
        }
    }
}
