/*
 * Reads Jira settings through the web UI and a few REST endpoints with one cookie-keeping
 * WebClient: a project's workflow scheme and workflow name, workflow XML, custom field option ids
 * with their values, and the screen ids of an issue type. Every public or internal entry point
 * except GetWorkflowNameForWorkFlowSchemeAndIssueId first runs InitAuthenticatedWebClient. That
 * method logs in with basic auth, stores the XSRF token and then leaves authentication to session
 * cookies. Admin pages go through GetWebSudoResponse, which posts the password to the web sudo
 * form. Results are cut out of HTML and JSON with regular expressions or HtmlAgilityPack XPath
 * queries.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.XPath;
using log4net;
using HtmlAgilityPack;
using System.Web;
using System.Text.RegularExpressions;
using aqua.SyncJira.Rest;
using SC = System.Collections.ObjectModel;

namespace aquaSyncConfiguration.Common.Jira
{
  public class JiraWebConnector
  {
    private static ILog _Log = LogManager.GetLogger(typeof(JiraWebConnector));

    /// <summary>
    /// Returned by GetWorkflowNameForWorkFlowSchemeAndIssueId when the scheme id is 0 or the
    /// response holds no workflow entry.
    /// </summary>
    private const string DEFAULT_WORKFLOWNAME = "jira";

    /// <summary>
    /// The cookie that carries the XSRF token after the dashboard request; its value is sent as
    /// atl_token.
    /// </summary>
    private const string TOKENNAME = "atlassian.xsrf.token";
    private const string PARAM_USERNAME = "os_username";
    private const string PARAM_PASSWORD = "os_password";

    private const string URL_DASHBOARD = "secure/Dashboard.jspa";
    private const string PARAM_TOKEN = "atl_token";

    private const string URL_WEBSUDOLOGIN = "secure/admin/WebSudoAuthenticate.jspa";
    /// <summary>
    /// Placeholders: {0} password, {1} destination URL, {2} the destination's query string followed
    /// by '&amp;' or nothing, {3} token. GetWebSudoResponse URL-encodes {0}, {1} and {3}.
    /// </summary>
    private const string POSTDATA_WEBSUDOLOGIN = "webSudoPassword={0}&webSudoDestination={1}&{2}webSudoIsPost=false&atl_token={3}";

    private const string URL_GETWORKFLOWSCHEMEFORPROJECT = "secure/project/SelectProjectWorkflowScheme!default.jspa?projectId={0}";
    private const string URL_GETWORKFLOWFORSCHEMEISSUE = "rest/api/2/workflowscheme/{0}/issuetype/{1}";

    private const string URL_VIEWWORKFLOWXML = "secure/admin/workflows/ViewWorkflowXml.jspa?workflowMode=live&workflowName={0}&project={1}";

    private const string URL_CONFIGURECUSTOMFIELD = "secure/admin/ConfigureCustomField!default.jspa?customFieldId={0}";
    private const string URL_CONFIGURECUSTOMFIELDOPTIONS = "secure/admin/EditCustomFieldOptions!default.jspa?fieldConfigId={0}&customFieldId={1}";
    private const string URL_CUSTOMFIELDOPTIONVALUE = "rest/api/2/customFieldOption/{0}";

    private const string URL_SCREENCONFIG = "plugins/servlet/project-config/{0}/screens";
    private const string URL_WORKFLOWCONFIG = "plugins/servlet/project-config/{0}/workflows";
    private const string URL_WORKFLOWREST = "rest/projectconfig/latest/workflow?projectKey={0}&workflowName={1}";    

    private const string URL_SCREENSGLOBAL = "secure/admin/ViewFieldScreens.jspa";
    private const string URL_SCREENTABS = "rest/api/2/screens/{0}/tabs";
    private const string URL_SCREENTABFIELDS = "rest/api/2/screens/{0}/tabs/{1}/fields";

    /// <summary>
    /// Always ends with "/", so the relative URL constants can be appended directly.
    /// </summary>
    private string _BaseUrl;
    private string _UserName;
    private string _UserPassword;
    private string _ProxyUrl;
    private string _ProxyUsername;
    private string _ProxyPassword;
    private string _ProxyUserDomain;

    /// <summary>
    /// Set from the token cookie by InitAuthenticatedWebClient; it keeps its earlier value if no
    /// such cookie arrives.
    /// </summary>
    private string _Token;
    private CookieAwareWebClient _WebClient;


    /// <summary>
    /// Only stores the settings and opens no connection. A base without a trailing slash gets one,
    /// so "base" becomes "base/", and a null base throws NullReferenceException.
    /// </summary>
    public JiraWebConnector(string _baseUrl, string _userName, string _userPassword, string _proxyUrl, string _proxyUsername, string _proxyPassword, string _proxyUserDomain)
    {
      if (_baseUrl.EndsWith("/"))
      {
        _BaseUrl = _baseUrl;
      }
      else
      {
        _BaseUrl = _baseUrl + "/";
      }
      _UserName = _userName;
      _UserPassword = _userPassword;
      _ProxyUrl = _proxyUrl;
      _ProxyUsername = _proxyUsername;
      _ProxyPassword = _proxyPassword;
      _ProxyUserDomain = _proxyUserDomain;
    }

    /// <summary>
    /// Replaces any earlier client, dropping its cookies and query values, so each entry point
    /// starts a fresh session.
    /// </summary>
    private void InitAuthenticatedWebClient()
    {
      try
      {
        _Log.Info("Getting AuthenticatedWebClient");

        _WebClient = new CookieAwareWebClient();
        _WebClient.Encoding = Encoding.UTF8;
        // WebClient appends QueryString to every request URL, so os_authType=basic goes out with
        // the dashboard request together with the credentials below.
        _WebClient.QueryString.Add("os_authType", "basic");

        _WebClient.Credentials = new NetworkCredential(_UserName, _UserPassword);
        _WebClient.Proxy = new WebProxyInfo(_ProxyUrl, _ProxyUsername, _ProxyPassword, _ProxyUserDomain);

        _WebClient.DownloadString(_BaseUrl + URL_DASHBOARD);

        CookieCollection cookies = _WebClient.CookieContainer.GetCookies(new Uri(_BaseUrl));

        for (int i = 0; i < cookies.Count; i++)
        {
          Cookie cookie = cookies[i];
          if (cookie.Name == TOKENNAME)
          {
            _Token = cookie.Value;
            // From here every request carries atl_token; the token is trimmed and URL-encoded
            // once.
            _WebClient.QueryString.Add(PARAM_TOKEN, HttpUtility.UrlEncode(_Token.Trim()));
            break;
          }
        }

        // Later requests drop basic auth and rely on the session cookies that the dashboard
        // request left in the container.
        _WebClient.QueryString.Remove("os_authType");
        _WebClient.Credentials = null;

      }
      catch (System.Net.WebException ex)
      {
        // Logs the URL of the failed response when there is one, otherwise the base URL, and then
        // rethrows.
        _Log.Error("Could not authenticate against Jira. URL:" + (ex.Response != null ? ex.Response.ResponseUri.ToString() : _BaseUrl));
        throw;
      }
    }

    /// <summary>
    /// Reads the workflow scheme selected for a project from the scheme selection page behind web
    /// sudo. It returns the value of the first option marked selected, or 0 when that value is
    /// empty or no option is selected. long.Parse throws on a non-numeric value.
    /// </summary>
    private long GetWorkflowSchemaId(long _projectId)
    {
      string url = String.Format(_BaseUrl + URL_GETWORKFLOWSCHEMEFORPROJECT, _projectId);

      string html = GetWebSudoResponse(url);

      string selectPattern = "<select.*\\s+name=\"schemeId\".*\\s+id=\"schemeId_select\"[^>]*>(?<select>(.|\\n)*)?(?=</select>)";
      // The selected group may match empty, so the check below keeps only options that carry the
      // attribute. Example: <option value="10100" selected="selected"> gives 10100, while <option
      // value="3"> is passed over.
      string optionPattern = "<option.*\\s+value=\"(?<value>[^\"]*)\"[^sS>]*(?<selected>SELECTED|selected|)[^>]*>";

      MatchCollection selectMatches = Regex.Matches(html, selectPattern);
      foreach (Match selectMatch in selectMatches)
      {
        MatchCollection optionMatches = Regex.Matches(selectMatch.Groups["select"].Value, optionPattern);
        foreach (Match optionMatch in optionMatches)
        {
          if ("" != optionMatch.Groups["selected"].Value)
          {
            return optionMatch.Groups["value"].Value == "" ? 0 : long.Parse(optionMatch.Groups["value"].Value);
          }
        }
      }

      return 0;
    }

    public long GetWorkFlowSchemeIdForProject(long _projectId)
    {
      InitAuthenticatedWebClient();

      return GetWorkflowSchemaId(_projectId);
    }

    /// <summary>
    /// Uses the existing client without logging in, so an entry point such as
    /// GetWorkFlowSchemeIdForProject must run first; otherwise _WebClient is null. Returns the
    /// first "workflow" value in the REST response: {"workflow":"Dev Flow"} gives "Dev Flow".
    /// </summary>
    public string GetWorkflowNameForWorkFlowSchemeAndIssueId(long workflowSchemeId, string _issueId)
    {
      if(workflowSchemeId!=0)
      {
        String html = _WebClient.DownloadString(string.Format(_BaseUrl + URL_GETWORKFLOWFORSCHEMEISSUE, workflowSchemeId, _issueId));

        string workflowPattern = "\"workflow\":\"(?<workflowname>[^\"]*)";

        MatchCollection workflowMatches = Regex.Matches(html, workflowPattern);
        foreach (Match workflowMatch in workflowMatches)
        {
            return workflowMatch.Groups["workflowname"].Value;
        }
      }
      return DEFAULT_WORKFLOWNAME;
    }


    /// <summary>
    /// Returns the raw workflow XML page text fetched behind web sudo; the workflow name is
    /// URL-encoded into the query.
    /// </summary>
    internal string GetTransitionXmlForWorkflowAndProject(string workflowName, long _projectId)
    {
      InitAuthenticatedWebClient();

      return GetWebSudoResponse(string.Format(_BaseUrl + URL_VIEWWORKFLOWXML, HttpUtility.UrlEncode(workflowName), _projectId));
    }

    public Dictionary<long, string> GetOptionIdsForCustomField(long _customFieldId)
    {
        InitAuthenticatedWebClient();

        return GetCustomFieldOptions(_customFieldId);
    }

    /// <summary>
    /// Fetches the target page once with GET, then posts the web sudo form and returns the body of
    /// that POST, which callers read as the target page. The target's query is posted too: for a
    /// URL ending in ?customFieldId=10001, postParams is "customFieldId=10001&amp;"; without '?' it
    /// stays empty.
    /// </summary>
    private string GetWebSudoResponse(string _url)
    {
        _Log.Info("Trying WebSuDo");


        string postParams = "";
        int postParamsIndex = _url.IndexOf('?');
        if (postParamsIndex > 0)
        {
          postParams = _url.Substring(postParamsIndex + 1) + "&";
        }

        _WebClient.DownloadString(_url);
        _WebClient.Headers.Add("Referer", _BaseUrl + _url);
        _WebClient.Headers.Add("Content-Type", "application/x-www-form-urlencoded");

        string postString = String.Format(POSTDATA_WEBSUDOLOGIN, HttpUtility.UrlEncode(_UserPassword), HttpUtility.UrlEncode(_url), postParams, HttpUtility.UrlEncode(_Token));

        _Log.Info("Executing WebSuDo");

        return _WebClient.UploadString(_BaseUrl + URL_WEBSUDOLOGIN, "POST", postString);
    }

    /// <summary>
    /// Finds the custom field's field config id on its configure page behind web sudo, reads the
    /// option ids from the option edit page and fetches each option's value through REST. Returns
    /// an empty map when no field config id is found.
    /// </summary>
    private Dictionary<long, string> GetCustomFieldOptions(long _customFieldId)
    {
        _Log.Info("Getting options for customField " + _customFieldId);

        Dictionary<long, string> result = new Dictionary<long, string>();

        string url = string.Format(_BaseUrl + URL_CONFIGURECUSTOMFIELD, _customFieldId);

        string html = GetWebSudoResponse(url);

        string fieldConfigPattern = "\"EditCustomFieldOptions!default\\.jspa\\?[^\"]+fieldConfigId=(?<fieldConfigId>\\d+)";

        String optionPattern = "<li>\\s*<a\\s*id=\"edit_(?<optionId>\\d+)";

        long fieldConfigId = 0;
        MatchCollection fieldConfigMatches = Regex.Matches(html, fieldConfigPattern);
        // When the page links several field configs, the last match wins because each one
        // overwrites fieldConfigId.
        foreach (Match fieldConfigMatch in fieldConfigMatches)
        {
            if ("" != fieldConfigMatch.Groups["fieldConfigId"].Value)
            {
                var fieldConfigIdAsString = fieldConfigMatch.Groups["fieldConfigId"].Value;
                if (!string.IsNullOrEmpty(fieldConfigIdAsString))
                {
                    fieldConfigId = long.Parse(fieldConfigIdAsString);
                }
            }
        }

        if (fieldConfigId != 0)
        {
            string optionEditUrl = string.Format(_BaseUrl + URL_CONFIGURECUSTOMFIELDOPTIONS, fieldConfigId, _customFieldId);

            _Log.Info("Getting options from " + optionEditUrl);

            // Loaded with the plain session, not through web sudo.
            string jscreens = _WebClient.DownloadString(optionEditUrl);

            MatchCollection optionMatches = Regex.Matches(jscreens, optionPattern);
            // Example: <li> <a id="edit_10203" yields 10203, and if its REST value is "High" the
            // map gets 10203 -> "High". Options without a value are skipped, and a repeated id
            // makes Dictionary.Add throw.
            foreach (Match optionMatch in optionMatches)
            {
                if ("" != optionMatch.Groups["optionId"].Value)
                {
                    var optionIdAsString = optionMatch.Groups["optionId"].Value;
                    if (!string.IsNullOrEmpty(optionIdAsString))
                    {
                        var optionId = long.Parse(optionIdAsString);
                        var optionValue = GetValueForOptionId(optionId);
                        if (optionValue != null)
                          result.Add(optionId, optionValue);
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Makes one REST request per option and returns the first "value" string in the JSON, or null
    /// when there is none.
    /// </summary>
    private string GetValueForOptionId(long _optionId)
    {
        string optionValueUrl = string.Format(_BaseUrl + URL_CUSTOMFIELDOPTIONVALUE, _optionId);

        _Log.Info("Getting option value from " + optionValueUrl);

        string jres = _WebClient.DownloadString(optionValueUrl);

        string valuePattern = "\"value\":\"(?<value>[^\"]*)";

        MatchCollection optionValueMatches = Regex.Matches(jres, valuePattern);
        foreach (Match optionValueMatch in optionValueMatches)
        {
            return optionValueMatch.Groups["value"].Value;
        }

        return null;
    }

    public HashSet<string> GetScreenIdsFromScreenScheme(string _projectKey, string _issueTypeName)
    {
      InitAuthenticatedWebClient();

      return GetScreenIdsFromScreenSchemeInternal(_projectKey, _issueTypeName);
    }

    /// <summary>
    /// Reads the project's screens configuration page and, for each scheme block whose issue type
    /// list names the issue type exactly, collects the ids of its screen links. Any exception is
    /// logged and swallowed, so the result holds whatever ids were gathered before it, possibly
    /// none. The set also drops ids repeated across blocks.
    /// </summary>
    private HashSet<string> GetScreenIdsFromScreenSchemeInternal(string _projectKey, string _issueTypeName)
    {
      HashSet<String> result = new HashSet<String>();
      try
      {
        string schemeHtml = _WebClient.DownloadString(string.Format(_BaseUrl + URL_SCREENCONFIG, _projectKey));

        var document = new HtmlDocument();
        document.LoadHtml(schemeHtml);

        var mappingNodes = document.DocumentNode.SelectNodes(
          ".//div[contains(@class,'project-config-scheme-item-content') or " +
          "contains(@class,'project-config-screens-association')]");
        if (mappingNodes == null)
        {
          _Log.ErrorFormat("Failed to parse screen ids from Jira page. " +
            "_projectKey={0}, _issueTypeName={1}. Could not find the mapping sections.", _projectKey, _issueTypeName);
          return result;
        }

        bool foundIssueType = false;
        foreach (var mappingNode in mappingNodes)
        {
          string selector = string.Format(
            ".//div[contains(@class,'project-config-screens-issuetypes')]" +
            "//span[contains(@class,'project-config-issuetype-name') and text()='{0}']", _issueTypeName);
          var matchingMappingNodes = mappingNode.SelectNodes(selector);
          if (matchingMappingNodes != null)
          {
            foundIssueType = true;
            var screenLinks = mappingNode.SelectNodes(
              ".//div[contains(@class,'project-config-screens-definition')]//a[contains(@class,'project-config-screen')]");
            if (screenLinks == null)
            {
              _Log.ErrorFormat("Failed to parse screen ids from Jira page. " +
                "_projectKey={0}, _issueTypeName={1}. Could not find the screen links.", _projectKey, _issueTypeName);
              continue;
            }
            var screenLinkUrls = screenLinks.Select(a => a.Attributes["href"].Value);
            foreach (var url in screenLinkUrls)
            {
              string scrnId = null;
              if (!string.IsNullOrWhiteSpace(url))
              {
                // The id comes from the "id" query parameter; a '?' that is the last character
                // counts as no query.
                int paramsStart = url.LastIndexOf("?");
                if (paramsStart >= 0 && paramsStart < url.Length - 1)
                {
                  string paramStr = url.Substring(paramsStart + 1);
                  if (!string.IsNullOrWhiteSpace(paramStr))
                  {
                    NameValueCollection allParams = HttpUtility.ParseQueryString(paramStr);
                    scrnId = allParams.Get("id");
                  }
                }

                // Fallback for links without an id parameter: the last path segment, so
                // .../screens/10000 gives "10000".
                if (string.IsNullOrWhiteSpace(scrnId))
                {
                  var urlParts = url.Split('/');
                  if (urlParts != null && urlParts.Length > 0)
                  {
                    scrnId = urlParts.Last();
                  }
                }
              }
              if (!string.IsNullOrWhiteSpace(scrnId))
              {
                // Only all-digit ids are kept; anything else falls through to the error log below.
                if (scrnId.All(c => Char.IsDigit(c)))
                {
                  result.Add(scrnId);
                  continue;
                }
              }
              _Log.ErrorFormat(
                "Failed to parse screen id from screen link url '{0}'. " +
                "_projectKey={1}, _issueTypeName={2}.", url, _projectKey, _issueTypeName);
            }
          }
        }
        // Logged when no block names the issue type; the result is then empty.
        if (!foundIssueType)
        {
          _Log.ErrorFormat("Failed to parse screen ids from Jira page. " +
            "_projectKey={0}, _issueTypeName={1}. Could not find the specified issue type.", _projectKey, _issueTypeName);
        }
      }
      catch (Exception ex)
      {
        string errorMessage = string.Format("Failed to parse screen ids from Jira page. " +
            "_projectKey={0}, _issueTypeName={1}:", _projectKey, _issueTypeName);
        _Log.Error(errorMessage, ex);
      }

      return result;
    }
  }

  /// <summary>
  /// A WebClient that keeps one CookieContainer for its lifetime. Each HTTP request is given the
  /// container, and each HTTP response's cookies are added to it, so session cookies reach later
  /// requests.
  /// </summary>
  internal class CookieAwareWebClient : WebClient
  {
    private CookieContainer _CookieContainer = new CookieContainer();

    public CookieContainer CookieContainer { get { return _CookieContainer; } }

    protected override WebRequest GetWebRequest(Uri _address)
    {
      WebRequest request = base.GetWebRequest(_address);
      HttpWebRequest httpRequest = request as HttpWebRequest;
      if (httpRequest != null)
      {
        httpRequest.CookieContainer = _CookieContainer;
      }

      return request;
    }

    protected override WebResponse GetWebResponse(WebRequest request)
    {
      WebResponse response = base.GetWebResponse(request);

      if (response is HttpWebResponse)
      {
        _CookieContainer.Add((response as HttpWebResponse).Cookies);
      }

      return response;
    }
  }
}
