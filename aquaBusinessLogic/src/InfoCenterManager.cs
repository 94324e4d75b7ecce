/*
 * Serves info-center items to remote callers: global items and project items by language, full
 * items looked up by hash code, and one user-authored item per project that project configurators
 * can save and read back. Reads fetch customer rights from ServerRightsManager and run in a
 * read-only session scope. Saving runs in a read-write scope, stores screenshot attachments
 * through the injected IServerAttachmentManager and rewrites the item content with
 * IServerRtfScreenShotHelper before InfoCenterDataManager persists it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.InfoCenter;
using aqua.Remoting;
using aqua.Interfaces;
using aqua.DataAccess;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.Dto.Attachments;
using aqua.Exceptions;
using aqua.Dto.RightsManagement;
using aqua.DataAccess.NHibernateSupport;
using Microsoft.Extensions.DependencyInjection;
using aqua.DI;

namespace aqua.BusinessLogic
{
    [ExposeRemoting(SoapUrl = "InfoCenterManager.soap")]
    public class InfoCenterManager : MarshalByRefObject, IInfoCenterManager
    {
        private readonly IServerAttachmentManager _serverAttachmentManager;
        private readonly IServerRtfScreenShotHelper _serverRtfScreenShotHelper;

        public InfoCenterManager(IServerAttachmentManager serverAttachmentManager, IServerRtfScreenShotHelper serverRtfScreenShotHelper)
        {
            _serverAttachmentManager = serverAttachmentManager;
            _serverRtfScreenShotHelper = serverRtfScreenShotHelper;
        }

        public InfoCenterManager()
            : this(ServiceLocator.ServiceProvider.GetRequiredService<IServerAttachmentManager>(), ServiceLocator.ServiceProvider.GetRequiredService<IServerRtfScreenShotHelper>())
        {
        }

        #region IInfoCenterManager members

      
        public IList<InfoCenterItemInfo> GetInfoCenterGlobalItems(string _langId)
        {
            // The returned rights are unused; only the call itself guards the query.
            ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope()) {
                return InfoCenterDataManager.GetInfoCenterGlobalItemInfos(_langId);
            }
        }

        public IList<InfoCenterItemInfo> GetInfoCenterProjectsItems(string _langId)
        {
            var userRightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            // Only projects the caller is assigned to are queried; for example, assignments to
            // projects 3 and 7 give the array {3, 7}.
            List<int> projectIds = userRightsInCustomer.ProjectAssignments.ToList().ConvertAll(a => a.ProjectId);
            using (new ReadOnlySessionScope()) {
                return InfoCenterDataManager.GetInfoCenterProjectsItemInfos(_langId, projectIds.ToArray());
            }
        }

        public IList<InfoCenterItem> GetInfoCenterItemsByHashCode(string[] _itemHashcodes)
        {
            ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope()) {
                return InfoCenterDataManager.GetInfoCenterItemsByHashCode(_itemHashcodes);
            }
        }

        public InfoCenterItem SaveUserProjectInfoCenterItem(int _projectId, InfoCenterItem _infoCenterItem)
        {
            var userRightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            var permissionCheckResult = userRightsInCustomer.AllowConfigureProject(userRightsInCustomer.CustomerId, _projectId);

            if (permissionCheckResult == PermissionCheckResult.Success) {
                using (var scope = new ReadWriteSessionScope()) {
                    // Existing user-created items of the project are deleted first, so saving
                    // replaces the project's item instead of adding another.
                    InfoCenterDataManager.DeleteInfoCenterProjectUserCreatedItems(_projectId);
                    // A fresh GUID hash code, Id 0 and Version 0 make the item save as a new row,
                    // even when the client sent back a previously loaded item.
                    _infoCenterItem.HashCode = Guid.NewGuid().ToString();
                    _infoCenterItem.ProjectId = _projectId;
                    _infoCenterItem.LangId = null; //not necessary for user project info center item
                    _infoCenterItem.Priority = 1000; //not necessary for user project info center item
                    _infoCenterItem.Id = 0;
                    _infoCenterItem.Version = 0;
                    // Screenshots are saved first and then passed with the content to
                    // RemoveLocalScreenShotIds, whose result replaces the content.
                    _serverAttachmentManager.SaveScreenShotAttachments(_infoCenterItem.ScreenShots);
                    _infoCenterItem.Content = _serverRtfScreenShotHelper.RemoveLocalScreenShotIds(_infoCenterItem.Content, _infoCenterItem.ScreenShots);
                    InfoCenterDataManager.SaveInfoCenter(_infoCenterItem);
                    scope.Commit();
                    return _infoCenterItem;
                }
            }
            throw new PermissionException(permissionCheckResult);
        }

        public InfoCenterItem GetUserProjectInfoCenterItem(int _projectId, string _langId)
        {
            var userRightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            // Reading the user project item requires the same configure-project right as saving
            // it.
            var permissionCheckResult = userRightsInCustomer.AllowConfigureProject(userRightsInCustomer.CustomerId, _projectId);

            if (permissionCheckResult == PermissionCheckResult.Success) {
                using (new ReadOnlySessionScope()) {
                    // The first info for the project and language supplies the hash code, and the
                    // first item with that hash is returned; the result is null when the project
                    // has no such info.
                    var userProjectInfoCenterItemInfoes = InfoCenterDataManager.GetInfoCenterProjectsItemInfos(_langId, new int[] { _projectId });
                    if (userProjectInfoCenterItemInfoes.Count > 0) {
                        var userProjectInfoCenterItems = InfoCenterDataManager.GetInfoCenterItemsByHashCode(new string[] { userProjectInfoCenterItemInfoes[0].HashCode });
                        return userProjectInfoCenterItems[0];
                    }

                    return null;
                }
            }
            throw new PermissionException(permissionCheckResult);
        }

        #endregion
    }
}
