/*
 * Wraps the Jira REST API for the sync engine with one RestSharp client, which
 * InitAuthenticatedRestClient creates and which must exist before any other call. Each call fills
 * a path constant with URL segments and query parameters, runs it, and returns the deserialized
 * DTO when the status code matches the expected one. Any other status is turned by
 * _HandleUnexpectedResult into an exception whose details come from Jira's error JSON or from an
 * HTML or unknown body. The instance also remembers which create-meta endpoint family, which
 * user-search endpoint and which paging parameter name the server accepts. It flips these flags
 * when a response shows the other variant is needed, so later calls go straight to the one that
 * works.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using aqua.SyncJira.Configuration;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Dto.Private;
using log4net;
using RestSharp;

namespace aqua.SyncJira.Rest
{
    /// <summary>
    /// Per-instance state is the slash-terminated base URL, the proxy settings, the RestClient and
    /// three flags that the call methods rewrite when the server answers for a different endpoint
    /// variant.
    /// </summary>
    public class JiraSyncRestClient : IJiraSyncRestClient
    {
        #region Rest Paths

        private const string REST_GETMYSELF = "rest/api/2/myself";

        /// <summary>
        /// {0} is the project name inside quotes, {1} the numeric issue type id, and {2} a DateTime
        /// cut to the minute as yyyy-MM-dd HH:mm. Because seconds are dropped and the test is
        /// &gt;=, issues updated in the same minute as the previous query match again. Ascending
        /// order by updated lets callers page from the oldest change to the newest.
        /// </summary>
        private const string JQL_QUERYUPDATEDISSUES = "Project=\"{0}\" and Type={1} and updated>=\"{2:yyyy}-{2:MM}-{2:dd} {2:HH}:{2:mm}\" order by updated asc";
        /// <summary>
        /// Same filter as the incremental query but without a date bound, so it matches every issue
        /// of that type in the project, again oldest update first.
        /// </summary>
        private const string JQL_QUERYALLISSUES     = "Project=\"{0}\" and Type={1} order by updated asc";
        private const string JQL_QUERYISSUESBYIDS   = "Id in ({0})";
        /// <summary>
        /// Both GetJqlSearchResult overloads send their JQL to this endpoint as the "jql" query
        /// parameter.
        /// </summary>
        private const string REST_GETJQLSEARCH      = "rest/api/2/search";

        private const string REST_GETPROJECT               = "rest/api/2/project/{projectIdOrKey}";
        /// <summary>
        /// Data-center style create-meta: returns the project's issue types as paged results, read
        /// through _GetAllPagedResults.
        /// </summary>
        private const string REST_GETPROJECTISSUETYPES     = "rest/api/latest/issue/createmeta/{projectIdOrKey}/issuetypes";
        /// <summary>
        /// Data-center style create-meta for one issue type: returns its fields as paged results.
        /// </summary>
        private const string REST_GETISSUECREATEMETA       = "rest/api/latest/issue/createmeta/{projectIdOrKey}/issuetypes/{issueTypeId}";
        /// <summary>
        /// Cloud style create-meta: one unpaged response that holds projects, their issue types
        /// and, with the expand parameter, their fields.
        /// </summary>
        private const string REST_GETISSUECREATEMETACLOUD  = "rest/api/latest/issue/createmeta";
        private const string REST_POSTNEWISSUE             = "rest/api/2/issue";
        /// <summary>
        /// Version 3 search takes a "query" parameter; the version 2 path below takes "username".
        /// _UseLegacyUserSearch picks between them.
        /// </summary>
        private const string REST_GETUSERSEARCH            = "rest/api/3/user/search";
        private const string REST_GETUSERSEARCHLEGACY      = "rest/api/2/user/search";
        private const string REST_POSTCOMMENT              = "rest/api/2/issue/{issueIdOrKey}/comment";
        private const string REST_POSTATTACHMENT           = "rest/api/2/issue/{issueIdOrKey}/attachments";
        private const string REST_GETFIELDS                = "rest/api/2/field";
        private const string REST_PUTCOMMENTUPDATE         = "rest/api/2/issue/{issueIdOrKey}/comment/{id}";
        private const string REST_ISSUE                    = "rest/api/2/issue/{issueIdOrKey}";
        private const string REST_ATTACHMENT               = "/rest/api/2/attachment/{id}";
        private const string REST_ISSUETRANSITION          = "rest/api/2/issue/{issueKey}/transitions";
        private const string REST_GETDEFINEDSTATUSES       = "rest/api/2/project/{projectIdOrKey}/statuses";
        private const string REST_SCREENTABS               = "rest/api/2/screens/{screenId}/tabs";
        private const string REST_SCREENTABFIELDS          = "rest/api/2/screens/{screenId}/tabs/{tabId}/fields";
        private const string REST_MYPERMISSIONS            = "rest/api/2/mypermissions";

        /// <summary>
        /// The projectconfig paths are used by GetWorkflowInfoForIssueTypeAndProject and
        /// GetWorkflow.
        /// </summary>
        private const string REST_WORKFLOWINFO             = "rest/projectconfig/1/issuetype/{projectKey}/{issueTypeId}/workflow";
        private const string REST_WORKFLOW                 = "rest/projectconfig/1/workflow";

        /// <summary>
        /// Agile paths for boards, sprints, the sprint view of an issue and moving issues between
        /// sprints and the backlog.
        /// </summary>
        private const string REST_AGILEGETBOARDS           = "rest/agile/1.0/board";
        private const string REST_AGILEGETSPRINTS          = "rest/agile/1.0/board/{boardId}/sprint";
        private const string REST_AGILEISSUE               = "rest/agile/1.0/issue/{issueIdOrKey}";
        private const string REST_AGILEMOVEISSUETOSPRINT   = "rest/agile/1.0/sprint/{sprintId}/issue";
        private const string REST_AGILEMOVEISSUETOBACKLOG  = "rest/agile/1.0/backlog/issue";


        /// <summary>
        /// Index 0 or 1 is chosen by _UsePagingParameterIndex; _GetAllPagedResults switches to the
        /// other name when the server ignores the current one.
        /// </summary>
        private static readonly string[] REST_PARAM_PAGING = new []{ "startAt", "start" };

        private const string REST_PARAM_PROJECTIDORKEY    = "projectIdOrKey";

        #endregion
        #region Members

        /// <summary>
        /// Always ends with a slash after construction. It serves as the RestClient base and as the
        /// prefix that GetFileFromServer tests and strips from attachment URLs.
        /// </summary>
        private string  _JiraBaseUrl;
        private string  _ProxyUrl;
        private string  _ProxyUsername;
        private string  _ProxyPassword;
        private string  _ProxyUserDomain;
        /// <summary>
        /// Starts false, so the version 3 user search is tried first; _SearchJiraUser changes it
        /// when the server rejects the current endpoint.
        /// </summary>
        private bool    _UseLegacyUserSearch;
        /// <summary>
        /// True selects the paged data-center create-meta endpoints, false the single cloud
        /// endpoint. It is first guessed from the host name and later corrected on 404 responses.
        /// </summary>
        private bool    _UseDataCenterCreateMeta;
        /// <summary>
        /// Starts at 0 ("startAt") and is toggled between 0 and 1 by computing 1 - value.
        /// </summary>
        private int     _UsePagingParameterIndex;

        /// <summary>
        /// Null until InitAuthenticatedRestClient runs; every call method uses it without a null
        /// check.
        /// </summary>
        private RestClient  _RestClient;
        private static ILog _Log = LogManager.GetLogger(typeof(JiraSyncRestClient));
        #endregion
        #region Properties

        /// <summary>
        /// Supplies credentials or OAuth settings to both the RestClient and the WebClient, and
        /// decides whether the proxy settings are applied.
        /// </summary>
        public IJiraSyncRestAuthentication Authentication { get; }

        #endregion
        #region Construction

        /// <summary>
        /// An alternative base URL replaces the configured server, and _ignoreOauthConfiguration
        /// makes authentication use login and password only by passing null for the OAuth settings.
        /// </summary>
        public JiraSyncRestClient(JiraSyncConfiguration _jiraSyncConfiguration, string _altBaseUrl = null, bool _ignoreOauthConfiguration = false)
        {
            _JiraBaseUrl = _altBaseUrl ?? _jiraSyncConfiguration.JiraServer;
            // A server root given without a trailing slash gets one, so relative paths such as
            // "rest/api/2/field" join correctly and attachment URLs are compared against the full
            // prefix.
            if (!_JiraBaseUrl.EndsWith("/"))
            {
                _JiraBaseUrl += "/";
            }

            this.Authentication = new JiraSyncRestAuthentication(_jiraSyncConfiguration.JiraLogin, _jiraSyncConfiguration.JiraPassword,
                                    _ignoreOauthConfiguration ? null : _jiraSyncConfiguration.JiraOauthConfiguration);

            _ProxyUrl               = _jiraSyncConfiguration.ProxyUrl;
            _ProxyUsername          = _jiraSyncConfiguration.ProxyUsername;
            _ProxyPassword          = _jiraSyncConfiguration.ProxyPassword;
            _ProxyUserDomain        = _jiraSyncConfiguration.ProxyUserDomain;

            // The starting endpoint guess: hosts that do not end with the cloud hosting domain are
            // treated as data center. The Uri constructor throws if the base URL is not absolute.
            _UseDataCenterCreateMeta = !new System.Uri(_JiraBaseUrl).Host.EndsWith("atlassian.net");
        }
        public string JiraBaseUrl
        {
            get {   return _JiraBaseUrl;    }
        }

        /// <summary>
        /// A transport failure (no HTTP answer) carries ErrorException and is returned unchanged.
        /// Otherwise the body and status code are passed to the overload below.
        /// </summary>
        private System.Exception _HandleUnexpectedResult(string _operation, string _resource, IRestResponse _response, HttpStatusCode _expected)
        {
            if (_response.ErrorException != null)
            {
                return _response.ErrorException;
            }
            return _HandleUnexpectedResult(_operation, _resource, _response.Content, _expected, _response.StatusCode);
        }
        /// <summary>
        /// Returns an exception rather than throwing it, so callers write "throw
        /// _HandleUnexpectedResult(...)". The summary names operation, resource, expected and
        /// actual status, and the details list holds the server's reasons.
        /// </summary>
        private System.Exception _HandleUnexpectedResult(string _operation, string _resource, string _content, HttpStatusCode _expected, HttpStatusCode _actual)
        {
            string  msg = string.Format("Error during {0} on {1}, expected HttpStatusCode {2}, got {3}.",
                            _operation, _resource, _expected, _actual);

            List<string>    details = new List<string>();
            try
            {
                // Jira errors come as JSON with a list of general messages and a map of field name
                // to message. Each map entry becomes "key: value", so a rejected summary field
                // yields a detail like "summary: ..." after the general messages.
                JiraErrorMessage    jiraError = RestSharp.SimpleJson.DeserializeObject<JiraErrorMessage>(_content);
                if (jiraError != null)
                {
                    if (jiraError.errorMessages != null)
                    {
                        details.AddRange(jiraError.errorMessages);
                    }
                    if (jiraError.errors != null)
                    {
                        IEnumerable<string> errors = from p in jiraError.errors
                                                     select p.Key + ": " + p.Value;
                        details.AddRange(errors);
                    }
                }
                else
                {
                    // If deserialization gives no object, the summary message itself becomes the
                    // only detail, so the list is never empty.
                    details.Add(msg);
                }
            }
            catch (System.Exception)
            {
                // Content that does not parse as JSON is logged in full at warn level, and only a
                // short classification goes into the exception details.
                _Log.Warn(msg + System.Environment.NewLine + "Response is not valid JSON:" + System.Environment.NewLine + _content);
                // An HTML body usually comes from a proxy or login page rather than the REST API,
                // so its title is kept as the most useful hint.
                if (_IsHtml(_content))
                {
                    string  htmlError = "HTML response instead of JSON.";
                    string  htmlTitle = _ExtractTitleFromHtml(_content);
                    if (htmlTitle != null)
                    {
                        htmlError += " Title: " + htmlTitle;
                    }
                    details.Add(htmlError);
                }
                else
                {
                    details.Add("Response of unknown type instead of JSON.");
                }
            }
            return new JiraRestException(msg, details);
        }

        /// <summary>
        /// Null or empty content counts as not HTML. Otherwise any case-insensitive "&lt;html"
        /// anywhere in the text is enough.
        /// </summary>
        private bool _IsHtml(string _response)
        {
            if (string.IsNullOrEmpty(_response))
            {
                return false;
            }
            return _response.IndexOf("<html", System.StringComparison.InvariantCultureIgnoreCase) >= 0;
        }
        /// <summary>
        /// Returns the text between the first &lt;title&gt; and the following &lt;/title&gt;,
        /// ignoring case, or null if either tag is missing. For
        /// "&lt;html&gt;&lt;title&gt;Login&lt;/title&gt;", start is 6 and end is 18, so
        /// Substring(13, 5) gives "Login".
        /// </summary>
        private string _ExtractTitleFromHtml(string _html)
        {
            int     start = _html.IndexOf("<title>", 0, System.StringComparison.InvariantCultureIgnoreCase);
            if (start < 0)
            {
                return null;
            }
            int     end = _html.IndexOf("</title>", start, System.StringComparison.InvariantCultureIgnoreCase);
            if (end < 0)
            {
                return null;
            }
            return _html.Substring(start + "<title>".Length, end - start - "<title>".Length);
        }

        #endregion
        #region Helpers and resources

        /// <summary>
        /// Fields that CreateFieldString and AddStandardFields always add to a field request, on
        /// top of the caller's own fields.
        /// </summary>
        private static string[] _StandardFields = new []{ "comment", "attachment", "issuetype", "description", "project", "summary", "creator",
                                    "created", "reporter", "assignee", "updated", "status" };

        /// <summary>
        /// Adds into the caller's set, so names already present stay single.
        /// </summary>
        public static void AddStandardFields(HashSet<string> _fields)
        {
            foreach (string field in _StandardFields)
            {
                _fields.Add(field);
            }
        }

        /// <summary>
        /// Must run before every other call, since it builds _RestClient with authentication and,
        /// if allowed, the proxy. It then checks the login with GET myself. Only a 200 answer
        /// returns true. Any other status or exception returns false and fills _loginError with a
        /// message for the user.
        /// </summary>
        public bool InitAuthenticatedRestClient(out string _loginError)
        {
            // Initialize Rest Client to test login
            try
            {
                _RestClient = new RestSharp.RestClient(_JiraBaseUrl);
                this.Authentication.AddAuthentication(_RestClient);
                // Proxy settings are used only when the authentication object allows it.
                if (this.Authentication.AllowProxy)
                {
                    WebProxyInfo       proxy = new WebProxyInfo(_ProxyUrl, _ProxyUsername, _ProxyPassword, _ProxyUserDomain);
                    _RestClient.Proxy = proxy;
                    _Log.DebugFormat("Proxy configuration for connection to Jira: {0}", proxy.GetInfo());
                }

                // GetMyself
                IRestRequest    request = new RestSharp.RestRequest(REST_GETMYSELF);

                var response = _RestClient.Execute(request);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    _loginError = null;
                    return true;
                }

                // A non-200 answer means the server was reached but refused the login, so status
                // code and description are reported.
                _loginError = string.Format("Login to Jira Server failed, ServerBaseUrl: {0}, StatusCode: {1}, {2}", _JiraBaseUrl, response.StatusCode, response.StatusDescription);
                _Log.Error(_loginError);
            }
            catch (System.Exception ex)
            {
                // An exception means no usable connection; its message is appended directly after
                // the base URL in the text handed back to the caller.
                _loginError = string.Format("Connection to Jira Server failed, ServerBaseUrl: {0}", _JiraBaseUrl);
                _Log.Error(_loginError, ex);
                _loginError += ex.Message;
            }
            return false;
        }

        #endregion

        #region Jira Rest Calls

        /// <summary>
        /// Incremental search for issues updated at or after _lastQuery, to the minute. The caller
        /// pages with _startAt and _maxResults. _fieldString is a comma list such as
        /// CreateFieldString returns, and expand=schema adds the field type descriptions.
        /// </summary>
        public JiraIssueSearchResult GetJqlSearchResult(string _projectName, string _fieldString, int _issueType, int _maxResults, int _startAt, System.DateTime _lastQuery)
        {
            _Log.DebugFormat("Performing JQL Search for project={0} and issueType={1} with updated>={2:yyyy}-{2:MM}-{2:dd} {2:HH}:{2:mm}", _projectName, _issueType, _lastQuery);

            IRestRequest        request = new RestSharp.RestRequest(REST_GETJQLSEARCH);

            // The project name goes inside the JQL quotes unescaped, and the issue type is
            // inserted as a number.
            request.AddParameter("jql", string.Format(JQL_QUERYUPDATEDISSUES, _projectName, _issueType, _lastQuery));
            request.AddParameter("maxResults", _maxResults);
            request.AddParameter("startAt", _startAt);
            request.AddParameter("fields", _fieldString);
            request.AddParameter("expand", "schema");

            var response = _RestClient.Execute<JiraIssueSearchResult>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("GET", REST_GETJQLSEARCH, response, HttpStatusCode.OK);
        }      
        /// <summary>
        /// Full search of one project and issue type without a date bound. No startAt is sent, so
        /// only the first page of up to _maxResults issues is returned.
        /// </summary>
        public JiraIssueSearchResult GetJqlSearchResult(string _projectName, string _fieldString, int _issueType, int _maxResults)
        {
            _Log.DebugFormat("Performing JQL Search for project={0} and issueType={1}", _projectName, _issueType);

            IRestRequest        request = new RestSharp.RestRequest(REST_GETJQLSEARCH);

            request.AddParameter("jql", string.Format(JQL_QUERYALLISSUES, _projectName, _issueType));
            request.AddParameter("maxResults", _maxResults);
            request.AddParameter("fields", _fieldString);
            request.AddParameter("expand", "schema");

            var response = _RestClient.Execute<JiraIssueSearchResult>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("GET", REST_GETJQLSEARCH, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// These wrappers differ only in the expand value given to GetJiraIssueSafe: schema for
        /// reading, transitions and editmeta for updating, schema and editmeta for merging.
        /// </summary>
        public JiraIssue GetJiraIssueSafeForReading(string _jiraId, string _fieldString)
        {
            _Log.DebugFormat("Getting Jira issue {0} with schema for reading", _jiraId);
            return GetJiraIssueSafe(_jiraId, _fieldString, "schema");
        }
        public JiraIssue GetMinimalJiraIssueSafeByIdOrKey(string _jiraIdOrKey)
        {
            _Log.DebugFormat("Getting minimal Jira issue {0}", _jiraIdOrKey);
            // "-all" removes every field, then created and updated are added back, which is enough
            // to check that the issue exists and when it changed.
            return GetJiraIssueSafe(_jiraIdOrKey, "-all,created,updated", "");
        }
        public JiraIssue GetJiraIssueSafeForUpdate(string _jiraId, string _fieldString)
        {
            _Log.DebugFormat("Getting Jira issue {0} with metadata for updating", _jiraId);
            return GetJiraIssueSafe(_jiraId, _fieldString, "transitions,editmeta");
        }
        public JiraIssue GetJiraIssueSafeForMerge(string _jiraId, string _fieldString)
        {
            _Log.DebugFormat("Getting Jira issue {0} with schema for reading", _jiraId);
            return GetJiraIssueSafe(_jiraId, _fieldString, "schema,editmeta");
        }

        /// <summary>
        /// Returns null instead of throwing when Jira answers 404 with a parseable error body, so
        /// callers treat an issue that is missing or hidden from this user as absent. A 404 without
        /// such a body and every other failure throw.
        /// </summary>
        private JiraIssue GetJiraIssueSafe(string _jiraId, string _fieldString, string _expand)
        {
            IRestRequest        request = new RestSharp.RestRequest(REST_ISSUE);

            request.AddUrlSegment("issueIdOrKey", _jiraId);
            request.AddParameter("fields", _fieldString);
            request.AddParameter("expand", _expand);

            var response = _RestClient.Execute<JiraIssue>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            // Hand special case if no authorization
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // Only the fact that the body deserializes matters here; the messages themselves
                // are not inspected.
                JiraErrorMessage    errMessage = RestSharp.SimpleJson.DeserializeObject<JiraErrorMessage>(response.Content);
                if (errMessage != null)
                {
                    return null;
                }
            }

            throw _HandleUnexpectedResult("GET", REST_ISSUE, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// With the flag set, no field filter is sent, so the issue comes with its default fields
        /// plus transitions and editmeta. Otherwise only created and updated are requested.
        /// </summary>
        public JiraIssue GetJiraIssueLastModifiedById(string _jiraId, bool fetchFieldsTransitionsAndEditMeta = false)
        {
            _Log.DebugFormat("Getting Jira issue {0} with just created and updated", _jiraId);

            IRestRequest        request = new RestSharp.RestRequest(REST_ISSUE);

            request.AddUrlSegment("issueIdOrKey", _jiraId);
            if (fetchFieldsTransitionsAndEditMeta)
            {
                request.AddParameter("expand", "transitions,editmeta");
            }
            else
            {
                request.AddParameter("fields", "-all,created,updated");
            }

            var response = _RestClient.Execute<JiraIssue>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("GET", REST_ISSUE, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns project details by key or id.
        /// </summary>
        public JiraProject GetProject(string _projectKey)
        {
            _Log.DebugFormat("Getting Issue Types for project={0}", _projectKey);

            IRestRequest request = new RestRequest(REST_GETPROJECT);
            request.AddUrlSegment(REST_PARAM_PROJECTIDORKEY, _projectKey);

            var response = _RestClient.Execute<JiraProject>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("GET", REST_GETPROJECT, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns the project's issue types, taking the path given by the current endpoint guess;
        /// each path switches the guess and tries the other one on a 404.
        /// </summary>
        public IList<JiraIssuetype> GetIssuesCreateMeta(string _projectKey)
        {
            if (_UseDataCenterCreateMeta)
            {
                return _GetIssuesCreateMetaDataCenter(_projectKey, true);
            }

            return _GetCreateMetaCloud(_projectKey, null, true);
        }
        /// <summary>
        /// Returns the field metadata of one issue type as a flat list. On the cloud path, the one
        /// issue type of the filtered response has its field dictionary turned into that list;
        /// Single throws if the response holds anything other than exactly one issue type.
        /// </summary>
        public IList<JiraFieldMeta> GetCreateMeta(string _projectKey, int _issueType)
        {
            if (_UseDataCenterCreateMeta)
            {
                _Log.Debug($"Getting metadata for project {_projectKey} issuetype {_issueType} assuming Datacenter");
                return _GetCreateMetaDataCenter(_projectKey, _issueType, true);
            }

            _Log.Debug($"Getting metadata for project {_projectKey} issuetype {_issueType} assuming Cloud");
            return _GetCreateMetaCloud(_projectKey, _issueType, true).Single().fields.Values.ToList();
        }

        /// <summary>
        /// On 404 the flag switches to cloud and the cloud call runs once with retry false. That
        /// call cannot bounce back here, because a second 404 falls through to its own throw.
        /// </summary>
        private IList<JiraIssuetype> _GetIssuesCreateMetaDataCenter(string projectKey, bool retry)
        {
            _Log.DebugFormat("Getting Issue Types for project={0}", projectKey);

            RestRequest request = new RestRequest(REST_GETPROJECTISSUETYPES);
            request.AddUrlSegment(REST_PARAM_PROJECTIDORKEY, projectKey);

            List<JiraIssuetype>  results = new List<JiraIssuetype>();
            IRestResponse        response = _GetAllPagedResults(results, request);
            // A 404 with retry false also stores the cloud guess, then reaches the status check
            // below and throws.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _UseDataCenterCreateMeta = false;
                if (retry)
                {
                    return _GetCreateMetaCloud(projectKey, null, false);
                }
            }
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw _HandleUnexpectedResult("GET", REST_GETPROJECTISSUETYPES, response, HttpStatusCode.OK);
            }

            return results;
        }
        /// <summary>
        /// Same 404 rule as _GetIssuesCreateMetaDataCenter, but for the fields of one issue type,
        /// so both create-meta paths hand back a list of JiraFieldMeta.
        /// </summary>
        private IList<JiraFieldMeta> _GetCreateMetaDataCenter(string projectKey, int issueType, bool retry)
        {
            _Log.DebugFormat("Getting Issue Types for project={0} and issuetpye {1}", projectKey, issueType);

            RestRequest request = new RestRequest(REST_GETISSUECREATEMETA);
            request.AddUrlSegment(REST_PARAM_PROJECTIDORKEY, projectKey);
            request.AddUrlSegment("issueTypeId", issueType);

            List<JiraFieldMeta> results = new List<JiraFieldMeta>();
            IRestResponse       response = _GetAllPagedResults(results, request);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _UseDataCenterCreateMeta = false;
                if (retry)
                {
                    return _GetCreateMetaCloud(projectKey, issueType, false).Single().fields.Values.ToList();
                }
            }
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw _HandleUnexpectedResult("GET", REST_GETISSUECREATEMETA, response, HttpStatusCode.OK);
            }

            return results;
        }

        /// <summary>
        /// With _issueType null all issue types of the project are requested; otherwise only that
        /// one. On 404 the flag switches to data center and the matching data-center method runs
        /// once with retry false.
        /// </summary>
        private IList<JiraIssuetype> _GetCreateMetaCloud(string _projectKey, int? _issueType, bool retry)
        {
            _Log.DebugFormat("Getting Create Meta Data for project={0} and issueType={1}", _projectKey, _issueType);

            IRestRequest        request = new RestSharp.RestRequest(REST_GETISSUECREATEMETACLOUD);
            request.AddQueryParameter("projectKeys", _projectKey);
            if (_issueType.HasValue)
            {
                request.AddQueryParameter("issuetypeIds", _issueType.Value.ToString());
            }

            request.AddQueryParameter("expand", "projects.issuetypes.fields");

            var response = _RestClient.Execute<JiraCreateMeta>(request);
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                _UseDataCenterCreateMeta = true;
                if (retry)
                {
                    if (_issueType.HasValue)
                    {
                        // Wraps the data-center field list in a single JiraIssuetype keyed by
                        // fieldId, so callers get the same shape as a cloud answer. ToDictionary
                        // throws if two fields share a fieldId.
                        JiraIssuetype   result = new JiraIssuetype{  fields = _GetCreateMetaDataCenter(_projectKey, _issueType.Value, false).ToDictionary(a => a.fieldId, a => a) };
                        return new List<JiraIssuetype>{ result  };
                    }
                    return _GetIssuesCreateMetaDataCenter(_projectKey, false);
                }
            }

            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw _HandleUnexpectedResult("GET", REST_GETISSUECREATEMETACLOUD, response, HttpStatusCode.OK);
            }
      
            // Only one project key is requested, so exactly one project is expected; Single throws
            // otherwise.
            var issueTypes = response.Data.projects.Single().issuetypes;

            // In some older Jira versions the not required fields don't contain "fieldId" properties, so we have to fix that manually
            // In the required fields this property is set correctly :(
            foreach(var field in issueTypes.SelectMany(a => a.fields).Where(f => f.Value.fieldId == null))
            {
                // The dictionary key is the field id, so copying it in gives every field meta a
                // usable fieldId.
                field.Value.fieldId = field.Key;
            }
            return issueTypes;
        }

        /// <summary>
        /// Fills result page by page and returns the last response, so callers can check its status
        /// code. The offset sent is always result.Count, and AddOrUpdateParameter replaces the
        /// previous page's value on the same request object. A non-200 answer returns at once and
        /// leaves the pages gathered so far in result.
        /// </summary>
        private IRestResponse _GetAllPagedResults<T>(List<T> result, RestRequest request)
        {
            IRestResponse<JiraPagedResult<T>>   response;
            do
            {
                _Log.Debug(string.Format("Getting results, starting with result number{0}", result.Count));
                // For example, a first page of 50 values makes the second request send startAt=50
                // (or start=50 after a switch).
                request.AddOrUpdateParameter(REST_PARAM_PAGING[_UsePagingParameterIndex], result.Count);
                response = _RestClient.Execute<JiraPagedResult<T>>(request);

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    _Log.Debug(string.Format("Got statuscode {0}, assuming paging finished, returning {1} results", response.StatusCode.ToString(), result.Count));
                    return response;
                }

                // A page that claims startAt 0 after items were already gathered means the server
                // ignored the parameter name and sent the first page again. The other name is then
                // used and the page is not added. Continue jumps to the loop condition, which
                // reads that repeated first page's flags.
                if (response.Data.startAt == 0 && result.Count != 0)
                {
                    // Seems like we got the wrong page param, switch to the other one.
                    _Log.Debug("Got first page again using parameter " + REST_PARAM_PAGING[_UsePagingParameterIndex] + ", switching...");
                    _UsePagingParameterIndex = 1 - _UsePagingParameterIndex;
                    continue;
                }

                result.AddRange(response.Data.values);
            } while (!response.Data.isLast && !response.Data.last && response.Data.values.Count > 0);
            // The three checks below only log why paging stopped.
            if (response.Data.isLast)
            {
                _Log.Debug($"Response is last page, returning {result.Count} results");
            }
            if (response.Data.last)
            {
                _Log.Debug($"Response is last page, returning {result.Count} results");
            }
            if (response.Data.values.Count == 0)
            {
                _Log.Debug($"Response contained no new results, returning {result.Count} results");
            }
            return response;
        }

        /// <summary>
        /// Searches for users, letting the private method switch endpoints once if the first choice
        /// is rejected.
        /// </summary>
        public List<JiraUser> SearchJiraUser(string _searchString)
        {
            return _SearchJiraUser(_searchString, true);
        }
        /// <summary>
        /// Picks the version 2 endpoint with "username" or the version 3 endpoint with "query"
        /// according to _UseLegacyUserSearch. A recognized rejection flips the flag and repeats the
        /// search once with retry false, so the flag is kept for later searches.
        /// </summary>
        private List<JiraUser> _SearchJiraUser(string _searchString, bool retry)
        {
            _Log.DebugFormat("Searching for Jira user with {0}", _searchString);

            IRestRequest    request;
            if (_UseLegacyUserSearch)
            {
                request = new RestSharp.RestRequest(REST_GETUSERSEARCHLEGACY);
                request.AddParameter("username", _searchString);
            }
            else
            {
                request = new RestSharp.RestRequest(REST_GETUSERSEARCH);
                request.AddParameter("query", _searchString);
            }

            var response = _RestClient.Execute<List<JiraUser>>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

        
            // A version 2 search rejected with 400 and a body naming 'username' and GDPR means the
            // server no longer accepts username lookups, so the version 3 query search is used
            // from then on.
            if (_UseLegacyUserSearch && response.StatusCode == HttpStatusCode.BadRequest && 
                    response.Content != null && response.Content.Contains("'username'") && response.Content.Contains("GDPR"))
            {
                _UseLegacyUserSearch = false;
                if (retry)
                {
                    return _SearchJiraUser(_searchString, false);
                }
            }
            else if (!_UseLegacyUserSearch && response.StatusCode == HttpStatusCode.NotFound)
            {
                _UseLegacyUserSearch = true;
                if (retry)
                {
                    return _SearchJiraUser(_searchString, false);
                }
            }

            // Reached when the status is not a recognized rejection, or when the single retry also
            // failed.
            throw _HandleUnexpectedResult("GET", REST_GETUSERSEARCH, response, HttpStatusCode.OK);
        }
        /// <summary>
        /// Downloads attachment content. URLs under the base URL go through the authenticated
        /// RestClient. Any other URL is fetched with a WebClient that gets the same authentication
        /// and, if allowed, the same proxy.
        /// </summary>
        public byte[] GetFileFromServer(string _contentUrl)
        {
            _Log.DebugFormat("Getting file content of {0}", _contentUrl);

            if (!_contentUrl.StartsWith(_JiraBaseUrl))
            {
                _Log.WarnFormat("Jira base url {0} does not fit to attachment url {1}. Trying to download from attachment url anyway.", _JiraBaseUrl, _contentUrl);
                try
                {
                    var webClient = new WebClient();
                    if (this.Authentication.AllowProxy)
                    {
                        webClient.Proxy = new WebProxyInfo(_ProxyUrl, _ProxyUsername, _ProxyPassword, _ProxyUserDomain);
                    }
                    this.Authentication.AddAuthentication(webClient);
                    return webClient.DownloadData(_contentUrl);
                }
                catch (WebException ex)
                {
                    // A WebException with an HTTP response is rebuilt into the usual
                    // JiraRestException from the body, method, URI and status; one without a
                    // response is wrapped in a generic exception.
                    var response = ex.Response as HttpWebResponse;
                    if (response != null)
                    {
                        string  content = null;
                        using (var r = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(response.CharacterSet)))
                        {
                            content = r.ReadToEnd();
                        }

                        throw _HandleUnexpectedResult(response.Method, response.ResponseUri.ToString(), content, HttpStatusCode.OK, response.StatusCode);
                    }

                    throw new System.Exception("Unknown WebException while fetching the attachment content", ex);
                }
            }

            // Removing the base URL text leaves a relative path for the RestClient, e.g.
            // "{base}secure/attachment/5/a.png" becomes "secure/attachment/5/a.png".
            IRestRequest        request = new RestSharp.RestRequest(_contentUrl.Replace(_JiraBaseUrl, ""));

            var response2 = _RestClient.Execute(request);
            if (response2.StatusCode == HttpStatusCode.OK)
            {
                // RawBytes gives the body unchanged, so binary files are not decoded as text.
                return response2.RawBytes;
            }

            throw _HandleUnexpectedResult("GET", _contentUrl, response2, HttpStatusCode.OK);
        }

        /// <summary>
        /// Posts the issue as JSON and expects 201 Created; the returned JiraIssue holds what the
        /// server sends back for the new issue.
        /// </summary>
        public JiraIssue CreateIssue(JiraIssue _issue)
        {
            _Log.DebugFormat("Posting new issue");

            IRestRequest        request = new RestSharp.RestRequest(REST_POSTNEWISSUE);

            request.AddJsonBody(_issue);

            var response = _RestClient.ExecuteAsPost<JiraIssue>(request, "POST");
            if (response.StatusCode == HttpStatusCode.Created)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("POST", REST_POSTNEWISSUE, response, HttpStatusCode.Created);
        }

        /// <summary>
        /// Posts the comment as JSON to the issue and expects 201 Created, returning the stored
        /// comment.
        /// </summary>
        public JiraComment AddCommentToIssue(string _issueIdOrKey, JiraComment _comment)
        {
            _Log.DebugFormat("Adding comment to issue {0}", _issueIdOrKey);

            IRestRequest        request = new RestSharp.RestRequest(REST_POSTCOMMENT);

            request.AddUrlSegment("issueIdOrKey", _issueIdOrKey);
            request.AddJsonBody(_comment);

            var response = _RestClient.ExecuteAsPost<JiraComment>(request, "POST");
            if (response.StatusCode == HttpStatusCode.Created)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("POST", REST_POSTCOMMENT, response, HttpStatusCode.Created);
        }
        /// <summary>
        /// Uploads one file as multipart form data and returns the first element of the list Jira
        /// answers with. The nocheck token header is sent because Jira refuses attachment posts
        /// without it.
        /// </summary>
        public JiraAttachment AddAttachmentToIssue(string _issueIdOrKey, string _filename, byte[] _data)
        {
            _Log.DebugFormat("Adding Attachment {0} to issue {1}", _filename, _issueIdOrKey);

            IRestRequest  request = new RestSharp.RestRequest(REST_POSTATTACHMENT);

            request.AddUrlSegment("issueIdOrKey", _issueIdOrKey);
            request.AddHeader("X-Atlassian-Token", "nocheck");
            request.AddFile("file", _data,_filename);

            var response = _RestClient.ExecuteAsPost<List<JiraAttachment>>(request, "POST");
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data[0];
            }

            throw _HandleUnexpectedResult("POST", REST_POSTATTACHMENT, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// Returns every field defined on the server, both system and custom.
        /// </summary>
        public List<JiraField> GetFields()
        {
            _Log.Debug("Getting fields");

            IRestRequest        request = new RestSharp.RestRequest(REST_GETFIELDS);
            var response = _RestClient.Execute<List<JiraField>>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("GET", REST_GETFIELDS, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// Sends a PUT with the JSON body {"body": text} and expects 200 with the updated comment.
        /// </summary>
        public JiraComment UpdateCommentInIssue(string _jiraId, string _commentId, string _body)
        {
            _Log.DebugFormat("Updating comment {0} in issue {1}", _commentId, _jiraId);

            IRestRequest        request = new RestSharp.RestRequest(REST_PUTCOMMENTUPDATE, Method.PUT);
            request.AddUrlSegment("issueIdOrKey", _jiraId);
            request.AddUrlSegment("id", _commentId);

            Dictionary<string, string>      fields = new Dictionary<string, string>();
            fields.Add("body", _body);
            request.AddJsonBody(fields);
    
            var response = _RestClient.Execute<JiraComment>(request);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                throw _HandleUnexpectedResult("PUT", REST_PUTCOMMENTUPDATE, response, HttpStatusCode.OK);
            }

            return response.Data;
        }

        /// <summary>
        /// Uses the same issue/comment path as the update, with DELETE, and expects 204 No Content.
        /// </summary>
        public void DeleteCommentInIssue(string _jiraId, string _commentId)
        {
            _Log.DebugFormat("Deleting comment {0} in issue {1}", _commentId, _jiraId);

            IRestRequest        request = new RestSharp.RestRequest(REST_PUTCOMMENTUPDATE, Method.DELETE);
            request.AddUrlSegment("issueIdOrKey", _jiraId);
            request.AddUrlSegment("id", _commentId);

            var response = _RestClient.Execute(request);
            if (response.StatusCode != HttpStatusCode.NoContent)
            {
                throw _HandleUnexpectedResult("DELETE", REST_PUTCOMMENTUPDATE, response, HttpStatusCode.NoContent);
            }
        }

        /// <summary>
        /// Deletes by attachment id alone, with no issue in the path; only 204 counts as success.
        /// </summary>
        public void DeleteAttachment(string _attachmentId)
        {
            _Log.DebugFormat("Deleting Jira attachment {0}", _attachmentId);

            IRestRequest        request = new RestSharp.RestRequest(REST_ATTACHMENT, Method.DELETE);
            request.AddUrlSegment("id", _attachmentId);

            var response = _RestClient.Execute(request);
            if (response.StatusCode != HttpStatusCode.NoContent)
            {
                throw _HandleUnexpectedResult("DELETE", REST_ATTACHMENT, response, HttpStatusCode.NoContent);
            }
        }

        /// <summary>
        /// Wraps the field map as {"fields": {...}} for the PUT; Jira answers a successful edit
        /// with 204 No Content, which is the only accepted status.
        /// </summary>
        public void UpdateIssue(string _jiraId, Dictionary<string, object> _issueFields)
        {
            _Log.DebugFormat("Updating fields in issue {0}", _jiraId);

            IRestRequest        request = new RestSharp.RestRequest(REST_ISSUE, Method.PUT);
            request.AddUrlSegment("issueIdOrKey", _jiraId);
            Dictionary<string, object>  fields = new Dictionary<string, object>();
            fields.Add("fields", _issueFields);
            request.AddJsonBody(fields);
    
            var response = _RestClient.Execute(request);
            if (response.StatusCode != HttpStatusCode.NoContent)
            {
                throw _HandleUnexpectedResult("PUT", REST_ISSUE, response, HttpStatusCode.NoContent);
            }
        }

        /// <summary>
        /// transitionId filters the issue's transition list, and expand adds the fields that
        /// transition's screen needs. The first element is returned, so an empty list throws an
        /// index exception.
        /// </summary>
        public JiraTransition GetTransition(string _issueKey, string _transitionId)
        {
            _Log.DebugFormat("Getting transition {0} for issue {1}", _transitionId, _issueKey);

            IRestRequest        request = new RestSharp.RestRequest(REST_ISSUETRANSITION);
            request.AddUrlSegment("issueKey", _issueKey);
            request.AddParameter("transitionId", _transitionId);
            request.AddParameter("expand", "transitions.fields");

            var response = _RestClient.Execute<JiraTransitionList>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data.transitions[0];
            }

            throw _HandleUnexpectedResult("GET", REST_ISSUETRANSITION, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// The body is {"fields": ..., "transition": {"id": ...}}, so field values and the
        /// transition are applied in one request. Returns true on 204 and throws on every other
        /// status; it never returns false.
        /// </summary>
        public bool ProgressTransition(string _issueId, string _transitionId, Dictionary<string, object> _issueFields)
        {
            _Log.DebugFormat("Progressing issue {0} with transition {1}", _issueId, _transitionId);

            IRestRequest        request = new RestSharp.RestRequest(REST_ISSUETRANSITION, Method.POST);
            request.AddUrlSegment("issueKey", _issueId);

            Dictionary<string, object>  fields = new Dictionary<string, object>();
            fields.Add("fields", _issueFields);
            JiraTransition  transition = new JiraTransition();
            transition.id = _transitionId;
            fields.Add("transition", transition);
            request.AddJsonBody(fields);
    
            var response = _RestClient.Execute(request);
            if (response.StatusCode == HttpStatusCode.NoContent)
            {
                return true;
            }

            throw _HandleUnexpectedResult("POST", REST_ISSUETRANSITION, response, HttpStatusCode.NoContent);
        }

        /// <summary>
        /// Returns, for each issue type of the project, the statuses its workflow defines.
        /// </summary>
        public List<JiraIssuetypeStatus>  GetDefinedStatusesForProject(string _projectIdOrKey)
        {
            _Log.DebugFormat("Getting defined statuses for project {0}", _projectIdOrKey);

            IRestRequest request = new RestRequest(REST_GETDEFINEDSTATUSES);
            request.AddUrlSegment(REST_PARAM_PROJECTIDORKEY, _projectIdOrKey);

            var response = _RestClient.Execute<List<JiraIssuetypeStatus>>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("GET", REST_GETDEFINEDSTATUSES, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// Lists the tabs of a screen, whose ids GetFieldsOfScreenTab then uses.
        /// </summary>
        public List<JiraScreenTab>  GetTabsOfScreen(string _screenId)
        {
            _Log.DebugFormat("Getting tabs of screen with id {0}", _screenId);

            IRestRequest request = new RestRequest(REST_SCREENTABS);
            request.AddUrlSegment("screenId", _screenId);

            var response = _RestClient.Execute<List<JiraScreenTab>>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("GET", REST_SCREENTABS, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// Lists the fields placed on one tab of a screen.
        /// </summary>
        public List<JiraScreenField> GetFieldsOfScreenTab(string _screenId, string _tabId)
        {
            _Log.DebugFormat("Getting fields in tab {0} of screen {1}", _tabId, _screenId);

            IRestRequest request = new RestRequest(REST_SCREENTABFIELDS);
            request.AddUrlSegment("screenId", _screenId);
            request.AddUrlSegment("tabId", _tabId);

            var response = _RestClient.Execute<List<JiraScreenField>>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("GET", REST_SCREENTABFIELDS, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// Uses the projectconfig path to find the workflow assigned to an issue type in a project;
        /// its name can then be passed to GetWorkflow.
        /// </summary>
        public JiraWorkflowInfo GetWorkflowInfoForIssueTypeAndProject(string _projectKey, string _issueTypeId)
        {
            _Log.DebugFormat("Getting workflow info for issue type {0} in project {1}", _issueTypeId, _projectKey);

            IRestRequest        request = new RestSharp.RestRequest(REST_WORKFLOWINFO);
            request.AddUrlSegment("projectKey", _projectKey);
            request.AddUrlSegment("issueTypeId", _issueTypeId);

            var response = _RestClient.Execute<JiraWorkflowInfo>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("GET", REST_WORKFLOWINFO, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// Loads a workflow by name, passed as a query parameter.
        /// </summary>
        public JiraWorkflow GetWorkflow(string _workflowName)
        {
            _Log.DebugFormat("Getting workflow {0}", _workflowName);

            IRestRequest        request = new RestSharp.RestRequest(REST_WORKFLOW);
            request.AddParameter("workflowName", _workflowName);

            var response = _RestClient.Execute<JiraWorkflow>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("GET", REST_WORKFLOW, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// Moves the offset forward by the page size the server reports, e.g. 0, 50, 100 for pages
        /// of 50. Stops at a page flagged isLast or an empty page.
        /// </summary>
        public IList<JiraBoard> GetAllBoards(string projectKeyOrId)
        {
            List<JiraBoard> boards = new List<JiraBoard>();
            int startAt = 0;
            JiraAgilePaginatedResult<JiraBoard>    result;
            do
            {
                result = GetBoards(projectKeyOrId, startAt);
                startAt += result.maxResults;
                boards.AddRange(result.values);
            } while (!result.isLast && result.values.Count > 0);

            return boards;
        }

        /// <summary>
        /// One page of the project's boards starting at startAt; GetAllBoards drives the loop.
        /// </summary>
        protected JiraAgilePaginatedResult<JiraBoard> GetBoards(string projectKeyOrId, int startAt)
        {
            IRestRequest        request = new RestSharp.RestRequest(REST_AGILEGETBOARDS);

            request.AddParameter("projectKeyOrId", projectKeyOrId);
            request.AddParameter("startAt", startAt);

            var response = _RestClient.Execute<JiraAgilePaginatedResult<JiraBoard>>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("GET", REST_AGILEGETBOARDS, response, HttpStatusCode.OK);
        }

        public IList<JiraSprint> GetAllSprints(string projectKeyOrId)
        {
            ///  JIRA is sometimes changing the way how Sprints are handled ... ugly, ugly, ugly. The current solution isn't great either, 
            ///  but not completely wrong: We can get all board of a project and for each scrum-board we get all sprints. Each sprint is
            ///  uniquely identified by its id, so we add all spring in a dictionary to avoid duplicates. Not great, but working.
            /// 
            ///  In the future, JIRA might provide a propert way on how to get all sprints of a project, so we could limit the number of 
            ///  queries.

            var boards = GetAllBoards(projectKeyOrId);
            Dictionary<int, JiraSprint> sprints = new Dictionary<int, JiraSprint>();

            foreach (var board in boards)
            {
                // Only boards whose type is exactly "scrum" (case-sensitive) are asked for
                // sprints.
                if (string.Equals(board.type, "scrum"))
                {
                    foreach (var sprint in GetAllSprintsOfBoard(board.id))
                    {
                        // A sprint found on several boards is stored once; the copy from the board
                        // read last is kept.
                        sprints[sprint.id] = sprint;
                    }
                }
            }

            // Sprints come back ordered by ascending id, whatever the board order was.
            return sprints.Values.OrderBy(s => s.id).ToList();
        }

        /// <summary>
        /// Same offset loop as GetAllBoards, over the sprints of one board.
        /// </summary>
        public IList<JiraSprint> GetAllSprintsOfBoard(int boardId)
        {
            List<JiraSprint> sprints = new List<JiraSprint>();
            int startAt = 0;
            JiraAgilePaginatedResult<JiraSprint>    result;
            do
            {
                result = GetSprintsOfBoard(boardId, startAt);
                startAt += result.maxResults;
                sprints.AddRange(result.values);
            } while (!result.isLast && result.values.Count > 0);

            return sprints;
        }
        /// <summary>
        /// One page of a board's sprints starting at startAt.
        /// </summary>
        protected JiraAgilePaginatedResult<JiraSprint> GetSprintsOfBoard(int boardId, int startAt)
        {
            IRestRequest        request = new RestSharp.RestRequest(REST_AGILEGETSPRINTS);

            request.AddUrlSegment("boardId", boardId.ToString());
            request.AddParameter("startAt", startAt);

            var response = _RestClient.Execute<JiraAgilePaginatedResult<JiraSprint>>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("GET", REST_AGILEGETSPRINTS, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// Reads the issue through the agile API and asks only for its sprint and closedSprints
        /// fields.
        /// </summary>
        public JiraIssue GetJiraIssueSprint(string _jiraId)
        {
            _Log.DebugFormat("Getting Jira issue {0} with just sprint", _jiraId);

            IRestRequest        request = new RestSharp.RestRequest(REST_AGILEISSUE);

            request.AddUrlSegment("issueIdOrKey", _jiraId);
            request.AddParameter("fields", "sprint,closedSprints");

            var response = _RestClient.Execute<JiraIssue>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("GET", REST_AGILEISSUE, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// Posts {"issues": [id]} to the sprint; the agile API answers success with 204 No Content.
        /// </summary>
        public void MoveJiraIssueToSprint(string _sprintId, string _issueId)
        {
            _Log.DebugFormat("Moving Jira issue {0} to sprint {1}", _issueId, _sprintId);

            IRestRequest request = new RestSharp.RestRequest(REST_AGILEMOVEISSUETOSPRINT);

            request.AddUrlSegment("sprintId", _sprintId);
            Dictionary<string, object>  body = new Dictionary<string, object>();
            body.Add("issues", new List<string>{ _issueId });
            request.AddJsonBody(body);

            var response = _RestClient.ExecuteAsPost(request, "POST");
            if (response.StatusCode != HttpStatusCode.NoContent)
            {
                throw _HandleUnexpectedResult("POST", REST_AGILEMOVEISSUETOSPRINT, response, HttpStatusCode.NoContent);
            }
        }
        /// <summary>
        /// Same body as MoveJiraIssueToSprint, posted to the backlog path, which takes the issue
        /// out of its sprints.
        /// </summary>
        public void MoveJiraIssueToBacklog(string _issueId)
        {
            _Log.DebugFormat("Moving Jira issue {0} to backlog", _issueId);

            IRestRequest request = new RestSharp.RestRequest(REST_AGILEMOVEISSUETOBACKLOG);

            Dictionary<string, object>  body = new Dictionary<string, object>();
            body.Add("issues", new List<string>{ _issueId });
            request.AddJsonBody(body);

            var response = _RestClient.ExecuteAsPost(request, "POST");
            if (response.StatusCode != HttpStatusCode.NoContent)
            {
                throw _HandleUnexpectedResult("POST", REST_AGILEMOVEISSUETOBACKLOG, response, HttpStatusCode.NoContent);
            }
        }

        /// <summary>
        /// The permission keys are joined with commas, e.g. ["BROWSE_PROJECTS", "EDIT_ISSUES"]
        /// becomes "BROWSE_PROJECTS,EDIT_ISSUES".
        /// </summary>
        public JiraPermissions  GetMyPermissions(IList<string> _permissions)
        {
            _Log.DebugFormat("Getting my permissions");

            IRestRequest        request = new RestSharp.RestRequest(REST_MYPERMISSIONS);

            request.AddParameter("permissions", string.Join(",", _permissions));

            var response = _RestClient.Execute<JiraPermissions>(request);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }

            throw _HandleUnexpectedResult("GET", REST_MYPERMISSIONS, response, HttpStatusCode.OK);
        }

        /// <summary>
        /// Joins the caller's field names and the standard fields into one comma list without
        /// duplicates, e.g. ["summary", "customfield_1"] gives the twelve standard fields plus
        /// customfield_1, with summary listed once.
        /// </summary>
        public static string CreateFieldString(List<string> fieldNames)
        {
            HashSet<string> fieldsSet = new HashSet<string>();
            fieldNames.ForEach(a => fieldsSet.Add(a));
            foreach (var field in _StandardFields)
                fieldsSet.Add(field);

            return string.Join(",", fieldsSet);
        }


        #endregion
    }
}
