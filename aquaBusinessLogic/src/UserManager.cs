/*
 * Serves a remotely exposed user service for the calling session. It covers client version checks,
 * login and relogin, keep-alive of session locks, the caller's own profile data, welcome page
 * settings and bookmarks, user activation, password reset and admin views of user activity, login
 * incidents and licence usage. Most public methods first resolve the caller's UserRightsInCustomer
 * and evaluate a PermissionCheckResult, throwing PermissionException when it is not OK. They then
 * open a read-only or read-write session scope, and writes are committed only by the explicit
 * Commit at the end of each scope. User changes also register a SignalR cached-content event in
 * the call context before that commit.
 */
using DevExpress.Data.Filtering;
using DevExpress.Data.Linq;
using DevExpress.Data.Linq.Helpers;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using aqua.Dto;
using aqua.Exceptions;
using aqua.Interfaces;
using aqua.Remoting;
using aqua.Dto.Attachments;
using aqua.Dto.Bookmark;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.Dto.Security;
using aqua.Dto.Welcome;
using aqua.Dto.Log;
using aqua.Dto.Customization;
using aqua.Server.Configuration;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.BusinessLogic.ServerSide.Objects.Security;
using aqua.BusinessLogic.ServerSide;
using aqua.Utils;
using aqua.Utils.Validators;
using aqua.DataFetch;
using aqua.DataAccess.Caching;
using aqua.DataAccess.Databases;
using aqua.DataAccess.SignalR;
using aqua.SignalR.BackEnd;
using aqua.DI;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic
{
    [ExposeRemoting(SoapUrl = "UserManager.soap")]
    public partial class UserManager : MarshalByRefObject, IUserManager
    {
        /// <summary>
        /// Receives the messages about client version checks and failed password changes; other
        /// diagnostics go to _Log.
        /// </summary>
        private static readonly log4net.ILog _LogUserLog = log4net.LogManager.GetLogger("UserLog");
        private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(UserManager));

        /// <summary>
        /// Besides 0, this is the only AcceptToken status that SingleSignOn reports as success.
        /// </summary>
        private const int SecurityStatusContinueNeeded = 0x00090312;

        /// <summary>
        /// Only some methods use these injected services; others reach rights, user data and user
        /// management through ServerRightsManager, UserDataManager and ServerUserManager directly,
        /// so swapping a field does not change those methods.
        /// </summary>
        private readonly IServerRightsManager _serverRightsManager;
        private readonly ISessionScopeProvider _sessionScopeProvider;
        private readonly IUserDataManager _userDataManager;
        private readonly IServerAquaLicenseAssignmentCache _serverAquaLicenseAssignmentCache;
        private readonly IServerDescriptorManager _serverDescriptorManager;
        private readonly ICustomerCache _customerCache;
        private readonly IServerUserManager _serverUserManager;
        private readonly IServerAuthorizationManager _serverAuthorizationManager;

        /// <summary>
        /// Every dependency is required: a null argument throws ArgumentNullException naming that
        /// parameter, so a missing service fails at construction instead of on first use.
        /// </summary>
        private UserManager(
            IServerRightsManager serverRightsManager,
            ISessionScopeProvider sessionScopeProvider, 
            IUserDataManager userDataManager,
            IServerAquaLicenseAssignmentCache serverAquaLicenseAssignmentCache,
            IServerDescriptorManager serverDescriptorManager,
            ICustomerCache customerCache,
            IServerUserManager serverUserManager,
            IServerAuthorizationManager serverAuthorizationManager)
        {
            _serverRightsManager = serverRightsManager ?? throw new ArgumentNullException(nameof(serverRightsManager));
            _sessionScopeProvider = sessionScopeProvider ?? throw new ArgumentNullException(nameof(sessionScopeProvider));
            _userDataManager = userDataManager ?? throw new ArgumentNullException(nameof(userDataManager));
            _serverAquaLicenseAssignmentCache = serverAquaLicenseAssignmentCache ?? 
                                               throw new ArgumentNullException(nameof(serverAquaLicenseAssignmentCache));
            _serverDescriptorManager = serverDescriptorManager ?? 
                                      throw new ArgumentNullException(nameof(serverDescriptorManager));
            _customerCache = customerCache ?? throw new ArgumentNullException(nameof(customerCache));
            _serverUserManager = serverUserManager ?? throw new ArgumentNullException(nameof(serverUserManager));
            _serverAuthorizationManager = serverAuthorizationManager ?? 
                                      throw new ArgumentNullException(nameof(serverAuthorizationManager));
        }

        /// <summary>
        /// Resolves each dependency from the global ServiceLocator provider; GetRequiredService
        /// throws when a service is not registered, so no instance is built with a gap.
        /// </summary>
        public UserManager() : this(
            ServiceLocator.ServiceProvider.GetRequiredService<IServerRightsManager>(),
            ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>(),
            ServiceLocator.ServiceProvider.GetRequiredService<IUserDataManager>(),
            ServiceLocator.ServiceProvider.GetRequiredService<IServerAquaLicenseAssignmentCache>(),
            ServiceLocator.ServiceProvider.GetRequiredService<IServerDescriptorManager>(),
            ServiceLocator.ServiceProvider.GetRequiredService<ICustomerCache>(),
            ServiceLocator.ServiceProvider.GetRequiredService<IServerUserManager>(),
            ServiceLocator.ServiceProvider.GetRequiredService<IServerAuthorizationManager>()) {}

        public bool IsTrialTenantUser()
        {
            // The customer is found through the id in the caller's rights, so the answer is about
            // the tenant of the current session only.
            return _customerCache.GetCustomerById(_serverRightsManager.GetUserRightsInCustomer().CustomerId)
                .CustomerStatus == CustomerStatus.Trial;
        }

        /// <summary>
        /// The token is created for the given userId, which may be any user, but only callers who
        /// pass AllowConfigureCustomerRoles get that far; others get a PermissionException carrying
        /// the check result.
        /// </summary>
        public string AddNewLoginToken(int userId)
        {
            var rightsInCustomer = _serverRightsManager.GetUserRightsInCustomer();
            var allowConfigureCustomerRoles = rightsInCustomer.AllowConfigureCustomerRoles();
            if (allowConfigureCustomerRoles.IsOK())
            {
                // A using declaration, so the scope is disposed when the method returns, after
                // Commit has run.
                using var writeTransactionScope = _sessionScopeProvider.CreateReadWriteSessionScope();
                var loginToken = _serverUserManager.AddNewLoginToken(userId, rightsInCustomer);
                writeTransactionScope.Commit();
                return loginToken;
            }

            throw new PermissionException(allowConfigureCustomerRoles);
        }

        /// <summary>
        /// The null check runs before the rights lookup, so a null argument fails without touching
        /// the session.
        /// </summary>
        public void SetUserInfo(UserInfo userInfo)
        {
            if (userInfo == null)
            {
                throw new ArgumentNullException("userInfo");
            }

            // The target user always comes from the caller's rights, so this method can only
            // change the caller's own info.
            var userId = GetCurrentUserId();
            using (var writeTransactionScope = _sessionScopeProvider.CreateReadWriteSessionScope())
            {
                _userDataManager.SetUserInfo(userId, userInfo);
                writeTransactionScope.Commit();
            }
        }

        /// <summary>
        /// Desktop check first, then the general list. Both helpers write the out parameter, so the
        /// logged and returned info comes from whichever helper ran last.
        /// </summary>
        [Obsolete("This method should be removed when the desktop client is removed")]
        public bool CheckVersion(string _clientVersion, out LoginVersionInfo _versionInfo)
        {
            // Short-circuit matters: if the desktop validator accepts, CheckVersionInternal never
            // runs and _versionInfo keeps the desktop MinCompatibleVersion from appSettings; if it
            // rejects, _versionInfo is replaced and MinCompatibleVersion becomes the lowest entry
            // of the CompatibleClients list, or null on an exact server match.
            var versionCheckResult = CheckDesktopVersionInternal(_clientVersion, out _versionInfo) ||
                                     CheckVersionInternal(_clientVersion, out _versionInfo);

            _LogUserLog.Info("Checking compatibility of server and desktop client...\n" +
                             $"Server version: {_versionInfo.ServerVersion}\n" +
                             $"Desktop client version: {_clientVersion}");

            _LogUserLog.Info($"Minimal compatible desktop client version:  {_versionInfo.MinCompatibleVersion}");
            
            return versionCheckResult;
        }

        /// <summary>
        /// Unlike CheckVersion, this skips the desktop validator and accepts only an exact server
        /// version or an entry in the CompatibleClients list.
        /// </summary>
        public bool CheckWebNGVersion(string clientVersion, out LoginVersionInfo versionInfo)
        {
            var clientVersionCheckResult = CheckVersionInternal(clientVersion, out versionInfo);

            _LogUserLog.Info("Checking compatibility of server and client...\n" +
                             $"Server version: {versionInfo.ServerVersion}\n" +
                             $"Client version: {clientVersion}");

            _LogUserLog.Info($"Minimal compatible client version:  {versionInfo.MinCompatibleVersion}");

            return clientVersionCheckResult;
        }

        /// <summary>
        /// Fills the version info before validating, so the caller gets server version, desktop
        /// minimum and download URL even on rejection. The decision itself belongs to
        /// DesktopValidator, which receives this instance.
        /// </summary>
        private bool CheckDesktopVersionInternal(string _clientVersion, out LoginVersionInfo _versionInfo)
        {
            // The CompatibleClients section must be configured with type CompatibleClientSection;
            // otherwise the as-cast yields null and the ClientDownloadUrl access below throws
            // NullReferenceException.
            var desktopCompatibleClientsSection =
                ConfigurationManager.GetSection("CompatibleClients") as CompatibleClientSection;
            _versionInfo = new LoginVersionInfo();
            _versionInfo.ClientVersion = _clientVersion;
            _versionInfo.ServerVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            // The desktop minimum is read from appSettings verbatim; it is null when the key is
            // absent.
            _versionInfo.MinCompatibleVersion = ConfigurationManager.AppSettings["CompatibleDesktopFromVersion"];

            _versionInfo.ClientDownloadUrl = desktopCompatibleClientsSection!.ClientDownloadUrl;
            var desktopValidator = new DesktopValidator(this);
            if (desktopValidator.ValidateVersion(_clientVersion))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true on an exact match with the server assembly version or with any configured
        /// entry, checked in that order. While scanning, MinCompatibleVersion tracks the lowest
        /// entry seen so far. Example with entries 12.1, 12.10, 11.5 and client 10.0: the minimum
        /// starts as 12.1, stays there against 12.10 because 10 &gt; 1 in the second part, then
        /// drops to 11.5 because 11 &lt; 12. The result is false with minimum 11.5.
        /// </summary>
        private bool CheckVersionInternal(string _clientVersion, out LoginVersionInfo _versionInfo)
        {
            var compatibleClientsSection
                = ConfigurationManager.GetSection("CompatibleClients") as CompatibleClientSection;
            _versionInfo = new LoginVersionInfo();
            _versionInfo.ClientVersion = _clientVersion;
            _versionInfo.ServerVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            _versionInfo.ClientDownloadUrl = compatibleClientsSection!.ClientDownloadUrl;
            // An exact server match returns before the list is read, leaving MinCompatibleVersion
            // null.
            if (_clientVersion == _versionInfo.ServerVersion)
            {
                return true;
            }

            string compatibleVersion = "";
            foreach (CompatibleClientVersionElement element in compatibleClientsSection.CompatibleClients)
            {
                // A match returns immediately, so the minimum then reflects only the entries
                // before it.
                if (element.Version == _clientVersion)
                {
                    return true;
                }
                compatibleVersion = element.Version;

                // The first entry seeds the minimum so that IsCurrentVersionLesser never receives
                // a null previous version.
                if (_versionInfo.MinCompatibleVersion == null)
                {
                    _versionInfo.MinCompatibleVersion = element.Version;
                }

                if (IsCurrentVersionLesser(compatibleVersion, _versionInfo.MinCompatibleVersion))
                {
                    _versionInfo.MinCompatibleVersion = compatibleVersion;
                }
            }
            return false;
        }

        /// <summary>
        /// This is the same string the version checks compare client versions against, so a client
        /// that reports exactly this value is accepted without consulting the configured list.
        /// </summary>
        public string GetServerVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Also the source of the SingleSignOn flag read by IsSingleSignOnSupported and
        /// SingleSignOn.
        /// </summary>
        public AquaServerDescriptor GetServerDescriptor()
        {
            return _serverDescriptorManager.GetServerDescriptor();
        }

        /// <summary>
        /// Compares dotted versions part by part as integers, so "1.10" counts as newer than "1.9"
        /// even though it sorts lower as text. Equal strings count as lesser, which only makes the
        /// caller assign the same value again. Every part must parse as an int. The loop runs over
        /// the parts both versions have, so "2.0" against "2.0.5" returns false, the same as
        /// for equal versions.
        /// </summary>
        private bool IsCurrentVersionLesser(string currentVersion, string previousVersion)
        {
            if (currentVersion == previousVersion)
            {
                return true;
            }
            string[] currentVersionParts = currentVersion.Split('.');
            string[] previousVersionParts = previousVersion.Split('.');

            // Stops at the shorter part count, so trailing parts of the longer version never
            // influence the result.
            for (int i = 0; i < currentVersionParts.Length && i < previousVersionParts.Length; i++)
            {
                int valueC = int.Parse(currentVersionParts[i]);
                int valueP = int.Parse(previousVersionParts[i]);

                if (valueC < valueP)
                {
                    return true;
                }

                if (valueC > valueP)
                {
                    return false;
                }
            }

            return false;
        }

        /// <summary>
        /// Login in the case where the login token has failed and another signon is required.
        /// The previous session, if given, is reattached to the new one.
        /// </summary>
        public LoginResult ReLogin(byte[] _userName, byte[] _password, bool _getUserData, string _clientId,
            string _previousSessionId)
        {
            // Login runs first; the new session id is then read from SecurityManager.GetSession(),
            // so the login must have set up the session in the current call context before the
            // reattach.
            var loginResult =  Login(_userName, _password, _getUserData, _clientId, _previousSessionId);
            
            if (!string.IsNullOrEmpty(_previousSessionId))
            {
                // The reattach moves the old session onto the new one. The login result is not
                // inspected here, so the reattach is attempted whatever the login returned.
                ServerUserManager.ReattachSession(_previousSessionId,
                    SecurityManager.GetSession().SessionId);
            }

            return loginResult;
        }
        
        /// <summary>
        /// Log in as an Aqua user. The user is authentication is performed through ServerAuthMnager (look there for details).
        /// </summary>
        public LoginResult Login(byte[] _userName, byte[] _password, bool _getUserData, string _clientId)
        {
            // Passing null as the previous session id is what distinguishes a first login from
            // ReLogin, which forwards its id.
            return Login(_userName, _password, _getUserData, _clientId, null);
        }
         
        private LoginResult Login(byte[] _userName, byte[] _password, bool _getUserData, string _clientId, string _reloginPreviousSessionId)
        {
            // All credential handling and transaction control belong to the authorization manager;
            // this class opens no session scope around it.
            return _serverAuthorizationManager.LoginRegularInOwnTransaction(_userName, _password, _getUserData, _clientId, _reloginPreviousSessionId);
        }

        /// <summary>
        /// Logs on the aqua using an XML that was issued by a SAML Identity server.
        /// </summary>
        /// <param name="_xml">An XML token from the SAML Identity Provider</param>
        /// <param name="_getUserData">If true will also prepare login UserData</param>
        /// <returns>The result if the login operation (success or error)</returns>
        public LoginResult LoginSAML(string _xml, bool _getUserData, string _clientId)
        {
            // Null previous session id marks this as a first SAML login, as in the regular Login
            // overload.
            return  _serverAuthorizationManager.LoginSAMLInOwnTransaction(_xml,_getUserData, _clientId, null);
        }

        private LoginResult LoginSAML(string _xml, bool _getUserData, string _clientId, string _reloginPreviousSessionId)
        {
            return  _serverAuthorizationManager.LoginSAMLInOwnTransaction(_xml,_getUserData, _clientId, _reloginPreviousSessionId);
        }
        
        /// <summary>
        /// Same order as ReLogin: SAML login first, then the reattach using the session that login
        /// established.
        /// </summary>
        public LoginResult ReLoginSAML(string _xml, bool _getUserData, string _clientId, string _previousSessionId)
        {
            var loginResult = LoginSAML(_xml, _getUserData,_clientId,  _previousSessionId);
            // Unlike ReLogin, there is no empty check here, so the reattach always runs with
            // whatever previous id was passed.
            ServerUserManager.ReattachSession(_previousSessionId,
                SecurityManager.GetSession().SessionId);
            return loginResult;
        }

        /// <summary>
        /// Updates an aqua session (for example in case of locking).
        /// </summary>
        public bool KeepAlive(string _clientVersion, out LoginVersionInfo _loginVersionInfo)
        {
            // Lock and session refresh happen before the version check, so they take effect even
            // when the method then returns false.
            KeepAliveInternal();

            // Uses the same desktop-then-list fallback as CheckVersion, with the same
            // out-parameter rule, but logs nothing.
            return CheckDesktopVersionInternal(_clientVersion, out _loginVersionInfo) ||
                   CheckVersionInternal(_clientVersion, out _loginVersionInfo);
        }

        public void KeepAlive()
        {
            KeepAliveInternal();
        }

        /// <summary>
        /// Refreshes all session-bound state for the caller's session id in one transaction. Rights
        /// are fetched without project permissions because only the session id is used.
        /// </summary>
        private void KeepAliveInternal()
        {
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
            // Commit is reached only after all four lock managers and the session update succeed,
            // so a failure in any of them leaves the scope uncommitted.
            using (ReadWriteSessionScope tr = new ReadWriteSessionScope())
            {
                new BaseObjectLockingManager().UpdateSessionLocks(rightsInCustomer.SessionId);
                new ProjectPlanLockingManager().UpdateSessionLocks(rightsInCustomer.SessionId);
                new ReportDefinitionLockingManager().UpdateSessionLocks(rightsInCustomer.SessionId);
                new TestJobExecutionLockingManager().UpdateSessionLocks(rightsInCustomer.SessionId);
                UserDataManager.UpdateUserSession(rightsInCustomer.SessionId);
                tr.Commit();
            }
        }

        /// <summary>
        /// Returns the users of every project the caller is assigned to.
        /// </summary>
        public IList<User> GetProjectsUsers()
        {
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope())
            {
                // The HashSet removes duplicate project ids. For example, assignments to projects
                // 3, 3 and 7 produce the list [3, 7]; with no assignments an empty list is passed
                // on.
                HashSet<int> projectIds = new HashSet<int>();

                foreach (ProjectUserAssignment userAssignment in rightsInCustomer.ProjectAssignments)
                {
                    projectIds.Add(userAssignment.ProjectId);
                }

                return UserDataManager.GetUsersByProjectIds(projectIds.ToList(), true);
            }
        }

        /// <summary>
        /// Reads the id from the injected rights manager; no session scope is opened.
        /// </summary>
        public int GetCurrentUserId()
        {
            return _serverRightsManager.GetUserRightsInCustomer().UserId;
        }

        public User GetCurrentUser()
        {
            var litRightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            using ISessionScope transactionScope = new ReadOnlySessionScope();
            // NHibernate Get returns null when no row has that id, so callers must allow a null
            // user.
            User user = transactionScope.Session.Get<User>(litRightsInCustomer.UserId); 
            return user;
        }

        /// <summary>
        /// Lists every user assigned to the caller's customer, sorted by full name; it requires
        /// AllowViewAllCustomerUsers and otherwise throws PermissionException.
        /// </summary>
        public IList<User> GetUsers()
        {
            var rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();

            PermissionCheckResult allowViewAllCustomerUsersResult = rightsInCustomer.AllowViewAllCustomerUsers();
            if (allowViewAllCustomerUsersResult.IsOK())
            {
                using (new ReadOnlySessionScope())
                {
                    UserDataManager.GetAllUsers();

                    // Keyed by user id, so a user reached through several assignments appears
                    // once; a later assignment simply overwrites the same entry.
                    var allUsers = new Dictionary<int, User>();
                    var modelLitCustomer = RightsManagementDataManager.GetCustomer(rightsInCustomer.CustomerId);
                    // Loads the lazy UserAssignments collection explicitly while the read-only
                    // session is still open, before the loop walks it.
                    NHibernateUtil.Initialize(modelLitCustomer.UserAssignments);
                    foreach (CustomerUserAssignment customerUserAssignment in modelLitCustomer.UserAssignments)
                    {
                        allUsers[customerUserAssignment.User.Id] = customerUserAssignment.User;
                    }

                    List<User> result = new List<User>(allUsers.Count);
                    result.AddRange(allUsers.Values);

                    var comparer = new NaturalSortComparerStable<string>();

                    // LINQ OrderBy is a stable sort, so users whose FullName compares equal keep
                    // their dictionary order.
                    return result.OrderBy(u => u.FullName, comparer).ToList();
                }
            }

            throw new PermissionException(allowViewAllCustomerUsersResult);
        }
        
        /// <summary>
        /// Ends the current session and, in the same transaction, stores the client's settings
        /// string and marks the session inactive.
        /// </summary>
        public void LogOut(string _userData)
        {
            using (var writeTransactionScope = new ReadWriteSessionScope())
            {
                string sessionId;
                // LogoutInternal supplies both the session info, used for the user id, and the
                // session id marked inactive below.
                var sessionInfo = SecurityManager.LogoutInternal(out sessionId);
                // A null _userData leaves the stored data untouched, whereas an empty string would
                // overwrite it.
                if (_userData != null)
                {
                    // The UserOnLogin row is looked up by the user's id, so it must exist; a
                    // missing row makes Get return null and the next assignment throw.
                    UserOnLogin litUserOnLogin = writeTransactionScope.Session.Get<UserOnLogin>(sessionInfo.UserId);
                    litUserOnLogin.UserData = _userData;
                    writeTransactionScope.SaveOrUpdate(litUserOnLogin);
                }
                UserDataManager.SetUserSessionInactive(sessionId);

                writeTransactionScope.Commit();
            }
        }

        /// <summary>
        /// Overwrites only the UserData field of the caller's UserOnLogin row; SaveUserDataWeb
        /// writes UserDataWeb on the same row, so the two values are stored independently.
        /// </summary>
        public void SaveUserData(string _userData)
        {
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
            using (var writeTransactionScope = new ReadWriteSessionScope())
            { 
                UserOnLogin litUserOnLogin = writeTransactionScope.Session.Get<UserOnLogin>(rightsInCustomer.UserId);
                litUserOnLogin.UserData = _userData;
                writeTransactionScope.SaveOrUpdate(litUserOnLogin);

                writeTransactionScope.Commit();
            }
        }

        /// <summary>
        /// Web counterpart of SaveUserData; it requires the same existing UserOnLogin row keyed by
        /// the caller's user id.
        /// </summary>
        public void SaveUserDataWeb(string _userDataWeb)
        {
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
            using (var writeTransactionScope = new ReadWriteSessionScope())
            {
                UserOnLogin litUserOnLogin = writeTransactionScope.Session.Get<UserOnLogin>(rightsInCustomer.UserId);
                litUserOnLogin.UserDataWeb = _userDataWeb;
                writeTransactionScope.SaveOrUpdate(litUserOnLogin);

                writeTransactionScope.Commit();
            }
        }

        /// <summary>
        /// Changes the password for the logged on user.
        /// </summary>
        /// <param name="_oldPassword">UTF-8 encoding of the old password</param>
        /// <param name="_newPassword">UTF-8 encoding of the new password</param>
        public bool ChangeUserPassword(byte[] _oldPassword, byte[] _newPassword)
        {
            // Rights without project permissions suffice here because only the caller's user id is
            // used.
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
            using (var writeTransactionScope = new ReadWriteSessionScope())
            {
                string newPasswordHash;

                try
                {
                    // This call validates the old password and returns the hash to store, so
                    // hashing happens there and this method only persists the result.
                    newPasswordHash = SecurityManager.CheckUserPasswordPermission(rightsInCustomer.UserId, _oldPassword, _newPassword);
                }
                catch (PermissionException ex)
                {
                    // A wrong old password becomes a false result logged to UserLog. The return
                    // leaves the scope without Commit, and exceptions other than
                    // PermissionException propagate.
                    _LogUserLog.Info("Wrong password given for changing password.", ex);
                    return false;
                }

                UserDataManager.SetUserPassword(rightsInCustomer.UserId, newPasswordHash);
                writeTransactionScope.Commit();
            }
            return true;
        }

        /// <summary>
        /// Change the photo of the current user.  
        /// </summary>
        /// <param name="userPhoto">The new photo</param>
        public void ChangeUserPhoto(ScreenShot userPhoto)
        {
            // Applies only to the caller, whose id comes from the rights, so no extra permission
            // check is made.
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomerWithoutProjectPermissions();
            
            using (var writeTransactionScope = new ReadWriteSessionScope())
            {
                _userDataManager.SetUserPhoto(rightsInCustomer.UserId, userPhoto);
                // The event marks only the caller as modified, with DeletedUsers and RenamedUsers
                // null. It is registered inside the scope, before Commit.
                var cachedContentChangedManager = SignalRCachedContentChangedManager.GetInstanceInCallContext();
                var cachedContentChangedSignalREvent = new CachedContentChangedUserSignalREvent(
                    rightsInCustomer.CustomerId)
                {
                    DeletedUsers = null,
                    ModifiedUsers = new[] { rightsInCustomer.UserId },
                    RenamedUsers = null
                };
                cachedContentChangedManager.RegisterEvent(cachedContentChangedSignalREvent);

                writeTransactionScope.Commit();
            }
        }       

        /// <summary>
        /// Change a user's email. Note that your new email will be saved as lowercase.
        /// </summary>
        /// <param name="_userId">Id of user to change</param>
        /// <param name="_newEmail">new email address of the user</param>
        public void ChangeUserEmail(int _userId, string _newEmail)
        {
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            // The permission check comes before the email validation, so an unauthorised caller
            // gets PermissionException even for a malformed address.
            PermissionCheckResult rigthsResult = rightsInCustomer.AllowEditUser(_userId, rightsInCustomer.CustomerId);               

            if (!rigthsResult.IsOK())
            {
                throw new PermissionException(rigthsResult);
            }

            if (!StringUtils.IsValidEmail(_newEmail))
            {
                throw new ArgumentException("Email " + _newEmail + " is not valid.");
            }

            using (var writeTransactionScope = new ReadWriteSessionScope())
            {
                // The entity loaded here is tracked by the NHibernate session, so the changed
                // Email is written on Commit without an explicit save call.
                User litUser = writeTransactionScope.Session.Get<User>(_userId);

                if (litUser == null)
                {
                    throw new ArgumentException("User " + _userId + " not found");
                }

                litUser.Email = _newEmail.ToLower();

                // Connected clients get the same modified-user notification as for a photo change,
                // keyed by the edited user's id.
                var cachedContentChangedManager = SignalRCachedContentChangedManager.GetInstanceInCallContext();
                var cachedContentChangedSignalREvent = new CachedContentChangedUserSignalREvent(
                    rightsInCustomer.CustomerId)
                {
                    DeletedUsers = null,
                    ModifiedUsers = new [] { litUser.Id },
                    RenamedUsers = null
                };
                cachedContentChangedManager.RegisterEvent(cachedContentChangedSignalREvent);

                writeTransactionScope.Commit();
            }
        }

        /// <summary>
        /// Determines whether a user with the given username exists in the database
        /// </summary>
        public bool ExistsUserWithSameUsername(string _userName)
        {
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope())
            {
                if (rightsInCustomer.AllowEditAnyUser().IsOK())
                {
                    return UserDataManager.ExistsUser(_userName);
                }
            }

            return true;
        }

        public UserRightsInCustomer ReloadUserRights()
        {
           // Returns the rights object the permission checks in this class also use.
           return ServerRightsManager.GetUserRightsInCustomer();
        }

        /// <summary>
        /// Returns true if SSO is supported by this server.
        /// </summary>
        public bool IsSingleSignOnSupported()
        {
            return _serverDescriptorManager.GetServerDescriptor().SingleSignOn;
        }


        /// <summary>
        /// Perform SSO login (since aqua 13.7)
        /// </summary>
        /// <param name="_clientToken">Client token provided by the client</param>
        /// <param name="_serverToken">Out param, if succeeded to perform login, the server's calculation response</param>
        /// <returns>true if succeeded, false for other errors, exception for GSSAPI errors.</returns>
        /// <exception cref="Exception">Will escalate exceptions from underlying Single Sign On libraries</exception>
        public bool SingleSignOn(string _ssoKey, byte[] _clientToken, out byte[] _serverToken)
        {
            // The support flag is checked before any token work, and a server without it throws a
            // plain Exception, logged as a warning.
            if (!_serverDescriptorManager.GetServerDescriptor().SingleSignOn)
            {
                _Log.WarnFormat("Single Sign On is not supported on this server.");
                throw new Exception("Single Sign On is not supported on this server.");
            }

            // Ensures the out token is assigned before AcceptToken runs, so it stays null if that
            // call throws.
            _serverToken = null;
            try
            {
                // The server context is looked up by _ssoKey in the shared
                // SingleSignOnContextCache, so every call of one exchange must use the same key.
                int result = (int)SingleSignOnContextCache.Instance.GetServerContextByKey(_ssoKey).AcceptToken(_clientToken, out _serverToken);
                // Returns true when the exchange completed (status 0) or when the result is
                // SecurityStatusContinueNeeded, meaning the SSPI exchange needs another round and
                // the client must answer _serverToken with a further token. Every other status
                // returned by AcceptToken yields false.
                return result == 0 || result == SecurityStatusContinueNeeded;
            }
            catch (Exception e)
            {
                // Failures are logged here and then rethrown to the caller, as the exception tag
                // of the summary describes.
                _Log.Error("Exception when trying to perform SSO", e);
                throw e;
            }
        }

        public DateTime GetServerTime()
        {
            // Local server time with DateTime.Now, not UTC, so clients in other zones must
            // convert.
            return DateTime.Now;
        }

        /// <summary>
        /// Save user's Welcome Page settings.
        /// </summary>
        /// <param name="_welcomeConfig">Configuration to save</param>
        public void SaveWelcomePageConfig(WelcomePageConfig _welcomeConfig)
        {
            // Saves the config as the caller's own, whatever UserId it arrived with.
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            using (var writeTransactionScope = new ReadWriteSessionScope())
            {
                // Rejects only a config whose Id already exists for another user. A new config
                // whose Id is not stored passes. Example: Id 5 stored for user 9 and saved by user
                // 4 throws UnauthorizedAccessException.
                if (writeTransactionScope.Session.Query<WelcomePageConfig>()
                    .Any(c => c.Id == _welcomeConfig.Id && c.UserId != rightsInCustomer.UserId))
                {
                    throw new UnauthorizedAccessException("The welcome page configuration belongs to another user.");
                }
                // Stamping the caller's id after the check stops a client from saving a config
                // under someone else's user id.
                _welcomeConfig.UserId = rightsInCustomer.UserId;
                _Log.DebugFormat("Saving WelcomePageConfig, Id:{0} of user.Id:{1}", _welcomeConfig.Id, _welcomeConfig.UserId);
                // NHibernate SaveOrUpdate inserts or updates depending on whether the Id is an
                // unsaved value.
                writeTransactionScope.Session.SaveOrUpdate(_welcomeConfig);
                writeTransactionScope.Commit();
            }
        }

        /// <summary>
        /// Get user's Welcome Page settings.
        /// </summary>
        /// <returns>User's Welcome Page configuration or <code>null</code> if not exist yet.</returns>
        public WelcomePageConfig GetWelcomePageConfig()
        {
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope())
            {
                // Returns null when the caller has no stored config yet, as the summary states.
                return UserDataManager.GetWelcomePageConfig(rightsInCustomer.UserId);
            }
        }

        public void SetUserActivationStatus(int _userId, UserStatus _userStatus)
        {
            // Requires AllowConfigureAnyUsers and throws PermissionException before any session is
            // opened when the check fails.
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            PermissionCheckResult rigthsResult = rightsInCustomer.AllowConfigureAnyUsers();               

            if (!rigthsResult.IsOK())
            {
                throw new PermissionException(rigthsResult);
            }

            using (var writeTransactionScope = new ReadWriteSessionScope())
            {
                User litUser = writeTransactionScope.Session.Get<User>(_userId);

                if (litUser == null)
                {
                    throw new aqua.Exceptions.ObjectNotFoundException("The user does not exist");
                }

                // Both transitions are computed before the status is overwritten. Aktiv to Aktiv,
                // or one non-Aktiv status to another, sets neither flag, so no operation log is
                // written.
                var activateUser = litUser.UserStatus != UserStatus.Aktiv && _userStatus == UserStatus.Aktiv;
                var deactivateUser = litUser.UserStatus == UserStatus.Aktiv && _userStatus != UserStatus.Aktiv;

                litUser.UserStatus = _userStatus;
                
                // Propagate the status to user's profiles so that they will not be used to consume licenses
                var userAssignedProfiles = UserDataManager.GetUserAssignedProfiles(_userId, false);
                // Each assigned profile gets exactly the new status, including non-Aktiv values.
                foreach (var userAssignedProfile in userAssignedProfiles)
                {
                    userAssignedProfile.Status = _userStatus;
                }
                
                // Flush writes the user and profile changes to the database before
                // EnsureMaxUserCount runs, so queries it issues in this session see the new
                // statuses instead of the stored ones.
                writeTransactionScope.Session.Flush();

                // Runs after the flush and before the logs and Commit; if it throws, Commit is
                // never reached.
                ServerUserManager.EnsureMaxUserCount(rightsInCustomer.CustomerId, ServerLicenseManager.GetLicenseInfoForCustomer(rightsInCustomer.CustomerId, true));

                if (activateUser)
                {
                    // Each call writes at most one of these two logs, since the flags exclude each
                    // other.
                    ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminUsersUserActivate(ServerOperationLogManager.LogUserResolver, rightsInCustomer.CustomerId, litUser.Id));
                }
                if (deactivateUser)
                {
                    ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminUsersUserDeactivate(ServerOperationLogManager.LogUserResolver, rightsInCustomer.CustomerId,litUser.Id));
                }

                writeTransactionScope.Commit();
            }
        }

        /// <summary>
        /// Returns all item name dictionaries.
        /// </summary>
        public IList<ItemNameDict> GetItemNameDicts()
        {
            ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope())
            {
                return ProjectDataManager.GetAllItemNameDicts();
            }
        }

        /// <summary>
        /// The same flag makes Tenant a required field in ResetPasswordByUser.
        /// </summary>
        public bool HasMultiTenants()
        {
            return CustomerDatabaseManager.SupportsSeparateCustomerDatabases;
        }

        /// <summary>
        /// Makes no rights lookup, so it needs no logged-in session. The tenant comes from the
        /// request, and failures are reported through ResetPasswordResult values instead of
        /// exceptions, except for invalid input.
        /// </summary>
        public ResetPasswordResult ResetPasswordByUser(ResetPasswordUser resetPasswordUser)
        {
            // Email is always required; Tenant is required only when customers have separate
            // databases. Missing input is logged as a warning and thrown as ArgumentNullException.
            if (string.IsNullOrEmpty(resetPasswordUser.Email) ||
                (CustomerDatabaseManager.SupportsSeparateCustomerDatabases && string.IsNullOrEmpty(resetPasswordUser.Tenant)))
            {
                var argEx = new ArgumentNullException(nameof(resetPasswordUser));
                _Log.Warn("Error occurred during resetting user's password", argEx);
                throw argEx;
            }

            // With separate databases the tenant must equal a customer Name exactly, with
            // case-sensitive string equality. Otherwise the first customer in the cache is used
            // and Tenant is ignored.
            var customer = CustomerDatabaseManager.SupportsSeparateCustomerDatabases
                ? _customerCache.GetCustomers().FirstOrDefault(x => x.Name == resetPasswordUser.Tenant)
                : _customerCache.GetCustomers().FirstOrDefault();

            if (customer == null)
            {
                _Log.Info("An attempt of resetting password for non-existent tenant");
                return ResetPasswordResult.CustomerNotFound;
            }
            
            // The customer id is placed in the call context before the session scope is created,
            // so everything that follows runs with this customer in context.
            CustomerDatabaseManager.CustomerIdInCallContext = customer.Id;
            using var writeTransactionScope = _sessionScopeProvider.CreateReadWriteSessionScope();
            List<User> actualUser = _userDataManager.GetUsersByCustomerId(customer.Id, false)
                ?.Where(x => string.Equals(x.Email, resetPasswordUser.Email, StringComparison.OrdinalIgnoreCase))
                .ToList();

            if (actualUser == null || actualUser.Count == 0)
            {
                _Log.Info("An attempt of resetting password for user whose email isn't registered");
                return ResetPasswordResult.UserNotFound;
            }
            
            // An address shared by several accounts is refused with DuplicatedUser and nothing is
            // changed.
            if (actualUser.Count > 1)
            {
                _Log.Info("An attempt of resetting password for user whose email is registered for a few accounts");
                return ResetPasswordResult.DuplicatedUser;
            }

            var user = actualUser.First();
            try
            {
                // The user is flagged, saved through the server user manager and updated in the
                // scope before Commit. Any exception is logged and returned as Other without
                // Commit.
                user.IndicateGeneratePassword();
                _serverUserManager.SaveUserSimple(user, customer.Id, true);
                writeTransactionScope.SaveOrUpdate(user);
                writeTransactionScope.Commit();
                return ResetPasswordResult.Success;
            }
            catch (Exception ex)
            {
                _Log.Error(ex);
                return ResetPasswordResult.Other;
            }
        }
        
        /// <summary>
        /// Get all item bookmarks for the current user and the given projects
        /// </summary>
        public IList<UserItemBookmark> GetUserItemBookmarks(IList<int> _projectIds)
        {
            // Bookmarks are filtered by the caller's id and the given project ids.
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            using (new ReadOnlySessionScope())
            {
                IList<UserItemBookmark> result = UserDataManager.GetUserItemBookmarks(rightsInCustomer.UserId, _projectIds);
                return result;
            }
        }

        /// <summary>
        /// Adds the list of bookmarks to the current user's bookmars
        /// </summary>
        /// <param name="_bookmarksToAdd">The list of bookmarks to add</param>
        public void AddUserItemBookmarks(IList<UserItemBookmark> _bookmarksToAdd)
        {
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            using (var writeTransactionScope = new ReadWriteSessionScope())
            {
                // Every bookmark's UserId is overwritten with the caller's id, so ids supplied by
                // the client are ignored; the passed objects are changed in place.
                foreach (UserItemBookmark b in _bookmarksToAdd)
                {
                    b.UserId = rightsInCustomer.UserId;
                }
                
                UserDataManager.AddUserItemBookmarks(rightsInCustomer.UserId, _bookmarksToAdd);

                writeTransactionScope.Commit();
            }
        }

        /// <summary>
        /// Removes the list of bookmarks from the current user's bookmars
        /// </summary>
        /// <param name="_bookmarksToRemove">The list of bookmarks to remove</param>
        public void DeleteUserItemBookmarks(IList<UserItemBookmark> _bookmarksToRemove)
        {
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            using (var writeTransactionScope = new ReadWriteSessionScope())
            {
                // The caller's id is passed with the list, so the data manager receives the owner
                // explicitly.
                UserDataManager.DeleteUserItemBookmarks(rightsInCustomer.UserId, _bookmarksToRemove);

                writeTransactionScope.Commit();
            }
        }

        public IList<UserLastActivityInfo> GetLoggedInUsersLastActivityInfo()
        {
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            var permissionCheckResult = rightsInCustomer.AllowConfigureCustomerRoles();
            if (permissionCheckResult.IsOK())
            {
                // Served from the licence assignment cache singleton, not the injected field, and
                // no session scope is opened.
                return ServerAquaLicenseAssignmentCache.Instance.PrepareStatistics(rightsInCustomer.CustomerId);
            }
            throw new PermissionException(permissionCheckResult);
        }

        /// <summary>
        /// Reports one entry per user who has at least one session row, with the latest LastTouch;
        /// users without sessions are absent. Requires AllowConfigureCustomerRoles.
        /// </summary>
        public IList<UserLastActivityInfo> GetAllUsersLastActivityInfo()
        {
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            var permissionCheckResult = rightsInCustomer.AllowConfigureCustomerRoles();
            if (permissionCheckResult.IsOK())
            {
                using (var tr = new ReadOnlySessionScope())
                {
                    var result = new List<UserLastActivityInfo>();
                    // The projection order fixes the row layout: index 0 is the max LastTouch,
                    // index 1 is the grouped UserId. Example: rows for user 7 at 09:00 and 11:00
                    // give one entry for user 7 at 11:00.
                    var data = tr.Session.CreateCriteria<UserSession>()
                        .Add(Restrictions.Eq(nameof(UserSession.CustomerId), rightsInCustomer.CustomerId))
                        .SetProjection(
                            Projections.ProjectionList()
                                .Add(Projections.Max(nameof(UserSession.LastTouch)))
                                .Add(Projections.GroupProperty(nameof(UserSession.UserId))))
                        .List<object[]>();
                    foreach (var res in data)
                    {
                        var t = (DateTime)res[0];
                        // The grouped id is parsed from its string form, so any numeric type the
                        // provider returns is converted to int.
                        int userId = int.Parse(res[1].ToString());
                        var singleRes = new UserLastActivityInfo
                        {
                            UserId = userId, 
                            LastActivity = t, 
                            LicenseUsage = null, 
                            ClientId = null
                        };
                        result.Add(singleRes);
                    }

                    return result;
                }
            }
            
            throw new PermissionException(permissionCheckResult);
        }

        /// <summary>
        /// The last activity stored for each user of the customer (latest LastTouch of the user's
        /// session rows), marked Inactive; live sessions come from the licence assignment cache.
        /// </summary>
        private static IEnumerable<UserLastActivityInfo> GetUserLastActivityInfos(ISessionScope _sessionScope, int _customerId)
        {
            var data = _sessionScope.Session.CreateCriteria<UserSession>()
                .Add(Restrictions.Eq(nameof(UserSession.CustomerId), _customerId))
                .SetProjection(
                    Projections.ProjectionList()
                        .Add(Projections.Max(nameof(UserSession.LastTouch)))
                        .Add(Projections.GroupProperty(nameof(UserSession.UserId))))
                .List<object[]>();
            // ToList materialises the mapped rows once, so the repeated filtering in
            // FetchUsersLastActivityInfo does not rebuild these objects.
            return data.Select(res => new UserLastActivityInfo
            {
                UserId = int.Parse(res[1].ToString()),
                LastActivity = (DateTime)res[0],
                LicenseUsage = null,
                ClientId = null,
                State = UserSessionState.Inactive
            }).ToList();
        }

        /// <summary>
        /// Builds one in-memory list that mixes live sessions, stored last activity and never-seen
        /// users, then filters, sorts and pages it. Example with users 1, 2 and 3: user 1 active in
        /// the cache gives its cache entries; user 2 with session rows only gives one Inactive
        /// entry with its latest LastTouch; user 3 with neither gives an Inactive entry without
        /// LastActivity.
        /// </summary>
        public (IList<UserLastActivityInfoWithUser> Items, int TotalCount, int PageSize) FetchUsersLastActivityInfo(string filter, IList<DataFetchSortInfo> sort, int startAt, int maxResults)
        {
            IUserRightsInCustomer rightsInCustomer = _serverRightsManager.GetUserRightsInCustomer();
            var permissionCheckResult = rightsInCustomer.AllowConfigureCustomerRoles();
            
            if (!permissionCheckResult.IsOK())
            {
                throw new PermissionException(permissionCheckResult);
            }
            
            // The page size is capped at 1000; a request for 5000 returns at most 1000 items and
            // reports PageSize 1000.
            maxResults = Math.Min(1000, maxResults);
            using (var sessionScope = _sessionScopeProvider.CreateReadOnlySessionScope())
            {
                IList<UserLastActivityInfo> allActiveSessions =
                    _serverAquaLicenseAssignmentCache.PrepareStatistics(rightsInCustomer.CustomerId);

                var allUsersDict = _userDataManager.GetUsersByCustomerId(rightsInCustomer.CustomerId, false)
                    .Select(x =>
                    {
                        x.UserName ??= ""; //if it's null then "le.UserName.. like" would throw exception.
                        x.FirstName ??= "";
                        x.Surname ??= "";
                        x.Phone ??= "";
                        x.Position ??= "";
                        x.Email ??= "";

                        return x;
                    })
                    .ToDictionary(x => x.Id);

                // Stored activity is kept only for users of this customer, so every later
                // dictionary lookup by a stored-row user id succeeds.
                var availableUsersLastActivity = GetUserLastActivityInfos(sessionScope, rightsInCustomer.CustomerId)
                    .Where(la => allUsersDict.ContainsKey(la.UserId));

                // Users with a live session are taken from the cache alone; their stored rows are
                // skipped in the union below.
                var activeUserIds = allActiveSessions.Select(x => x.UserId).ToHashSet();
                // Holds every user already covered by a session entry; the remaining users get the
                // bare Inactive placeholders.
                var allUserIds = activeUserIds.Union(availableUsersLastActivity.Select(x => x.UserId)).ToHashSet();

                var union = allActiveSessions
                    .Union(availableUsersLastActivity.Where(x => !activeUserIds.Contains(x.UserId)))
                    .Select(x => new UserLastActivityInfoWithUser
                    {
                        ClientId = x.ClientId,
                        ClientType = LicenseUtils.GetAquaClientTypeByClientId(x.ClientId),
                        LastActivity = x.LastActivity,
                        LicenseUsage = x.LicenseUsage,
                        State = x.State,
                        UserId = x.UserId,
                        User = allUsersDict[x.UserId]
                    })
                    .Union(allUsersDict.Values.Where(x => !allUserIds.Contains(x.Id)).Select(x => new UserLastActivityInfoWithUser
                    {
                        UserId = x.Id,
                        User = x,
                        State = UserSessionState.Inactive
                    }))
                    .AsQueryable();
                
                //Filter by criteria
                if (!string.IsNullOrEmpty(filter))
                {
                    // The filter string is parsed as a DevExpress CriteriaOperator and turned into
                    // a Where on the in-memory queryable, so filtering sees the empty-string
                    // defaults set above.
                    var converter = new CriteriaToExpressionConverter();
                    var criteriaOperator = CriteriaOperator.Parse(filter);

                    union = (IQueryable<UserLastActivityInfoWithUser>)union.AppendWhere(converter, criteriaOperator);
                }

                // Sort
                if (sort != null && sort.Any())
                {
                    // Sorting applies only when at least one sort entry is given; otherwise the
                    // union order is kept.
                    union = union.OrderBy(sort);
                }

                // Page
                var totalCount = union.Count();
                
                // TotalCount is taken after filtering and before paging, so it counts all matches,
                // not just the returned page.
                return (Items: union.Skip(startAt).Take(maxResults).ToList(), TotalCount: totalCount, PageSize: maxResults);
            }
        }

        /// <summary>
        /// Requires AllowConfigureCustomerRoles. Incidents are always limited to the caller's
        /// customer; each optional argument adds one more restriction. The date bounds are
        /// inclusive, so a toDate equal to an incident's OccurrenceDate includes it.
        /// </summary>
        public IList<LoginIncident> GetLoginIncidents(int? _userId, DateTime? _fromDate, DateTime? _toDate)
        {
            IUserRightsInCustomer rightsInCustomer = _serverRightsManager.GetUserRightsInCustomer();
            var permissionCheckResult = rightsInCustomer.AllowConfigureCustomerRoles();
            if (permissionCheckResult.IsOK())
            {
                using (var tr = new ReadOnlySessionScope())
                {
                    ICriteria searchCriteria = tr.Session.CreateCriteria<LoginIncident>()
                        .Add(Restrictions.Eq(nameof(LoginIncident.CustomerId), rightsInCustomer.CustomerId));
                    if (_fromDate.HasValue)
                    {
                        searchCriteria.Add(Restrictions.Ge(nameof(LoginIncident.OccurrenceDate), _fromDate.Value));
                    }
                    if (_toDate.HasValue)
                    {
                        searchCriteria.Add(Restrictions.Le(nameof(LoginIncident.OccurrenceDate), _toDate.Value));
                    }
                    if (_userId.HasValue)
                    {
                        searchCriteria.Add(Restrictions.Eq(nameof(LoginIncident.UserId), _userId.Value));
                    }
                    return searchCriteria.List<LoginIncident>();
                }
            }
            throw new PermissionException(permissionCheckResult);
        }
        
        /// <summary>
        /// Paged variant that joins each incident with its user in the query. The cap of 200 is
        /// applied before the permission check, which still throws PermissionException on failure.
        /// </summary>
        public (IList<LoginIncidentWithUser> Items, int TotalCount, int PageSize) GetLoginIncidents(string filter, IList<DataFetchSortInfo> sort, int startAt, int maxResults)
        {
            IUserRightsInCustomer operationRights = _serverRightsManager.GetUserRightsInCustomer();
            var permissionCheckResult = operationRights.AllowConfigureCustomerRoles();

            maxResults = Math.Min(200, maxResults);

            if (permissionCheckResult.IsOK())
            {
                using (var sessionScope = _sessionScopeProvider.CreateReadOnlySessionScope())
                {
                    ISession session = sessionScope.Session;
                    // The inner join drops incidents whose UserId matches no User row.
                    var union = session.Query<LoginIncident>().Where(x => x.CustomerId == operationRights.CustomerId)
                        .Join(session.Query<User>(), incident => incident.UserId, user => user.Id,
                            (incident, user) => new LoginIncidentWithUser()
                            {
                                CustomerId = incident.CustomerId,
                                ClientId = incident.ClientId,
                                ClientType = incident.ClientType,
                                Id = incident.Id,
                                LoginSuccessfull = incident.LoginSuccessfull,
                                OccurrenceDate = incident.OccurrenceDate,
                                ReasonCode = incident.ReasonCode,
                                ReasonData = incident.ReasonData,
                                Relogin = incident.Relogin,
                                User = new User
                                {
                                    Id = user.Id,
                                    Deleted = user.Deleted,
                                    Email = user.Email ?? "",
                                    FirstName = user.FirstName ?? "",
                                    Surname = user.Surname ?? "",
                                    LastLogin = user.LastLogin,
                                    UserName = user.UserName ?? "",
                                    UserStatus = user.UserStatus,
                                    Phone = user.Phone ?? "",
                                    Position = user.Position ?? "",
                                    Picture = new ScreenShotInfo()
                                    {
                                        CheckSum = user.Picture.CheckSum,
                                        FileExtension = user.Picture.FileExtension,
                                        FileName = user.Picture.FileName,
                                        Id = user.Id,
                                        IsCompressed = (bool?)user.Picture.IsCompressed ?? false
                                    }
                                }
                            });

                    //Filter by criteria
                    if (!string.IsNullOrEmpty(filter))
                    {
                        var converter = new CriteriaToExpressionConverter();
                        var criteriaOperator = CriteriaOperator.Parse(filter);

                        // Filter and sort are added to the query before it runs; Count and the
                        // page fetch then each execute it, so TotalCount reflects the filter but
                        // not the paging.
                        union = (IQueryable<LoginIncidentWithUser>) union.AppendWhere(converter, criteriaOperator);
                    }
                    
                    // Sort
                    if (sort != null && sort.Any())
                    {
                        union = union.OrderBy(sort);
                    }

                    // Page
                    var totalCount = union.Count();

                    return (Items: union.Skip(startAt).Take(maxResults).ToList(), TotalCount: totalCount, PageSize: maxResults);
                }
            }

            throw new PermissionException(permissionCheckResult);
        }

        /// <summary>
        /// Requires AllowConfigureCustomerRoles; the date range and the customer id are passed
        /// straight to the server user manager inside a read-only scope.
        /// </summary>
        public IList<LicenseMaxUsage> GetLicenseMaxUsage(DateTime? _fromDate, DateTime? _toDate)
        {
            UserRightsInCustomer rightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            PermissionCheckResult permissionCheckResult = rightsInCustomer.AllowConfigureCustomerRoles();
            if (permissionCheckResult.IsOK())
            {
                using (new ReadOnlySessionScope())
                {
                    // False is passed as the fourth argument of GetLicenseMaxUsage.
                    bool expand = false;
                    return ServerUserManager.GetLicenseMaxUsage(rightsInCustomer.CustomerId, _fromDate, _toDate, expand);
                }
            }
            throw new PermissionException(permissionCheckResult);
        }
    }
}
