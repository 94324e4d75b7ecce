/*
 * Handles user views through UserViewDataManager. It lists views and favorites per project,
 * deletes and saves views along with their favorites and dashboard chart links, and copies views
 * and their favorites from one project into another. All methods are static and keep no state
 * apart from the logger, so each call goes straight to the data layer.
 */
using System.Collections.Generic;
using aqua.DataAccess;
using aqua.Dto.UserView;
using log4net;

namespace aqua.BusinessLogic.ServerSide
{
	internal static class ServerUserViewManager
	{
		public static IDictionary<int, ProjectUserViewInfo> GetAvailableUserViewsForMultipleProjects(IList<int> _projectIds, int _userId)
		{
			var result = new Dictionary<int, ProjectUserViewInfo>();
			foreach (var projectId in _projectIds)
			{
				// A project id that appears twice is loaded only once; without this check, Add
				// would throw on the repeated key.
				if (!result.ContainsKey(projectId))
				{
					result.Add(projectId, GetAvailableUserViewsForProject(projectId, _userId));
				}
			}
			return result;
		}

		public static void DeleteUserView(int _userViewId)
		{
			// Favorites are removed first, and the view is read back for unlinking before its own
			// delete, because GetUserViewById must still find it at that point.
			UserViewDataManager.DeleteUserViewFavoritesByUserView(_userViewId, null);

			//Unlink charts from view
			ServerDashboardManager.UnlinkAllChartsFromView(UserViewDataManager.GetUserViewById(_userViewId));

			UserViewDataManager.DeleteUserView(_userViewId);
		}

		public static int SaveUserView(UserView _userView)
		{
			var userId = ServerRightsManager.GetCurrentUserID();
			// An Id of 0 marks a new view with no stored state to compare against, so it goes
			// straight to the merge-save.
			if (_userView.Id != 0)
			{
				var inDatabase = UserViewDataManager.GetUserViewById(_userView.Id);
				// Only a change from public to private removes other users' access. Favorites are
				// deleted with the owner id passed in, and charts on the requesting user's
				// dashboards stay linked.
				if (inDatabase.IsPublic && !_userView.IsPublic)
				{
					//was public, is now private, so delete all favorites
					UserViewDataManager.DeleteUserViewFavoritesByUserView(_userView.Id, _userView.OwnerId);
					//...and unlink charts from all but the requesting user's dashboards
					ServerDashboardManager.UnlinkChartsOwnedBySomeoneElseFromView(inDatabase, userId);
				}
			}
			return UserViewDataManager.SaveUserViewByMerging(_userView);
		}

		private static ProjectUserViewInfo GetAvailableUserViewsForProject(int _projectId, int _userId)
		{
			var userViews = UserViewDataManager.GetAvailableUserViews(_projectId, _userId);
			var userFavorites = UserViewDataManager.GetUserViewFavorites(_projectId, _userId);

			return new ProjectUserViewInfo(_projectId, userViews, userFavorites);
		}

		private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerUserViewManager));

		public static Dictionary<int, int> CopyUserViewsBetweenProject(int _sourceProjectId, int _targetProjectId)
		{
			var copiedViews = new Dictionary<int, int>();

			//copy user view
			var sourceUserViews = UserViewDataManager.GetAllUserViewsInProject(_sourceProjectId);
			foreach (var sourceView in sourceUserViews)
			{
				//clone view
				var newView = sourceView.GetTransientCopy();

				newView.ProjectId = _targetProjectId;

				//save clone and save reference of old view and id
				var copyView = UserViewDataManager.SaveUserViewByMerging(newView);
				// Maps each source view id to the id returned for its copy, so favorites can be
				// redirected later; for example, source view 12 saved as 40 is stored as 12 to 40.
				copiedViews.Add(sourceView.Id, copyView);
			}

			//copy userviewFavorites
			var sourceUserViewFavorites = UserViewDataManager.GetAllUserViewFavoritesInProject(_sourceProjectId);
			foreach (var sourceFav in sourceUserViewFavorites)
			{
				var newTargetFav = sourceFav.GetTransientCopy();
				newTargetFav.ProjectId = _targetProjectId;

				// A favorite that points at a view which was not copied is skipped, so it is never
				// saved with a view id that does not exist in the target.
				if (copiedViews.ContainsKey(newTargetFav.UserViewId))
				{
					newTargetFav.UserViewId = copiedViews[sourceFav.UserViewId];
					UserViewDataManager.SaveUserViewFavorite(newTargetFav);
				}
			}
			return copiedViews;
		}
	}
}
