using System.Collections.Generic;
using System.Net.Sockets;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Customization;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Dto.SyncDataXml;
using aqua.SyncJira.Rest;
using aqua.Utils;

namespace aqua.SyncJira.Common
{
    /// <summary>
    /// A Helper that is used to map Jira users to Aqua and back
    /// </summary>
    public interface IJiraUserHelper
    {
        /// <summary>
        /// Initializes the mapping service with Jira users and the current Aqua User that is the jira sync user
        /// </summary>
        void Init(IJiraSyncRestClient _restClient, User _localSyncUser, IList<User> _localUsers);

        /// <summary>
        /// Aqua users passed to Init.
        /// </summary>
        IList<User> AquaUsers { get; }
        JiraUser MapAquaUserToJira(User _aquaUser);
        User GetAquaUserById(int _userId);
        User GetAquaUserByUserName(string _userName);
        /// <summary>
        /// Looks the user up among the users of the customer, not just the loaded project users.
        /// </summary>
        User ResolveAquaUserInCustomer(int _userId);
        /// <summary>
        /// When no match exists and the flag is set, the sync user from Init is returned instead of
        /// null.
        /// </summary>
        User MapJiraUser(JiraUser _jiraUser, bool _fallbackToSyncUser);
        JiraUser GetJiraUserByUserName(string _userName);
    }
}
