using System;
using System.Linq;
using System.Collections.Generic;
using log4net;
using aqua.Dto;
using aqua.Exceptions;
using aqua.BusinessLogic.ServerSide.Objects.Licensing;
using aqua.BusinessLogic.ServerSide.Objects.Security;
using aqua.Dto.RightsManagement;
using aqua.BusinessLogic.ServerSide.Util;
using Microsoft.Extensions.DependencyInjection;
using aqua.DI;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// This class manages the license assignments:
    /// - Named assignees
    /// - Floating (concurrent) licenses assignees
    /// 
    /// RegisterAssignment: When a user logs in, this manager checks the license profiles
    /// the user has been assigned and grants him the licenses that are available.
    /// </summary>
    class ServerAquaLicenseAssignmentCache : IServerAquaLicenseAssignmentCache
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerAquaLicenseAssignmentCache));
        /// <summary>
        /// A separate named logger, so duplicate-login warnings can be routed to their own log
        /// output.
        /// </summary>
        private static readonly ILog _LogDuplicatedLogins = LogManager.GetLogger("aqua.BusinessLogic.UserManager.DuplicatedLogins");

        // SessionId -> customerId + user assignment
        private IDictionary<string, AquaLicenseAssignment> _Cache = new Dictionary<string, AquaLicenseAssignment>();

        #region Singleton

        /// <summary>
        /// Dictionary is not thread safe, so every access to _Cache takes lock(_Cache). The lock is
        /// reentrant, which lets helpers such as GetAssignmentBySession be called while it is held.
        /// </summary>
        private static ServerAquaLicenseAssignmentCache _Instance = new ServerAquaLicenseAssignmentCache();

        public ServerAquaLicenseAssignmentCache() {}

        public static ServerAquaLicenseAssignmentCache Instance 
        {
            get
            {
                return _Instance;
            }
        }
        #endregion

        /// <summary>
        /// Registers license (profiles/units) assignment for a user to a logged in session.
        /// </summary>
        /// <param name="_customerId">Customer id of a user</param>
        /// <param name="_sessionKey">Current session id of a user (logged id)</param>
        /// <param name="_userId">User id of a user</param>
        /// <param name="_userName">User name of a user</param>
        /// <param name="_clientType">Type of a client the user uses</param>
        /// <param name="_clientId">Id of a client the user uses</param>
        /// <param name="_requestedProfiles">Profiles to be assigned to the user</param>
        /// <param name="_licenseUsage">For requested profiles it returns how many licences were assigned</param>
        public AquaLicenseAssignment RegisterAssignment(int _customerId, string _sessionKey, int _userId, string _userName, AquaClientType _clientType, string _clientId,
            IList<UserAssignedProfile> _requestedProfiles, out LicenseProfilesUtilizationInfo _licenseUsage)
        {
            // A session may register only once. Two simultaneous calls can both pass this check,
            // because it runs before the lock below; the second then fails at _Cache.Add.
            if (GetAssignmentBySession(_sessionKey) != null)
            {
                throw new PermissionException(string.Format("License assignment has been already registered for user {0} (session: {1})", _userId, _sessionKey));
            }
            // Set for every active profile found in the license, whether or not a license was
            // granted. It separates "nothing active" from "all floating licenses taken".
            bool hasActiveProfile = false;
            lock(_Cache)
            {
                var licenseManager = ServiceLocator.ServiceProvider.GetRequiredService<IServerLicenseManager>();
                CustomerLicensesInfo licenseInfo = licenseManager.GetLicenseInfoForCustomerReadOnly(_customerId);

                LicenseProfilesUtilizationInfo licenseUsage = new LicenseProfilesUtilizationInfo();

                IList<AquaLicenseProfileAssignment> assignedProfiles = new List<AquaLicenseProfileAssignment>();

                // Try assign profiles.
                foreach (var profileAssignment in _requestedProfiles)
                {
                    // An inactive assignment is reported in the usage info, but it grants nothing
                    // and does not count as active.
                    if (profileAssignment.Status != UserStatus.Active)
                    {
                        _Log.WarnFormat("Assignment of profile {0} to user {1} is currently not active ({2}).", profileAssignment.ProfileCode, _userId, profileAssignment.Status);
                        var notActiveProfUtilization = new LicenseProfileUtilizationInfo()
                        {
                            ProfileCode = profileAssignment.ProfileCode,
                            AsFloating = profileAssignment.UseFloating,
                            Utilization = LicenseProfileUtilization.NotActive
                        };
                        licenseUsage.Add(notActiveProfUtilization);
                    }
                    else if (!licenseInfo.AquaLicenseProfileInstances.ContainsKey(profileAssignment.ProfileCode))
                    {
                        // License profile not found.
                        _Log.WarnFormat("License for profile {0} not found (removed/expired/corrupted). User: {1}.", profileAssignment.ProfileCode, _userId);
                        var notFoundProfUtilization = new LicenseProfileUtilizationInfo()
                        {
                            ProfileCode = profileAssignment.ProfileCode,
                            AsFloating = profileAssignment.UseFloating,
                            Utilization = LicenseProfileUtilization.NotFound
                        };
                        licenseUsage.Add(notFoundProfUtilization);
                    }
                    else
                    {
                        LicenseProfileInstance profile = licenseInfo.AquaLicenseProfileInstances[profileAssignment.ProfileCode];
                        hasActiveProfile = true;
                        // Named licenses are granted with no count check here.
                        if (!profileAssignment.UseFloating)
                        {
                            // User wants to succeed loging by named license asg.
                            _Log.DebugFormat("Named license for profile {0} granted for user {1}.", profile.Profile.Code, _userId);

                            assignedProfiles.Add(new AquaLicenseProfileAssignment { ProfileCode = profile.Profile.Code, ConsumedAsFloating = false });

                            var namedAssignedProfUtilization = new LicenseProfileUtilizationInfo()
                            {
                                ProfileCode = profileAssignment.ProfileCode,
                                AsFloating = profileAssignment.UseFloating,
                                Utilization = LicenseProfileUtilization.Assigned
                            };
                            licenseUsage.Add(namedAssignedProfUtilization);
                        }
                        else
                        {
                            // User wants to succeed by using floating licenses. Check whethere there
                            // are enough floating licenses available.
                            int InUseCount = GetCountOfConsumedFloatingLicenses(_customerId, _userId, profile.Profile.Code);
                            // The count comes from the same locked cache that this login is added
                            // to below. Two registrations therefore cannot both take the last
                            // floating license of a profile.
                            if (InUseCount < profile.FloatingUsers)
                            {
                                _Log.DebugFormat("Floating license for profile {0} granted for user {1}. Number of consumed floating licenses for this profile: {2}", profile.Profile.Code, _userId, (InUseCount + 1));
                                assignedProfiles.Add(new AquaLicenseProfileAssignment { ProfileCode = profile.Profile.Code, ConsumedAsFloating = true });

                                var floatingAssignedProfUtilization = new LicenseProfileUtilizationInfo()
                                {
                                    ProfileCode = profileAssignment.ProfileCode,
                                    AsFloating = profileAssignment.UseFloating,
                                    Utilization = LicenseProfileUtilization.Assigned
                                };
                                licenseUsage.Add(floatingAssignedProfUtilization);
                            }
                            else
                            {
                                var floatingNotAvailableProfUtilization = new LicenseProfileUtilizationInfo()
                                {
                                    ProfileCode = profileAssignment.ProfileCode,
                                    AsFloating = profileAssignment.UseFloating,
                                    Utilization = LicenseProfileUtilization.NotAvailable
                                };
                                licenseUsage.Add(floatingNotAvailableProfUtilization);
                                _Log.InfoFormat("Floating license for profile {0} not avialble for user {1}. Number of consumed floating licenses for this profile: {2}", profile.Profile.Code, _userId, InUseCount);
                            }
                        }
                    }
                }

                // Ensure at least one profile has been assigned. If none has been assigned..
                if (assignedProfiles.Count == 0)
                {
                    // The user requested no profiles at all.
                    if (_requestedProfiles.Count == 0)
                    {
                        throw new PermissionException(string.Format("There are no license assignments for user {0}.", _userId), PermissionExceptionType.NoLicenseProfiles, LoginIncidentReason.NoLicenseProfilesAssigned, null);
                    }
                    else if (!hasActiveProfile)
                    {
                        // Every requested profile was either inactive or missing from the
                        // customer's license.
                        throw new PermissionException(string.Format("There are no active license assignments for user {0}.", _userId), PermissionExceptionType.NoLicenseProfiles, LoginIncidentReason.NoActiveLicenseProfilesAssigned, licenseUsage);
                    }
                    else
                    {
                        // Reaching this point means every active profile that was found was
                        // floating and none had a free license. A single requested profile makes
                        // that fatal.
                        if (_requestedProfiles.Count == 1)
                        {
                            throw new PermissionException(string.Format("There are no available licenses for user {0}. All floating licenses have already been consumed.", _userId), PermissionExceptionType.NoAvailableLicense, LoginIncidentReason.AvailableLicenseUnavailable, licenseUsage);
                        }
                        // else go ahead.. (only part of the assigned profiles was assigned successfully, but there still may be some functionality to use)
                    }
                }

                // Create total permission set.
                Permissions allPermissions = assignedProfiles.Select(licenseProfileAssignment => licenseInfo.AquaLicenseProfileInstances[licenseProfileAssignment.ProfileCode].Profile.Permissions).
                    Aggregate((set1, set2) => new Permissions(set1.Union(set2).ToList()));

                // Check whether the user has permission to login using selected client.
                Permission requiredLoginPermission = 
                    ReferencePermissionSet.Instance.GetLoginPermissionByClientType(_clientType);
                // Checked against the union of the granted profiles' permissions, so one granting
                // profile is enough for login.
                if (!allPermissions.HasPermission(requiredLoginPermission))
                {
                    throw new PermissionException(string.Format("No required login permission for user {0} in client {1}.", _userId, _clientType), PermissionExceptionType.NoPermissionToLogin, LoginIncidentReason.MissingLoginPermission, licenseUsage);
                }

                // Aggregate without a seed needs a non-empty sequence. Both lists are non-empty
                // here because assigned profiles are drawn from the requested ones.
                var requstedProfilesStr = _requestedProfiles.Select(p => p.ProfileCode).Aggregate((s1, s2) => s1 + "," + s2);
                var assignedProfilesWithFloatingMarkStr = assignedProfiles.Select(a => string.Format("[{0}/Floating:{1}]", a.ProfileCode, a.ConsumedAsFloating)).Aggregate((s1, s2) => s1 + "," + s2);
                _Log.InfoFormat("Registering new license assignment for user {0}. Assigned profiles: {1} (requested: {2})", _userId, assignedProfilesWithFloatingMarkStr, requstedProfilesStr);

                // Duplicate logins are detected only on a private server and are only logged. Any
                // failure while collecting the details is logged and never blocks the login.
                if (ServerPropertyHelper.IsPrivateServer())
                {
                    try
                    {
                        //For the same user for whom the login is happening. Should be empty
                        AquaLicenseAssignment clientType = _Cache.Values.FirstOrDefault(ala => ala.UserId == _userId);

                        // clientType holds the first existing assignment of this user in any
                        // customer. Clients whose id starts with "Sync" are left out of
                        // duplicate-login logging.
                        if (!(_clientId != null && _clientId.StartsWith("Sync")))
                        {
                            if (clientType != null)
                            {
                                // Duplicated login detected! Collect important details.
                                var clientIdInfo = clientType.ClientId == _clientId ? $"Same client id '{_clientId}'" : $"Different client ids '{clientType.ClientId}' (active) vs '{_clientId}' (new)";
                                SessionInfo oldSessionInfo = SecurityManager.GetSessionById(clientType.SessionId);
                                // LastAction is taken as a tick count.
                                DateTime oldSessionWorkingTime = new DateTime(oldSessionInfo.LastAction);
                                string msg = $"Multiple login detected for user {_userName} (id:{_userId}). {clientIdInfo}. Previous session was last touched at {oldSessionWorkingTime:yyyy.MM.dd HH:mm:ss} ({(int)(DateTime.Now - oldSessionWorkingTime).TotalSeconds} seconds ago)";
                                _LogDuplicatedLogins.WarnFormat(msg);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _Log.Error(ex);
                    }
                }

                // Create user license assignment.
                AquaLicenseAssignment result = new AquaLicenseAssignment(_customerId, _sessionKey, _userId, _clientId, assignedProfiles, licenseUsage, allPermissions);

                // Added only after all checks have passed, so a rejected login consumes no
                // floating license.
                _Cache.Add(_sessionKey, result);

                _licenseUsage = licenseUsage;
                return result;
            }
        }



        /// <summary>
        /// Floating usage is counted from the cache, so removing the session frees its floating
        /// licenses. An unknown key is a no-op.
        /// </summary>
        public void UnRegisterAssignment(string _sessionKey)
        {
            lock (_Cache)
            {
                _Cache.Remove(_sessionKey);
            }
        }


        private AquaLicenseAssignment GetAssignmentBySession(string _sessionKey)
        {
            lock (_Cache)
            {
                if (_Cache.ContainsKey(_sessionKey))
                {
                    return _Cache[_sessionKey];
                }
                else
                {
                    return null;
                }
            }
        }
        
        /// <summary>
        /// Returns null for an unknown session. Profiles no longer in the customer's license are
        /// skipped with a warning, so the result can hold fewer profiles than were assigned.
        /// </summary>
        public LicenseProfiles GetAssignedLicenseProfiles(int _customerId, string _sessionKey)
        {

            lock (_Cache)
            {
                AquaLicenseAssignment assig = GetAssignmentBySession(_sessionKey);

                if (assig == null)
                {
                    return null;
                }

                // Obtain valid profiles so as to access actual profile data.
                CustomerLicensesInfo licenseInfo = ServerLicenseManager.GetLicenseInfoForCustomerReadOnly(_customerId);

                List<LicenseProfile> profiles = new List<LicenseProfile>();
                
                foreach (AquaLicenseProfileAssignment assProf in assig.AssignedProfiles)
                {
                    if (!licenseInfo.AquaLicenseProfileInstances.ContainsKey(assProf.ProfileCode))
                    {
                        _Log.WarnFormat("Profile code {0} not found!", assProf.ProfileCode);
                        continue;
                    }
                    LicenseProfile profile = licenseInfo.AquaLicenseProfileInstances[assProf.ProfileCode].Profile;
                    profiles.Add(profile);
                }

                LicenseProfiles result = new LicenseProfiles
                {
                    Profiles = profiles
                };

                return result;
            }
        }


        /// <summary>
        /// An unknown session reports false.
        /// </summary>
        public bool IsRequiresLogout(string _sessionKey)
        {
            lock (_Cache)
            {
                AquaLicenseAssignment assig = GetAssignmentBySession(_sessionKey);
                if (assig == null)
                {
                    return false;
                }
                return assig.RequiresLogout;
            }
        }

        /// <summary>
        /// Returns false when the session has no assignment; otherwise flags it.
        /// </summary>
        public bool MarkRequiresLogout(string _sessionKey)
        {
            lock (_Cache)
            {
                AquaLicenseAssignment assig = GetAssignmentBySession(_sessionKey);
                if (assig == null)
                {
                    return false;
                }
                assig.RequiresLogout = true;
                return true;
            }
        }

        /// <summary>
        /// Flags every session of the user within that customer and reports whether any session was
        /// found.
        /// </summary>
        public bool MarkRequiresLogout(int customerId, int _userId)
        {
            lock (_Cache)
            {
                bool anyAssignment = false;
                foreach (var key in _Cache.Keys.ToList())
                {
                    var assig = _Cache[key];
                    if (assig.CustomerId == customerId && assig.UserId == _userId)
                    {
                        assig.RequiresLogout = true;
                        anyAssignment = true;
                    }
                }
                return anyAssignment;
            }
        }

        /// <summary>
        /// Returns the number of floating licenses for profile _profileCode consumed by the sessions of the customer
        /// </summary>
        /// <param name="customerId">Customer Id</param>
        /// <param name="userId">Current user Id</param>
        /// <param name="_profileCode">Profile code</param>
        /// <returns>Number of consumed floating licenses for profile _profileCode. One floating license covers up to five sessions of the same user;
        /// the sessions of the current user are rounded down, those of other users are rounded up.</returns>
        private int GetCountOfConsumedFloatingLicenses(int customerId, int userId, string _profileCode)
        {
            lock (_Cache)
            {
                // Sessions of the same user that hold the profile as floating are grouped. Other
                // users round up and the current user rounds down, because the session being
                // registered is not cached yet. For example, another user with 6 sessions counts
                // 2, another with 1 session counts 1, and the current user with 4 sessions counts
                // 0, giving 3.
                int result = _Cache.Values.Where(ala => ala.CustomerId == customerId && ala.AssignedProfiles.Any(assP => assP.ProfileCode == _profileCode && assP.ConsumedAsFloating)).
                                               GroupBy(us => us.UserId).
                                               Sum(a => (a.Count() + (a.Key == userId ? 0 : 4)) / 5);

                return result;
            }
        }

        /// <summary>
        /// Gathers statistics for _customerId.
        /// Enumerates the license assignments of all sessions of the customer
        /// and maps them to one list of user activity infos.
        /// </summary>
        public IList<UserLastActivityInfo> PrepareStatistics(int _customerId)
        {
            // Filters by the customer of the live session from SecurityManager, not by the
            // customer id stored in the assignment. Every cached session must therefore be known
            // there.
            lock (_Cache)
            {
                List<UserLastActivityInfo> resultList = new List<UserLastActivityInfo>();
                foreach (AquaLicenseAssignment assignment in _Cache.Values)
                {
                    SessionInfo sess = SecurityManager.GetSessionById(assignment.SessionId);
                    if (sess.CustomerId != _customerId)
                    {
                        continue;
                    }

                    var stat = new UserLastActivityInfo
                    {
                        UserId = assignment.UserId,
                        LicenseUsage = assignment.LicenseUsage,
                        ClientId = assignment.ClientId,
                        State = UserSessionState.LoggedIn,
                        LastActivity = new DateTime(sess.LastAction)
                    };

                    resultList.Add(stat);
                }
                return resultList;
            }
        }

        /// <summary>
        /// Drops every session's assignment, which also frees all floating licenses.
        /// </summary>
        public void ResetCache()
        {
            lock (_Cache)
            {
                _Cache.Clear();
            }
        }
    }

    /// <summary>
    /// Holds data about license assignment of a user.
    /// </summary>
    class AquaLicenseAssignment
    {
        /// <summary>
        /// RequiresLogout is not set by the constructor, so it starts false until
        /// MarkRequiresLogout sets it.
        /// </summary>
        private int _CustomerId;
        private int _UserId;
        private string _SessionId;
        private string _ClientId;
        private IList<AquaLicenseProfileAssignment> _AssignedProfiles;
        private LicenseProfilesUtilizationInfo _LicenseUsage;
        private Permissions _AllPermissions;
        private bool _RequiresLogout;

        /// <summary>
        /// A reference to assigned license info
        /// </summary>
        internal IList<AquaLicenseProfileAssignment> AssignedProfiles
        {
            get { return _AssignedProfiles; }
            set { _AssignedProfiles = value; }
        }

        /// <summary>
        /// An id of a customer the user belongs to
        /// </summary>
        public int CustomerId
        {
            get { return _CustomerId; }
            set { _CustomerId = value; }
        }

        /// <summary>
        /// An id of a user the user assignment belongs to
        /// </summary>
        public int UserId
        {
            get { return _UserId; }
            set { _UserId = value; }
        }

        /// <summary>
        /// A seesion id of a user
        /// </summary>
        public string SessionId
        {
            get { return _SessionId; }
            set { _SessionId = value; }
        }
      
        /// <summary>
        /// Holds aggregated licenses of the user
        /// </summary>
        public Permissions AllPermissions
        {
            get { return _AllPermissions; }
            set { _AllPermissions = value; }
        }
       
        /// <summary>
        /// A client id the user session is connected to
        /// </summary>
        public string ClientId
        {
            get { return _ClientId; }
            set { _ClientId = value; }
        }


        /// <summary>
        /// Whether the session has to be logged out.
        /// </summary>
        public bool RequiresLogout
        {
            get { return _RequiresLogout; }
            set { _RequiresLogout = value; }
        }

        /// <summary>
        /// Info about license profiles assigned to this session
        /// </summary>
        public LicenseProfilesUtilizationInfo LicenseUsage
        {
            get { return _LicenseUsage; }
            set { _LicenseUsage = value; }
        }

        /// <summary>
        /// The given lists and usage info are kept as passed, not copied.
        /// </summary>
        public AquaLicenseAssignment(int _customerId, string _sessionId, int _userId, string _clientId, IList<AquaLicenseProfileAssignment> _assignedProfiles, 
            LicenseProfilesUtilizationInfo _licenseUsage,
            Permissions _allPermissions)
        {
            _CustomerId = _customerId;
            _SessionId = _sessionId;
            _UserId = _userId;
            _ClientId = _clientId;
            _AssignedProfiles = _assignedProfiles;
            _AllPermissions = _allPermissions;
            _LicenseUsage = _licenseUsage;
        }
    }

    /// <summary>
    /// A profile assigned to a user
    /// </summary>
    class AquaLicenseProfileAssignment
    {
        /// <summary>
        /// A code (name) of a license profile
        /// </summary>
        public string ProfileCode { get; set; }

        /// <summary>
        /// Whether the profile has been assigned using floating license
        /// </summary>
        public bool ConsumedAsFloating { get; set; }
    }
}
