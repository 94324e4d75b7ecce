/*
 * RestSharp authenticator that sends a fixed set of headers given at construction.
 */
using RestSharp;
using System.Collections.Generic;

namespace aqua.SyncJira.Rest
{
    public class RequestHeaderAuthenticator : RestSharp.Authenticators.IAuthenticator
    {
        private Dictionary<string, string> AuthenticationHeaders { get; set; }

        public RequestHeaderAuthenticator(Dictionary<string, string> _authHeaders)
        {
            this.AuthenticationHeaders = _authHeaders;
        }

        /// <summary>
        /// The headers go onto the client as default headers, not onto this request, so they also
        /// apply to requests the client sends after this call.
        /// </summary>
        public void Authenticate(IRestClient client, IRestRequest request)
        {
            client.AddDefaultHeaders(AuthenticationHeaders);
        }
    }
}
