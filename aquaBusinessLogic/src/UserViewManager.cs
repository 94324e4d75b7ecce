/*
 * Remoting-exposed access point for user views. Each method first checks the caller's rights, then
 * opens an NHibernate session scope and hands the work to UserViewDataManager or
 * ServerUserViewManager. Reads use read-only scopes. Save, favorite and delete run in a read-write
 * scope: they make the change, register a SignalR content-changed event for the customer taken
 * from the rights check, and then commit.
 */
using System;
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.SignalR;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.UserView;
using aqua.Exceptions;
using aqua.Interfaces;
using aqua.Remoting;
using aqua.SignalR.BackEnd;

namespace aqua.BusinessLogic
{
    /// <summary>
    /// Authorized manager for UserView types.
    /// </summary>
    [ExposeRemoting(SoapUrl = "UserViewManager.soap")]
    class UserViewManager : MarshalByRefObject, IUserViewManager
    {
        public IList<UserView> GetAvailableUserViews(int _projectId)
        {
            // Looking up rights comes before the query and supplies the user id that decides which
            // views count as available.
            var userRights = ServerRightsManager.GetUserRightsInProject(_projectId);

            using (new ReadOnlySessionScope())
            {
                return UserViewDataManager.GetAvailableUserViews(_projectId, userRights.UserId);
            }
        }

        public int SaveUserView(UserView _userView)
        {
            // The two lambdas choose which right the permission check requires: publishing, or
            // editing a public view. The out parameter carries the customer id needed for the
            // change event.
            ServerPublishableManager.CheckIfAllowedToSavePublishableElement(_userView,
                UserViewDataManager.GetUserViewById,
                (rights) => rights.AllowPublishUserView(),
                (rights) => rights.AllowEditPublicUserView(), out UserRightsInProject userRights);

            using (var sessionScope = new ReadWriteSessionScope())
            {
                // An Id of 0 marks a new view, and this is read before saving. A new view then
                // goes to CreatedUserViews, for example [42], and ModifiedUserViews stays null; an
                // existing view fills ModifiedUserViews instead.
                var wasCreated = _userView.Id == 0;
                var userViewId = ServerUserViewManager.SaveUserView(_userView);

                var signalRMan = SignalRCachedContentChangedManager.GetInstanceInCallContext();

                signalRMan.RegisterEvent(new CachedContentChangedUserViewsSignalREvent((int)userRights.CustomerId)
                {
                    CreatedUserViews = wasCreated ? new int[] { userViewId } : null,
                    ModifiedUserViews = !wasCreated ? new int[] { userViewId } : null
                });

                // The event is registered before Commit. If saving throws, the scope is disposed
                // without committing.
                sessionScope.Commit();

                return userViewId;
            }
        }

        public UserView GetUserViewById(int _userViewId)
        {
            ServerPublishableManager.CheckIfAllowedToViewPublishableElement(_userViewId,
                UserViewDataManager.GetUserViewById, out UserRightsInProject userRights);

            using (new ReadOnlySessionScope())
            {
                return UserViewDataManager.GetUserViewById(_userViewId);
            }
        }

        public IDictionary<int, ProjectUserViewInfo> GetAvailableUserViewsForMultipleProjects(IList<int> _projectIds)
        {
            // Rights are fetched for every project, but only the last project's user id is kept
            // and passed on. With an empty list nothing is fetched and userId stays 0.
            var userId = 0;
            foreach (var projectId in _projectIds)
            {
                userId = ServerRightsManager.GetUserRightsInProject(projectId).UserId;
            }

            using (new ReadOnlySessionScope())
            {
                return ServerUserViewManager.GetAvailableUserViewsForMultipleProjects(_projectIds, userId);
            }
        }

        public Tuple<UserView, bool> GetUserViewByIdWithFavoriteFlag(int _userViewId)
        {
            ServerPublishableManager.CheckIfAllowedToViewPublishableElement(_userViewId,
                UserViewDataManager.GetUserViewById, out UserRightsInProject userRights);

            // The id-0 check comes after the permission check, so a caller without rights gets the
            // permission failure first.
            if (_userViewId == 0)
                throw new ObjectNotFoundException("Userview with Id 0 not found.");

            UserView userView;

            var isFavorite = false;
            using (new ReadOnlySessionScope())
            {
                userView = UserViewDataManager.GetUserViewById(_userViewId);
                if (userView == null)
                    throw new ObjectNotFoundException("Userview with Id " + _userViewId + " not found.");
                // The view counts as a favorite when a favorite record exists for this project,
                // user and view.
                isFavorite = UserViewDataManager.GetUserViewFavorite(userView.ProjectId, userRights.UserId, _userViewId) != null;
            }

            return new Tuple<UserView, bool>(userView, isFavorite);
        }

        public void SetAsFavorite(int _userViewId, bool _isFavorite)
        {
            ServerPublishableManager.CheckIfAllowedToViewPublishableElement(_userViewId,
                UserViewDataManager.GetUserViewById, out UserRightsInProject userRights);

            UserView userView;

            // The view is loaded in its own read-only scope only to learn its project id; the
            // change itself happens in the read-write scope below.
            using (new ReadOnlySessionScope())
            {
                userView = UserViewDataManager.GetUserViewById(_userViewId);
            }

            using (var sessionScope = new ReadWriteSessionScope())
            {
                // The user is taken from the current user id here, not from userRights.UserId.
                var userId = ServerRightsManager.GetCurrentUserID();
                if (_isFavorite)
                {
                    UserViewDataManager.EnsureUserViewFavorite(userView.ProjectId, userId, userView.Id);
                }
                else
                {
                    UserViewDataManager.EnsureNotUserViewFavorite(userView.ProjectId, userId, userView.Id);
                }

                SignalRCachedContentChangedManager.GetInstanceInCallContext().RegisterEvent(new CachedContentChangedUserViewFavoritesSignalREvent((int)userRights.CustomerId,
                    userView.Id, userId, _isFavorite));

                sessionScope.Commit();
            }
        }

        public void DeleteUserView(int _userViewId)
        {
            // Deleting requires the right to edit public user views, which the lambda supplies to
            // the check.
            ServerPublishableManager.CheckIfAllowedToDeletePublishableElement(_userViewId,
                UserViewDataManager.GetUserViewById,
                (rights) => rights.AllowEditPublicUserView(), out UserRightsInProject userRights);

            // The delete and its SignalR event go in one scope, and only Commit makes them take
            // effect.
            using (var sessionScope = new ReadWriteSessionScope())
            {
                ServerUserViewManager.DeleteUserView(_userViewId);

                var signalRMan = SignalRCachedContentChangedManager.GetInstanceInCallContext();

                signalRMan.RegisterEvent(new CachedContentChangedUserViewsSignalREvent((int)userRights.CustomerId)
                {
                    DeletedUserViews = new int[] { _userViewId }
                });

                sessionScope.Commit();
            }
        }

        public IList<UserView> GetAvailableUserViewsForItemTypes(int _projectId, ObjectTypeMask _itemTypes)
        {
            var userRights = ServerRightsManager.GetUserRightsInProject(_projectId);

            using (new ReadOnlySessionScope())
            {
                // The item-type mask narrows the project's views to those for the given object
                // types.
                return UserViewDataManager.GetAllUserViewsInProjectForItemTypes(_projectId, userRights.UserId, _itemTypes);
            }
        }
    }
}
