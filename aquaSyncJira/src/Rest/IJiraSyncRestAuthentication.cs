using System.Collections.Generic;
using System.Net;
using RestSharp;

namespace aqua.SyncJira.Rest
{
    /// <summary>
    /// Adds the authentication data to the clients used to communicate with jira
    /// </summary>
    public interface IJiraSyncRestAuthentication
    {
        /// <summary>
        /// WebClient is used for raw downloads, RestClient for API calls; both must carry the same
        /// credentials.
        /// </summary>
        void AddAuthentication(WebClient webClient);

        void AddAuthentication(RestClient restClient);

        /// <summary>
        /// Whether requests may go through the configured proxy for this authentication method.
        /// </summary>
        bool AllowProxy { get; }

        /// <summary>
        /// Headers for requests made without either client.
        /// </summary>
        Dictionary<string, string> GetAuthenticationHeaders();
    }
}
