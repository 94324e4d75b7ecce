/*
 * Serves folder item descriptions to remote callers and saves them after permission checks. Reads
 * run in a ReadOnlySessionScope, and the save runs in a ReadWriteSessionScope that is committed
 * only after every step succeeds. Saving keeps at most one stored description per project folder:
 * an existing one is updated in place and any further ones are deleted. Screenshots are persisted
 * through the attachment manager before the RTF content is passed through the screenshot helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto.ItemDescription;
using aqua.Exceptions;
using aqua.Dto.RightsManagement;
using aqua.Interfaces;
using aqua.Remoting;
using Microsoft.Extensions.DependencyInjection;
using aqua.DI;

namespace aqua.BusinessLogic
{
    [ExposeRemoting(SoapUrl = "ItemDescriptionManager.soap")]
    public class ItemDescriptionManager : MarshalByRefObject, IItemDescriptionManager
    {
        private readonly IServerAttachmentManager _serverAttachmentManager;
        private readonly IServerRtfScreenShotHelper _serverRtfScreenShotHelper;

        public ItemDescriptionManager(IServerAttachmentManager serverAttachmentManager, IServerRtfScreenShotHelper serverRtfScreenShotHelper)
        {
            _serverAttachmentManager = serverAttachmentManager;
            _serverRtfScreenShotHelper = serverRtfScreenShotHelper;
        }

        /// <summary>
        /// Resolves both dependencies from the shared ServiceLocator provider; GetRequiredService
        /// throws if either one is not registered.
        /// </summary>
        public ItemDescriptionManager() : this(
            ServiceLocator.ServiceProvider.GetRequiredService<IServerAttachmentManager>(),
            ServiceLocator.ServiceProvider.GetRequiredService<IServerRtfScreenShotHelper>())
        {
        }

        #region IItemDescriptionManager Members

        public IDictionary<int, IList<ItemDescription>> GetFolderDescriptionsInProjects(int[] _projectIds)
        {
            UserRightsInCustomer userRightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            // Every project id is checked before any data is read, so a single denied project
            // aborts the whole call with NoGrant. An empty array yields an empty dictionary.
            foreach (int projectId in _projectIds)
            {
                if (!userRightsInCustomer.AllowProjectAccess(projectId))
                {
                    throw new PermissionException(PermissionCheckResult.NoGrant);
                }
            }

            using (new ReadOnlySessionScope())
            {
                var folderDescriptionsInProject = new Dictionary<int, IList<ItemDescription>>();
                foreach (int projectId in _projectIds)
                {
                    IList<ItemDescription> itemDescriptions =
                        ItemDescriptionDataManager.GetFolderDescriptionsInProject(projectId);
                    // Dictionary.Add throws ArgumentException if the same project id appears twice
                    // in the input.
                    folderDescriptionsInProject.Add(projectId, itemDescriptions);
                }

                return folderDescriptionsInProject;
            }
        }

        public ItemDescription SaveItemDescription(ItemDescription _itemDescription)
        {
            //Checking current user's rights
            UserRightsInCustomer userRights = ServerRightsManager.GetUserRightsInCustomer();
            // ProjectId is nullable; Value throws InvalidOperationException when it is null,
            // before any session is opened.
            PermissionCheckResult userRight = userRights.AllowConfigureProject(userRights.CustomerId, _itemDescription.ProjectId.Value);
            if (userRight == PermissionCheckResult.Success)
            {
                using (var scope = new ReadWriteSessionScope())
                {
                    ItemDescription itemDescriptionToSave = _itemDescription;
                    IList<ItemDescription> folderDescriptions =
                        ItemDescriptionDataManager.GetFolderDescription(_itemDescription.ProjectId,
                            _itemDescription.ProjectFolderId);
                    // When the folder already has descriptions, the first stored one becomes the
                    // entity that is saved and takes the incoming content and a copy of its
                    // screenshot list.
                    if (folderDescriptions != null && folderDescriptions.Count > 0)
                    {
                        itemDescriptionToSave = folderDescriptions[0];
                        itemDescriptionToSave.Content = _itemDescription.Content;
                        itemDescriptionToSave.ScreenShots =
                            _itemDescription.ScreenShots.ToList();
                        // Removes every description after the first, e.g. three stored for the
                        // folder leaves only the first.
                        ItemDescriptionDataManager.DeleteProjectFolderItemDescriptions(folderDescriptions.Skip(1));
                    }
                    else
                    {
                        // The folder has no stored description, so the incoming object itself is
                        // saved, after MakeTransient is called on it.
                        _itemDescription.MakeTransient();
                    }

                    _serverAttachmentManager.SaveScreenShotAttachments(itemDescriptionToSave.ScreenShots);

                    // Runs after the attachments are saved and replaces the content with the
                    // helper's result for that content and screenshot list.
                    itemDescriptionToSave.Content =
                        _serverRtfScreenShotHelper.RemoveLocalScreenShotIds(itemDescriptionToSave.Content, itemDescriptionToSave.ScreenShots);

                    ItemDescriptionDataManager.SaveItemDescription(itemDescriptionToSave);
                    // Reached only if every step above succeeded; an exception leaves the scope
                    // uncommitted.
                    scope.Commit();

                    return itemDescriptionToSave;
                }
            }

            // Any result other than Success is passed on in the exception.
            throw new PermissionException(userRight);
        }

        #endregion
    }
}
