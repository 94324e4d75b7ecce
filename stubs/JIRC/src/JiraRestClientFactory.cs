// Small stand-in for the JIRC library (Jira REST client), written from this project's callers.
using System;
using System.Collections.Generic;
using System.Net;

namespace JIRC
{
    /// <summary>
    /// Builds Jira REST clients for a server URL, either with HTTP basic authentication
    /// (optionally through a proxy) or with ready-made authentication headers.
    /// </summary>
    public static class JiraRestClientFactory
    {
        /// <summary>
        /// Client that authenticates every call with HTTP basic authentication.
        /// </summary>
        public static IJiraRestClient CreateWithBasicHttpAuth(Uri serverUri, string username, string password, IWebProxy proxy = null)
        {
            return new JiraRestClient(new JiraRestConnection(serverUri, username, password, null, proxy));
        }

        /// <summary>
        /// Client that sends no credentials of its own, only the given headers (for example an
        /// OAuth2 bearer token).
        /// </summary>
        public static IJiraRestClient CreateWithAnonymous(Uri serverUri, IDictionary<string, string> headers = null)
        {
            return new JiraRestClient(new JiraRestConnection(serverUri, null, null, headers, null));
        }
    }
}
