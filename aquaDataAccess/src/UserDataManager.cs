using System;
using System.Collections.Generic;
using System.Configuration;
using System.Text.RegularExpressions;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Bookmark;
using aqua.Dto.RightsManagement;
using aqua.Dto.Welcome;
using aqua.Exceptions;
using aqua.DataAccess.Util;
using aqua.Utils;
using aqua.Utils.Extensions;
using NHibernate;
using NHibernate.Criterion;
using log4net;
using System.Linq;

namespace aqua.DataAccess
{
    /// <summary>
    /// Mix of static members using the shared NHibernateHelper session and instance members using
    /// the injected helpers; the explicit interface members only forward to the statics. Every
    /// query runs in the caller's current session, and changes to loaded entities are not saved
    /// here, so they are written only when that session flushes.
    /// </summary>
    public class UserDataManager : IUserDataManager
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(UserDataManager));

        #region Static variables
        /// <summary>
        /// Whether a user lookup by name should be case sensitive or not.
        /// </summary>
        private static bool _CaseSensitiveUserLookup;
        /// <summary>
        /// Reads the lookup mode once per AppDomain, so a change to the setting needs a restart to
        /// take effect.
        /// </summary>
        static UserDataManager()
        {
            string appSetting = ConfigurationManager.AppSettings["CaseSensitiveUserLookup"];

            // A missing or unparsable value (for example "yes") falls back to case-insensitive
            // lookup; only "true" or "false" in any capitalization is accepted.
            if (appSetting == null || !Boolean.TryParse(appSetting, out _CaseSensitiveUserLookup))
            {
                _CaseSensitiveUserLookup = false;
            }
        }
        #endregion // Static variables


        private readonly IAttachmentDataManager _attachmentDataManager;
        private readonly INHibernateHelper _nHibernateHelper;

        public UserDataManager(IAttachmentDataManager attachmentDataManager, INHibernateHelper nHibernateHelper)
        {
            _attachmentDataManager = attachmentDataManager;
            _nHibernateHelper = nHibernateHelper;
        }

        /// <summary>
        /// With _complete false a plain Get is used; with _complete true the Picture association is
        /// fetched in the same query. Both return null when no row matches the id.
        /// </summary>
        /// <summary>The user with the plain user data (not complete).</summary>
        public static User GetUserInfo(int _userId)
        {
            return GetUserInfo(_userId, false);
        }

        public static User GetUserInfo(int _userId, bool _complete)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            User result;
            if (!_complete)
            {
                result = session.Get<User>(_userId);
                // Get can hand back a lazy proxy already held by the session; evicting and loading
                // again gives a real User instance instead.
                if (result is UserLazyLoadProxy)
                {
                    result = NHibernateHelper.EvictAndReGet<User>(session, result, result.Id);
                }
            }
            else
            {
                // UniqueResult throws if the fetch somehow yields more than one row for the id.
                result = session.
                    CreateCriteria(typeof(User)).Fetch(SelectMode.Fetch, "Picture").
                    Add(Restrictions.Eq("Id", _userId)).UniqueResult<User>();
            }
            return result;
        }


        User IUserDataManager.GetUserInfo(int _userId, bool _complete)
        {
            return UserDataManager.GetUserInfo(_userId, _complete);
        }

        public static UserPassword GetUserPassword(int _userId)
        {
            ISession session =
                NHibernateHelper.GetCurrentSession();
            return session.CreateCriteria(typeof(UserPassword)).
                Add(Expression.Eq("Id", _userId)).UniqueResult<UserPassword>();
        }

        UserPassword IUserDataManager.GetUserPassword(int userId)
        {
            return GetUserPassword(userId);
        }

        /// <summary>
        /// Throws a NullReferenceException when no password row exists for the id. The caller
        /// passes the stored value; it is saved as given.
        /// </summary>
        public static void SetUserPassword(int _userId, string _newCredentials)
        {
            ISession session =
                NHibernateHelper.GetCurrentSession();
            UserPassword usrPwd = session.Get<UserPassword>(_userId);
            usrPwd.Password = _newCredentials;
            // Marks the row so GetClearTextPasswords no longer returns it.
            usrPwd.ClearTextPassword = false;
            session.SaveOrUpdate(usrPwd);
        }

        /// <summary>
        /// Throws when the user id does not exist. The new picture reference is written when the
        /// session flushes.
        /// </summary>
        public void SetUserPhoto(int _userId, ScreenShot screenshot)
        {
            ISession session = _nHibernateHelper.GetCurrentSession();
            User u = session.Get<User>(_userId);
            u.Picture = _attachmentDataManager.UploadScreenShot(screenshot);
        }

        /// <summary>
        /// Tokens are only added here; expired ones are not removed, they just stop being returned
        /// by GetValidUserLoginTokens.
        /// </summary>
        public void AddNewUserLoginToken(int userId, string token, DateTime expiresAt)
        {
            ISession session = _nHibernateHelper.GetCurrentSession();

            AquaUserToken userToken = new()
            {
                UserId = userId,
                Token = token,
                ExpiresAt = expiresAt
            };
            session.Save(userToken);
        }

        /// <summary>
        /// Expiry is compared against UtcNow, so expiresAt must be given in UTC. Newest expiry
        /// comes first; returns an empty list when none are valid.
        /// </summary>
        public IList<AquaUserToken> GetValidUserLoginTokens(int userId)
        {
            return _nHibernateHelper.GetCurrentSession().Query<AquaUserToken>()
                .Where(u => u.UserId == userId)
                .Where(u => u.ExpiresAt > DateTime.UtcNow)
                .OrderByDescending(u => u.ExpiresAt)
                .ToList();
        }

        /// <summary>
        /// Only Position is copied from userInfo; other fields of UserInfo are ignored.
        /// </summary>
        public void SetUserInfo(int userId, UserInfo userInfo)
        {
            ISession session = _nHibernateHelper.GetCurrentSession();
            User u = session.Get<User>(userId);
            u.Position = userInfo.Position;
        }

        /// <summary>
        /// Returns rows still flagged as holding a clear-text value, that is, those not yet set
        /// through SetUserPassword.
        /// </summary>
        public IList<UserPassword> GetClearTextPasswords()
        {
            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(UserPassword)).
                Add(Expression.Eq("ClearTextPassword", true)).List<UserPassword>();
        }


        /// <summary>
        /// Get a user object having the user name.
        /// The search will be ignore case when the AppSetting "CaseSensitiveUserLookup" is false.
        /// </summary>
        /// <param name="_userName"></param>
        /// <returns>UserOnLogin object</returns>
        public static UserOnLogin LoginGetUserOnLogin(string _userName)
        {
            // Null _userName makes Eq compare against null, so no normal row matches and the
            // result is null.
            var expression = Expression.Eq("UserName", _userName);
            if (!_CaseSensitiveUserLookup)
            {
                expression = expression.IgnoreCase();
            }
            IList<UserOnLogin> result = NHibernateHelper.GetCurrentSession().
                CreateCriteria(typeof(UserOnLogin)).Add(expression).List<UserOnLogin>();

            // Case-insensitive matching can hit names differing only in case, for example "Admin"
            // and "admin"; refusing such logins avoids picking one of the accounts at random.
            if (result.Count > 1)
            {
                throw new PermissionException("There exist two or more accounts related to this username. Most likely different accounts have the same username in a different capitalization. Contact the support for assistence.", PermissionExceptionType.MULTIPLE_USERS_WITH_SAME_NAME);
            }

            return result.FirstOrDefault();
        }

        UserOnLogin IUserDataManager.LoginGetUserOnLogin(string userName)
        {
            return LoginGetUserOnLogin(userName);
        }

        /// <summary>
        /// Gets a user by user name.
        /// The search will be ignore case when the AppSetting "CaseSensitiveUserLookup" is false.
        /// </summary>
        /// <param name="_userName">user name</param>
        /// <returns>User object or null when user not found</returns>
        /// <exception cref="PermissionException">PermissionExceptionType.MULTIPLE_USERS_WITH_SAME_NAME when multiple users are present for this username</exception>
        public static User LoginGetUser(string _userName)
        {
            var expression = Expression.Eq("UserName", _userName);
            if (!_CaseSensitiveUserLookup)
            {
                expression = expression.IgnoreCase();
            }
            IList<User> result = NHibernateHelper.GetCurrentSession().
                CreateCriteria(typeof(User)).Add(expression).List<User>();

            // Same rule as LoginGetUserOnLogin: zero matches give null, more than one throws.
            if (result.Count > 1)
            {
                throw new PermissionException("There exist two or more accounts related to this username. Most likely different accounts have the same username in a different capitalization. Contact the support for assistence.", PermissionExceptionType.MULTIPLE_USERS_WITH_SAME_NAME);
            }

            return result.FirstOrDefault();
        }

        User IUserDataManager.LoginGetUser(string userName)
        {
            return LoginGetUser(userName);
        }

        /// <summary>
        /// Does a user with the given user name exist?
        /// The search will be ignore case when the AppSetting "CaseSensitiveUserLookup" is false.
        /// </summary>
        /// <param name="_userName">user name</param>
        /// <returns>whether a user exists</returns>
        public static bool ExistsUser(string _userName)
        {
            // Loads every matching row only to count them.
            var expression = Expression.Eq("UserName", _userName);
            if (!_CaseSensitiveUserLookup)
            {
                expression = expression.IgnoreCase();
            }

            return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(User)).
                Add(expression).List().Count > 0;
        }

        public static IList<User> GetAllUsers()
        {
            IList<User> retValue = NHibernateHelper.GetCurrentSession().
                CreateCriteria(typeof(User)).List<User>();
            // Initializes the returned list so it can be used after the session closes.
            NHibernateUtil.Initialize(retValue);

            // Sorts in memory, so the whole user table is held in memory at once.
            return SortUsersNaturalByFullName(retValue);
        }
        public static IList<User> GetProjectUsers(int _projectId, bool _includeDeleted)
        {
            return GetUsersByProjectIds(new List<int>() { _projectId }, _includeDeleted);
        }

        /// <summary>
        /// Gets the user by it's fullname in the form:
        /// Firstname Lastname (username)
        ///
        /// __NO_USER__ results in null
        /// N/A (usernameA, usernameB, usernameN) results in null
        /// N/A, N/A (ID123) results in User with ID123
        /// SYSTEM_IMPORTER results in null
        /// </summary>
        /// <param name="fullName">Full name to query</param>
        /// <returns>User or null</returns>
        public static User GetUserByFullname(string fullName)
        {
            // Examples of the formats: "Jane Doe (jdoe)" looks up jdoe; "N/A, N/A (ID42)" loads id
            // 42; text without a trailing "(...)" gives null.
            if (fullName == null)
            {
                return null;
            }

            ISession session = NHibernateHelper.GetCurrentSession();

            // This check must run before the general pattern, which would otherwise read "ID42" as
            // a username.
            Regex IdRegex = new Regex(@"^N/A, N/A \(ID([0-9]+)\)$");
            Match idmatch = IdRegex.Match(fullName);
            if (idmatch.Success)
            {
                // TryParse fails for digit strings too long for int, such as "ID99999999999", and
                // null is returned in that case.
                if (int.TryParse(idmatch.Groups[1].Value, out int idparsed))
                {
                    return session.Get<User>(idparsed);
                }

                return null;
            }

            // The greedy ".*" means the last " (" pair wins: "A (b) (c)" looks up "c". A list like
            // "N/A (a, b)" looks up "a, b" and normally finds nothing.
            Regex userRegex = new Regex(@"^.* \((.+)\)$");
            Match udrmatch = userRegex.Match(fullName);
            if (udrmatch.Success)
            {
                // Uses the case-sensitive lookup, so the name in parentheses must match its
                // capitalization exactly.
                int? id = GetIdForUserName(udrmatch.Groups[1].Value);
                if (id.HasValue)
                {
                    return session.Get<User>(id.Value);
                }

                return null;
            }

            return null;
        }

        /// <summary>
        /// Get the identifier of the specified user.
        /// </summary>
        /// <param name="_userName">Username to get the id for</param>
        /// <returns>The identifier or null.</returns>
        public static int? GetIdForUserNameBestFit(string _userName)
        {
            if (_userName == null)
            {
                return null;
            }

            ISession session = NHibernateHelper.GetCurrentSession();

            int? id = GetIdForUserName(_userName);
            // The case-insensitive retry happens only when the exact match fails and lookup is
            // configured as case-insensitive. When several users match, the first id is returned
            // with a warning instead of throwing.
            if (id == null && !_CaseSensitiveUserLookup)
            {
                //under sql server the GetUserId is case insensitive per default

                var users = session.QueryOver<User>()
                    .Where(Restrictions.Eq(Projections.Property<User>(u => u.UserName),
                                           _userName)
                                       .IgnoreCase())
                    .Select(u => u.Id)
                    .List<int>();

                if (users.Count > 1)
                {
                    _Log.WarnFormat("Found multiple users for the username {0}: {1}. Returning the first one.", _userName, string.Join(", ", users));
                }

                id = users.Cast<int?>().FirstOrDefault();
            }

            return id;
        }

        /// <summary>
        /// Gets the identifier that belongs to a given username.
        /// The search is *case-sensitive*.
        /// </summary>
        /// <param name="_userName">Username to get the id for</param>
        /// <returns>Identifier of the user</returns>
        public static int? GetIdForUserName(string _userName)
        {
            if (_userName == null)
            {
                return null;
            }

            ISession session = NHibernateHelper.GetCurrentSession();
            // Whether this comparison is really case-sensitive depends on the database collation.
            IList<int> ids = session.QueryOver<User>()
                .Where(u => u.UserName == _userName)
                .Select(u => u.Id)
                .List<int>();

            if (ids.Count > 1)
            {
                _Log.WarnFormat("Found multiple users for the username {0}: {1}. Returning the first one.", _userName, string.Join(", ", ids));
            }

            // Returns null when nothing matches; with duplicates, which id comes first is not
            // specified because there is no ORDER BY.
            return ids.Cast<int?>().FirstOrDefault();
        }

        /// <summary>
        /// Retrieves the (active) customer admins of a given customer.
        /// </summary>
        /// <param name="_customerId">Identifier of the customer.</param>
        /// <returns></returns>
        public static IList<int> GetActiveCustomerAdminsUserIdsForCustomer(int _customerId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            // The named query binds both CustomerId and RoleId; the parameter names must match the
            // query mapping.
            IQuery query = session.GetNamedQuery("GetActiveRoleUserIdsForCustomer");

            query.SetInt32("CustomerId", _customerId);
            query.SetInt32("RoleId", (int)MotherBodyRoleId.ADMIN);

            // The list is handed back as is; ValidateUserChange removes from it, so it must be a
            // modifiable list.
            IList<int> retValue = query.List<int>();

            return retValue;
        }

        /// <summary>
        /// Retrieves the Ids of all non-deleted users of a customer.
        /// </summary>
        /// <param name="_customerId">Id of the customer</param>
        /// <returns>All non-deleted users</returns>
        public static IList<int> GetActiveUserIdsFoCustomer(int _customerId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            IQuery query = session.GetNamedQuery("GetActiveUserIdsForCustomer");
            query.SetInt32("CustomerId", _customerId);
            IList<int> result = query.List<int>();
            return result;
        }

        /// <summary>
        /// Retrieves the ids of all users that are assigned to a project.
        /// </summary>
        /// <param name="_projectId">Id of the project</param>
        /// <returns></returns>
        public static IList<int> GetActiveUserIdsInProject(int _projectId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            IQuery query = session.GetNamedQuery("GetActiveUserIdsForProject");
            // The parameter names are case-sensitive and differ between the named queries
            // (projectId here, CustomerId above).
            query.SetInt32("projectId", _projectId);
            IList<int> retValue = query.List<int>();

            return retValue;
        }

        /// <summary>
        /// Retrieves users assigned to a customer by id
        /// </summary>
        /// <param name="_customerId"></param>
        /// <returns></returns>
        public static IList<User> GetUsersByCustomerId(int _customerId, bool _includeDeleted)
        {

            ISession session = NHibernateHelper.GetCurrentSession();
            IQuery query;

            if (_includeDeleted)
                query = session.GetNamedQuery("GetUsersIncludingDeletedForCustomerId");
            else
                query = session.GetNamedQuery("GetUsersForCustomerId");

            query.SetInt32("customerId", _customerId);

            return SortUsersNaturalByFullName(query.List<User>());
        }

        /// <summary>
        /// Retrieves users assigned to any of the projects. Ignores project ids that are null, identical or non-existent.
        /// </summary>
        /// <param name="_projectIds">The list of project ids</param>
        /// <returns>A list of users</returns>
        public static IList<User> GetUsersByProjectIds(List<int> _projectIds, bool _includeDeleted)
        {
            // Returns early so no IN query is run with an empty list.
            if (_projectIds == null || _projectIds.Count == 0)
            {
                return new List<User>();
            }

            ISession session = NHibernateHelper.GetCurrentSession();
            // InClauseHelper splits the ids into batches and merges the results. A user assigned
            // to several projects may come back more than once, because no duplicates are removed
            // here.
            return SortUsersNaturalByFullName(aqua.DataAccess.Util.InClauseHelper.RetrieveWithInClause(_projectIds, partialIds =>
            {
                IQuery query;
                if (_includeDeleted)
                {
                    query = session.GetNamedQuery("GetUsersIncludingDeletedForProjectIds");
                }
                else
                {
                    query = session.GetNamedQuery("GetUsersForProjectIds");
                }
                query.SetParameterList("projectIds", partialIds.ToArray());
                IList<User> retValue = query.List<User>();

                return retValue;
            }));
        }

        public IList<UserSession> GetActiveUserSessions()
        {
            ISession session = _nHibernateHelper.GetCurrentSession();

            // Oldest first, by FirstTouch.
            ICriteria query = session.CreateCriteria<UserSession>()
                .Add(Restrictions.Eq("State", UserSessionState.ACTIVE))
                .AddOrder(Order.Asc("FirstTouch"));

            return query.List<UserSession>();
        }

        /// <summary>
        /// Uses DateTime.Now (local time), unlike the UtcNow used for tokens; comparisons of
        /// LastTouch must use local time too.
        /// </summary>
        public static void UpdateUserSession(string _sessionId)
        {
            UserSession session = GetUserSession(_sessionId);
            if (session != null)
                session.LastTouch = DateTime.Now;
        }

        public static UserSession GetUserSession(string _sessionId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            ICriteria query = session.CreateCriteria<UserSession>().
                Add(Restrictions.Eq("SessionKey", _sessionId));

            // Throws if the same session key is stored twice.
            UserSession userSession = query.UniqueResult<UserSession>();

            return userSession;
        }

        public static void SetUserSessionInactive(string _sessionId)
        {
            SetUserSessionInactive(GetUserSession(_sessionId));
        }

        /// <summary>
        /// ZOMBIE is the inactive state. A null session is ignored, so an unknown session id does
        /// nothing.
        /// </summary>
        public static void SetUserSessionInactive(UserSession _userSession)
        {
            if (_userSession != null)
                _userSession.State = UserSessionState.ZOMBIE;
        }

        public void SetAllUserSessionsInactive()
        {
            foreach (UserSession session in GetActiveUserSessions())
            {
                session.State = UserSessionState.ZOMBIE;
            }
        }
        #region Private Methods
        /// <summary>
        /// Sorts a list of users by their full name.
        /// </summary>
        /// <param name="_users">The users to sort</param>
        /// <returns></returns>
        private static IList<User> SortUsersNaturalByFullName(IList<User> _users)
        {
            // The stable natural comparer sorts "User 2" before "User 10" and keeps the original
            // order for equal names.
            var comparer = new NaturalSortComparerStable<string>();
            return _users.OrderBy(u => u.FullName, comparer).ToList();
        }
        #endregion

        #region Welcome Page

        public static WelcomePageConfig GetWelcomePageConfig(int _userId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            ICriteria query = session.CreateCriteria<WelcomePageConfig>().
                Add(Restrictions.Eq("UserId", _userId));

            // Throws when more than one config row exists for the user; returns null when there is
            // none.
            WelcomePageConfig welcomePageconfig = query.UniqueResult<WelcomePageConfig>();

            return welcomePageconfig;
        }

        #endregion //Welcome Page

        #region Bookmarks of Documents, Projects, Artifacts (Helper function)

        /// <summary>
        /// Gets the bookmarks of an user
        /// </summary>
        /// <param name="_userId">UserID</param>
        /// <param name="_projectIds">Optional: viewOnly those bookmarks for the given projects</param>
        /// <returns>a list of user bookmarks</returns>
        public static IList<UserItemBookmark> GetUserItemBookmarks(int _userId, IList<int> _projectIds)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // A null _projectIds must still reach the lambda as null partialIds so that all
            // bookmarks are returned; the null check below depends on that.
            return aqua.DataAccess.Util.InClauseHelper.RetrieveWithInClause(_projectIds, partialIds =>
            {
                ICriteria query = session.CreateCriteria<UserItemBookmark>().
                Add(Restrictions.Eq("UserId", _userId));

                if (partialIds != null)
                {
                    query.Add(Restrictions.In("ProjectId", partialIds.ToArray()));
                }

                return query.List<UserItemBookmark>();
            });
        }

        public static IList<UserItemBookmark> GetUserItemBookmarksByObjectId(int _baseObjectId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            return session.CreateCriteria<UserItemBookmark>().Add(Restrictions.Eq("ObjectId", _baseObjectId)).List<UserItemBookmark>();
        }

        /// <summary>
        /// Adds User Item Bookmarks.
        /// Only those that don't exist for a give user.
        /// </summary>
        /// <param name="_userId">User Id</param>
        /// <param name="_bookmarksToAdd">UserItemBookmark(s) to add</param>
        public static void AddUserItemBookmarks(int _userId, IList<UserItemBookmark> _bookmarksToAdd)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            //to check whether the item to add does already exist
            IList<UserItemBookmark> existingBookmarks = UserDataManager.GetUserItemBookmarks(_userId, null);

            foreach (UserItemBookmark bookmark in _bookmarksToAdd)
            {
                // Overwrites any UserId set by the caller, so a bookmark is never stored for
                // another user.
                bookmark.UserId = _userId;
                if (!existingBookmarks.Any(b => b.IsSameItem(bookmark)))
                    session.Save(bookmark);
            }
        }

        /// <summary>
        /// Deletes User Item Bookmarks.
        /// </summary>
        /// <param name="_userId">User Id</param>
        /// <param name="_bookmarksToRemove">UserItemBookmark(s) to remove</param>
        public static void DeleteUserItemBookmarks(int _userId, IList<UserItemBookmark> _bookmarksToRemove)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            foreach (UserItemBookmark delIBookmark in _bookmarksToRemove)
            {
                // Reloads by id and checks the owner, so ids that belong to another user or do not
                // exist are skipped without an error.
                UserItemBookmark bookmark = session.Get<UserItemBookmark>(delIBookmark.Id);
                if (bookmark != null && _userId == bookmark.UserId)
                    session.Delete(bookmark);
            }
        }

        #endregion // Bookmarks of Documents, Projects, Artifacts (Helper function)

        #region User Assigned Profiles

        public static IList<UserAssignedProfile> GetUserAssignedProfiles(int _userId, bool _activeOnly)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            ICriteria query = session.CreateCriteria<UserAssignedProfile>().
                Add(Restrictions.Eq("User.Id", _userId));

            if (_activeOnly)
                query.Add(Restrictions.Eq("Status", UserStatus.ACTIVE));

            return query.List<UserAssignedProfile>();
        }

        /// <summary>
        /// Retrieves user assigned profiles for all users
        /// </summary>
        /// <param name="_userIds"></param>
        /// <returns></returns>
        public static IList<UserAssignedProfile> GetUserAssignedProfiles(IList<int> _userIds, bool _activeOnly)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            return aqua.DataAccess.Util.InClauseHelper.RetrieveWithInClause(_userIds, partialIds =>
            {
                // An empty _userIds list goes straight to InClauseHelper; what it returns for that
                // case decides the result.
                var criteria = session.QueryOver<UserAssignedProfile>()
                    .AndRestrictionOn(uap => uap.User.Id)
                    .IsInG(partialIds);

                if (_activeOnly)
                    criteria = criteria.Where(uap => uap.Status == UserStatus.ACTIVE);

                return criteria.List();
            });
        }

        public static IList<UserAssignedProfile> GetAllUsersAssignedProfiles()
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            ICriteria query = session.CreateCriteria<UserAssignedProfile>();
            return query.List<UserAssignedProfile>();
        }

        #endregion User Assigned Profiles

        #region Licenses

        /// <summary>
        /// Checks if changing a user by using this post data object will cause a user count less than 1 with roletype ADMIN.
        /// </summary>
        /// <param name="_user"></param>
        /// <param name="_customerId"></param>
        public static void ValidateUserChange(User _user, int _customerId)
        {
            // Only throws when, apart from _user, no active admin remains and _user is deleted or
            // not active. The caller must call this before persisting the change.
            ISession session = NHibernateHelper.GetCurrentSession();

            // SingleOrDefault throws if the user has the admin role in more than one customer
            // assignment.
            CustomerUserAssignment cua = session.QueryOver<CustomerUserAssignment>()
                .Where(cua => cua.User.Id == _user.Id && cua.Role.Id == (int)MotherBodyRoleId.ADMIN)
                .SingleOrDefault();

            if (cua != null)
            {
                IList<int> userIds = GetActiveCustomerAdminsUserIdsForCustomer(_customerId);

                // Removes _user first, so the check asks whether any other admin would remain.
                if (userIds.Contains(_user.Id))
                    userIds.Remove(_user.Id);

                if (userIds.IsNullOrEmpty())
                {
                    if (_user.Deleted || _user.UserStatus != UserStatus.ACTIVE)
                    {
                        throw new SystemLockOutException("Save not possible - last active server administrator can not be deactivated, deleted or withdraw the administrator permission.");
                    }
                }

                // evict the user of the customerUserAssignment object, so that this method has not influence on further processing
                session.Evict(cua.User);
            }
        }

        public static IList<User> GetUsersByIds(IList<int> _userIds)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // No sorting here, unlike the other user lists; the order follows the database and the
            // batching.
            return InClauseHelper.RetrieveWithInClause(_userIds, partialIds =>
            {
                return session.QueryOver<User>()
                    .AndRestrictionOn(u => u.Id)
                    .IsInG(partialIds)
                    .List();
            });
        }
        #endregion Licenses

        ICollection<User> IUserDataManager.GetUsersByCustomerId(int customerId, bool includeDeleted)
        {
            return UserDataManager.GetUsersByCustomerId(customerId, includeDeleted);
        }
    }
}
