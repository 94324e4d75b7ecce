/*
 * Keeps an in-process registry of logged-in sessions and ties each call to one of them through the
 * "aquaSessionData" slot of the logical call context. Login methods create a Guid-based session
 * id, store a SessionInfo in SessionTokens, index it by user and customer, and put the id and user
 * into the call context. checkAquaLogin and GetSession later read that slot, look up the session
 * and validate user, customer and license state. Logout and removal methods drop the registry
 * entries and, through LogoutSessionInternal, the session's edit locks in four locking managers
 * and its license assignment. Password helpers decrypt client-sent bytes into the stored
 * credential format.
 */
using System.Collections.Generic;
using System.Runtime.Remoting.Messaging;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Objects.Licensing;
using aqua.BusinessLogic.ServerSide.Objects.Security;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.Exceptions;
using aqua.Utils;
using log4net;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.Dto;
using aqua.Dto.Security;
using aqua.DataAccess.NHibernateSupport;
using aqua.DI;
using Microsoft.Extensions.DependencyInjection;
using aqua.Dto.RightsManagement;
using System;
using System.Linq;

namespace aqua.BusinessLogic.ServerSide
{
    public class SecurityManager : ISecurityManager
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(SecurityManager));
        private static readonly ILog _LogUserLog = LogManager.GetLogger("UserLog");

        /// <summary>
        /// Maps a session id to its SessionInfo. Both this and SessionTokensByUser are guarded by
        /// locking on this dictionary, so the two change together.
        /// </summary>
        private static Dictionary<string, SessionInfo> SessionTokens = new Dictionary<string, SessionInfo>();
        /// <summary>
        /// Secondary index from a user and customer pair to that pair's session ids, used to drop
        /// all sessions of one user or one customer.
        /// </summary>
        private static Dictionary<UserWithCustomer, List<string>> SessionTokensByUser = new Dictionary<UserWithCustomer, List<string>>();

        /// <summary>
        /// Session ids already registered for relogin incidents; guarded by its own lock and
        /// cleared entry by entry as sessions are removed.
        /// </summary>
        private static ISet<string> SessionsWithReloginIncidents = new HashSet<string>();

        /// <summary>
        /// The call-context slot is freed first, so the context is cleared even when the lookup
        /// then fails. The method returns null with sessionId null when there is no context data,
        /// and null with sessionId set when the session is unknown or its user differs from the
        /// context's. Only a matching session is removed from the registry and returned.
        /// </summary>
        public static SessionInfo LogoutSession(out string sessionId)
        {
            var LCLC = (LogicalCallContextData)CallContext.GetData("aquaSessionData");
            if (LCLC == null)
            {
                sessionId = null;
                return null;
            }

            CallContext.FreeNamedDataSlot("aquaSessionData");
            sessionId = LCLC.SessionId;
            SessionInfo _sInf;
            lock (SessionTokens)
            {
                if (!SessionTokens.TryGetValue(sessionId, out _sInf))
                    return null;
            }

            if (LCLC.UserId != _sInf.UserId)
                return null;

            RemoveSession(sessionId);

            return _sInf;
        }

        /// <summary>
        /// First removes the registry entry through LogoutSession, then the session's locks and
        /// license assignment; the second step runs whatever LogoutSession returned.
        /// </summary>
        public static SessionInfo LogoutInternal(out string sessionId)
        {
            var _session = LogoutSession(out sessionId);
            LogoutSessionInternal(sessionId);
            return _session;
        }

        public static void LogoutSessionInternal(string sessionId)
        {
            // Each manager deletes the session's locks through the current NHibernate session.
            new BaseObjectLockingManager().RemoveSessionLocks(sessionId);
            new ReportDefinitionLockingManager().RemoveSessionLocks(sessionId);
            new ProjectPlanLockingManager().RemoveSessionLocks(sessionId);
            new TestJobExecutionLockingManager().RemoveSessionLocks(sessionId);
            ServerAquaLicenseAssignmentCache.Instance.UnRegisterAssignment(sessionId);
        }

        /// <summary>
        /// Checks the current call in a fixed order and throws a PermissionException at the first
        /// failure: no context data, unknown session (through GetSession), user id mismatch,
        /// missing customer, deleted, deactivated or unlicensed user, inactive customer, and a
        /// pending logout flagged by the license cache. On success LastAction is set to now.
        /// </summary>
        public static SessionInfo checkAquaLogin(out string sessionId)
        {
            var lcdata = (LogicalCallContextData)CallContext.GetData("aquaSessionData");

            if (lcdata == null)
            {
                throw new PermissionException("User is unauthenticated.", PermissionExceptionType.NOT_AUTHORIZED);
            }

            sessionId = lcdata.SessionId;

            // check session validity
            var _sInf = GetSession();
            if (lcdata.UserId != _sInf.UserId)
            {
                _Log.Warn("UserId mismatch in callcontext, this highly suspicious, keep an eye on Session:" + sessionId);
                // User ID in Callcontext != UserId found in session table fhor given SessionID
                throw new PermissionException("User is unauthenticated.", PermissionExceptionType.NOT_AUTHORIZED);
            }

            User _user = UserDataManager.GetUserInfo(lcdata.UserId, false);
            Customer _customer = CustomerCache.Singleton.GetCustomerById(_sInf.CustomerId);
            if (_customer == null)
            {
                throw new PermissionException("Customer " + _sInf.CustomerId + " not found", PermissionExceptionType.CUSTOMER_GONE);
            }

            if (_user.Deleted)
            {
                throw new PermissionException("User is deleted", PermissionExceptionType.USER_DELETED);
            }

            if (_user.UserStatus == UserStatus.USER_STATUS_DEACTIVATED)
            {
                throw new PermissionException("User is deactivated", PermissionExceptionType.USER_DELETED);
            }

            if (_user.UserStatus == UserStatus.USER_STATUS_UNLICENSED)
            {
                throw new PermissionException("No license available", PermissionExceptionType.USER_UNLICENSED);
            }

            ServiceLocator.ServiceProvider.GetRequiredService<IServerCustomerHelper>().EnsureCustomerIsActive(_customer, false);

            if (ServerAquaLicenseAssignmentCache.Instance.IsRequiresLogout(sessionId))
            {
                throw new PermissionException("Requires logout", PermissionExceptionType.REQUIRES_LOGOUT);
            }

            // The same tick value goes into the context data and the shared SessionInfo, so both
            // agree on the last activity.
            lcdata.LastAction = _sInf.LastAction = DateTime.Now.Ticks;

            return _sInf;
        }

        SessionInfo ISecurityManager.checkAquaLogin(out string sessionId) => checkAquaLogin(out sessionId);

        /// <summary>
        /// Returns null for an unknown id; unlike GetSession, it does not set SessionId on the
        /// result.
        /// </summary>
        public static SessionInfo GetSessionById(string _sessionId)
        {
            SessionInfo _sessionInfo = null;
            SessionTokens.TryGetValue(_sessionId, out _sessionInfo);
            return _sessionInfo;
        }

        /// <summary>
        /// Both a missing context slot and an id absent from SessionTokens throw NOT_AUTHORIZED;
        /// only the dictionary read happens under the lock.
        /// </summary>
        public static SessionInfo GetSession()
        {
            var LCLC = (LogicalCallContextData)CallContext.GetData("aquaSessionData");
            if (LCLC == null)
            {
                throw new PermissionException("User is unauthenticated.", PermissionExceptionType.NOT_AUTHORIZED);
            }

            var SessionId = LCLC.SessionId;
            SessionInfo _sInf;
            bool _found;
            lock (SessionTokens)
            {
                _found = SessionTokens.TryGetValue(SessionId, out _sInf);
            }
            if (!_found)
            {
                throw new PermissionException("User is unauthenticated.", PermissionExceptionType.NOT_AUTHORIZED);
            }

            // The returned SessionInfo is the shared registry instance, so the id is stored on it
            // for later readers as well.
            _sInf.SessionId = SessionId;
            return _sInf;
        }

        SessionInfo ISecurityManager.GetSession()
        {
            return GetSession();
        }

        /// <summary>
        /// Validates the user, creates the session and then registers a license assignment for it.
        /// The checks run before LoginAsUser, so a user without a customer, a deleted or
        /// deactivated user, or an inactive customer gets no session. The session and the
        /// call-context data already exist when the license registration runs.
        /// </summary>
        internal static AquaLicenseAssignment LoginInternal(User _user, long _loginTime, string _clientId, out LicenseProfilesUtilizationInfo _licenseUsage)
        {
            var _cuas = RightsManagementDataManager.GetCustomerUserAssignmentForUserId(_user.Id);
            if (_cuas == null)
            {
                _LogUserLog.Error($"User (Id:{_user.Id}) is not member of any customer");
                throw new PermissionException(
                    "Not member of any customer", PermissionExceptionType.NO_CUSTOMER,
                    LoginIncidentReason.INVALID_USER_OR_PASSWORD, null);
            }
            var _customer = CustomerCache.Singleton.GetCustomerById(_cuas.CustomerId);

            if (_user.Deleted)
            {
                throw new PermissionException(
                    "User deleted", PermissionExceptionType.USER_DELETED,
                    LoginIncidentReason.DELETED_USER, null);
            }

            if (_user.UserStatus == UserStatus.USER_STATUS_DEACTIVATED)
            {
                throw new PermissionException(
                    "User deactivated", PermissionExceptionType.USER_DEACTIVATED,
                    LoginIncidentReason.DEACTIVATED_USER, null);
            }

            ServiceLocator.ServiceProvider.GetRequiredService<IServerCustomerHelper>().EnsureCustomerIsActive(_customer, true);

            var _sessionId = LoginAsUser(_user.Id, _loginTime);

            var _userAssignedProfiles = UserDataManager.GetUserAssignedProfiles(_user.Id, false);

            // If any assigned profile is unlicensed, the customer's license info is reloaded and
            // EnsureMaxUserCount runs for this user; the profiles are then read again so the
            // registration sees any status it changed.
            if (_userAssignedProfiles.Any(ap => ap.Status == UserStatus.USER_STATUS_UNLICENSED))
            {
                // License count maybe changed. -> Some user may get licensed
                var _customerLicensesInfo = ServerLicenseManager.GetLicenseInfoForCustomer(_customer.Id, true);
                ServerUserManager.EnsureMaxUserCount(_customer.Id, _customerLicensesInfo, _user.Id);

                _userAssignedProfiles = UserDataManager.GetUserAssignedProfiles(_user.Id, false);
            }

            // The client type derived from the client id is passed to the license cache together
            // with the profiles, and the cache also returns the utilization through _licenseUsage.
            var clientType = LicenseUtils.GetAquaClientTypeByClientId(_clientId);

            var assignment = ServerAquaLicenseAssignmentCache.Instance.RegisterAssignment(_customer.Id, _sessionId, _user.Id, _user.UserName, clientType,
                _clientId, _userAssignedProfiles, out _licenseUsage);

            return assignment;
        }

        /// <summary>
        /// The id is a fresh Guid's 16 bytes in Base64, which gives 24 characters ending in "==".
        /// The session is stored and the call-context slot is set, so later calls in this flow pass
        /// checkAquaLogin. The customer id comes from the user's customer assignment, looked up
        /// again here.
        /// </summary>
        private static string LoginAsUser(int _userId, long _loginTime)
        {
            // create data for user and store in session cache
            string _sessionId = System.Convert.ToBase64String(System.Guid.NewGuid().ToByteArray());


            // get actual customerID for user
            var _cuas = RightsManagementDataManager.GetCustomerUserAssignmentForUserId(_userId);
            var _sInf = new SessionInfo(_loginTime, _userId, _cuas.CustomerId);

            AddSession(_sessionId, _sInf);

            // fill context info for later access
            var _lcData = new LogicalCallContextData(_cuas.CustomerId, _userId, _sessionId, _sInf.LastAction);
            CallContext.SetData("aquaSessionData", _lcData);

            return _sessionId;
        }

        public void LoginAsAgent(int _customerId, string _agentCode)
        {
            string _sessionId = System.Convert.ToBase64String(System.Guid.NewGuid().ToByteArray());

            // new DateTime().Ticks is 0, so an agent session starts with a login time of zero; the
            // user id placed in the context comes from SessionInfoAgent.
            var _sInf = new SessionInfoAgent(new DateTime().Ticks, _customerId, _agentCode);
            AddSession(_sessionId, _sInf);

            var _lcData = new LogicalCallContextData(_customerId, _sInf.UserId, _sessionId, _sInf.LastAction);
            CallContext.SetData("aquaSessionData", _lcData);
        }

        /// <summary>
        /// Same pattern as LoginAsAgent, with a login time of zero and a SessionInfoTrustedClient
        /// supplying the user id.
        /// </summary>
        internal static void LoginAsTrustedClient(int _customerId)
        {
            string _sessionId = System.Convert.ToBase64String(System.Guid.NewGuid().ToByteArray());

            var _sInf = new SessionInfoTrustedClient(new DateTime().Ticks, _customerId);
            AddSession(_sessionId, _sInf);

            var _lcData = new LogicalCallContextData(_customerId, _sInf.UserId, _sessionId, _sInf.LastAction);
            CallContext.SetData("aquaSessionData", _lcData);
        }

        /// <summary>
        /// Accepts a password change only when the tick values read from the two decrypted buffers
        /// are close to each other and to now, and when the old password, converted to this user's
        /// database format, equals the stored value; it then returns the new password in that
        /// format. Example: values 5 seconds apart differ by 50,000,000 ticks and pass the first
        /// check.
        /// </summary>
        internal static string CheckUserPasswordPermission(int _userId, byte[] _oldPassword, byte[] _newPassword)
        {
            byte[] _oldPlainBytes = aquaCrypto.decryptPublic(_oldPassword); // udate-timestamp - hardcoded - prefix || cleartext password/keyPhrase
            byte[] _newPlainBytes = aquaCrypto.decryptPublic(_newPassword);
            // new password has to be up to date

            long _oldTicks = aquaCrypto.getLongFromBytes(_oldPlainBytes);
            long _newTicks = aquaCrypto.getLongFromBytes(_newPlainBytes);

            // less than 10 seconds difference required (9 needed for whole roundtrip)
            if (System.Math.Abs(_oldTicks - _newTicks) > 100000000)
            {
                throw new PermissionException("Mismatching Passwords supplied!", PermissionExceptionType.ACCESS_DENIED);
            }
            // not older than one day
            if (System.Math.Abs(System.DateTime.Now.Ticks - _newTicks) > 864000000000)
            {
                throw new PermissionException("Deprecated Passwords supplied!", PermissionExceptionType.ACCESS_DENIED);
            }

            UserPassword _uPwd = UserDataManager.GetUserPassword(_userId);

            string _wellKnownDbStoredPasswordFormat = aquaCrypto.getDbCredentialFormat(_oldPlainBytes, _userId);

            // compare
            if (_uPwd.Password.Equals(_wellKnownDbStoredPasswordFormat))
                return aquaCrypto.getDbCredentialFormat(_newPlainBytes, _userId);
            throw new PermissionException("Access denied.", PermissionExceptionType.ACCESS_DENIED);
        }

        /// <summary>
        /// Converts an encrypted password to the stored format without the freshness or
        /// old-password checks of CheckUserPasswordPermission.
        /// </summary>
        public static string GetPasswordForSavingInDatabase(int _userId, byte[] _cryptedPassword)
        {
            byte[] _passwordBytes = aquaCrypto.decryptPublic(_cryptedPassword);
            string _dbCredentialFormat = aquaCrypto.getDbCredentialFormat(_passwordBytes, _userId);
            return _dbCredentialFormat;
        }


        /// <summary>
        /// Dictionary.Add throws on an id that already exists, which leaves the user index
        /// unchanged. The index list is created for a pair's first session and appended to after
        /// that.
        /// </summary>
        private static void AddSession(string _sessionId, SessionInfo _sInf)
        {
            lock (SessionTokens)
            {
                SessionTokens.Add(_sessionId, _sInf);

                UserWithCustomer _userWithCust = _sInf.GetUserWithCustomer();

                List<string> _assignedSessions;
                if (!SessionTokensByUser.TryGetValue(_userWithCust, out _assignedSessions))
                {
                    _assignedSessions = new List<string>();
                    SessionTokensByUser.Add(_userWithCust, _assignedSessions);
                }
                _assignedSessions.Add(_sessionId);
            }
        }

        /// <summary>
        /// Unknown ids are ignored, and locks and licenses are not touched here. Example: a pair
        /// with sessions [a, b] loses a and keeps [b]; removing b then finds a list of one, below
        /// 2, and drops the whole index entry.
        /// </summary>
        public static void RemoveSession(string _sessionId)
        {
            lock (SessionTokens)
            {
                if (SessionTokens.TryGetValue(_sessionId, out var _sInfo))
                {
                    UserWithCustomer _userWithCust = _sInfo.GetUserWithCustomer();

                    List<string> _assignedSessions;
                    if (SessionTokensByUser.TryGetValue(_userWithCust, out _assignedSessions))
                    {
                        if (_assignedSessions.Count < 2)
                        {
                            SessionTokensByUser.Remove(_userWithCust);
                        }
                        else
                        {
                            _assignedSessions.Remove(_sessionId);
                        }
                    }


                    SessionTokens.Remove(_sessionId);
                    // Takes the relogin set's lock while still holding the SessionTokens lock; the
                    // relogin methods never take the two in the other order.
                    RemoveSessionWithReloginIncidents(_sessionId);
                }
            }
        }

        /// <summary>
        /// Drops every session of one user at one customer and releases each session's locks and
        /// license assignment. The index list is only read inside the loop, and its entry is
        /// removed as a whole afterwards. The SessionTokens lock is held for the whole loop,
        /// including the database work in LogoutSessionInternal.
        /// </summary>
        public static void RemoveSessionsByUserAndCustomer(int _userId, int _customerId)
        {
            lock (SessionTokens)
            {
                UserWithCustomer _userWithCust = new UserWithCustomer(_userId, _customerId);

                if (SessionTokensByUser.TryGetValue(_userWithCust, out var _assignedSessions))
                {
                    foreach (var _sessionId in _assignedSessions)
                    {
                        LogoutSessionInternal(_sessionId);
                        SessionTokens.Remove(_sessionId);
                        RemoveSessionWithReloginIncidents(_sessionId);
                        ServerAquaLicenseAssignmentCache.Instance.UnRegisterAssignment(_sessionId);
                    }

                    SessionTokensByUser.Remove(_userWithCust);
                }
            }
        }

        /// <summary>
        /// ToList takes a snapshot of the matching keys, which is needed because
        /// RemoveSessionsByUserAndCustomer removes entries from SessionTokensByUser during the
        /// loop, and enumerating the live key collection would throw. The nested lock on
        /// SessionTokens succeeds because Monitor locks are re-entrant on the same thread. Each
        /// pair is removed inside its own ReadWriteSessionScope.
        /// </summary>
        public void RemoveSessionsByCustomer(int customerId)
        {
            lock (SessionTokens)
            {
                foreach (var _c in SessionTokensByUser.Keys.Where(p => p.CustomerId == customerId).ToList())
                {
                    using (new ReadWriteSessionScope())
                        RemoveSessionsByUserAndCustomer(_c.UserId, _c.CustomerId);
                }

            }
        }

        private static void RemoveSessionWithReloginIncidents(string _sessionId)
        {
            lock (SessionsWithReloginIncidents)
            {
                if (SessionsWithReloginIncidents.Contains(_sessionId))
                {
                    SessionsWithReloginIncidents.Remove(_sessionId);
                }
            }
        }

        /// <summary>
        /// Following HashSet.Add, this returns true the first time a session id is registered and
        /// false for repeats; RemoveSession clears the entry again.
        /// </summary>
        public static bool RegisterSessionWithReloginIncidents(string _sessionId)
        {
            lock (SessionsWithReloginIncidents)
            {
                return SessionsWithReloginIncidents.Add(_sessionId);
            }
        }


    }
}
