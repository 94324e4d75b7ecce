// Small stand-in for the JIRC library (Jira REST client), written from this project's callers.
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Authenticators;

namespace JIRC
{
    /// <summary>
    /// Failed Jira REST call: carries the HTTP status and the error messages Jira returned.
    /// </summary>
    [Serializable]
    public class RestClientException : Exception
    {
        public RestClientException(string message, HttpStatusCode? statusCode, Exception inner)
            : base(message, inner)
        {
            StatusCode = statusCode;
        }

        protected RestClientException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public HttpStatusCode? StatusCode { get; }
    }

    /// <summary>
    /// One Jira server with its credentials: sends GET requests to the REST v2 API through
    /// RestSharp and parses the JSON answers.
    /// </summary>
    internal class JiraRestConnection
    {
        private readonly RestClient _client;
        private readonly IDictionary<string, string> _headers;

        public JiraRestConnection(Uri serverUri, string username, string password, IDictionary<string, string> headers, IWebProxy proxy)
        {
            if (serverUri == null)
            {
                throw new ArgumentNullException(nameof(serverUri));
            }
            string baseUrl = serverUri.AbsoluteUri;
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            _client = new RestClient(baseUrl);
            if (username != null)
            {
                _client.Authenticator = new HttpBasicAuthenticator(username, password ?? string.Empty);
            }
            if (proxy != null)
            {
                _client.Proxy = proxy;
            }
            _headers = headers;
        }

        /// <summary>
        /// GET of a resource below rest/api/2/, answered as parsed JSON.
        /// </summary>
        public JToken Get(string resource)
        {
            RestRequest request = new RestRequest("rest/api/2/" + resource, Method.GET);
            request.AddHeader("Accept", "application/json");
            if (_headers != null)
            {
                foreach (KeyValuePair<string, string> header in _headers)
                {
                    request.AddHeader(header.Key, header.Value);
                }
            }
            IRestResponse response = _client.Execute(request);
            if (response.ResponseStatus != ResponseStatus.Completed)
            {
                throw new RestClientException("Jira request " + resource + " failed: " + response.ErrorMessage, null, response.ErrorException);
            }
            if (!response.IsSuccessful)
            {
                throw new RestClientException("Jira request " + resource + " failed with " + (int)response.StatusCode + " " + response.StatusDescription
                    + ErrorMessages(response.Content), response.StatusCode, null);
            }
            return JToken.Parse(string.IsNullOrEmpty(response.Content) ? "null" : response.Content);
        }

        private static string ErrorMessages(string content)
        {
            try
            {
                JObject error = JObject.Parse(content);
                List<string> messages = new List<string>();
                if (error["errorMessages"] is JArray list)
                {
                    foreach (JToken message in list)
                    {
                        messages.Add((string)message);
                    }
                }
                if (error["errors"] is JObject fields)
                {
                    foreach (JProperty field in fields.Properties())
                    {
                        messages.Add(field.Name + ": " + field.Value);
                    }
                }
                return messages.Count == 0 ? string.Empty : ": " + string.Join("; ", messages);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
