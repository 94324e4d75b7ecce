using System;
using System.Collections.Generic;
using System.Linq;
using aqua.SyncJira.Dto;
using System.Collections;
using aqua.Dto;
using aqua.DataAccess;
using aqua.BusinessLogic;
using aqua.SyncJira.Configuration;
using aqua.SyncJira.Rest;
using aqua.Utils;
using aqua.SyncJira.Common.Exceptions;
using aqua.Dto.Attachments;

namespace aqua.SyncJira.Common
{
    /// <summary>
    /// A helper class to provide functionallity for rtf Jira attachment screenshots
    /// </summary>
    public static class JiraRtfScreenShotsHelper
    {
        /// <summary>
        /// Gets the actual picture data from (uncompressed) rtf screen shot data
        /// </summary>
        /// <param name="_screenShotData">The rtf picture data</param>
        /// <param name="_screenShotInfo">The picture info out of the picture dto</param>
        /// <returns>the picture data without rtf contents</returns>
        public static string GetActualPictureDataFromScreenShot(byte[] _screenShotData, ScreenShotInfo _screenShotInfo)
        {
            // A missing input yields null instead of an exception; only a screenshot that is not
            // RTF is rejected.
            if (_screenShotData == null || _screenShotInfo == null) return null;
            if (!RtfScreenShotsHelper.IsRtfScreenshot(_screenShotInfo)) throw new NotSupportedException();
            // Compressed data has to be expanded before it is turned into text, otherwise the RTF
            // markers below are not found.
            if (_screenShotInfo.IsCompressed) _screenShotData = CompressionHelper.ExpandByteArray(_screenShotData);
            return ExtractPictureDataFromRtfPicture(RtfScreenShotsHelper.ScreenShotBytesToString(_screenShotData, false));
        }

        /// <summary>
        /// Extracts the actual picture data from rtf image
        /// </summary>
        /// <param name="_rtfImage">The rtf image</param>
        /// <returns>The actual image data from the rtf image</returns>
        public static string ExtractPictureDataFromRtfPicture(string _rtfImage)
        {
            if (String.IsNullOrEmpty(_rtfImage)) return null;
            if (!_rtfImage.StartsWith("{\\pict")) throw new ArgumentException("The provided string is not a valid RTF image. It must start with {\\pict", "_rtfImage");
            if (!_rtfImage.EndsWith("}")) throw new ArgumentException("The provided string is not a valid RTF image. It must end with }", "_rtfImage");
            // The hex picture data is taken to be everything after the last space. For
            // "{\pict\pngblip 89AB}" the index is 14, and the substring starts at 15 with length
            // 20-14-2=4, which gives "89AB" and leaves out the closing brace.
            int _imageDataStartIndex = _rtfImage.LastIndexOf(' ');
            // Line breaks inside the hex block are removed, so a caller always gets one continuous
            // string.
            return _rtfImage.Substring(_imageDataStartIndex + 1, _rtfImage.Length - _imageDataStartIndex - 2).Replace("\r\n", "").Trim();
        }
    }

    /// <summary>
    /// Manages task checkpoints for the Jira sync
    /// </summary>
    internal class JiraSyncCheckpointFields
    {
        /// <summary>
        /// Fields containing special parameters
        /// </summary>
        public List<Tuple<JiraFieldMapping, object>> Special { get; set; } = new List<Tuple<JiraFieldMapping, object>>();

        /// <summary>
        /// Fields containing some change
        /// </summary>
        public Dictionary<string, object> Changed { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// The fields which should be skipped while syncing
        /// </summary>
        public HashSet<string> Skipped { get; set; } = new HashSet<string>();
    }

    /// <summary>
    /// Handles the syncitems of the jira sync
    /// </summary>
    public class JiraSyncDataManager
    {
        /// <summary>
        /// Gets the synchronization items by remote ids.
        /// </summary>
        /// <param name="_syncModuleConfigurationId">The synchronization module configuration identifier.</param>
        /// <param name="_remoteIdList">The remote identifier list.</param>
        /// <returns></returns>
        public static IList<JiraSyncItem> GetSyncItemsByRemoteIds(int _syncModuleConfigurationId, List<string> _remoteIdList)
        {
            // Each stored item is wrapped so its status and sync data can be read through the
            // Jira-specific view.
            return SynchronizationDataManager.GetSyncItemsByRemoteIds(_syncModuleConfigurationId, _remoteIdList).Select(si => new JiraSyncItem(si)).ToList();
        }

        /// <summary>
        /// Gets the synchronization items by local ids.
        /// </summary>
        /// <param name="_syncModuleConfigurationId">The synchronization module configuration identifier.</param>
        /// <param name="_baseObjectIds">The base object ids.</param>
        /// <returns></returns>
        public static IList<JiraSyncItem> GetSyncItemsByLocalIds(int _syncModuleConfigurationId, IList<int> _baseObjectIds)
        {
            return SynchronizationDataManager.GetSyncItemsByLocalIds(_syncModuleConfigurationId, _baseObjectIds).Select(si => new JiraSyncItem(si)).ToList();
        }

        /// <summary>
        /// Gets the synchronization items by local ids.
        /// </summary>
        /// <param name="_baseObjectId">The base object id</param>
        /// <returns></returns>
        public static IList<JiraSyncItem> GetSyncItemsByLocalId(int _baseObjectId)
        {
            // Local ids are stored as strings, so the integer id is converted before the query.
            return SynchronizationDataManager.GetSyncItemsByLocalId(_baseObjectId.ToString()).Select(si => new JiraSyncItem(si)).ToList();
        }

        /// <summary>
        /// Gets the synchronization items by status.
        /// </summary>
        /// <param name="_syncModuleConfigurationId">The synchronization module configuration identifier.</param>
        /// <param name="_statuses">The statuses.</param>
        /// <returns></returns>
        public static IList<JiraSyncItem> GetSyncItemsByStatus(int _syncModuleConfigurationId, IEnumerable<JiraSyncItemStatus> _statuses)
        {
            // Jira statuses are persisted as their integer values in the module-specific status
            // field, so they are cast before the lookup.
            return SynchronizationDataManager.GetSyncItemsByStatuses(_syncModuleConfigurationId, _statuses.Select(s => (int)s).ToArray()).Select(si => new JiraSyncItem(si)).ToList();
        }

        /// <summary>
        /// Saves the synchronization item.
        /// </summary>
        /// <param name="_syncItem">The synchronization item.</param>
        public static void SaveSyncItem(JiraSyncItem _syncItem)
        {
            // Reading SyncItem writes any loaded sync data back into its XML first, so changes
            // made through SyncItemData are saved as well.
            SynchronizationDataManager.SaveSyncItem(_syncItem.SyncItem);
        }

        /// <summary>
        /// All available syncitem states of the JiraSync
        /// </summary>
        private static List<JiraSyncItemStatus> _JiraSyncItemStatusValues = Enum.GetValues(typeof(JiraSyncItemStatus)).Cast<JiraSyncItemStatus>().ToList();
    }

    /// <summary>
    /// Represents a jiraSyncItem
    /// </summary>
    public class JiraSyncItem
    {
        /// <summary>
        /// Creates a new jiraSyncItem
        /// </summary>
        public JiraSyncItem()
        {
            _SyncItem = new aqua.Dto.Sync.SyncItem();
        }

        /// <summary>
        /// Creates a new jiraSyncItem out of a given syncItem Dto
        /// </summary>
        /// <param name="_syncItem"></param>
        public JiraSyncItem(aqua.Dto.Sync.SyncItem _syncItem)
        {
            _SyncItem = _syncItem;
        }

        /// <summary>
        /// Gets the syncItem Dto from this jiraSyncItem
        /// </summary>
        public aqua.Dto.Sync.SyncItem SyncItem
        {
            get
            {
                // The XML is rebuilt only when the parsed data was loaded; otherwise the stored
                // XML is returned unchanged.
                if (_SyncItemData != null) _SyncItem.SyncDataXml = _SyncItemData.ToXml();
                return _SyncItem;
            }
        }

        #region Readwrite properties

        /// <summary>
        /// The id of this sync item
        /// </summary>
        public int Id { get { return _SyncItem.Id; } set { _SyncItem.Id = value; } }

        /// <summary>
        /// The id of the node to which this item belongs
        /// </summary>
        public int SyncModuleConfigurationId { get { return _SyncItem.SyncModuleConfigurationId; } set { _SyncItem.SyncModuleConfigurationId = value; } }

        /// <summary>
        /// The status of the current jiraSyncItem
        /// </summary>
        public JiraSyncItemStatus SyncStatus
        {
            get { return (JiraSyncItemStatus)_SyncItem.ModuleSpecificStatus; }
            set
            {
                // Setting the Jira status also sets the generic status. Locked-object failures map
                // to FailedWithRetry, no-retry failures map to FailedNoRetry, and every other
                // value resets it to Default.
                _SyncItem.ModuleSpecificStatus = (int)value;
                switch (value)
                {
                    case JiraSyncItemStatus.FailedPullObjectLocked:
                    case JiraSyncItemStatus.FailedPushObjectLocked:
                    case JiraSyncItemStatus.FailedAutoMergeObjectLocked:
                        _SyncItem.SyncStatus = aqua.Dto.SyncItemStatus.FailedWithRetry;
                        break;
                    case JiraSyncItemStatus.FailedPullNoRetry:
                    case JiraSyncItemStatus.FailedPushNoRetry:
                    case JiraSyncItemStatus.FailedAutoMergeNoRetry:
                        _SyncItem.SyncStatus = aqua.Dto.SyncItemStatus.FailedNoRetry;
                        break;
                    default:
                        _SyncItem.SyncStatus = aqua.Dto.SyncItemStatus.Default;
                        break;
                }
            }
        }

        /// <summary>
        /// Represents if the item has to be deleted
        /// </summary>
        public bool Deleted { get { return _SyncItem.Deleted; } set { _SyncItem.Deleted = value; } }

        /// <summary>
        /// The id of the aqua object 
        /// </summary>
        public int LocalId
        {
            get
            {
                // An empty stored id is normalised to "0" inside the wrapped item, so this getter
                // can change the object it reads. A non-numeric value still makes int.Parse throw.
                if (String.IsNullOrEmpty(_SyncItem.LocalId)) _SyncItem.LocalId = "0";
                return int.Parse(_SyncItem.LocalId);
            }
            set { _SyncItem.LocalId = value.ToString(); }
        }

        /// <summary>
        /// The id of the issue in Jira
        /// </summary>
        public string RemoteId { get { return _SyncItem.RemoteId; } set { _SyncItem.RemoteId = value; } }

        /// <summary>
        /// The Jira project key
        /// </summary>
        public string RemoteKey { get { return _SyncItem.RemoteKey; } set { _SyncItem.RemoteKey = value; } }

        /// <summary>
        /// The modified date of the aqua object
        /// </summary>
        public DateTime PullLocalModifiedDate { get { return _SyncItem.PullLocalModifiedDate; } set { _SyncItem.PullLocalModifiedDate = value; } }

        /// <summary>
        /// The modified date of the issue in Jira
        /// </summary>
        public DateTime PullRemoteModifiedDate { get { return _SyncItem.PullRemoteModifiedDate; } set { _SyncItem.PullRemoteModifiedDate = value; } }

        /// <summary>
        /// The last modified date of the aqua object
        /// </summary>
        public DateTime PushLocalModifiedDate { get { return _SyncItem.PushLocalModifiedDate; } set { _SyncItem.PushLocalModifiedDate = value; } }

        /// <summary>
        /// The last modified date of the Jira issue
        /// </summary>
        public DateTime PushRemoteModifiedDate { get { return _SyncItem.PushRemoteModifiedDate; } set { _SyncItem.PushRemoteModifiedDate = value; } }

        /// <summary>
        /// The internal sync item data
        /// </summary>
        public Dto.SyncDataXml.SyncItemData SyncItemData { get { if (_SyncItemData == null) _SyncItemData = aqua.SyncJira.Dto.SyncDataXml.SyncItemData.FromXml(_SyncItem.SyncDataXml); return _SyncItemData; } }

        /// <summary>
        /// The last error Mesaage
        /// </summary>
        public string LastErrorMessage { get { return _SyncItem.LastErrorMessage; } set { _SyncItem.LastErrorMessage = value; } }

        // The syncDataXml
        private aqua.Dto.Sync.SyncItem _SyncItem;

        // The internal data of the SyncDataXml field
        private aqua.SyncJira.Dto.SyncDataXml.SyncItemData _SyncItemData;

        #endregion

    }

    /// <summary>
    /// Maps aqua users to Jira users and back. Jira users that are found are cached in _RemoteUsers
    /// until the next Init.
    /// </summary>
    public class JiraUserHelper : IJiraUserHelper
    {
        private static log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(JiraUserHelper));

        public JiraUserHelper()
        { 
        
        }

        public void Init(IJiraSyncRestClient _restClient, aqua.Dto.User _localSyncUser, IList<aqua.Dto.User> _localUsers)
        {
            _RestClient = _restClient;
            _LocalSyncUser = _localSyncUser;
            // The remote user cache is cleared because matches made against an earlier client or
            // user list are no longer valid.
            _RemoteUsers.Clear();
            _LocalUsers = _localUsers;
            // ToDictionary throws on a duplicate Id. Users whose UserName is null are left out of
            // the name index below, and duplicate user names also throw.
            _LocalUsersById = _localUsers.ToDictionary(u => u.Id);
            _LocalUsersByUserName = _localUsers.Where(u => u.UserName != null).ToDictionary(u => u.UserName);
        }

        public IList<aqua.Dto.User> AquaUsers { get { return _LocalUsers; } }

        public JiraUser MapAquaUserToJira(aqua.Dto.User _aquaUser)
        {
            if (_aquaUser == null) return null;

            // Is the user already mapped locally
            JiraUser _jiraUser = FindRemoteUser(_RemoteUsers, _aquaUser);
            // Jira user searches go to the REST client, so the cache is checked first to avoid a
            // remote call.
            if (_jiraUser != null) return _jiraUser;                                                                  

            // Do a search for email address
            if (_aquaUser.Email != null)
            {
                // Each search result is filtered again by FindRemoteUser, because the search can
                // return users who do not really match.
                _jiraUser = FindRemoteUser(_RestClient.SearchJiraUser(_aquaUser.Email), _aquaUser);
                if (_jiraUser != null)
                {
                    _RemoteUsers.Add(_jiraUser);
                    return _jiraUser;
                }
            }

            // Do a search for username
            _jiraUser = FindRemoteUser(_RestClient.SearchJiraUser(_aquaUser.UserName), _aquaUser);
            if (_jiraUser != null)
            {
                _RemoteUsers.Add(_jiraUser);
                return _jiraUser;
            }

           string _jiraConformFullname = GetJiraConformFullname(_aquaUser);
           // An empty full name means neither first name nor surname is set; searching with it
           // would not identify anyone.
           if(_jiraConformFullname.Length > 0) 
           {
                _jiraUser = FindRemoteUser(_RestClient.SearchJiraUser(_jiraConformFullname), _aquaUser);
                if (_jiraUser != null)
                {
                    _RemoteUsers.Add(_jiraUser);
                    return _jiraUser;
                }
            }

            // The method throws instead of returning null when a user cannot be matched, so
            // callers need to handle JiraSyncUnexpectedValueException.
            throw new JiraSyncUnexpectedValueException(String.Format("No Jira user found for aqua user {0}(id={1})", _aquaUser.UserName, _aquaUser.Id));
        }

        public aqua.Dto.User GetAquaUserById(int _userId)
        {
            if (!_LocalUsersById.TryGetValue(_userId, out aqua.Dto.User _user))
            {
                throw new JiraSyncUnexpectedValueException($"The aqua user with id {_userId} was not found (maybe not assigned to the project or delete");
            }
            return _user;
        }

        public aqua.Dto.User GetAquaUserByUserName(string _userName)
        {
            if (_userName == null) return null;
            if (!_LocalUsersByUserName.TryGetValue(_userName, out aqua.Dto.User _user)) return null;
            return _user;
        }

        public aqua.Dto.User ResolveAquaUserInCustomer(int _userId)
        {
            // -1 stands for an unknown user and never reaches the database.
            if (_userId == aqua.Dto.User.UNKNOWN_USER_ID) return aqua.Dto.User.UnknownUser;

            if (_LocalUsersById.ContainsKey(_userId)) return _LocalUsersById[_userId];

            aqua.Dto.User _user;
            // An existing NHibernate session is reused; otherwise a read-only session is opened
            // only for this one lookup.
            if (NHibernateHelper.IsSession())
            {
                _user = aqua.DataAccess.UserDataManager.GetUserInfo(_userId, false);
            }
            else
            {
                using (new aqua.DataAccess.NHibernateSupport.ReadOnlySessionScope())
                {
                    _user = aqua.DataAccess.UserDataManager.GetUserInfo(_userId, false);
                }
            }

            // A user missing from the database maps to NoUser, not null, so callers can tell it
            // apart from UnknownUser.
            if (_user == null) return aqua.Dto.User.NoUser;
            return _user;
        }

        public aqua.Dto.User MapJiraUser(JiraUser _jiraUser, bool _fallbackToSyncUser)
        {
            // Matching runs from strictest to loosest: e-mail, login name, exact display name,
            // letters-only display name, ranked fuzzy match, and finally the sync user.
            if (_jiraUser == null) return null;

            // 1. Check if the email is identical locally
            if (_jiraUser.emailAddress != null)
            {
                foreach (aqua.Dto.User _localUser in _LocalUsersById.Values)
                {
                    if (_localUser.Email != null && _localUser.Email.Equals(_jiraUser.emailAddress, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return _localUser;
                    }
                }
            }

            // 2. Check if the username is identical locally
            foreach (aqua.Dto.User _localUser in _LocalUsersById.Values)
            {
                if (String.Equals(_localUser.UserName, _jiraUser.name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return _localUser;
                }
            }

            // 3. Try to find the user with the same display name or a similar one
            if (_jiraUser.displayName != null)
            {
                var _usersByName = _LocalUsersById.Values.ToLookup(a => GetJiraConformFullname(a), a => a);
                // A lookup returns an empty sequence for a missing key, so there is no exception
                // when no local name matches.
                var _matchResults = _usersByName[_jiraUser.displayName];

                // 3.1 look for an exact match
                if (_matchResults.Any())
                {
                    return _matchResults.First();
                }

                // 3.2 Compare the letters of the names only
                string _jiraUserLettersOnly = new string(_jiraUser.displayName.Where(Char.IsLetter).ToArray());
                // Very short letter strings are skipped, because two or fewer letters would match
                // too many names.
                if (_jiraUserLettersOnly.Length > 2)
                {
                    foreach (aqua.Dto.User _localUser in _LocalUsersById.Values)
                    {
                        string _localUserLettersOnly = new string(GetJiraConformFullname(_localUser).Where(Char.IsLetter).ToArray());
                        if (_jiraUserLettersOnly.Equals(_localUserLettersOnly, StringComparison.OrdinalIgnoreCase))
                        {
                            return _localUser;
                        }
                    }
                }

                // 3.3 Match an order string of the jira user to the local users
                List<string> _matchedLocalUserNames = MappingHelper.MatchAndOrder(_jiraUser.displayName, _usersByName.Select(a => a.Key).ToList());
                // Only the first five ranked names are tried, which limits the number of REST
                // searches this step makes.
                for (int ixMatch=0; ixMatch < _matchedLocalUserNames.Count && ixMatch < 5; ixMatch++)
                {
                    foreach (aqua.Dto.User _localUser in _usersByName[_matchedLocalUserNames[ixMatch]])
                    {
                        // A candidate is accepted only when searching its e-mail returns the same
                        // Jira accountId, which confirms the loose name match. A local user
                        // without an e-mail is still searched with a null value.
                        JiraUser _matchingJiraUser = _RestClient.SearchJiraUser(_localUser.Email).FirstOrDefault(a => a.accountId == _jiraUser.accountId);
                        if (_matchingJiraUser != null)
                        {
                            return _localUser;
                        }
                    }
                }
            }

            // 4. Take sync user (ex. admin)
            if (_fallbackToSyncUser)
            {
                // The fallback is logged as a warning because changes are then attributed to the
                // sync user instead of the real person.
                _Log.WarnFormat("No local user found for Jira user {0}(email={1}). Using sync user instead", _jiraUser.name, _jiraUser.emailAddress);
                return _LocalSyncUser;
            }

            throw new JiraSyncUnexpectedValueException(String.Format("No local user found for Jira user {0}(email={1})", _jiraUser.name, _jiraUser.emailAddress));
        }

        public JiraUser GetJiraUserByUserName(string _userName)
        {
            // Both the cache and the search results are compared by login name ignoring case; null
            // is returned when neither has a match.
            JiraUser _user = _RemoteUsers.Where(u => String.Equals(u.name, _userName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            if (_user != null)  return _user;

            _user = _RestClient.SearchJiraUser(_userName).Where(u => String.Equals(u.name, _userName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            if (_user != null)
            {
                _RemoteUsers.Add(_user);
                return _user;
            }

            return null;
        }

        private List<JiraUser> _RemoteUsers = new List<JiraUser>();
        private IList<aqua.Dto.User> _LocalUsers = new List<aqua.Dto.User>();
        private Dictionary<int, aqua.Dto.User> _LocalUsersById = new Dictionary<int, aqua.Dto.User>();
        private Dictionary<string, aqua.Dto.User> _LocalUsersByUserName = new Dictionary<string, aqua.Dto.User>();

        private IJiraSyncRestClient _RestClient;
        private aqua.Dto.User _LocalSyncUser;

        /// <summary>
        /// Returns the first entry matching by e-mail, then by full name, then by login name. The
        /// order of checks decides which user wins when several entries qualify.
        /// </summary>
        private static JiraUser FindRemoteUser(List<JiraUser> _jiraUsers, aqua.Dto.User _aquaUser)
        {
            if (_jiraUsers.Count == 0) return null;

            // search for the identical email address
            if (_aquaUser.Email != null)
            {
                foreach (JiraUser _jiraUser in _jiraUsers)
                {
                    if (_jiraUser.emailAddress != null && _jiraUser.emailAddress.Equals(_aquaUser.Email, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return _jiraUser;
                    }
                }
            }

            // search for the jira conform username
            string _jiraConformFullname = GetJiraConformFullname(_aquaUser);
            if (_jiraConformFullname.Length > 0)
            {
                foreach (JiraUser _jiraUser in _jiraUsers)
                {
                    // The display name must match exactly, including letter case and spacing.
                    if (_jiraConformFullname == _jiraUser.displayName)
                    {
                        return _jiraUser;
                    }
                }
            }

            // search for name
            foreach (JiraUser _jiraUser in _jiraUsers)
            {
                if (String.Equals(_aquaUser.UserName, _jiraUser.name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return _jiraUser;
                }
            }

            return null;
        }

        public static string GetJiraConformFullname(aqua.Dto.User _aquaUser)
        { 
            // A missing part is left out along with its space. First "Ann" and surname "Lee" give
            // "Ann Lee"; a first name only gives "Ann " with a trailing space; a surname only
            // gives "Lee".
            return (_aquaUser.FirstName != null ? _aquaUser.FirstName + " " : "") + (_aquaUser.Surname != null ? _aquaUser.Surname : "");
        }
    }
}
