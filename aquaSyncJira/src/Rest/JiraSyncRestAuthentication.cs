using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Text;
using aqua.SyncJira.Configuration;
using Microsoft.Identity.Client;
using RestSharp;
using RestSharp.Authenticators;

namespace aqua.SyncJira.Rest
{
	/// <summary>
	/// Supports Azure EntraID / Windows Entra ID/ formerly Azure Active Directory authentication for the Jira REST API.
	/// </summary>
	public class JiraSyncRestAuthentication : IJiraSyncRestAuthentication
	{
		/// <summary>
		/// Tokens are renewed once they are within this many minutes of expiry.
		/// </summary>
		private static readonly int OAUTH2_REFRESHBEFORETOKENEXPIRYMINUTES = 5;
		private IConfidentialClientApplication _confidentalApp;
		private string _accessToken;
		private DateTimeOffset _tokenExpiry;
		private readonly Dictionary<string, string> _authenticationHeaders;

		/// <summary>
		/// UserName used for basic authentication, or for tool identification with OAUTH2 authentication.
		/// </summary>
		public string UserName { get; }

		/// <summary>
		/// UserPassword used for basic authentication.
		/// </summary>
		public string UserPassword { get; }

		/// <summary>
		/// OauthConfiguration if OAUTH2 authentication is used.
		/// </summary>
		public JiraOauthConfiguration OauthConfiguration { get; }

		public JiraSyncRestAuthentication(string userName, string userPassword, JiraOauthConfiguration oauthConfiguration)
		{
			UserName = userName;
			UserPassword = userPassword;
			OauthConfiguration = oauthConfiguration;

			// Precalc basic authentication and additional headers.
			_authenticationHeaders = new Dictionary<string, string>();
			// A null OAuth configuration selects basic authentication for the whole lifetime of
			// this instance.
			if (OauthConfiguration == null)
			{
				// Basic.
				_authenticationHeaders["Authorization"] = "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(UserName + ":" + UserPassword));
			}
			else
			{
				// Oauth2. The authorization header will be added later. Only add an additional header if it's specified.
				if (!String.IsNullOrWhiteSpace(oauthConfiguration.ExtraHeader))
					if (!oauthConfiguration.ExtraHeader.Equals(oauthConfiguration.TokenHeader))
					{
						// The extra header is stored here only when it differs from the token
						// header; otherwise its value is appended to the token header once a token
						// exists.
						_authenticationHeaders[oauthConfiguration.ExtraHeader] = oauthConfiguration.ExtraHeaderValue;
					}
			}
		}

		/// <summary>
		/// Adds authentication headers to the webClient.
		/// </summary>
		/// <param name="webClient"></param>
		public void AddAuthentication(WebClient webClient)
		{
			// Normal.
			foreach (KeyValuePair<String, String> _curr in _authenticationHeaders)
			{
				webClient.Headers[_curr.Key] = _curr.Value;
			}
		}

		/// <summary>
		/// Adds authentication headers to the restClient.
		/// </summary>
		/// <param name="restClient"></param>
		/// <exception cref="AuthenticationException">Authentication failed</exception>
		public void AddAuthentication(RestClient restClient)
		{
			// Each call on the OAuth path builds a new client application and requests a new
			// token.
			if (OauthConfiguration == null)
			{
				// Default.
				restClient.Authenticator = (new HttpBasicAuthenticator(this.UserName, this.UserPassword));
			}
			else
			{
				// Login to Azure AD.
				_confidentalApp = ConfidentialClientApplicationBuilder.Create(this.OauthConfiguration.ClientId)
					.WithClientSecret(this.OauthConfiguration.ClientSecret)
					.WithAuthority(this.OauthConfiguration.Authority, true) // Validate authority or else "HttpRequestException: Response status code does not indicate success: 404".
					.Build();

				try
				{
					// Read token.
					var _scopes = this.OauthConfiguration.Scope.Split(',').Select(s => s.Trim()).ToArray();
					// Blocks on the async call; any failure here is wrapped in an
					// AuthenticationException below.
					AuthenticationResult _authenticationResult = _confidentalApp.AcquireTokenForClient(_scopes).ExecuteAsync().Result;
					_accessToken = _authenticationResult.AccessToken;
					_tokenExpiry = _authenticationResult.ExpiresOn;
					// A null ExtraHeader never equals TokenHeader, so the plain token header is
					// written.
					if (!OauthConfiguration.TokenHeader.Equals(OauthConfiguration.ExtraHeader, StringComparison.InvariantCulture))
					{
						// These two headers need to be different.
						_authenticationHeaders[OauthConfiguration.TokenHeader] = OauthConfiguration.TokenHeaderPrefix + " " + _accessToken;
					}
					else
					{
						// The headers are the same.
						_authenticationHeaders[OauthConfiguration.TokenHeader] = OauthConfiguration.TokenHeaderPrefix + " " + _accessToken + "," + OauthConfiguration.ExtraHeaderValue;
					}

					// The standard bearer authenticator is used only for a plain Authorization
					// header with no extra header; every other case sends the whole header
					// dictionary.
					if (String.IsNullOrWhiteSpace(OauthConfiguration.ExtraHeader) && OauthConfiguration.TokenHeader.Equals("Authorization"))
						restClient.Authenticator = (new OAuth2AuthorizationRequestHeaderAuthenticator(_accessToken, this.OauthConfiguration.TokenHeaderPrefix));
					else
						restClient.Authenticator = (new RequestHeaderAuthenticator(_authenticationHeaders));
				}
				catch (Exception e)
				{
					throw new AuthenticationException("Retrieving token from '" + this.OauthConfiguration.Authority + "' failed : " + e.Message, e);
				}
			}
		}

		/// <summary>
		/// Silent reauthentication. A second token request is executed if required. Caller must call AddAuthentication again if called.
		/// </summary>
		public void MaintainAuthentication()
		{
			// Basic authentication has no expiry, so only the OAuth path needs refreshing.
			if (OauthConfiguration != null)
			{
				// Check if token expired.
				if (_tokenExpiry <= DateTimeOffset.UtcNow.AddMinutes(OAUTH2_REFRESHBEFORETOKENEXPIRYMINUTES))
				{
					// Silently retrieve new access token.
					var _scopes = this.OauthConfiguration.Scope.Split(',').Select(s => s.Trim()).ToArray();
					// Updates only the token fields, not _authenticationHeaders or the client's
					// authenticator, so AddAuthentication must be called again to send the new
					// token.
					AuthenticationResult authenticationResult = _confidentalApp.AcquireTokenForClient(_scopes).ExecuteAsync().Result;
					this._accessToken = authenticationResult.AccessToken;
					this._tokenExpiry = authenticationResult.ExpiresOn;
				}
			}
			else
			{
				// Nothing to do, basic authentication is on every http packet.
			}
		}

		/// <summary>
		/// The current authentication supports inclusion of proxy addresses in the RestClient/Webclient instance.
		/// </summary>
		public bool AllowProxy
		{
			// Proxies are allowed only with basic authentication.
			get { return OauthConfiguration == null; }
		}

		/// <summary>
		/// Get authentication headers. This could be used to add headers to the PUT/POST/GET requests
		/// to refresh them.
		/// </summary>
		/// <returns></returns>
		public Dictionary<string, string> GetAuthenticationHeaders()
		{
			// Returns a copy, so changing it leaves the stored headers untouched.
			return _authenticationHeaders?.ToDictionary(a => a.Key, a => a.Value);
		}
	}
}
