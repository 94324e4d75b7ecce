// Small working stand-in for a Jira server, written from this project's Jira calls: HTTP, sign-in
// and the REST, agile and admin web calls of the Jira sync (aquaSyncJira) and the client's wizard (aquaSyncConfiguration).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JiraServer
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 that answers as a Jira Data Center server from <see cref="JiraData"/>.
    /// Callers sign in with Basic authentication on every request, or with the session cookie that
    /// secure/Dashboard.jspa?os_authType=basic hands out (the admin web pages also want the password
    /// again, "WebSudo").
    /// </summary>
    public class JiraStandIn : IDisposable
    {
        private readonly HttpListener _Listener = new HttpListener();
        private readonly Dictionary<string, Session> _Sessions = new Dictionary<string, Session>();
        private readonly List<Route> _Routes = new List<Route>();
        private Thread _Thread;

        public JiraData Data { get; }
        public int Port { get; }
        public string BaseUrl => "http://127.0.0.1:" + Port + "/";

        private class Session { public string User, Token; public bool WebSudo; }

        private class Route { public string Method; public Regex Path; public Func<Call, object> Handler; }

        /// <summary>One request: the signed-in user, the path's parts, the query and the body.</summary>
        private class Call
        {
            public Account User;
            public Session Session;
            public string[] Args;
            public NameValueCollection Query;
            public byte[] Body;
            public string ContentType, Base;
            public HttpListenerRequest Request;
            public JObject Json => Body.Length == 0 ? new JObject() : (JObject)ReadJson(Encoding.UTF8.GetString(Body));
        }

        /// <summary>An answer other than 200 with JSON.</summary>
        private class Reply
        {
            public int Status = 200;
            public string ContentType = "application/json;charset=UTF-8";
            public byte[] Body = new byte[0];
            public List<Cookie> Cookies = new List<Cookie>();

            public static Reply Json(int _status, JToken _json) => new Reply { Status = _status, Body = Encoding.UTF8.GetBytes(_json.ToString(Formatting.None)) };
            public static Reply Text(string _contentType, string _text) => new Reply { ContentType = _contentType, Body = Encoding.UTF8.GetBytes(_text) };

            public Reply WithStatus(int _status)
            {
                Status = _status;
                return this;
            }
        }

        public JiraStandIn(int _port, string _adminUser = "admin", string _adminPassword = "admin")
        {
            Port = _port;
            Data = new JiraData(_adminUser, _adminPassword);
            _Listener.Prefixes.Add(BaseUrl);
            AddRoutes();
        }

        public void Start()
        {
            _Listener.Start();
            _Thread = new Thread(Listen) { IsBackground = true, Name = "JiraServer" };
            _Thread.Start();
        }

        public void Dispose()
        {
            _Listener.Close();
        }

        private void Listen()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _Listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private static JToken ReadJson(string _text)
        {
            using (var reader = new JsonTextReader(new StringReader(_text)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
            {
                return JToken.ReadFrom(reader);
            }
        }

        #region HTTP

        private void Handle(HttpListenerContext _context)
        {
            HttpListenerRequest request = _context.Request;
            Reply reply;
            try
            {
                var call = new Call { Request = request, Query = request.QueryString, ContentType = request.ContentType, Base = "http://" + request.Url.Authority + "/" };
                using (var body = new MemoryStream())
                {
                    request.InputStream.CopyTo(body);
                    call.Body = body.ToArray();
                }
                string path = Regex.Replace(request.Url.AbsolutePath.TrimStart('/'), "^rest/api/latest/", "rest/api/2/");
                lock (Data.Lock)
                {
                    reply = Authenticate(call) ?? Dispatch(request.HttpMethod, path, call);
                }
            }
            catch (JiraError e)
            {
                reply = Reply.Json(e.Status, new JObject { ["errorMessages"] = new JArray(e.Text == null ? new string[0] : new[] { e.Text }), ["errors"] = e.Errors });
            }
            catch (Exception e)
            {
                reply = Reply.Json(500, new JObject { ["errorMessages"] = new JArray(e.ToString()), ["errors"] = new JObject() });
            }
            try
            {
                HttpListenerResponse response = _context.Response;
                response.StatusCode = reply.Status;
                if (reply.Status == 401)
                {
                    response.AddHeader("WWW-Authenticate", "Basic realm=\"protected-area\"");
                }
                foreach (Cookie cookie in reply.Cookies)
                {
                    response.Headers.Add("Set-Cookie", cookie.Name + "=" + cookie.Value + "; Path=" + cookie.Path);
                }
                if (reply.Body.Length > 0)
                {
                    response.ContentType = reply.ContentType;
                }
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception)
            {
                // The caller went away.
            }
        }

        /// <summary>
        /// Basic authentication or the session cookie; null when the caller is signed in, else the
        /// refusal. The dashboard signs in with Basic (after a 401 challenge) and opens a session.
        /// </summary>
        private Reply Authenticate(Call _call)
        {
            string header = _call.Request.Headers["Authorization"];
            if (header != null && header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string[] credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim())).Split(new[] { ':' }, 2);
                Account user = Data.User(credentials[0]);
                // A wrong password always gives this 401 in this stub, however often it is
                // repeated; Jira Data Center instead starts asking for a CAPTCHA after several
                // failed sign-ins and then refuses Basic authentication until one is solved.
                if (user == null || credentials.Length < 2 || user.Password != credentials[1])
                {
                    return Reply.Json(401, new JObject { ["errorMessages"] = new JArray("Invalid user name or password.") });
                }
                _call.User = user;
                return null;
            }
            Cookie sessionCookie = _call.Request.Cookies["JSESSIONID"];
            Session session;
            if (sessionCookie != null && _Sessions.TryGetValue(sessionCookie.Value, out session))
            {
                _call.Session = session;
                _call.User = Data.User(session.User);
                return null;
            }
            return Reply.Json(401, new JObject { ["errorMessages"] = new JArray("You are not authenticated. Authentication required to perform this operation.") });
        }

        private Reply Dispatch(string _method, string _path, Call _call)
        {
            foreach (Route route in _Routes)
            {
                Match match = route.Path.Match(_path);
                if (match.Success && route.Method == _method)
                {
                    _call.Args = match.Groups.Cast<Group>().Skip(1).Select(g => Uri.UnescapeDataString(g.Value)).ToArray();
                    object result = route.Handler(_call);
                    return result as Reply ?? (result == null ? new Reply { Status = 204 } : Reply.Json(200, (JToken)result));
                }
            }
            throw new JiraError(404, "Null for uri: " + _call.Base + _path);
        }

        private void On(string _method, string _path, Func<Call, object> _handler)
        {
            _Routes.Add(new Route { Method = _method, Path = new Regex("^" + _path.Replace("*", "([^/]+)") + "/?$"), Handler = _handler });
        }

        private void RequireAdmin(Call _call)
        {
            if (!_call.User.Admin)
            {
                throw new JiraError(403, "You must have global administrator rights in order to modify this.");
            }
        }

        private static int Int(NameValueCollection _query, string _name, int _default)
        {
            int value;
            return int.TryParse(_query[_name], out value) ? value : _default;
        }

        /// <summary>A page of values: {startAt, maxResults, total, isLast, values}.</summary>
        private static JObject Page(NameValueCollection _query, IEnumerable<JToken> _values, string _startParameter = "startAt")
        {
            List<JToken> all = _values.ToList();
            int startAt = Int(_query, _startParameter, 0);
            int maxResults = Int(_query, "maxResults", 50);
            List<JToken> page = all.Skip(startAt).Take(maxResults).ToList();
            return new JObject { ["startAt"] = startAt, ["maxResults"] = maxResults, ["total"] = all.Count, ["isLast"] = startAt + page.Count >= all.Count, ["values"] = new JArray(page) };
        }

        #endregion

        #region Routes

        private void AddRoutes()
        {
            // Users and permissions
            On("GET", "rest/api/2/myself", c => JiraData.UserJson(c.User, c.Base));
            // The username text matches anywhere inside the name, email or display name here, and
            // every match comes back at once; startAt and maxResults are ignored, unlike Jira,
            // which pages this search.
            On("GET", "rest/api/2/user/search", c => new JArray(Data.Users.Where(u => new[] { u.Name, u.Email, u.DisplayName }.Any(
                s => s != null && s.IndexOf(c.Query["username"] ?? "", StringComparison.OrdinalIgnoreCase) >= 0)).Select(u => JiraData.UserJson(u, c.Base))));
            // Only ADMINISTER is checked against the account; any other key, even one Jira does
            // not know, is reported as held, whereas Jira works each project permission out from
            // the permission schemes.
            On("GET", "rest/api/2/mypermissions", c => new JObject { ["permissions"] = new JObject((c.Query["permissions"] ?? "ADMINISTER").Split(',').Select(p =>
                new JProperty(p, new JObject { ["id"] = p == "ADMINISTER" ? 0 : 10, ["key"] = p, ["name"] = p, ["type"] = p == "ADMINISTER" ? "GLOBAL" : "PROJECT",
                    ["havePermission"] = p != "ADMINISTER" || c.User.Admin }))) });

            // Global configuration
            On("GET", "rest/api/2/issuetype", c => new JArray(Data.IssueTypes.Select(t => JiraData.IssueTypeJson(t, c.Base))));
            On("GET", "rest/api/2/priority", c => new JArray(Data.Priorities.Select(p => JiraData.NamedJson(p, c.Base + "rest/api/2/priority/"))));
            On("GET", "rest/api/2/resolution", c => new JArray(Data.Resolutions.Select(r => JiraData.NamedJson(r, c.Base + "rest/api/2/resolution/"))));
            On("GET", "rest/api/2/field", c => new JArray(Data.Fields.Select(f => Data.FieldJson(f))));
            On("GET", "rest/api/2/customFieldOption/*", c => JiraData.NamedJson(Data.Fields.SelectMany(f => f.Options).FirstOrDefault(o => o.Id == c.Args[0])
                ?? throw new JiraError(404, "Custom field option does not exist."), c.Base + "rest/api/2/customFieldOption/", "value"));
            On("GET", "rest/api/2/screens/*/tabs", c => new JArray(ScreenById(c.Args[0]).Select(s => new JObject { ["id"] = s.TabId, ["name"] = "Field Tab" })));
            On("GET", "rest/api/2/screens/*/tabs/*/fields", c => new JArray(ScreenById(c.Args[0]).Where(s => s.TabId.ToString() == c.Args[1])
                .SelectMany(s => s.Fields).Select(id => Data.FieldById(id)).Select(f => new JObject { ["id"] = f.Id, ["name"] = f.Name, ["type"] = f.Type })));
            On("GET", "rest/projectconfig/1/issuetype/*/*/workflow", c => new JObject { ["name"] = JiraData.WorkflowName, ["displayName"] = JiraData.WorkflowName,
                ["state"] = "READ_ONLY", ["sharedWithProjects"] = new JArray(Data.Projects.Select(p => p.Key)),
                ["sharedWithIssueTypes"] = new JArray(Data.IssueTypes.Select(t => t.Id)) });
            On("GET", "rest/projectconfig/1/workflow", WorkflowJson);

            // Projects
            On("GET", "rest/api/2/project", c => new JArray(Data.Projects.Select(p => JiraData.ProjectJson(p, c.Base))));
            On("POST", "rest/api/2/project", CreateProject);
            On("GET", "rest/api/2/project/*", ProjectDetails);
            On("GET", "rest/api/2/project/*/statuses", c =>
            {
                Data.ProjectByIdOrKey(c.Args[0]);
                return new JArray(Data.IssueTypes.Select(t => new JObject { ["self"] = c.Base + "rest/api/2/issuetype/" + t.Id, ["id"] = t.Id, ["name"] = t.Name,
                    ["subtask"] = t.Subtask, ["statuses"] = new JArray(Data.Statuses.Select(s => Data.StatusJson(s.Id, c.Base))) }));
            });
            On("GET", "rest/api/2/issue/createmeta/*/issuetypes", c =>
                Page(c.Query, Data.IssueTypes.Select(t => JiraData.IssueTypeJson(t, c.Base)), c.Query["start"] != null ? "start" : "startAt"));
            On("GET", "rest/api/2/issue/createmeta/*/issuetypes/*", c =>
                Page(c.Query, CreateMeta(Data.ProjectByIdOrKey(c.Args[0]), Data.IssueTypeById(c.Args[1]), c.Base).Properties().Select(p => p.Value),
                    c.Query["start"] != null ? "start" : "startAt"));
            On("GET", "rest/api/2/issue/createmeta", CloudCreateMeta);

            // Issues
            On("GET", "rest/api/2/search", Search);
            On("POST", "rest/api/2/issue", CreateIssue);
            On("GET", "rest/api/2/issue/*", c => IssueJson(Data.IssueByIdOrKey(c.Args[0]), c.Query, c.Base));
            On("PUT", "rest/api/2/issue/*", UpdateIssue);
            On("GET", "rest/api/2/issue/*/transitions", c =>
            {
                Issue issue = Data.IssueByIdOrKey(c.Args[0]);
                return new JObject { ["transitions"] = new JArray(Data.TransitionsFrom(issue.StatusId).Where(t => c.Query["transitionId"] == null || t.Id == c.Query["transitionId"])
                    .Select(t => Data.TransitionJson(t, Data.ProjectByIdOrKey(issue.ProjectId), (c.Query["expand"] ?? "").Contains("transitions.fields"), c.Base))) };
            });
            On("POST", "rest/api/2/issue/*/transitions", DoTransition);
            On("POST", "rest/api/2/issue/*/comment", c =>
            {
                Issue issue = Data.IssueByIdOrKey(c.Args[0]);
                var comment = new Comment { Id = Data.NextId(), Body = CommentBody(c.Json), Author = c.User.Name, UpdateAuthor = c.User.Name };
                comment.Created = comment.Updated = issue.Updated = Data.Now();
                issue.Comments.Add(comment);
                return Reply.Json(201, Data.CommentJson(issue, comment, c.Base));
            });
            On("PUT", "rest/api/2/issue/*/comment/*", c =>
            {
                Issue issue = Data.IssueByIdOrKey(c.Args[0]);
                Comment comment = CommentById(issue, c.Args[1]);
                comment.Body = CommentBody(c.Json);
                comment.UpdateAuthor = c.User.Name;
                comment.Updated = issue.Updated = Data.Now();
                return Data.CommentJson(issue, comment, c.Base);
            });
            On("DELETE", "rest/api/2/issue/*/comment/*", c =>
            {
                Issue issue = Data.IssueByIdOrKey(c.Args[0]);
                issue.Comments.Remove(CommentById(issue, c.Args[1]));
                issue.Updated = Data.Now();
                return null;
            });
            On("POST", "rest/api/2/issue/*/attachments", AddAttachments);
            On("DELETE", "rest/api/2/attachment/*", c =>
            {
                Attachment attachment = AttachmentById(c.Args[0]);
                Issue issue = Data.IssueByIdOrKey(attachment.IssueId);
                issue.Attachments.Remove(attachment);
                Data.Attachments.Remove(attachment);
                issue.Updated = Data.Now();
                return null;
            });
            // The download is always sent as application/octet-stream here; Jira answers with the
            // MIME type stored for the attachment.
            On("GET", "secure/attachment/*/*", c => new Reply { ContentType = "application/octet-stream", Body = AttachmentById(c.Args[0]).Data });

            // Agile: boards, sprints and the sprint of an issue
            On("GET", "rest/agile/1.0/board", c => Page(c.Query, Data.Boards.Where(b => c.Query["projectKeyOrId"] == null
                    || Data.ProjectByIdOrKey(c.Query["projectKeyOrId"]).Key == b.ProjectKey)
                .Select(b => new JObject { ["id"] = int.Parse(b.Id), ["self"] = c.Base + "rest/agile/1.0/board/" + b.Id, ["name"] = b.Name, ["type"] = b.Type })));
            On("GET", "rest/agile/1.0/board/*/sprint", c => Page(c.Query, Data.Sprints.Where(s => s.BoardId == c.Args[0]).Select(s => JiraData.SprintJson(s, c.Base))));
            On("POST", "rest/agile/1.0/sprint", CreateSprint);
            On("GET", "rest/agile/1.0/issue/*", c =>
            {
                Issue issue = Data.IssueByIdOrKey(c.Args[0]);
                var fields = new JObject();
                List<Sprint> sprints = issue.SprintIds.Select(id => Data.Sprints.First(s => s.Id == id)).ToList();
                Sprint open = sprints.FirstOrDefault(s => s.State != "closed");
                if (open != null)
                {
                    fields["sprint"] = JiraData.SprintJson(open, c.Base);
                }
                if (sprints.Any(s => s.State == "closed"))
                {
                    fields["closedSprints"] = new JArray(sprints.Where(s => s.State == "closed").Select(s => JiraData.SprintJson(s, c.Base)));
                }
                return new JObject { ["id"] = issue.Id, ["key"] = issue.Key, ["self"] = c.Base + "rest/agile/1.0/issue/" + issue.Id, ["fields"] = fields };
            });
            On("POST", "rest/agile/1.0/sprint/*/issue", c => MoveToSprint(c, Data.Sprints.FirstOrDefault(s => s.Id == c.Args[0]) ?? throw new JiraError(404, "Sprint does not exist")));
            On("POST", "rest/agile/1.0/backlog/issue", c => MoveToSprint(c, null));

            // Admin web pages (session and WebSudo)
            On("GET", "secure/Dashboard.jspa", Dashboard);
            On("POST", "secure/admin/WebSudoAuthenticate.jspa", WebSudo);
            On("GET", "secure/admin/workflows/ViewWorkflowXml.jspa", c => AdminPage(c, WorkflowXml));
            On("GET", "secure/admin/ConfigureCustomField!default.jspa", c => AdminPage(c, ConfigureCustomFieldHtml));
            On("GET", "secure/admin/EditCustomFieldOptions!default.jspa", c => AdminPage(c, CustomFieldOptionsHtml));
        }

        private IEnumerable<Screen> ScreenById(string _id)
        {
            List<Screen> screens = Data.Screens.Where(s => s.Id.ToString() == _id).ToList();
            if (screens.Count == 0)
            {
                throw new JiraError(404, "The screen does not exist.");
            }
            return screens;
        }

        /// <summary>A project (key of capital letters, unique key and name) with a scrum board.</summary>
        private object CreateProject(Call _call)
        {
            RequireAdmin(_call);
            JObject json = _call.Json;
            string key = (string)json["key"];
            string name = (string)json["name"];
            // This pattern also takes digits after the first letter, which Jira's default project
            // key pattern does not allow. Only key and name are read: the body's other fields,
            // such as projectTypeKey and lead, are neither required nor stored.
            if (key == null || !Regex.IsMatch(key, "^[A-Z][A-Z0-9]{1,9}$"))
            {
                throw new JiraError(400, "Project keys must start with an uppercase letter, followed by one or more uppercase alphanumeric characters.", "projectKey");
            }
            if (string.IsNullOrWhiteSpace(name) || Data.Projects.Any(p => p.Key == key || p.Name == name))
            {
                throw new JiraError(400, "A project with that name or key already exists.", "projectName");
            }
            var project = new Project { Id = Data.NextId(), Key = key, Name = name };
            Data.Projects.Add(project);
            Data.Boards.Add(new Board { Id = Data.NextId(), Name = key + " board", Type = "scrum", ProjectKey = key });
            return Reply.Json(201, new JObject { ["self"] = _call.Base + "rest/api/2/project/" + project.Id, ["id"] = long.Parse(project.Id), ["key"] = key });
        }

        private object ProjectDetails(Call _call)
        {
            Project project = Data.ProjectByIdOrKey(_call.Args[0]);
            JObject json = JiraData.ProjectJson(project, _call.Base);
            json["description"] = "";
            json["components"] = new JArray(project.Components.Select(c => JiraData.NamedJson(c, _call.Base + "rest/api/2/component/")));
            json["versions"] = new JArray(project.Versions.Select(v => JiraData.NamedJson(v, _call.Base + "rest/api/2/version/")));
            json["issueTypes"] = new JArray(Data.IssueTypes.Select(t => JiraData.IssueTypeJson(t, _call.Base)));
            return json;
        }

        private JObject CreateMeta(Project _project, IssueType _type, string _base)
        {
            return new JObject(Data.CreateFields(_type).Select(id => new JProperty(id,
                Data.FieldMetaJson(Data.FieldById(id), _project, id == "summary" || id == "project" || id == "issuetype" || id == "parent", _base))));
        }

        private object CloudCreateMeta(Call _call)
        {
            string[] typeIds = _call.Query["issuetypeIds"]?.Split(',');
            bool fields = (_call.Query["expand"] ?? "").Contains("projects.issuetypes.fields");
            return new JObject { ["projects"] = new JArray((_call.Query["projectKeys"] ?? "").Split(',').Where(k => k.Length > 0).Select(Data.ProjectByIdOrKey).Select(p =>
            {
                JObject json = JiraData.ProjectJson(p, _call.Base);
                json["issuetypes"] = new JArray(Data.IssueTypes.Where(t => typeIds == null || typeIds.Contains(t.Id)).Select(t =>
                {
                    JObject type = JiraData.IssueTypeJson(t, _call.Base);
                    if (fields)
                    {
                        type["fields"] = CreateMeta(p, t, _call.Base);
                    }
                    return type;
                }));
                return json;
            })) };
        }

        #endregion

        #region Issues

        /// <summary>
        /// An issue with the asked fields (fields=a,b; -x leaves x out; none asked = all) and
        /// the asked expansions: schema, transitions (transitions.fields), editmeta.
        /// </summary>
        private JObject IssueJson(Issue _issue, NameValueCollection _query, string _base)
        {
            string[] asked = (_query["fields"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(f => f.Trim()).ToArray();
            string[] expand = (_query["expand"] ?? "").Split(',');
            List<string> positive = asked.Where(f => !f.StartsWith("-")).ToList();
            IEnumerable<string> selected = positive.Count == 0 && !asked.Contains("-all")
                ? Data.IssueFieldIds(_issue) : positive.Where(f => Data.FieldById(f) != null && Data.IssueFieldIds(_issue).Contains(f));
            selected = selected.Except(asked.Where(f => f.StartsWith("-")).Select(f => f.Substring(1))).ToList();

            Project project = Data.ProjectByIdOrKey(_issue.ProjectId);
            var json = new JObject { ["expand"] = "renderedFields,names,schema,operations,editmeta,changelog,transitions", ["id"] = _issue.Id,
                ["self"] = _base + "rest/api/2/issue/" + _issue.Id, ["key"] = _issue.Key,
                ["fields"] = new JObject(selected.Select(f => new JProperty(f, Data.FieldValue(_issue, f, _base)))) };
            if (expand.Contains("schema"))
            {
                json["schema"] = new JObject(selected.Select(f => new JProperty(f, JiraData.SchemaJson(Data.FieldById(f)))));
            }
            if (expand.Contains("transitions"))
            {
                json["transitions"] = new JArray(Data.TransitionsFrom(_issue.StatusId).Select(t => Data.TransitionJson(t, project, expand.Contains("transitions.fields"), _base)));
            }
            if (expand.Contains("editmeta"))
            {
                json["editmeta"] = new JObject { ["fields"] = new JObject(Data.ScreenFields(1).Select(id => new JProperty(id, Data.FieldMetaJson(Data.FieldById(id), project, id == "summary", _base)))) };
            }
            return json;
        }

        private object Search(Call _call)
        {
            List<Issue> found = Jql.Search(Data, _call.Query["jql"]);
            int startAt = Int(_call.Query, "startAt", 0);
            int maxResults = Math.Min(Int(_call.Query, "maxResults", 50), 1000);
            var issues = found.Skip(startAt).Take(maxResults).Select(i => IssueJson(i, _call.Query, _call.Base)).ToList();
            var json = new JObject { ["expand"] = "schema,names", ["startAt"] = startAt, ["maxResults"] = maxResults, ["total"] = found.Count };
            if ((_call.Query["expand"] ?? "").Split(',').Contains("schema"))
            {
                json["schema"] = new JObject(issues.SelectMany(i => ((JObject)i["schema"]).Properties()).GroupBy(p => p.Name).Select(g => g.First().DeepClone()));
            }
            foreach (JObject issue in issues)
            {
                issue.Remove("schema");
            }
            json["issues"] = new JArray(issues);
            return json;
        }

        /// <summary>A new issue in Open: project, issue type (parent for a sub-task), summary, the create screen's fields.</summary>
        private object CreateIssue(Call _call)
        {
            JObject fields = (JObject)_call.Json["fields"]?.DeepClone() ?? new JObject();
            JToken projectRef = fields["project"];
            JToken typeRef = fields["issuetype"];
            if (projectRef == null || projectRef.Type == JTokenType.Null || typeRef == null || typeRef.Type == JTokenType.Null)
            {
                throw new JiraError(400, projectRef == null || projectRef.Type == JTokenType.Null ? "project is required" : "issue type is required",
                    projectRef == null || projectRef.Type == JTokenType.Null ? "project" : "issuetype");
            }
            Project project = Data.ProjectByIdOrKey((string)(projectRef["id"] ?? projectRef["key"]));
            IssueType type = Data.IssueTypeById((string)(typeRef["id"] ?? typeRef["name"]));
            var issue = new Issue { Id = Data.NextId(), ProjectId = project.Id, TypeId = type.Id, StatusId = "1", Creator = _call.User.Name };
            if (type.Subtask)
            {
                JToken parentRef = fields["parent"];
                if (parentRef == null || parentRef.Type == JTokenType.Null)
                {
                    throw new JiraError(400, "Issue type is a sub-task but parent issue key or id not specified.", "parent");
                }
                issue.ParentId = Data.IssueByIdOrKey((string)(parentRef["id"] ?? parentRef["key"])).Id;
            }
            else if (fields["parent"] != null)
            {
                throw new JiraError(400, "Only a sub-task has a parent.", "parent");
            }
            fields.Remove("project");
            fields.Remove("issuetype");
            fields.Remove("parent");
            if (fields["summary"] == null)
            {
                throw new JiraError(400, "You must specify a summary of the issue.", "summary");
            }
            issue.Values["priority"] = "3";
            issue.Values["reporter"] = _call.User.Name;
            Data.SetFields(issue, fields, Data.CreateFields(type));
            issue.Key = project.Key + "-" + ++project.IssueCount;
            issue.Created = issue.Updated = Data.Now();
            Data.Issues.Add(issue);
            return Reply.Json(201, new JObject { ["id"] = issue.Id, ["key"] = issue.Key, ["self"] = _call.Base + "rest/api/2/issue/" + issue.Id });
        }

        private object UpdateIssue(Call _call)
        {
            Issue issue = Data.IssueByIdOrKey(_call.Args[0]);
            // Only the body's fields object is applied; the update operations Jira also accepts
            // (set, add, remove per field) are ignored by this stub.
            Data.SetFields(issue, (JObject)_call.Json["fields"], Data.ScreenFields(1));
            issue.Updated = Data.Now();
            return null;
        }

        /// <summary>
        /// Moves an issue along a transition its status allows, with the fields of the transition's
        /// screen; done statuses get a resolution (Fixed unless one is given), the others lose it.
        /// </summary>
        private object DoTransition(Call _call)
        {
            Issue issue = Data.IssueByIdOrKey(_call.Args[0]);
            JObject json = _call.Json;
            // Only transition.id and fields are read; an update block in the body, such as a
            // comment added with the transition, is ignored here, whereas Jira applies it.
            string transitionId = (string)json["transition"]?["id"];
            Transition transition = Data.TransitionsFrom(issue.StatusId).FirstOrDefault(t => t.Id == transitionId);
            if (transition == null)
            {
                throw new JiraError(400, "It seems that you have tried to perform a workflow operation (" + transitionId + ") that is not valid for the current state of this issue ("
                    + issue.Key + ").");
            }
            Data.SetFields(issue, json["fields"] as JObject, Data.ScreenFields(transition.ScreenId));
            issue.StatusId = transition.To;
            bool done = Data.StatusById(transition.To).Category == "done";
            JToken resolution;
            if (!done)
            {
                issue.Values["resolution"] = null;
            }
            else if (!issue.Values.TryGetValue("resolution", out resolution) || resolution == null || resolution.Type == JTokenType.Null)
            {
                issue.Values["resolution"] = "1";
            }
            issue.Updated = Data.Now();
            return null;
        }

        private static string CommentBody(JObject _json)
        {
            string body = (string)_json["body"];
            if (string.IsNullOrWhiteSpace(body))
            {
                throw new JiraError(400, "Comment body can not be empty!", "comment");
            }
            return body;
        }

        private static Comment CommentById(Issue _issue, string _id)
        {
            return _issue.Comments.FirstOrDefault(c => c.Id == _id) ?? throw new JiraError(404, "Can not find a comment for the id: " + _id + ".");
        }

        private Attachment AttachmentById(string _id)
        {
            return Data.Attachments.FirstOrDefault(a => a.Id == _id) ?? throw new JiraError(404, "The attachment with id '" + _id + "' does not exist");
        }

        /// <summary>The "file" parts of a multipart/form-data body; Jira wants the header X-Atlassian-Token: nocheck.</summary>
        private object AddAttachments(Call _call)
        {
            Issue issue = Data.IssueByIdOrKey(_call.Args[0]);
            if (_call.Request.Headers["X-Atlassian-Token"] != "nocheck")
            {
                return Reply.Text("text/plain", "XSRF check failed").WithStatus(403);
            }
            Match boundary = Regex.Match(_call.ContentType ?? "", "boundary=\"?(?<b>[^\";]+)\"?");
            if (!boundary.Success)
            {
                throw new JiraError(400, "The request is not multipart/form-data.");
            }
            var added = new JArray();
            foreach (Tuple<string, string, byte[]> part in Multipart(_call.Body, "--" + boundary.Groups["b"].Value))
            {
                if (part.Item1 == "file" && part.Item2 != null)
                {
                    var attachment = new Attachment { Id = Data.NextId(), IssueId = issue.Id, Filename = part.Item2, Author = _call.User.Name, Created = Data.Now(), Data = part.Item3 };
                    issue.Attachments.Add(attachment);
                    Data.Attachments.Add(attachment);
                    issue.Updated = attachment.Created;
                    added.Add(Data.AttachmentJson(attachment, _call.Base));
                }
            }
            return added;
        }

        /// <summary>(name, filename, content) of each part.</summary>
        private static IEnumerable<Tuple<string, string, byte[]>> Multipart(byte[] _body, string _boundary)
        {
            byte[] boundary = Encoding.ASCII.GetBytes(_boundary);
            List<int> starts = new List<int>();
            for (int i = 0; i <= _body.Length - boundary.Length; i++)
            {
                int j = 0;
                while (j < boundary.Length && _body[i + j] == boundary[j]) j++;
                if (j == boundary.Length) starts.Add(i);
            }
            for (int k = 0; k + 1 < starts.Count; k++)
            {
                int begin = starts[k] + boundary.Length + 2;
                int end = starts[k + 1] - 2;
                string text = Encoding.UTF8.GetString(_body, begin, Math.Max(0, end - begin));
                int headerEnd = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (headerEnd < 0) continue;
                string headers = text.Substring(0, headerEnd);
                int contentStart = begin + Encoding.UTF8.GetByteCount(text.Substring(0, headerEnd + 4));
                byte[] content = new byte[Math.Max(0, end - contentStart)];
                Array.Copy(_body, contentStart, content, 0, content.Length);
                Match name = Regex.Match(headers, "name=\"(?<v>[^\"]*)\"");
                Match filename = Regex.Match(headers, "filename=\"(?<v>[^\"]*)\"");
                yield return Tuple.Create(name.Groups["v"].Value, filename.Success ? filename.Groups["v"].Value : null, content);
            }
        }

        #endregion

        #region Agile

        private object CreateSprint(Call _call)
        {
            JObject json = _call.Json;
            string boardId = (string)json["originBoardId"];
            // Any board counts as the sprint's origin in this stub, kanban boards included, and
            // startDate, endDate and goal are not stored; Jira refuses sprints on a board that
            // cannot hold them.
            if (Data.Boards.All(b => b.Id != boardId) || string.IsNullOrWhiteSpace((string)json["name"]))
            {
                throw new JiraError(400, "A sprint needs a name and the board it belongs to.", "originBoardId");
            }
            var sprint = new Sprint { Id = Data.NextId(), Name = (string)json["name"], BoardId = boardId, State = "future" };
            Data.Sprints.Add(sprint);
            return Reply.Json(201, JiraData.SprintJson(sprint, _call.Base));
        }

        private object MoveToSprint(Call _call, Sprint _sprint)
        {
            if (_sprint != null && _sprint.State == "closed")
            {
                throw new JiraError(400, "Issues can not be moved to a closed sprint.");
            }
            // The issues list has no upper limit here; Jira refuses a call that moves more than 50
            // issues at once.
            foreach (JToken id in (JArray)_call.Json["issues"] ?? new JArray())
            {
                Issue issue = Data.IssueByIdOrKey((string)id);
                issue.SprintIds.RemoveAll(s => Data.Sprints.First(x => x.Id == s).State != "closed");
                if (_sprint != null)
                {
                    issue.SprintIds.Add(_sprint.Id);
                }
                issue.Updated = Data.Now();
            }
            return null;
        }

        #endregion

        #region Workflow and admin web pages

        /// <summary>The workflow with, per status, the transitions leaving it and their screens.</summary>
        private object WorkflowJson(Call _call)
        {
            if (_call.Query["workflowName"] != JiraData.WorkflowName)
            {
                throw new JiraError(404, "No workflow named '" + _call.Query["workflowName"] + "'.");
            }
            return new JObject { ["name"] = JiraData.WorkflowName, ["description"] = "The default Jira workflow.", ["sources"] = new JArray(Data.Statuses.Select(s => new JObject
            {
                ["fromStatus"] = new JObject { ["id"] = s.Id, ["name"] = s.Name },
                ["targets"] = new JArray(Data.TransitionsFrom(s.Id).Select(t => new JObject
                {
                    ["toStatus"] = new JObject { ["id"] = t.To, ["name"] = Data.StatusById(t.To).Name }, ["transitionName"] = t.Name,
                    ["screen"] = t.ScreenId == null ? null : new JObject { ["id"] = t.ScreenId, ["name"] = Data.Screens.First(x => x.Id == t.ScreenId).Name },
                })),
            })) };
        }

        /// <summary>The OSWorkflow XML of the workflow: a step per status, shared transitions as common actions.</summary>
        private string WorkflowXml(Call _call)
        {
            if (_call.Query["workflowName"] != JiraData.WorkflowName)
            {
                throw new JiraError(404, "No workflow named '" + _call.Query["workflowName"] + "'.");
            }
            Func<Transition, XElement> action = t => new XElement("action", new XAttribute("id", t.Id), new XAttribute("name", t.Name),
                t.ScreenId == null ? null : new XElement("meta", new XAttribute("name", "jira.fieldscreen.id"), t.ScreenId),
                new XElement("results", new XElement("unconditional-result", new XAttribute("old-status", "Not Done"), new XAttribute("status", "Done"),
                    new XAttribute("step", t.To))));
            var workflow = new XElement("workflow",
                new XElement("initial-actions", new XElement("action", new XAttribute("id", "1"), new XAttribute("name", "Create"),
                    new XElement("results", new XElement("unconditional-result", new XAttribute("old-status", "null"), new XAttribute("status", "open"), new XAttribute("step", "1"))))),
                new XElement("common-actions", Data.Transitions.Where(t => t.From.Length > 1).Select(action)),
                new XElement("steps", Data.Statuses.Select(s => new XElement("step", new XAttribute("id", s.Id), new XAttribute("name", s.Name),
                    new XElement("meta", new XAttribute("name", "jira.status.id"), s.Id),
                    new XElement("actions", Data.TransitionsFrom(s.Id).Select(t => t.From.Length > 1 ? new XElement("common-action", new XAttribute("id", t.Id)) : action(t)))))));
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" + workflow.ToString(SaveOptions.DisableFormatting);
        }

        private Field CustomField(Call _call)
        {
            return Data.Fields.FirstOrDefault(f => f.CustomId != null && f.CustomId.ToString() == _call.Query["customFieldId"]) ?? throw new JiraError(404, "No such custom field.");
        }

        private string ConfigureCustomFieldHtml(Call _call)
        {
            Field field = CustomField(_call);
            // The field configuration id is always the custom field's number plus 100 in this
            // stub, so custom field 10001 links to fieldConfigId 10101; in Jira it is a separate
            // id with no such relation.
            string edit = field.Options.Count == 0 ? "" : "<a id=\"customfield_options\" href=\"EditCustomFieldOptions!default.jspa?customFieldId=" + field.CustomId
                + "&amp;fieldConfigId=" + (field.CustomId + 100) + "\">Edit Options</a>";
            return Html("Configure Custom Field: " + field.Name, "<h2>" + HttpUtility.HtmlEncode(field.Name) + "</h2>" + edit);
        }

        private string CustomFieldOptionsHtml(Call _call)
        {
            Field field = CustomField(_call);
            if (_call.Query["fieldConfigId"] != (field.CustomId + 100).ToString())
            {
                throw new JiraError(404, "No such field configuration.");
            }
            return Html("Edit Options for Custom Field: " + field.Name, "<ul>" + string.Concat(field.Options.Select(o =>
                "<li><a id=\"edit_" + o.Id + "\" href=\"EditCustomFieldOptions!edit.jspa?selectedValue=" + o.Id + "\">" + HttpUtility.HtmlEncode(o.Name) + "</a></li>")) + "</ul>");
        }

        private static string Html(string _title, string _body)
        {
            return "<html><head><title>" + HttpUtility.HtmlEncode(_title) + " - Jira</title></head><body>" + _body + "</body></html>";
        }

        /// <summary>Signs in (Basic after a 401 challenge) and opens a session with an XSRF token.</summary>
        private object Dashboard(Call _call)
        {
            Session session = _call.Session;
            if (session == null)
            {
                // Sessions opened here live as long as the server and are never dropped; Jira ends
                // a session after a period without use and then answers with a new sign-in.
                session = new Session { User = _call.User.Name, Token = Guid.NewGuid().ToString("N") };
                string id = Guid.NewGuid().ToString("N");
                _Sessions[id] = session;
                Reply reply = Reply.Text("text/html;charset=UTF-8", Html("System Dashboard", "Signed in as " + HttpUtility.HtmlEncode(session.User)));
                reply.Cookies.Add(new Cookie("JSESSIONID", id, "/"));
                reply.Cookies.Add(new Cookie("atlassian.xsrf.token", session.Token, "/"));
                return reply;
            }
            return Reply.Text("text/html;charset=UTF-8", Html("System Dashboard", "Signed in as " + HttpUtility.HtmlEncode(session.User)));
        }

        /// <summary>An admin page: the page itself once the session has passed WebSudo, else the password form.</summary>
        private object AdminPage(Call _call, Func<Call, string> _page)
        {
            // Once set, WebSudo stays on for the session in this stub; Jira asks for the password
            // again after a few idle minutes.
            if (_call.Session == null || !_call.Session.WebSudo || !_call.User.Admin)
            {
                return Reply.Text("text/html;charset=UTF-8", Html("Administrator Access", "<form action=\"WebSudoAuthenticate.jspa\" method=\"post\">"
                    + "<input type=\"password\" name=\"webSudoPassword\"/></form>"));
            }
            string page = _page(_call);
            return Reply.Text(page.StartsWith("<?xml") ? "text/xml;charset=UTF-8" : "text/html;charset=UTF-8", page);
        }

        /// <summary>Checks the password again and the XSRF token, then answers with the destination page.</summary>
        private object WebSudo(Call _call)
        {
            NameValueCollection form = HttpUtility.ParseQueryString(Encoding.UTF8.GetString(_call.Body));
            if (_call.Session == null || form["atl_token"] != _call.Session.Token)
            {
                return Reply.Text("text/html;charset=UTF-8", Html("XSRF Security Token Missing", "XSRF check failed")).WithStatus(403);
            }
            if (form["webSudoPassword"] != _call.User.Password || !_call.User.Admin)
            {
                return Reply.Text("text/html;charset=UTF-8", Html("Administrator Access", "The password is not correct."));
            }
            _call.Session.WebSudo = true;
            var destination = new Uri(new Uri(_call.Base), form["webSudoDestination"] ?? "secure/Dashboard.jspa");
            _call.Query = HttpUtility.ParseQueryString(destination.Query);
            // The destination page is answered straight away here with status 200; Jira answers
            // the password form with a redirect to webSudoDestination, which the caller then
            // follows.
            return Dispatch("GET", destination.AbsolutePath.TrimStart('/'), _call);
        }

        #endregion
    }
}
