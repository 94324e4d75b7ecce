using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using aqua.Dto;
using NHibernate.Criterion.Lambda;
using aqua.DataAccess.Util;
using NHibernate.SqlCommand;
using log4net;
using aqua.Dto.UserView;
using aqua.Utils;

namespace aqua.DataAccess
{
	/// <summary>
	/// Static data access for saved user views and their favourites. Every method uses the current
	/// NHibernate session, so changes are flushed and committed by whoever owns that session.
	/// </summary>
	public static class UserViewDataManager
	{
		#region EventLog

		private static ILog _Log = LogManager.GetLogger(typeof(UserViewDataManager));

		#endregion EventLog

		#region UserView

		/// <summary>
		/// Gets all available userViews in project
		/// </summary>
		/// <param name="_projectId">The _project id.</param>
		/// <param name="_userId">The _user id.</param>
		/// <returns></returns>
		public static IList<UserView> GetAvailableUserViews(Int32 _projectId, Int32 _userId)
		{
			// Returns the public views of the project plus the private views owned by the user.
			// Temporary views are always excluded.
			return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(UserView))
				.Add(Restrictions.Eq("ProjectId", _projectId))
				.Add(Restrictions.Eq("IsTemporary", false))
				.Add(Restrictions.Or(Restrictions.Eq("IsPublic", true),
									Restrictions.And(Restrictions.Eq("IsPublic", false),
									Restrictions.Eq("OwnerId", _userId))))
				.List<UserView>();
		}

		/// <summary>
		/// Gets all userViews in project
		/// </summary>
		/// <param name="_projectId">The _project id.</param>
		/// <returns></returns>
		public static IList<UserView> GetAllUserViewsInProject(Int32 _projectId)
		{
			return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(UserView))
				.Add(Restrictions.Eq("ProjectId", _projectId))
				.Add(Restrictions.Eq("IsTemporary", false))
				.List<UserView>();
		}

		/// <summary>
		/// Resolves the customer's project IDs first, so the view query goes through the chunked IN
		/// clause path.
		/// </summary>
		public static IList<UserView> GetAllUserViewsInCustomer(int customerId)
		{
			return GetAllUserViewsInProjects(ProjectDataManager.GetProjectIdsInCustomer(customerId));
		}

		public static IList<UserView> GetAllUserViewsInProjects(IList<int> _projectIds)
		{
			var session = NHibernateHelper.GetCurrentSession();
			// The ID list is split into chunks of at most DefaultMaxElementCountInClause, one
			// query per chunk, and the results are concatenated. A null list is passed straight to
			// the query as null. An empty list runs no query and returns an empty list.
			return InClauseHelper.RetrieveWithInClause(_projectIds, partialIds => session.QueryOver<UserView>()
				.Where(uv => !uv.IsTemporary).AndRestrictionOn(uv => uv.ProjectId).IsInG(partialIds)
				.List());
		}

		public static IList<UserView> GetUserViewsByIds(IList<int> userViewIds)
		{
			var session = NHibernateHelper.GetCurrentSession();
			// Temporary views are filtered out here too, so an ID belonging to a temporary view
			// yields nothing.
			return InClauseHelper.RetrieveWithInClause(userViewIds, partialIds => session.QueryOver<UserView>()
				.Where(uv => !uv.IsTemporary).AndRestrictionOn(uv => uv.Id).IsInG(partialIds)
				.List());
		}

		public static IList<UserViewFavorite> GetAllUserViewFavoritesInCustomer(int _customerId)
		{
			return GetAllUserViewFavoritesInProjects(ProjectDataManager.GetProjectIdsInCustomer(_customerId));
		}

		public static IList<UserViewFavorite> GetAllUserViewFavoritesInProjects(IList<int> _projectIds)
		{
			var session = NHibernateHelper.GetCurrentSession();
			// Favourites carry no temporary flag, so only the project restriction applies.
			return InClauseHelper.RetrieveWithInClause(_projectIds, partialIds => session.QueryOver<UserViewFavorite>()
				.AndRestrictionOn(uvf => uvf.ProjectId).IsInG(partialIds)
				.List());
		}

		public static IList<UserViewFavorite> GetUserViewFavoritesByIds(IList<int> userViewFavoritesIds)
		{
			var session = NHibernateHelper.GetCurrentSession();
			return InClauseHelper.RetrieveWithInClause(userViewFavoritesIds, partialIds => session.QueryOver<UserViewFavorite>()
				.AndRestrictionOn(uvf => uvf.Id).IsInG(partialIds)
				.List());
		}

		/// <summary>
		/// Gets all userViews in project for item types.
		/// </summary>
		/// <returns></returns>
		public static IList<UserView> GetAllUserViewsInProjectForItemTypes(Int32 _projectId, Int32 _userId, ObjectTypeMask _itemTypes)
		{
			// ApplicableItemTypes is matched against every mask combination that includes the
			// requested item types. This means a view stored for a wider set of types still
			// matches. Results are sorted by name.
			return NHibernateHelper.GetCurrentSession().QueryOver<UserView>()
				.Where(uv => uv.ProjectId == _projectId)
				.Where(uv => uv.IsTemporary == false)
				.Where(uv => uv.IsPublic == true || (uv.IsPublic == false && uv.OwnerId == _userId))
				.AndRestrictionOn(
					uv => uv.ApplicableItemTypes
					).IsInG(_itemTypes.GetAllPossibleCombinationWith<ObjectTypeMask>().ToList())
				.OrderBy(uv => uv.Name).Asc
				.List();
		}

		/// <summary>
		/// Gets the user view by id.
		/// </summary>
		/// <param name="_uerViewId">The _user view id.</param>
		/// <returns></returns>
		public static UserView GetUserViewById(Int32 _uerViewId)
		{
			// UniqueResult returns null when nothing matches and throws when more than one row
			// matches. Temporary views are not excluded here.
			return (UserView)NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(UserView))
				.Add(Restrictions.Eq("Id", _uerViewId))
				.UniqueResult();
		}

		/// <summary>
		/// Saves the user view by merging.
		/// </summary>
		/// <param name="_userView">The _user view.</param>
		/// <returns></returns>
		public static Int32 SaveUserViewByMerging(UserView _userView)
		{
			// Merge copies the state onto a persistent instance and leaves the argument detached.
			// The ID is therefore read from the returned instance.
			UserView userView = NHibernateHelper.GetCurrentSession().Merge<UserView>(_userView);
			return userView.Id;
		}

		/// <summary>
		/// Deletes the user view.
		/// </summary>
		/// <param name="userView">The user view.</param>
		public static void DeleteUserView(UserView userView)
		{
			NHibernateHelper.GetCurrentSession().Delete(userView);
		}

		/// <summary>
		/// Deletes the user view.
		/// </summary>
		/// <param name="_userViewId">The _user view id.</param>
		public static void DeleteUserView(Int32 _userViewId)
		{
			// Unlike the overload that takes an entity, a missing ID is reported as
			// ObjectNotFoundException instead of being ignored.
			UserView userView = GetUserViewById(_userViewId);
			if (userView != null)
			{
				DeleteUserView(userView);
			}
			else
				throw new ObjectNotFoundException(_userViewId, typeof(UserView));
		}

		/// <summary>
		/// Returns list of userViews for given type and user in given project
		/// </summary>
		/// <param name="_projectId">The project id.</param>
		/// <param name="_userId">The user id.</param>
		/// <param name="_type"></param>
		/// <returns></returns>
		public static IList<UserView> GetUserViewByType(Int32 _projectId, Int32 _userId, UserViewType _type)
		{
			return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(UserView))
				.Add(Restrictions.Eq("ProjectId", _projectId))
				.Add(Restrictions.Eq("IsTemporary", false))
				.Add(Restrictions.Eq("OwnerId", _userId))
				.Add(Restrictions.Eq("UserViewType", _type))
				.List<UserView>();
		}

		#endregion UserView

		#region UserView favorites

		/// <summary>
		/// Ensures the user view favorite.
		/// </summary>
		/// <param name="_projectId">The _project id.</param>
		/// <param name="_userId">The _user id.</param>
		/// <param name="_userViewId">The _user view id.</param>
		public static void EnsureUserViewFavorite(Int32 _projectId, Int32 _userId, Int32 _userViewId)
		{
			// Lookup before insert keeps at most one favourite per project, owner and view. Two
			// concurrent calls can still both find none and both insert.
			UserViewFavorite userViewFavorite = GetUserViewFavorite(_projectId, _userId, _userViewId);
			if (userViewFavorite != null)
			{
				return;
			}
			userViewFavorite = new UserViewFavorite();
			userViewFavorite.OwnerId = _userId;
			userViewFavorite.ProjectId = _projectId;
			userViewFavorite.UserViewId = _userViewId;
			// The ID is assigned only when the session saves the favourite.
			NHibernateHelper.GetCurrentSession().SaveOrUpdate(userViewFavorite);
		}

		/// <summary>
		/// Saves the user view favorite.
		/// </summary>
		/// <param name="_userViewFavorite">The _user view favorite.</param>
		/// <returns></returns>
		public static Int32 SaveUserViewFavorite(UserViewFavorite _userViewFavorite)
		{
			NHibernateHelper.GetCurrentSession().SaveOrUpdate(_userViewFavorite);
			// With a generated key, the ID is set by SaveOrUpdate, so it is read after the call.
			return _userViewFavorite.Id;
		}

		/// <summary>
		/// Ensures the not user view favorite.
		/// </summary>
		/// <param name="_projectId">The _project id.</param>
		/// <param name="_userId">The _user id.</param>
		/// <param name="_userViewId">The _user view id.</param>
		public static void EnsureNotUserViewFavorite(Int32 _projectId, Int32 _userId, Int32 _userViewId)
		{
			// Does nothing when the favourite does not exist, so repeated calls are harmless.
			UserViewFavorite userViewFavorite = GetUserViewFavorite(_projectId, _userId, _userViewId);
			if (userViewFavorite == null)
			{
				return;
			}
			NHibernateHelper.GetCurrentSession().Delete(userViewFavorite);
		}

		/// <summary>
		/// Gets the user view favorites.
		/// </summary>
		/// <param name="_projectId">The _project id.</param>
		/// <param name="_userId">The _user id.</param>
		/// <returns></returns>
		public static IList<UserViewFavorite> GetUserViewFavorites(Int32 _projectId, Int32 _userId)
		{
			return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(UserViewFavorite))
				.Add(Restrictions.Eq("ProjectId", _projectId))
				.Add(Restrictions.Eq("OwnerId", _userId))
				.List<UserViewFavorite>();
		}

		/// <summary>
		/// Gets the all user view favorites.
		/// </summary>
		/// <param name="_projectId">The _project id.</param>
		/// <returns></returns>
		public static IList<UserViewFavorite> GetAllUserViewFavoritesInProject(Int32 _projectId)
		{
			return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(UserViewFavorite))
				.Add(Restrictions.Eq("ProjectId", _projectId))
				.List<UserViewFavorite>();
		}

		/// <summary>
		/// Gets the user view favorite.
		/// </summary>
		/// <param name="_projectId">The _project id.</param>
		/// <param name="_userId">The _user id.</param>
		/// <param name="_userViewId">The _user view id.</param>
		/// <returns></returns>
		public static UserViewFavorite GetUserViewFavorite(Int32 _projectId, Int32 _userId, Int32 _userViewId)
		{
			// UniqueResult throws if duplicate favourites exist for the same project, owner and
			// view.
			return (UserViewFavorite)NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(UserViewFavorite))
				.Add(Restrictions.Eq("ProjectId", _projectId))
				.Add(Restrictions.Eq("OwnerId", _userId))
				.Add(Restrictions.Eq("UserViewId", _userViewId))
				.UniqueResult();
		}

		/// <summary>
		/// Gets the user view favorites by user view.
		/// </summary>
		/// <param name="_userViewId">The _user view id.</param>
		/// <returns></returns>
		public static IList<UserViewFavorite> GetUserViewFavoritesByUserView(Int32 _userViewId)
		{
			return (IList<UserViewFavorite>)NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(UserViewFavorite))
				.Add(Restrictions.Eq("UserViewId", _userViewId))
				.List<UserViewFavorite>();
		}

		/// <summary>
		/// Deletes the user view favorites by user view.
		/// </summary>
		/// <param name="_userViewId">The _user view id.</param>
		/// <param name="_idOfUserToSkip">The id of user to skip.</param>
		public static void DeleteUserViewFavoritesByUserView(Int32 _userViewId, Int32? _idOfUserToSkip)
		{
			ISession session = NHibernateHelper.GetCurrentSession();

			// Loads every user's favourites for the view. When a user ID to skip is given, that
			// user's favourite is kept.
			IList<UserViewFavorite> userViewFavorites = GetUserViewFavoritesByUserView(_userViewId);

			if (userViewFavorites != null)
			{
				foreach (var ufo in userViewFavorites)
				{
					// A null skip ID deletes all favourites of the view.
					if (_idOfUserToSkip != null && _idOfUserToSkip == ufo.OwnerId)
					{
						continue;
					}
					session.Delete(ufo);
				}
			}
		}

		#endregion UserView favorites
	}
}
