/*
 * Authenticates users and opens licensed sessions. Both the credential login and the SAML login
 * first set the customer id in the call context. They then look up the user and the customer
 * assignment in a read-only session scope. On success they call
 * LoginAuthenticatedUserInSeparateTransactions, which acquires a license assignment, records the
 * login time and stores an active UserSession. Once the user has been found, any
 * PermissionException is recorded as a failed LoginIncident in its own transaction and rethrown.
 * Credentials are checked first by an injected authentication module, if one is registered, and
 * then against stored passwords and tokens when internal authentication is allowed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using aqua.BusinessLogic.ServerSide.Objects.Security;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.Utils;
using aqua.Utils.AuthenticationModules;
using log4net;
using log4net.Util;
using Microsoft.Extensions.DependencyInjection;
using AquaLicenseAssignment = aqua.BusinessLogic.ServerSide.AquaLicenseAssignment;
using SecurityManager = aqua.BusinessLogic.ServerSide.SecurityManager;
using aqua.Auth.SAML;
using aqua.DI;

namespace aqua.BusinessLogic.ServerSide
{
    public class ServerAuthorizationManager : IServerAuthorizationManager
    {
        /// <summary>
        /// Separate named logger for login events, kept apart from the class logger below.
        /// </summary>
        private static ILog _LogUserLog = log4net.LogManager.GetLogger("UserLog");
        private static ILog _Log = log4net.LogManager.GetLogger(typeof(ServerAuthorizationManager));

        private readonly ICustomerCache _customerCache;
        private readonly ISessionScopeProvider _sessionScopeProvider;
        private readonly IUserDataManager _userDataManager;
        private readonly IRightsManagementDataManager _rightsManagementDataManager;
        private readonly IServerDescriptorManager _serverDescriptorManager;

        public ServerAuthorizationManager(ICustomerCache customerCache,
            ISessionScopeProvider sessionScopeProvider,
            IUserDataManager userDataManager,
            IRightsManagementDataManager rightsManagementDataManager,
            IServerDescriptorManager serverDescriptorManager)
        {
            this._customerCache = customerCache;
            this._sessionScopeProvider = sessionScopeProvider;
            this._userDataManager = userDataManager;
            this._rightsManagementDataManager = rightsManagementDataManager;
            this._serverDescriptorManager = serverDescriptorManager;
        }

        /// <summary>
        /// Performs the login process without using the SOAP object structure.
        /// </summary>
        /// <param name="_userName">Encrypted user name.</param>
        /// <param name="_password">Encrypted password</param>
        /// <param name="_getUserData">Should all user data be returned?</param>
        /// <returns>A LoginResult object.</returns>
        public LoginResult LoginRegularInOwnTransaction(byte[] _userName, byte[] _password, bool _getUserData, string _clientId, string _reloginPreviousSessionId)
        {
            TimerHelper.Start("Login starts here");
            LoginCredentials loginCredentials = new LoginCredentials(aquaCrypto.decryptPublic(_userName),
                                                              aquaCrypto.decryptPublic(_password));
            if (loginCredentials != null)
                _LogUserLog.InfoFormat("Login: supplied credentials: {0}@{1}", loginCredentials.getSuppliedUserName() ?? "[null]", loginCredentials.getSuppliedDomainName() ?? "[null]");
            else
                _LogUserLog.FatalFormat("Login: loginCredentials are empty!");

            string customerFromLogin = null;
            // With separate customer databases, the customer must be known before the user lookup.
            // An authentication module that can resolve customers is asked first, and the domain
            // part of the supplied login is the fallback. In single-database mode
            // customerFromLogin stays null and is ignored.
            if (CustomerDatabaseManager.SupportsSeparateCustomerDatabases)
            {
                var authenticationModule = ServiceLocator.ServiceProvider.GetService<IAuthenticationModule>();
                if (authenticationModule != null && authenticationModule.CanGetCustomer())
                {
                    customerFromLogin = authenticationModule.GetCustomerByUserCredentials(loginCredentials.getSuppliedUserName(), aquaCrypto.GetPasswordAsString(loginCredentials.getSuppliedPassword()));
                }
                if (customerFromLogin == null)
                {
                    customerFromLogin = loginCredentials.getSuppliedDomainName();
                }
            }

            // Runs before the try block, so failures to resolve the customer propagate without a
            // login incident. The id set here is read later by ValidateCredentials and
            // LoginAuthenticatedUserInSeparateTransactions.
            SetCustomerCallContext(customerFromLogin);

            // Declared outside the try so the catch block can record whatever was resolved. A
            // value of 0 means not resolved and is stored as null in the incident.
            var userId = 0;
            var customerId = 0;
            var userValid = false;
            User user = null;

            try
            {
                // The user lookup, the customer assignment and credential validation share one
                // read-only scope. The actual login runs afterwards in its own read-write scope.
                using (_sessionScopeProvider.CreateReadOnlySessionScope())
                {
                    if (_getUserData)
                    {
                        user = _userDataManager.LoginGetUserOnLogin(loginCredentials.getSuppliedUserName());
                    }
                    else
                    {
                        user = _userDataManager.LoginGetUser(loginCredentials.getSuppliedUserName());
                    }

                    if (user != null)
                    {
                        userId = user.Id;
                    }
                    else
                    {
                        // The user is still null at this point, so the catch block rethrows
                        // without saving an incident.
                        throw new PermissionException("Failed Login.", PermissionExceptionType.General, LoginIncidentReason.USERNAME_NOT_FOUND);
                    }

                    // If the user has no customer assignment, customerId stays 0.
                    var customerUserAssignment = _rightsManagementDataManager.GetCustomerUserAssignmentForUserId(userId);
                    if (customerUserAssignment != null)
                    {
                        customerId = customerUserAssignment.CustomerId;
                    }

                    userValid = ValidateCredentials(user, loginCredentials);
                }

                if (userValid)
                {
                    return LoginAuthenticatedUserInSeparateTransactions(user, _clientId, loginCredentials.getSuppliedLoginTime(), _reloginPreviousSessionId);
                }
                else
                {
                    throw new PermissionException("Failed Login.", PermissionExceptionType.General,
                        LoginIncidentReason.GENERIC);
                }
            }
            catch (PermissionException pe)
            {
                // Only failures for a user that was found are recorded. The bare throw keeps the
                // original stack trace.
                if (user != null)
                {
                    SavePELoginIncidentInNewTransaction(pe, userId, _clientId, customerId, _reloginPreviousSessionId);
                    if (pe.LoginFailureReason == LoginIncidentReason.TEMPORARY_LICENSE_ALREADY_EXISTS_FOR_CUSTOMER)
                    {
                        // Add relevant additional information to the exception data for the error screen to display
                        pe.Data["UserId"] = userId;
                        pe.Data["CustomerId"] = customerId;
                        pe.Data["Email"] = user.Email;
                        pe.Data["FirstName"] = user.FirstName;
                        pe.Data["LastName"] = user.Surname;
                    }
                }
                throw;
            }
        }

        /// <summary>
        /// Stores the id of the resolved customer in the call context. In single-database mode the
        /// supplied name is ignored and the single cached customer is used. Otherwise a null name
        /// falls back to DefaultCustomerName, and the lookup goes through the CustomerCache
        /// singleton rather than the injected cache.
        /// </summary>
        private void SetCustomerCallContext(string domainName)
        {
            if (!CustomerDatabaseManager.SupportsSeparateCustomerDatabases)
            {
                CustomerDatabaseManager.CustomerIdInCallContext = _customerCache.GetSingleCustomer().Id;
                return;
            }
            
            if (domainName == null)
            {
                domainName = CustomerDatabaseManager.DefaultCustomerName;
            }

            // Raised when neither the login nor the configuration names a customer.
            if (domainName == null)
            {
                throw new PermissionException("Customer name not specified", PermissionExceptionType.NoDomainName);
            }

            var customer = CustomerCache.Singleton.GetCustomerByName(domainName);
            if (customer == null)
            {
                throw new PermissionException($"Customer '{domainName}' not found", PermissionExceptionType.CustomerNotFound);
            }

            CustomerDatabaseManager.CustomerIdInCallContext = customer.Id;
        }

        /// <summary>
        /// SAML login for single-customer setups only. The customer id comes from the single cached
        /// customer, the configuration is read from appSettings, and the response XML is parsed
        /// with the IdP signing key. The user name is taken from the configured attribute. The user
        /// is loaded before the response is checked for validity and success, so a rejected
        /// response for a known user is still recorded. The login time passed on is the current
        /// local time in ticks.
        /// </summary>
        public LoginResult LoginSAMLInOwnTransaction(string xml, bool _getUserData, string _clientId, string _reloginPreviousSessionId)
        {
            User user = null;
            int userId = 0;
            int customerId = 0;

            try
            {
                if (CustomerDatabaseManager.SupportsSeparateCustomerDatabases)
                {
                    // This is not a PermissionException, so it leaves the method without a login
                    // incident.
                    throw new InvalidOperationException("SAML authentication is not supported for multi-tenant environments");
                }

                CustomerDatabaseManager.CustomerIdInCallContext = CustomerCache.Singleton.GetSingleCustomer().Id;

                var samlConfig = SAMLConfig.ConfigureFromAppSettings((NameValueCollection)ConfigurationManager.GetSection("appSettings"));
                if (samlConfig == null)
                {
                    throw new PermissionException("Failed Login - SAML not configured.", PermissionExceptionType.General, LoginIncidentReason.GENERIC);
                }

                aquaWebNG.Code.Helpers.Auth.SAML.Response samlResponse = new aquaWebNG.Code.Helpers.Auth.SAML.Response(samlConfig.IdPSigningKey);
                samlResponse.LoadXml(xml);

                string samlUserName = samlResponse.GetAttributeByName(samlConfig.UsernameAttribute);
                if(samlUserName == null)
                {
                    throw new PermissionException("Failed Login.", PermissionExceptionType.General,
                            LoginIncidentReason.USERNAME_NOT_FOUND);
                }

                // Unlike the regular login, this uses a directly constructed scope and the static
                // data managers instead of the injected ones.
                using (new ReadOnlySessionScope())
                {
                    if (_getUserData)
                    {
                        user = UserDataManager.LoginGetUserOnLogin(samlUserName);
                    }
                    else
                    {
                        user = UserDataManager.LoginGetUser(samlUserName);
                    }

                    if (user != null)
                    {
                        userId = user.Id;
                    }
                    else
                    {
                        throw new PermissionException("Failed Login.", PermissionExceptionType.General,
                            LoginIncidentReason.USERNAME_NOT_FOUND);
                    }

                    var customerUserAssignment = RightsManagementDataManager.GetCustomerUserAssignmentForUserId(userId);
                    if (customerUserAssignment != null)
                    {
                        customerId = customerUserAssignment.CustomerId;
                    }
                }

                if (samlResponse.IsValid() && samlResponse.IsSuccess())
                {
                    return LoginAuthenticatedUserInSeparateTransactions(user, _clientId, DateTime.Now.Ticks, _reloginPreviousSessionId);
                }
                else
                {
                    throw new PermissionException("Failed Login.", PermissionExceptionType.General,
                            LoginIncidentReason.USERNAME_NOT_FOUND);
                }

            }
            catch (PermissionException pe)
            {
                // Same rule as the regular login: failures before the user is found are rethrown
                // without a record.
                if (user != null)
                {
                    SavePELoginIncidentInNewTransaction(pe, userId, _clientId, customerId, _reloginPreviousSessionId);
                }
                throw pe;
            }
        }


        /// <summary>
        /// Runs inside one read-write scope that is committed as its last step. It gets a license
        /// assignment and utilization info from SecurityManager.LoginInternal, writes the login
        /// time to the user object and to the rights data, and saves an active UserSession keyed by
        /// the assignment's session id. It then fills the result with item name dictionaries, the
        /// user and all assigned permissions. A PermissionException raised in any of these steps is
        /// recorded through SavePELoginIncidentInNewTransaction and rethrown.
        /// </summary>
        internal LoginResult LoginAuthenticatedUserInSeparateTransactions(User user,
            string clientId,
            long suppliedLoginTime,
            string _reloginPreviousSessionId)
        {
            var loginResult = new LoginResult();
            loginResult.LoginTimeServer = System.DateTime.Now;
            // Read before LastLogin is overwritten below. A stored LastLogin of 0 is taken as a
            // first login.
            loginResult.FirstLogin = (user.LastLogin == 0);

            var userId = 0;
            var customerId = 0;
            try
            {
                var customer = CustomerDatabaseManager.CustomerIdInCallContext;

                using (var workingSession = new ReadWriteSessionScope())
                {
                    List<string> missingComponentNames;

                    LicenseProfilesUtilizationInfo licenseProfilesUtilizationInfo;
                    AquaLicenseAssignment licenseAssignment = SecurityManager.LoginInternal(user, suppliedLoginTime, clientId, out licenseProfilesUtilizationInfo);
                    // Only an MD5 hash of the session id is logged, not the id itself.
                    string sessionIdHash = HashUtil.GetCorrectMD5Hash(licenseAssignment.SessionId);
                    _Log.DebugFormat("User {0} logged in. Session-hash: {1}", user.UserName, sessionIdHash);
                    // Profile codes of license components that are missing for this login. A
                    // non-empty list leads to MissingProfileNames being filled below.
                    missingComponentNames = licenseProfilesUtilizationInfo.GetMissing().Select(u => u.ProfileCode).ToList();

                    customerId = SecurityManager.GetSession().CustomerId;

                    // Create a User Session object and store/initialize the needed values.
                    var identifierString = licenseAssignment.SessionId;
                    // The in-memory user is updated as well, because this same object is returned
                    // in the result.
                    user.LastLogin = suppliedLoginTime;
                    RightsManagementDataManager.UpdateLastLogin(user.Id, suppliedLoginTime);

                    UserSession userSession = new UserSession();
                    userSession.State = UserSessionState.Active;
                    userSession.UserId = user.Id;
                    userSession.CustomerId = customerId;
                    userSession.FirstTouch = userSession.LastTouch = System.DateTime.Now;
                    userSession.SessionKey = identifierString;
                    userSession.ClientId = clientId;
                    userSession.LicenseInfo = licenseProfilesUtilizationInfo.ToJSON();
                    workingSession.SaveOrUpdate(userSession);

                    // The login still succeeds, but it is also recorded as a successful incident
                    // with reason MISSING_LOGIN_COMPONENT, carrying the license utilization JSON
                    // as reason data.
                    if (licenseProfilesUtilizationInfo.IsIncludeMissing())
                    {
                        LoginIncident loginIncident = new LoginIncident()
                        {
                            LoginSuccessfull = true,
                            OccurrenceDate = userSession.FirstTouch,
                            ReasonCode = LoginIncidentReason.MISSING_LOGIN_COMPONENT,
                            ReasonData = userSession.LicenseInfo,
                            ClientId = userSession.ClientId,
                            ClientType = LicenseUtils.GetAquaClientTypeByClientId(userSession.ClientId),
                            UserId = user.Id,
                            CustomerId = customerId,
                            Relogin = _reloginPreviousSessionId != null
                        };
                        workingSession.SaveOrUpdate(loginIncident);
                    }

                    loginResult.ItemNameDicts = DataAccess.ProjectDataManager.GetAllItemNameDicts();
                    loginResult.User = user;
                    loginResult.AssignedPermissions = licenseAssignment.AllPermissions;

                    if (missingComponentNames.Count > 0)
                    {
                        var licenseInfos = ServerLicenseManager.GetLicenseInfoForCustomerReadOnly(SecurityManager.GetSession().CustomerId).AquaLicenseInfos;
                        var missingComponentProfileNames = new List<string>();
                        // Each code is mapped to its profile name from the customer's license
                        // info. A code with no match is reported as "unknown (ABC)" for code ABC,
                        // so the list keeps one entry per missing code.
                        foreach (var profileCode in missingComponentNames)
                        {
                            var licenseInfo = licenseInfos.FirstOrDefault(li => li.ProfileCode == profileCode);
                            if (licenseInfo != null)
                            {
                                missingComponentProfileNames.Add(licenseInfo.ProfileName);
                            }
                            else
                            {
                                missingComponentProfileNames.Add($"unknown ({profileCode})");
                            }
                        }

                        loginResult.MissingProfileNames = missingComponentProfileNames;
                    }

                    workingSession.Commit();
                }

                return loginResult;
            }
            catch (PermissionException pe)
            {
                // A customerId still at 0, which happens when the failure comes before the
                // session's customer is read, is stored as null.
                if (user != null)
                {
                    SavePELoginIncidentInNewTransaction(pe, userId, clientId, customerId, _reloginPreviousSessionId);
                }
                throw;
            }
        }

        /// <summary>
        /// Writes the failed incident in its own read-write scope and commits it, apart from any
        /// login scope. For a relogin, the incident is written only if
        /// RegisterSessionWithReloginIncidents returns true for the previous session id; a first
        /// login always writes one. Zero ids become null, and any license utilization attached to
        /// the exception is stored as JSON. Every exception is logged and swallowed, so the
        /// caller's PermissionException is what propagates.
        /// </summary>
        private void SavePELoginIncidentInNewTransaction(PermissionException pe, int? userId, string clientId, int customerId, string reloginPreviousSessionId)
        {
            try
            {
                if (reloginPreviousSessionId == null || SecurityManager.RegisterSessionWithReloginIncidents(reloginPreviousSessionId))
                {
                    using (var workingSessionForExc = _sessionScopeProvider.CreateReadWriteSessionScope())
                    {
                        LoginIncident loginIncident = new LoginIncident
                        {
                            UserId = userId == 0 ? null : userId,
                            CustomerId = customerId == 0 ? null : (int?)customerId,
                            LoginSuccessfull = false,
                            OccurrenceDate = System.DateTime.Now,
                            ReasonCode = pe.LoginFailureReason,
                            ReasonData = pe.LicenseProfilesUtilizationInfo != null ? pe.LicenseProfilesUtilizationInfo.ToJSON() : null,
                            ClientId = clientId,
                            ClientType = LicenseUtils.GetAquaClientTypeByClientId(clientId),
                            Relogin = reloginPreviousSessionId != null
                        };
                        workingSessionForExc.SaveOrUpdate(loginIncident);
                        workingSessionForExc.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                _Log.Error("Exception occurred when trying to save LoginIncident after login failure", e);
            }
        }

        /// <summary>
        /// Validates if the login should be granted.
        /// </summary>
        /// <param name="_user">User object loaded from the database.</param>
        /// <param name="_loginCredentials">Login credentials object used to check a user token.</param>
        /// <returns>True if the user may be granted login, false otherwise.</returns>
        private bool ValidateCredentials(User _user, LoginCredentials _loginCredentials)
        {
            if (_user == null)
            {
                return false;
            }

            // When a module is registered, it decides first, and it receives credentials without
            // any password or tokens from the database. If the module rejects the user, validation
            // does not stop; it falls through to the internal check.
            var authenticationModule = ServiceLocator.ServiceProvider.GetService<IAuthenticationModule>();
            if (authenticationModule != null)
            {
                _loginCredentials.SetDataFromDb(_user, null, null);
                _LogUserLog.InfoFormat("Delegating authentication of user {0} to external module", _user.UserName);
                if (authenticationModule.ValidateCredentials(_loginCredentials.getSuppliedUserName(),
                    aquaCrypto.GetPasswordAsString(_loginCredentials.getSuppliedPassword()),
                    CustomerDatabaseManager.CustomerIdInCallContext))
                {
                    _Log.DebugFormat("User {0} has been authenticated by external module", _user.UserName);
                    return true;
                }
                else
                {
                    _Log.DebugFormat("User {0} has been rejected by external module", _user.UserName);
                }
            }

            // With internal authentication disabled, only a registered external module can grant a
            // login.
            if (!_serverDescriptorManager.GetServerDescriptor().AllowInternalUserAuthentication)
            {
                return false;
            }

            // The stored password and the currently valid login tokens are loaded only at this
            // point, and LoginCredentials.validate decides against them.
            UserPassword password = _userDataManager.GetUserPassword(_user.Id);
            var tokens = _userDataManager.GetValidUserLoginTokens(_user.Id);
            _loginCredentials.SetDataFromDb(_user, password, tokens);
            _Log.DebugFormat("Validating aqua credentials of user {0}", _user.UserName);
            return _loginCredentials.validate();
        }
    }
}
