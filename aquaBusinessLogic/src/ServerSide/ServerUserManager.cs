/*
 * Manages user accounts on the server side. It saves users with permission checks and
 * customer-role assignments, generates and stores passwords and login tokens, and queues password
 * notifications. It also replaces license-profile assignments, enforces licensed user counts, and
 * expires user sessions. Instance methods work through the injected data manager and session scope
 * provider. Most static helpers go through static data managers and the current NHibernate
 * session, so the caller must already have a session open. SaveUser delegates the actual save to
 * SaveUserSimple, which may generate a password and queue a templated notification, and
 * GetLicenseMaxUsage replays recorded sessions to find peak concurrent license use.
 */
using log4net;
using NHibernate;
using NHibernate.Criterion;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using aqua.BusinessLogic.ServerSide.Objects.Configuration;
using aqua.BusinessLogic.ServerSide.Objects.Licensing;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Bookmark;
using aqua.Dto.Interfaces;
using aqua.Dto.Log;
using aqua.Dto.Notification;
using aqua.Dto.RightsManagement;
using aqua.Dto.Utils;
using aqua.Exceptions;
using aqua.Utils;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Implements IServerUserManager; EnsureMaxUserCount is implemented explicitly and forwards to
    /// a static overload, so static callers and interface callers share one code path.
    /// </summary>
    public class ServerUserManager : IServerUserManager
    {
        /// <summary>
        /// Static logger shared by both the static helpers and the instance methods.
        /// </summary>
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerUserManager));
        private readonly IUserDataManager _userDataManager;
        private readonly IServerOperationLogManager _serverOperationLogManager;
        private readonly IAttachmentDataManager _attachmentDataManager;
        /// <summary>
        /// Supplies the read/write session scopes that RemoveOutdatedSessions and
        /// RemoveUserSessions open and commit themselves.
        /// </summary>
        private readonly ISessionScopeProvider _sessionScopeProvider;

        /// <summary>
        /// Only stores the dependencies; it does no null checks.
        /// </summary>
        public ServerUserManager(
            IUserDataManager userDataManager,
            IServerOperationLogManager serverOperationLogManager,
            IAttachmentDataManager attachmentDataManager,
            ISessionScopeProvider sessionScopeProvider)
        {
            _userDataManager = userDataManager;
            _serverOperationLogManager = serverOperationLogManager;
            _attachmentDataManager = attachmentDataManager;
            _sessionScopeProvider = sessionScopeProvider;
        }

        public string AddNewLoginToken(int userId, IUserRightsInCustomer userRightsInCustomer)
        {
            // The caller receives the plain token; only the processed form built below is stored.
            var loginToken = SecurityHelper.GenerateToken();
            // The token expires two hours after creation, measured in UTC.
            var expiryDate = DateTime.UtcNow.AddHours(2);
            // The user is looked up before the log entry is written, so an unknown ID throws
            // without leaving an operation log.
            var user = _userDataManager.GetUserInfo(userId, false);
            if (user == null)
            {
                throw new aqua.Exceptions.ObjectNotFoundException($"The user with ID {userId} does not exist");
            }

            var customerId = userRightsInCustomer.CustomerId;

            // The log entry is filed under the customer from the rights object, not under a
            // customer looked up for the user.
            _serverOperationLogManager.SaveOperationLog(
                OperationLog.PrepareLogAdminAddNewToken(
                    ServerOperationLogManager.LogUserResolver,
                    customerId,
                    user.Id));

            // The token goes through the same EncryptionContainer and
            // GetPasswordForSavingInDatabase path, keyed by user id, that passwords use, so the
            // stored value differs from the returned string.
            var container = new Dto.Security.EncryptionContainer(loginToken);
            _userDataManager.AddNewUserLoginToken(
                user.Id,
                SecurityManager.GetPasswordForSavingInDatabase(user.Id, container.EncryptedValue()),
                expiryDate);

            return loginToken;
        }

        /// <summary>
        /// Id 0 marks a new user. _customerAdmin true or false selects the admin or user role; null
        /// leaves an existing user's role alone and gives a new user the default user role.
        /// </summary>
        public User SaveUser(User _u, IUserRightsInCustomer _operationRights, bool? _customerAdmin, bool _sendNotification = true)
        {
            var newUser = _u.Id == 0;
            // Deleting, deactivating or any role decision on an existing user needs the stricter
            // ValidateUserChange; plain field edits skip it.
            if (!newUser && (_u.Deleted || _u.UserStatus != UserStatus.Active || _customerAdmin != null))
            {
                // delete, deactivate, or promote to admin: Need to check permissions more thoroughly than simple update operations
                UserDataManager.ValidateUserChange(_u, _operationRights.CustomerId);
            }

            // The user is saved first, so for a new user the customer assignment created next
            // references the saved object.
            SaveUserSimple(_u, _operationRights.CustomerId, _sendNotification);

            if (newUser)
            {
                CreateUserCustomerAssignment(_u, _operationRights.CustomerId, _customerAdmin);
                // Only an explicit admin grant is logged for a new user; false or null writes no
                // role log.
                if (_customerAdmin == true)
                {
                    ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminUsersUserAdminRoleAssignment(
                        ServerOperationLogManager.LogUserResolver,
                        _operationRights.CustomerId,
                        _u.Id
                        ));
                }
            } else
            {
                // An existing user with no customer gets NoRightAtAll. This check and the edit
                // check below run after SaveUserSimple has already been called.
                var userCustomerId = RightsManagementDataManager.GetCustomerIdForUserId(_u.Id);
                if (userCustomerId == null)
                {
                    throw new PermissionException(PermissionExceptionType.NoRightAtAll);
                }
                // Any result other than Granted is rethrown as a PermissionException carrying that
                // result.
                var checkResult = _operationRights.AllowEditUser(_u.Id, userCustomerId.Value);
                if (checkResult != PermissionCheckResult.Granted) {
                    throw new PermissionException(checkResult);
                }
                if (_customerAdmin != null)
                {
                    Role newRole = _customerAdmin.Value ? RightsManagementDataManager.GetDefaultCustomerAdminRole() : RightsManagementDataManager.GetDefaultCustomerUserRole();
                    CustomerUserAssignment assignment = RightsManagementDataManager.GetCustomerUserAssignmentForUserId(_u.Id);
                    // A log entry is written only when the role really changes. For example,
                    // passing true for a user who already holds the admin role writes nothing.
                    if (assignment.Role != newRole)
                    {
                        if (_customerAdmin.Value)
                        {
                            ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminUsersUserAdminRoleAssignment(
                                ServerOperationLogManager.LogUserResolver,
                                _operationRights.CustomerId,
                                _u.Id
                                ));
                        }
                        else
                        {
                            ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminUsersUserAdminRoleDismiss(
                                ServerOperationLogManager.LogUserResolver,
                                _operationRights.CustomerId,
                                _u.Id
                                ));
                        }
                    }
                    // The role is assigned even when it is unchanged, which has no effect in that
                    // case.
                    assignment.Role = newRole;
                }
            }
            return _u;
        }

        /// <summary>
        /// Creates a new user in the database without adding a customer assignment
        /// (then this method is the same as administrators would do, so we use the same permission checks here for security).
        ///
        /// This should NOT be used by user sync impl, as it does not create statistics entries, logs and does
        /// no permission checks complying to the user/role/right model
        /// </summary>
        public void SaveUserSimple(User _u, int _customerId, bool _sendNotification)
        {
            // A zero Id is taken as a new user here as well.
            var newUser = _u.Id == 0;
            // Any other user whose name best fits this one blocks the save. For a new user (Id 0)
            // every match throws, while an existing user may only match its own Id.
            var bestMatchUserId = UserDataManager.GetIdForUserNameBestFit(_u.UserName);
            if (bestMatchUserId != null && bestMatchUserId.Value != _u.Id)
            {
                throw new UsernameNotUniqueException(_u);
            }

            // An unsaved screenshot is uploaded first and replaced by the returned object, so the
            // user is saved pointing at the stored attachment.
            if (_u.Picture is ScreenShot && _u.Picture.Id == 0)
            {
                _u.Picture = _attachmentDataManager.UploadScreenShot((ScreenShot)_u.Picture);
            }

            // Saved before the password handling below, which uses _u.Id for storage,
            // notifications and the log.
            NHibernateHelper.GetCurrentSession().SaveOrUpdate(_u);

            if (_u.IsIndicatingGeneratePassword())
            {
                // Eight random characters. The plaintext exists only in this local variable for
                // the notification text; the user keeps the encrypted container.
                var generatedPassword = RandomPassword.Generate(8);
                var container = new Dto.Security.EncryptionContainer(generatedPassword);
                _u.PasswordContainer = container.EncryptedValue();

                // Only a new user with notifications enabled gets the new-user template. Every
                // other case, including a new user with notifications off, takes the else branch,
                // which logs a password reset and sends the changed-password notification only
                // when _sendNotification is true.
                if (newUser & _sendNotification)
                {
                    SendNotificationGeneratedPasswordNewUser(_u, _customerId, generatedPassword);
                }
                else
                {
                    if (_sendNotification)
                    {
                        SendNotificationGeneratedPasswordExistingUser(_u, _customerId, generatedPassword);
                    }
                    ServerOperationLogManager.SaveOperationLog(
                        OperationLog.PrepareLogAdminUsersUserResetPassword(
                            ServerOperationLogManager.LogUserResolver,
                            _customerId,
                            _u.Id));
                }
            }

            // This runs whenever a container is present, whether it was just generated or supplied
            // by the caller; a null container leaves the stored password untouched.
            if (_u.PasswordContainer != null)
            {
                // password is supposed to be updated anyway
                UserDataManager.SetUserPassword(
                    _u.Id,
                    SecurityManager.GetPasswordForSavingInDatabase(_u.Id, _u.PasswordContainer));
            }
        }

        /// <summary>
        /// The complexity check comes first, so a weak password throws before the user object or
        /// the database is touched. The change is logged under the given customer.
        /// </summary>
        public static void SetUserPassword(User _user, string _newPassword, int _customerId)
        {
            if (!UserHelper.AcceptableUserPasswordComplexity(_newPassword))
            {
                throw new WeakUserPasswordException("The user password is not strong enough");
            }

            var container = new Dto.Security.EncryptionContainer(_newPassword);
            _user.PasswordContainer = container.EncryptedValue();

            // password is supposed to be updated anyway
            UserDataManager.SetUserPassword(_user.Id, SecurityManager.GetPasswordForSavingInDatabase(_user.Id, _user.PasswordContainer));

            ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminUsersUserSetPassword(
                ServerOperationLogManager.LogUserResolver,
                _customerId,
                _user.Id));
        }

        // ASSUMES AQUA PERMISSIONS HAVE ALREADY BEEN  CHECKED
        private static void CreateUserCustomerAssignment(User _u, int _customerId, bool? _customerAdmin)
        {
            // Null and false both give the default customer user role; only true gives the admin
            // role.
            var ca = new CustomerUserAssignment();
            ca.User = _u;

            if (_customerAdmin != null && _customerAdmin.Value)
            {
                ca.Role = RightsManagementDataManager.GetDefaultCustomerAdminRole();
            }
            else
            {
                ca.Role = RightsManagementDataManager.GetDefaultCustomerUserRole();
            }

            ca.CustomerId = _customerId;

            NHibernateHelper.GetCurrentSession().SaveOrUpdate(ca);


        }


        /// <summary>
        /// Replaces a user's license-profile assignments with the given list. Logging and forced
        /// logout happen only when the set actually differs.
        /// </summary>
        internal static void SaveUserProfileAssignments(int customerId, User _u, IList<UserAssignedProfile> _assignedProfiles)
        {
            var session = NHibernateHelper.GetCurrentSession();

            var existingProfiles = UserDataManager.GetUserAssignedProfiles(_u.Id, false);
            var hasLicenseProfileAssignmentsChanged = false;
            // Equal counts trigger a pairwise comparison after sorting both lists by ProfileCode,
            // while any count difference counts as a change at once. For example, existing [B, A]
            // and new [A, B] with equal profiles sort to the same order and count as unchanged.
            if (existingProfiles.Count == _assignedProfiles.Count)
            {
                var old = existingProfiles.OrderBy(uap => uap.ProfileCode).ToList();
                var @new = _assignedProfiles.OrderBy(uap => uap.ProfileCode).ToList();
                for (var i = 0; i < old.Count; i++)
                {
                    if (!old[i].EqualsToProfile(@new[i]))
                    {
                        hasLicenseProfileAssignmentsChanged = true;
                        break;
                    }
                }
            }
            else
            {
                hasLicenseProfileAssignmentsChanged = true;
            }

            if (hasLicenseProfileAssignmentsChanged)
            {
                // The user of the current session is not marked, so the caller is not forced out
                // of its own session.
                if (_u.Id != SecurityManager.GetSession().UserId)
                {
                    _Log.InfoFormat("Assigned license profiles of user {0} have been changed thus marking any active session of this user as 'requires logout'", _u.Id);
                    ServerAquaLicenseAssignmentCache.Instance.MarkRequiresLogout(customerId, _u.Id);
                }
                // The log receives both the old and the new lists, read before the rows below are
                // deleted.
                ServerOperationLogManager.SaveOperationLog(
                    OperationLog.PrepareLogAdminUsersUserLicenseAssignmentUpdate(
                        ServerOperationLogManager.LogUserResolver,
                        customerId,
                        _u.Id,
                        existingProfiles,
                        _assignedProfiles));
            }

            // remove all assignments that exists already
            foreach (var profile in existingProfiles)
            {
                // Deletion and re-creation run even when nothing changed, so every call rewrites
                // the assignment rows.
                session.Delete(profile);
            }

            // create new license assignments
            foreach (var profile in _assignedProfiles)
            {
                // Resetting Id and Version makes Save insert each incoming object as a new row,
                // whatever identity the caller supplied.
                profile.Id = 0;
                profile.Version = 0;
                profile.User = _u;
                // only adjust, if active
                if (profile.Status == UserStatus.Active)
                {
                    // Active profiles take the user's status (an Inactive user yields Inactive
                    // assignments); profiles with any other status keep it.
                    profile.Status = _u.UserStatus;
                }

                session.Save(profile);
            }
        }

        /// <summary>
        /// The user's status is copied onto existing assignments only when it is Active or
        /// Inactive; any other status leaves them as they are. Nothing is saved explicitly here.
        /// </summary>
        internal static void UpdateStatusOfExistingProfileAssignments(User _user)
        {
            if (_user.UserStatus == UserStatus.Active || _user.UserStatus == UserStatus.Inactive)
            {
                var existingProfiles =
                    UserDataManager.GetUserAssignedProfiles(_user.Id, false);

                foreach (var assignedProfile in existingProfiles)
                {
                    assignedProfile.Status = _user.UserStatus;
                }
            }
        }

        /// <summary>
        /// Deletes every assigned profile of the user through the current session.
        /// </summary>
        internal static void DeleteProfileAssignments(User _user)
        {
            var existingProfiles = UserDataManager.GetUserAssignedProfiles(_user.Id, false);
            foreach (var assignedProfile in existingProfiles) {
                NHibernateHelper.GetCurrentSession().Delete(assignedProfile);
            }
        }

        /// <summary>
        /// Explicit interface member; forwards with no requesting user, so it never reactivates
        /// anyone.
        /// </summary>
        void IServerUserManager.EnsureMaxUserCount(int _customerId, CustomerLicensesInfo _customerLicensesInfo) {
            EnsureMaxUserCount(_customerId, _customerLicensesInfo);
        }

        /// <summary>
        /// Overload without a requesting user, so only deactivation can happen.
        /// </summary>
        internal static void EnsureMaxUserCount(int _customerId, CustomerLicensesInfo _customerLicensesInfo)
        {
            EnsureMaxUserCount(_customerId, _customerLicensesInfo, null);
        }

        /// <summary>
        /// Ensures that the maximum number of licenses granted for every possible profile is enforced. I.e. after execution of
        /// this method for each profile maximally the 'NamedUsers', respectively 'FloatingUsers' number of license assignments
        /// are active (via a flag).
        /// This method should be called by all operations that might reactivate a user/license assignment.
        /// If _requestingUserId is given then if that user is deactivated due to exceeding the number of max users/namedusers, he will be reactivated.
        /// If the user is active already no changes will will be made.
        /// </summary>
        internal static void EnsureMaxUserCount(int _customerId, CustomerLicensesInfo customerLicensesInfo, int? _requestingUserId)
        {
            // The static lock serializes concurrent calls in this process, so two callers cannot
            // both decide deactivations from the same counts.
            lock (EnsureMaxUsersCountLock)
            {
                var session = NHibernateHelper.GetCurrentSession();
                // Filled lazily at most once per call, and only when some profile has too many
                // named assignments.
                IList<int> activeCustomerAdminsUserIdsForCustomer = null;
                var allUsersInCustomer =
                    UserDataManager.GetUsersByCustomerId(_customerId, false)
                                   .ToDictionary(u => u.Id, u => u);
                // All assignments of all users are loaded once and filtered to this customer's
                // users. Because Where is lazy, each later Count or foreach re-filters the same
                // objects and sees statuses changed earlier in the loop.
                var allLicenseAssignments =
                    UserDataManager.GetAllUsersAssignedProfiles().Where(
                            uap => allUsersInCustomer.ContainsKey(uap.User.Id));

                // Only profile codes present in the license info are examined; assignments for
                // other codes are never touched.
                foreach (var profileCode in customerLicensesInfo.AquaLicenseProfileInstances.Keys)
                {
                    var namedAssignments =
                        allLicenseAssignments.Where(
                            ap =>
                            ap.Status == UserStatus.Active &&
                            ap.ProfileCode == profileCode &&
                            !ap.UseFloating);

                    var floatingAssignments =
                        allLicenseAssignments.Where(
                            ap =>
                            ap.Status == UserStatus.Active &&
                            ap.ProfileCode == profileCode &&
                            ap.UseFloating);

                    // These counts are taken before any deactivation and are reused by the
                    // reactivation check below.
                    var namedAssignmentsCount = namedAssignments.Count();
                    var floatingAssignmentsCount = floatingAssignments.Count();

                    var namedUsersInstancesCount = customerLicensesInfo.AquaLicenseProfileInstances[profileCode].NamedUsers;
                    var floatingUserInstancesCount = customerLicensesInfo.AquaLicenseProfileInstances[profileCode].FloatingUsers;

                    if (namedAssignmentsCount > namedUsersInstancesCount)
                    {
                        // to many users deactivate, prefer other users types than customer admin
                        var namedAssignedUserIds = namedAssignments.Select(ap => ap.User.Id).ToList();
                        if (activeCustomerAdminsUserIdsForCustomer == null)
                        {
                            activeCustomerAdminsUserIdsForCustomer = UserDataManager.GetActiveCustomerAdminsUserIdsForCustomer(_customerId);
                        }
                        // Active customer admins sort first (key 0) and others after (key 1), each
                        // group by ascending Id, so the ones cut are the highest-Id non-admins.
                        // Example: named ids 4, 9, 2, 7 with admin 9 and 3 licensed give 9, 2, 4,
                        // 7, and Skip(3) deactivates 7.
                        namedAssignedUserIds = namedAssignedUserIds.OrderBy(id => !activeCustomerAdminsUserIdsForCustomer.Contains(id) ? 1 : 0).ThenBy(id => id).ToList();

                        _Log.WarnFormat("Deactivating {0} named license assignments ({1}) for customer {2} because only {3} named instances are licensed", namedAssignmentsCount - namedUsersInstancesCount, profileCode, _customerId, namedUsersInstancesCount);
                        var usersToDeactivate = new HashSet<int>(namedAssignedUserIds.Skip(namedUsersInstancesCount));
                        foreach (var assignment in namedAssignments)
                        {
                            if (usersToDeactivate.Contains(assignment.User.Id))
                            {
                                assignment.Status = UserStatus.Deactivated;
                            }
                        }
                    }

                    // if no floating license, no floating users
                    if (floatingUserInstancesCount == 0 && floatingAssignmentsCount > 0)
                    {
                        // With no floating licenses, every active floating assignment for the
                        // profile is deactivated, and the warning is logged once per assignment.
                        foreach (var floatingAssignment in floatingAssignments)
                        {
                            _Log.WarnFormat("Deactivating floating license assignments ({0}) for customer {1} because no floating users are licensed", profileCode, _customerId);
                            floatingAssignment.Status = UserStatus.Deactivated;
                        }
                    }

                    // For the requesting user, only the first deactivated assignment of this
                    // profile is considered.
                    if (_requestingUserId != null)
                    {
                        // reactivate user that wants to do a login to do work he needs to do
                        // (ie they can create projects, execute projects etc. and assign license later)
                        var reactivateAssignment =
                            allLicenseAssignments.FirstOrDefault(
                                ap =>
                                ap.User.Id == _requestingUserId.Value &&
                                ap.ProfileCode == profileCode &&
                                ap.Status == UserStatus.Deactivated);
                        if (reactivateAssignment != null)
                        {
                            // A named assignment returns only if the pre-deactivation count was
                            // below the licensed count; for example, 2 active of 3 allows it,
                            // while an overflow handled in this same pass never does. A floating
                            // assignment needs any floating license.
                            if ((!reactivateAssignment.UseFloating && namedAssignmentsCount < namedUsersInstancesCount) ||
                                 (reactivateAssignment.UseFloating && floatingUserInstancesCount > 0)
                                )
                            {
                                _Log.WarnFormat("Reactivating license assignment ({0}) for user {1} in customer {2} after license expiry", profileCode, _requestingUserId.Value, _customerId);
                                reactivateAssignment.Status = UserStatus.Active;
                            }
                        }
                    }
                }

                // One flush after all profiles pushes every status change made above.
                session.Flush();
            }
        }

        /// <summary>
        /// Returns null for an unknown login; _complete is passed through to GetUserInfo.
        /// </summary>
        public static User GetUser(string _userLogin, bool _complete)
        {
            var id = UserDataManager.GetIdForUserName(_userLogin);
            if (id == null)
            {
                return null;
            }
            else
            {
                return UserDataManager.GetUserInfo(id.Value, _complete);
            }
        }

        /// <summary>
        /// remove user sessions after define amount of minutes
        /// </summary>
        public void RemoveOutdatedSessions()
        {
            // A session expires 20 minutes after its LastTouch, compared against local time. Each
            // expired session is marked inactive, dropped from SecurityManager and unregistered
            // from the license cache, and a single Commit follows the loop.
            using (var sessionScope = _sessionScopeProvider.CreateReadWriteSessionScope())
            {
                var userSessions = _userDataManager.GetActiveUserSessions();
                foreach (var userSession in userSessions)
                {
                    if (userSession.LastTouch.AddMinutes(20) < DateTime.Now)
                    {
                        UserDataManager.SetUserSessionInactive(userSession);
                        SecurityManager.RemoveSession(userSession.SessionKey);
                        ServerAquaLicenseAssignmentCache.Instance.UnRegisterAssignment(userSession.SessionKey);
                        _Log.InfoFormat("User session {0} for user {1} has expired, removing user session now", userSession.SessionKey, userSession.UserId);
                    }
                }

                sessionScope.Commit();
            }
        }

        /// <summary>
        /// Builds new notification of type Login for new user. The notification is
        /// saved but not sent. An HS User Notification Sender will send the
        /// notification out at some point in the future.
        /// </summary>
        private static void SendNotificationGeneratedPasswordNewUser(User _user, int _customerId, string _generatedPassword)
        {
            // The notification culture picks the language variant of the new-user password
            // template configured for the customer.
            var notificationCulture = GetGeneratedPasswordNotificationCulture();
            var template = (ServerEmailTemplate)ServerConfigManager.GetProjectConfigElement(_customerId,
                    ConfigElementType.NotificationsTemplatesNewUserPassword, notificationCulture);

            SaveNotificationGeneratedPassword(template.Subject, template.Body, _user, _generatedPassword, NotificationType.Login);
        }

        /// <summary>
        /// Builds new notification of type Login for existing user. The notification is
        /// saved but not sent. An HS User Notification Sender will send the
        /// notification out at some point in the future.
        /// </summary>
        private static void SendNotificationGeneratedPasswordExistingUser(User _user, int _customerId, string _generatedPassword)
        {
            // Same as the new-user case but uses the changed-password template and the
            // PasswordReset type.
            var notificationCulture = GetGeneratedPasswordNotificationCulture();
            var template = (ServerEmailTemplate)ServerConfigManager.GetProjectConfigElement(_customerId,
                    ConfigElementType.NotificationsTemplatesChangedPassword, notificationCulture);

            SaveNotificationGeneratedPassword(template.Subject, template.Body, _user, _generatedPassword, NotificationType.PasswordReset);
        }

        /// <summary>
        /// Fills the placeholders {LoginLink}, {User.Username}, {User.FirstName}, {User.Surname},
        /// {Password} and {ServerUrl}; all other text stays as written.
        /// </summary>
        private static string ReplaceSpecialVariablesNotificationGeneratedPassword(string _template, User _user, string _generatedPassword)
        {
            var serverSection =
                ConfigurationManager.GetSection("CompatibleClients")
                as aqua.Server.Configuration.CompatibleClientSection;

            var userName = _user.UserName;
            // With separate customer databases, the user name is qualified with the customer from
            // the call context, so "user1" becomes "user1@CustomerA" in both the link and
            // {User.Username}.
            if (CustomerDatabaseManager.SupportsSeparateCustomerDatabases)
            {
                var customer = CustomerCache.Singleton.GetCustomerById(CustomerDatabaseManager.CustomerIdInCallContext);
                userName = userName + "@" + customer.Name;
            }

            // A built-in default address is used when the ServerAddress setting is absent.
            string serverAddress = ConfigurationManager.AppSettings["ServerAddress"] ?? "https://aquasite.example";
            try
            {
                // The user name is escaped so characters such as '@' or spaces become
                // percent-encoded and cannot break the query string.
                var url =
                  new Uri($"{serverAddress}/aquaWebNG/Account/Login?username={Uri.EscapeDataString(userName)}");
                _template = _template.Replace("{LoginLink}", url.AbsoluteUri);
            }
            catch (UriFormatException)
            {
                // An invalid address only logs an error and leaves {LoginLink} in the text
                // unreplaced; the other placeholders are still filled.
                _Log.Error("ServerAddress setting has a wrong value");
            }

            // string.Replace is ordinal and case-sensitive, so placeholders must match exactly;
            // null values become empty text.
            _template = _template.Replace("{User.Username}", userName??"");
            _template = _template.Replace("{User.FirstName}", _user.FirstName ?? "");
            _template = _template.Replace("{User.Surname}", _user.Surname ?? "");
            _template = _template.Replace("{Password}", _generatedPassword ?? "");
            // Taken from the CompatibleClients configuration section; a missing section yields
            // empty text.
            _template = _template.Replace("{ServerUrl}", serverSection?.ClientDownloadUrl ?? "");

            return _template;
        }

        private static void SaveNotificationGeneratedPassword(
            string _subjectTemplate,
            string _bodyTemplate,
            User _user,
            string _generatedPassword,
            NotificationType notificationType)
        {
            // Both body and subject go through the placeholder replacement, so the password
            // placeholder works in either. The notification is stored through
            // ServerNotificationManager rather than sent here.
            var notification = new aqua.Dto.Notification.Notification();
            notification.Body = ReplaceSpecialVariablesNotificationGeneratedPassword(_bodyTemplate, _user, _generatedPassword);
            notification.Subject = ReplaceSpecialVariablesNotificationGeneratedPassword(_subjectTemplate, _user, _generatedPassword);
            notification.Recipient = _user;
            notification.NotificationType = notificationType;

            ServerNotificationManager.SaveNotifications(
                new[] { notification });
        }

        public static CultureInfo GetGeneratedPasswordNotificationCulture()
        {
            // Only en-GB and de-DE are accepted. A missing setting means en-GB, and any other
            // value logs a warning and falls back to en-GB.
            var emailCultureName = ConfigurationManager.AppSettings["EmailCulture"] ?? "en-GB";
            if (emailCultureName != "en-GB" && emailCultureName != "de-DE")
            {
                _Log.Warn("'" + emailCultureName + "' culture name is not supported. 'en-GB' will be used.");
                emailCultureName = "en-GB";
            }

            return CultureInfo.GetCultureInfo(emailCultureName);
        }

        /// <summary>
        /// reset all user sessions
        /// </summary>
        public void RemoveUserSessions()
        {
            // Every user session is set inactive in one call, committed inside this method's own
            // scope.
            using (var sessionScope = _sessionScopeProvider.CreateReadWriteSessionScope())
            {
                _userDataManager.SetAllUserSessionsInactive();

                sessionScope.Commit();
            }
        }

        /// <summary>
        /// Static so a single lock guards EnsureMaxUserCount across all instances and static calls.
        /// </summary>
        private static object EnsureMaxUsersCountLock = new object();

        /// <summary>
        /// Reattaches all session-related objects locked with one session id to another session id
        /// </summary>
        public static void ReattachSession(string _oldSession, string _newSession)
        {
            // The locks held under the old session id are moved by four locking managers, one
            // after another.
            _Log.DebugFormat("Reattaching session {0} to {1}", _oldSession, _newSession);
            new BaseObjectLockingManager().ReattachSessionLocks(_oldSession, _newSession);
            new ProjectPlanLockingManager().ReattachSessionLocks(_oldSession, _newSession);
            new ReportDefinitionLockingManager().ReattachSessionLocks(_oldSession, _newSession);
            new TestJobExecutionLockingManager().ReattachSessionLocks(_oldSession, _newSession);
        }

        /// <summary>
        /// Changes the project of the bookmarks for the object with specified id
        /// </summary>
        /// <param name="_baseObjectId">Base object id</param>
        /// <param name="_newProjectId">New project id</param>
        public static void UpdateUserItemBookmarksProjectId(int _baseObjectId, int _newProjectId)
        {
            // Only changes ProjectId on the loaded bookmark objects; nothing is saved explicitly
            // here.
            foreach (UserItemBookmark bm in UserDataManager.GetUserItemBookmarksByObjectId(_baseObjectId))
            {
                bm.ProjectId = _newProjectId;
            }
        }

        /// <summary>
        /// Computes, per license profile and per floating or named use, the highest number of
        /// licenses in use at the same time across the matching sessions. Returns an empty list
        /// when no session carries license info.
        /// </summary>
        public static IList<LicenseMaxUsage> GetLicenseMaxUsage(int _customerId, DateTime? _fromDate, DateTime? _toDate, bool _distinguishNamedSessionsFromSameUser)
        {
            var session = NHibernateHelper.GetCurrentSession();
            var res = new List<LicenseMaxUsage>();
            // The sessions must belong to the customer, start on or after _fromDate and end on or
            // before _toDate, so sessions crossing either bound are left out. A null bound means
            // no limit.
            var criteria = session.CreateCriteria<UserSession>()
                .Add(Restrictions.Eq("CustomerId", _customerId));
            if (_fromDate != null)
            {
                criteria.Add(Restrictions.Ge("FirstTouch", _fromDate.Value));
            }
            if (_toDate != null)
            {
                criteria.Add(Restrictions.Le("LastTouch", _toDate.Value));
            }
            criteria.AddOrder(Order.Asc("FirstTouch"));
            var sessions = criteria.List<UserSession>();

            // for each as floating or not floating -> counter, max
            IDictionary<string, int> curCount = new Dictionary<string, int>();
            IDictionary<string, int> maxCount = new Dictionary<string, int>();

            // Floating use gets its own counter key, so profile "P" is counted under "P" and
            // "_floating:P" separately.
            const string floatingPrefix = "_floating:";
            // list of changes to counters
            var changes = new List<Tuple<DateTime, int, string, int>>();
            // Sessions without LicenseInfo are skipped. Each profile entry adds +1 at FirstTouch
            // and -1 at LastTouch.
            foreach (var s in sessions)
            {
                if (s.LicenseInfo != null)
                {
                    var profilesUtilizationInfo = LicenseProfilesUtilizationInfo.FromJSON(s.LicenseInfo);
                    foreach (var profileUtilInfo in profilesUtilizationInfo.Entries)
                    {
                        var asFloatingOrNormal = profileUtilInfo.AsFloating ? floatingPrefix + profileUtilInfo.ProfileCode : profileUtilInfo.ProfileCode;

                        // +1 for license user starts
                        changes.Add(new Tuple<DateTime, int, string, int>(s.FirstTouch, s.UserId, asFloatingOrNormal, 1));
                        // -1 for license user ends
                        changes.Add(new Tuple<DateTime, int, string, int>(s.LastTouch, s.UserId, asFloatingOrNormal, -1));
                    }
                }
            }

            var curSessionCountPerUser = new Dictionary<Tuple<int, string>, int>();
            // LINQ OrderBy is stable, so changes at equal timestamps keep their insertion order. A
            // session ending exactly when a later-listed one starts therefore drops before the
            // other rises and does not count as overlap.
            changes = changes.OrderBy(m => m.Item1).ToList();
            foreach (var change in changes)
            {
                var asFloatingOrNormal = change.Item3;
                var forUserId = change.Item2;
                var change_session_count = change.Item4;

                if (!maxCount.ContainsKey(asFloatingOrNormal))
                {
                    maxCount[asFloatingOrNormal] = 0;
                }

                if (!curCount.ContainsKey(asFloatingOrNormal))
                {
                    curCount[asFloatingOrNormal] = 0;
                }

                // This counter is keyed by user id together with the profile key.
                var userKey = Tuple.Create(forUserId, asFloatingOrNormal);
                if (!curSessionCountPerUser.ContainsKey(userKey))
                {
                    curSessionCountPerUser[userKey] = 0;
                }

                var asFloating = asFloatingOrNormal.StartsWith(floatingPrefix);

                // Named sessions of one user count once unless the flag is set. Example: two
                // overlapping named sessions of user 7 go +1 (count 1), +1 (not first, skipped),
                // -1 (not last, skipped), -1 (counted, 0), giving a peak of 1, or 2 with the flag.
                // Floating sessions always count.
                if (change_session_count == 1)
                {
                    var isFirstSessionOfUser = curSessionCountPerUser[userKey] == 0;
                    var considerToCount = asFloating || _distinguishNamedSessionsFromSameUser || isFirstSessionOfUser;
                    if (considerToCount)
                    {
                        curCount[asFloatingOrNormal] = curCount[asFloatingOrNormal] + change_session_count;
                    }
                }
                else if (change_session_count == -1)
                {
                    var isLastSessionOfUser = curSessionCountPerUser[userKey] == 1;
                    var considerToCount = asFloating || _distinguishNamedSessionsFromSameUser || isLastSessionOfUser;
                    if (considerToCount)
                    {
                        curCount[asFloatingOrNormal] = curCount[asFloatingOrNormal] + change_session_count;
                    }
                }
                // The per-user counter changes only after the decision, so the first and last
                // checks above see the state before this change.
                curSessionCountPerUser[userKey] = curSessionCountPerUser[userKey] + change_session_count;

                // The peak is recorded after every change, so the maximum reflects the highest
                // value reached at any point in the replay.
                if (curCount[asFloatingOrNormal] > maxCount[asFloatingOrNormal])
                {
                    maxCount[asFloatingOrNormal] = curCount[asFloatingOrNormal];
                }
            }

            // The floating prefix is stripped back off, and its presence sets Floating on the
            // result.
            foreach (var c in maxCount.Keys)
            {
                var isFloating = false;
                var profileCode = c;
                if (c.StartsWith(floatingPrefix))
                {
                    profileCode = profileCode.Substring(floatingPrefix.Length);
                    isFloating = true;
                }
                res.Add(new LicenseMaxUsage() { Floating = isFloating, LicenseProfileCode = profileCode, MaximumCount = maxCount[c] });
            }

            return res;
        }
    }
}
