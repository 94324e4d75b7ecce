// Small working stand-in for a Jira server, written from this project's Jira calls: the data it keeps.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JiraServer
{
    /// <summary>A refused call: the HTTP status and Jira's error body {errorMessages, errors}.</summary>
    public class JiraError : Exception
    {
        public int Status { get; }
        public string Text { get; }
        public JObject Errors { get; } = new JObject();

        public JiraError(int _status, string _message, string _field = null) : base(_message)
        {
            Status = _status;
            Text = _message;
            if (_field != null)
            {
                Errors[_field] = _message;
            }
        }
    }

    public class Account { public string Name, Password, Email, DisplayName; public bool Admin; }
    public class Named { public string Id, Name; }
    public class Status : Named { public string Category; }
    public class IssueType : Named { public string Description; public bool Subtask; }
    public class Transition : Named { public string To; public string[] From; public int? ScreenId; }
    public class Screen { public int Id, TabId; public string Name; public string[] Fields; }
    public class Project { public string Id, Key, Name; public int IssueCount; public List<Named> Components = new List<Named>(), Versions = new List<Named>(); }
    public class Board : Named { public string Type, ProjectKey; }
    public class Sprint : Named { public string State, BoardId; }
    public class Comment { public string Id, Body, Author, UpdateAuthor; public DateTime Created, Updated; }
    public class Attachment { public string Id, IssueId, Filename, Author; public DateTime Created; public byte[] Data; }

    public class Field
    {
        public string Id, Name, Type, Items, System, Custom;
        public long? CustomId;
        public List<Named> Options = new List<Named>();
    }

    public class Issue
    {
        public string Id, Key, ProjectId, TypeId, StatusId, ParentId, Creator;
        public DateTime Created, Updated;
        public Dictionary<string, JToken> Values = new Dictionary<string, JToken>();
        public List<Comment> Comments = new List<Comment>();
        public List<Attachment> Attachments = new List<Attachment>();
        public List<string> SprintIds = new List<string>();
    }

    /// <summary>
    /// Everything the server knows, in memory: the global configuration of a plain Jira (issue types,
    /// statuses, the classic workflow, priorities, resolutions, fields and screens) and what callers
    /// make (users, projects with a scrum board, sprints, issues with comments and attachments).
    /// </summary>
    public class JiraData
    {
        public readonly object Lock = new object();
        private int _NextId = 10000;

        public List<Account> Users = new List<Account>();
        public List<Project> Projects = new List<Project>();
        public List<Board> Boards = new List<Board>();
        public List<Sprint> Sprints = new List<Sprint>();
        public List<Issue> Issues = new List<Issue>();
        public List<Attachment> Attachments = new List<Attachment>();

        public const string WorkflowName = "jira";

        public List<IssueType> IssueTypes = new List<IssueType>
        {
            new IssueType { Id = "1", Name = "Bug", Description = "A problem which impairs or prevents the functions of the product." },
            new IssueType { Id = "3", Name = "Task", Description = "A task that needs to be done." },
            new IssueType { Id = "10001", Name = "Story", Description = "A user story." },
            new IssueType { Id = "5", Name = "Sub-task", Description = "The sub-task of the issue.", Subtask = true },
        };

        public List<Status> Statuses = new List<Status>
        {
            new Status { Id = "1", Name = "Open", Category = "new" },
            new Status { Id = "3", Name = "In Progress", Category = "indeterminate" },
            new Status { Id = "5", Name = "Resolved", Category = "done" },
            new Status { Id = "6", Name = "Closed", Category = "done" },
        };

        /// <summary>The classic workflow; a transition from more than one status is a common action.</summary>
        public List<Transition> Transitions = new List<Transition>
        {
            new Transition { Id = "11", Name = "Start Progress", From = new[] { "1" }, To = "3" },
            new Transition { Id = "21", Name = "Stop Progress", From = new[] { "3" }, To = "1" },
            new Transition { Id = "31", Name = "Resolve Issue", From = new[] { "1", "3" }, To = "5", ScreenId = 2 },
            new Transition { Id = "41", Name = "Close Issue", From = new[] { "5" }, To = "6", ScreenId = 2 },
            new Transition { Id = "51", Name = "Reopen Issue", From = new[] { "5", "6" }, To = "1" },
        };

        public List<Named> Priorities = new List<Named>
        {
            new Named { Id = "1", Name = "Highest" }, new Named { Id = "2", Name = "High" }, new Named { Id = "3", Name = "Medium" },
            new Named { Id = "4", Name = "Low" }, new Named { Id = "5", Name = "Lowest" },
        };

        public List<Named> Resolutions = new List<Named>
        {
            new Named { Id = "1", Name = "Fixed" }, new Named { Id = "2", Name = "Won't Fix" }, new Named { Id = "3", Name = "Duplicate" },
            new Named { Id = "4", Name = "Incomplete" }, new Named { Id = "5", Name = "Cannot Reproduce" },
        };

        public List<Field> Fields = new List<Field>
        {
            new Field { Id = "summary", Name = "Summary", Type = "string", System = "summary" },
            new Field { Id = "description", Name = "Description", Type = "string", System = "description" },
            new Field { Id = "issuetype", Name = "Issue Type", Type = "issuetype", System = "issuetype" },
            new Field { Id = "project", Name = "Project", Type = "project", System = "project" },
            new Field { Id = "status", Name = "Status", Type = "status", System = "status" },
            new Field { Id = "priority", Name = "Priority", Type = "priority", System = "priority" },
            new Field { Id = "resolution", Name = "Resolution", Type = "resolution", System = "resolution" },
            new Field { Id = "assignee", Name = "Assignee", Type = "user", System = "assignee" },
            new Field { Id = "reporter", Name = "Reporter", Type = "user", System = "reporter" },
            new Field { Id = "creator", Name = "Creator", Type = "user", System = "creator" },
            new Field { Id = "created", Name = "Created", Type = "datetime", System = "created" },
            new Field { Id = "updated", Name = "Updated", Type = "datetime", System = "updated" },
            new Field { Id = "duedate", Name = "Due Date", Type = "date", System = "duedate" },
            new Field { Id = "labels", Name = "Labels", Type = "array", Items = "string", System = "labels" },
            new Field { Id = "components", Name = "Component/s", Type = "array", Items = "component", System = "components" },
            new Field { Id = "fixVersions", Name = "Fix Version/s", Type = "array", Items = "version", System = "fixVersions" },
            new Field { Id = "versions", Name = "Affects Version/s", Type = "array", Items = "version", System = "versions" },
            new Field { Id = "comment", Name = "Comment", Type = "comments-page", System = "comment" },
            new Field { Id = "attachment", Name = "Attachment", Type = "array", Items = "attachment", System = "attachment" },
            new Field { Id = "parent", Name = "Parent", Type = "issuelink", System = "parent" },
            new Field { Id = "customfield_10000", Name = "Sprint", Type = "array", Items = "string", Custom = "com.pyxis.greenhopper.jira:gh-sprint", CustomId = 10000 },
            new Field { Id = "customfield_10100", Name = "Severity", Type = "option", Custom = "com.atlassian.jira.plugin.system.customfieldtypes:select", CustomId = 10100,
                Options = { new Named { Id = "10300", Name = "Critical" }, new Named { Id = "10301", Name = "Major" }, new Named { Id = "10302", Name = "Minor" } } },
            new Field { Id = "customfield_10101", Name = "Story Points", Type = "number", Custom = "com.atlassian.jira.plugin.system.customfieldtypes:float", CustomId = 10101 },
        };

        /// <summary>Screen 1 creates and edits issues, screen 2 is shown by the resolving transitions.</summary>
        public List<Screen> Screens = new List<Screen>
        {
            new Screen { Id = 1, TabId = 10000, Name = "Default Screen", Fields = new[] { "summary", "priority", "duedate", "components", "fixVersions", "assignee", "reporter",
                "description", "labels", "customfield_10000", "customfield_10100", "customfield_10101" } },
            new Screen { Id = 2, TabId = 10001, Name = "Resolve Issue Screen", Fields = new[] { "resolution", "fixVersions", "assignee" } },
        };

        public JiraData(string _adminUser, string _adminPassword)
        {
            Users.Add(new Account { Name = _adminUser, Password = _adminPassword, Email = _adminUser + "@example.com", DisplayName = "Administrator", Admin = true });
        }

        /// <summary>
        /// Every caller of this one counter draws from the same sequence, starting at 10000, so no
        /// two objects share an id even across kinds; Jira keeps a separate id sequence for each
        /// kind of object.
        /// </summary>
        public string NextId() => (_NextId++).ToString(CultureInfo.InvariantCulture);

        /// <summary>Jira's time format, e.g. 2024-01-02T03:04:05.000+0100.</summary>
        public static string Date(DateTime _date)
        {
            return _date.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture) + _date.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", "");
        }

        /// <summary>Now, later than any time handed out before, so that every change moves "updated" on.</summary>
        public DateTime Now()
        {
            DateTime now = DateTime.Now;
            // Jira stamps the clock time. This instead hands out a time after the latest issue
            // update: if the last update was 10:00:00.500 and the clock still reads 10:00:00.500,
            // the result is 10:00:00.501. Only issue times are compared, and with no issues
            // DateTime.MinValue lets the clock win.
            DateTime last = Issues.Select(i => i.Updated).DefaultIfEmpty(DateTime.MinValue).Max();
            return now > last ? now : last.AddMilliseconds(1);
        }

        public Account User(string _name) => Users.FirstOrDefault(u => string.Equals(u.Name, _name, StringComparison.OrdinalIgnoreCase));
        public Field FieldById(string _id) => Fields.FirstOrDefault(f => f.Id == _id);
        public Status StatusById(string _id) => Statuses.First(s => s.Id == _id);

        public Project ProjectByIdOrKey(string _idOrKey)
        {
            Project project = Projects.FirstOrDefault(p => p.Id == _idOrKey || string.Equals(p.Key, _idOrKey, StringComparison.OrdinalIgnoreCase));
            if (project == null)
            {
                throw new JiraError(404, "No project could be found with key '" + _idOrKey + "'.");
            }
            return project;
        }

        public Issue IssueByIdOrKey(string _idOrKey)
        {
            Issue issue = Issues.FirstOrDefault(i => i.Id == _idOrKey || string.Equals(i.Key, _idOrKey, StringComparison.OrdinalIgnoreCase));
            if (issue == null)
            {
                throw new JiraError(404, "Issue Does Not Exist");
            }
            return issue;
        }

        public IssueType IssueTypeById(string _id)
        {
            IssueType type = IssueTypes.FirstOrDefault(t => t.Id == _id || string.Equals(t.Name, _id, StringComparison.OrdinalIgnoreCase));
            if (type == null)
            {
                throw new JiraError(400, "The issue type selected is invalid.", "issuetype");
            }
            return type;
        }

        public IEnumerable<Transition> TransitionsFrom(string _statusId) => Transitions.Where(t => t.From.Contains(_statusId));

        /// <summary>The fields a caller may set: on creating, editing or in a transition's screen.</summary>
        public IList<string> ScreenFields(int? _screenId) => _screenId == null ? new string[0] : Screens.First(s => s.Id == _screenId).Fields;

        public IList<string> CreateFields(IssueType _type)
        {
            var fields = new List<string> { "project", "issuetype" };
            if (_type.Subtask)
            {
                fields.Add("parent");
            }
            fields.AddRange(ScreenFields(1));
            return fields;
        }

        #region JSON

        public static JObject UserJson(Account _user, string _base)
        {
            if (_user == null)
            {
                return null;
            }
            // Every user is shown as active, and without the avatarUrls and timeZone that Jira's
            // user JSON carries.
            return new JObject
            {
                ["self"] = _base + "rest/api/2/user?username=" + Uri.EscapeDataString(_user.Name),
                ["key"] = _user.Name, ["name"] = _user.Name, ["emailAddress"] = _user.Email, ["displayName"] = _user.DisplayName, ["active"] = true,
            };
        }

        public static JObject NamedJson(Named _value, string _self, string _nameKey = "name")
        {
            return new JObject { ["self"] = _self + _value.Id, ["id"] = _value.Id, [_nameKey] = _value.Name };
        }

        public JObject StatusJson(string _id, string _base)
        {
            Status status = StatusById(_id);
            JObject json = NamedJson(status, _base + "rest/api/2/status/");
            // Jira gives each status its own description and a category with an id, a colour and a
            // display name such as "To Do" or "Done". Here the description is always empty and the
            // category key doubles as its name.
            json["description"] = "";
            json["statusCategory"] = new JObject { ["key"] = status.Category, ["name"] = status.Category };
            return json;
        }

        public static JObject IssueTypeJson(IssueType _type, string _base)
        {
            JObject json = NamedJson(_type, _base + "rest/api/2/issuetype/");
            json["description"] = _type.Description;
            json["subtask"] = _type.Subtask;
            return json;
        }

        public static JObject ProjectJson(Project _project, string _base)
        {
            return new JObject { ["self"] = _base + "rest/api/2/project/" + _project.Id, ["id"] = _project.Id, ["key"] = _project.Key, ["name"] = _project.Name };
        }

        public static JObject SchemaJson(Field _field)
        {
            var json = new JObject { ["type"] = _field.Type };
            if (_field.Items != null) json["items"] = _field.Items;
            if (_field.System != null) json["system"] = _field.System;
            if (_field.Custom != null) json["custom"] = _field.Custom;
            if (_field.CustomId != null) json["customId"] = _field.CustomId;
            return json;
        }

        public JObject FieldJson(Field _field)
        {
            return new JObject
            {
                ["id"] = _field.Id, ["name"] = _field.Name, ["custom"] = _field.Custom != null, ["orderable"] = true, ["navigable"] = true, ["searchable"] = true,
                ["clauseNames"] = new JArray(_field.Custom != null ? "cf[" + _field.CustomId + "]" : _field.Id), ["schema"] = SchemaJson(_field),
            };
        }

        public JArray SprintValueJson(Issue _issue)
        {
            if (_issue.SprintIds.Count == 0)
            {
                return null;
            }
            // Jira's own string for a sprint value also carries the goal, the dates and the
            // sequence, and the part after @ is not the sprint id. This one holds only id, board,
            // state and name. An issue with no sprint gives null rather than an empty array.
            return new JArray(_issue.SprintIds.Select(id => Sprints.First(s => s.Id == id)).Select(s =>
                string.Format("com.atlassian.greenhopper.service.sprint.Sprint@{0}[id={0},rapidViewId={1},state={2},name={3}]", s.Id, s.BoardId, s.State.ToUpperInvariant(), s.Name)));
        }

        public static JObject SprintJson(Sprint _sprint, string _base)
        {
            return new JObject { ["id"] = int.Parse(_sprint.Id), ["self"] = _base + "rest/agile/1.0/sprint/" + _sprint.Id, ["state"] = _sprint.State, ["name"] = _sprint.Name,
                ["originBoardId"] = int.Parse(_sprint.BoardId) };
        }

        /// <summary>What a caller may put into a field: {required, schema, name, fieldId, operations, allowedValues}.</summary>
        public JObject FieldMetaJson(Field _field, Project _project, bool _required, string _base)
        {
            var json = new JObject { ["required"] = _required, ["schema"] = SchemaJson(_field), ["name"] = _field.Name, ["fieldId"] = _field.Id, ["key"] = _field.Id,
                ["hasDefaultValue"] = _field.Id == "priority", ["operations"] = new JArray(_field.Type == "array" ? new[] { "add", "set", "remove" } : new[] { "set" }) };
            IEnumerable<JObject> allowed = null;
            switch (_field.Type == "array" ? _field.Items : _field.Type)
            {
                case "priority": allowed = Priorities.Select(p => NamedJson(p, _base + "rest/api/2/priority/")); break;
                case "resolution": allowed = Resolutions.Select(r => NamedJson(r, _base + "rest/api/2/resolution/")); break;
                case "component": allowed = _project.Components.Select(c => NamedJson(c, _base + "rest/api/2/component/")); break;
                case "version": allowed = _project.Versions.Select(v => NamedJson(v, _base + "rest/api/2/version/")); break;
                case "option": allowed = _field.Options.Select(o => NamedJson(o, _base + "rest/api/2/customFieldOption/", "value")); break;
                case "project": allowed = new[] { ProjectJson(_project, _base) }; break;
                case "issuetype": allowed = IssueTypes.Select(t => IssueTypeJson(t, _base)); break;
            }
            if (allowed != null)
            {
                json["allowedValues"] = new JArray(allowed);
            }
            return json;
        }

        public JObject TransitionJson(Transition _transition, Project _project, bool _withFields, string _base)
        {
            var json = new JObject { ["id"] = _transition.Id, ["name"] = _transition.Name, ["to"] = StatusJson(_transition.To, _base), ["hasScreen"] = _transition.ScreenId != null,
                ["isGlobal"] = false, ["isInitial"] = false, ["isConditional"] = false };
            if (_withFields)
            {
                var fields = new JObject();
                foreach (string fieldId in ScreenFields(_transition.ScreenId))
                {
                    fields[fieldId] = FieldMetaJson(FieldById(fieldId), _project, false, _base);
                }
                json["fields"] = fields;
            }
            return json;
        }

        public JObject CommentJson(Issue _issue, Comment _comment, string _base)
        {
            return new JObject
            {
                ["self"] = _base + "rest/api/2/issue/" + _issue.Id + "/comment/" + _comment.Id, ["id"] = _comment.Id,
                ["author"] = UserJson(User(_comment.Author), _base), ["body"] = _comment.Body, ["updateAuthor"] = UserJson(User(_comment.UpdateAuthor), _base),
                ["created"] = Date(_comment.Created), ["updated"] = Date(_comment.Updated),
            };
        }

        public JObject AttachmentJson(Attachment _attachment, string _base)
        {
            // The MIME type is always application/octet-stream here, while Jira reports the type
            // of the uploaded file, such as image/png.
            return new JObject
            {
                ["self"] = _base + "rest/api/2/attachment/" + _attachment.Id, ["id"] = _attachment.Id, ["filename"] = _attachment.Filename,
                ["author"] = UserJson(User(_attachment.Author), _base), ["created"] = Date(_attachment.Created), ["size"] = _attachment.Data.LongLength,
                ["mimeType"] = "application/octet-stream", ["content"] = _base + "secure/attachment/" + _attachment.Id + "/" + Uri.EscapeDataString(_attachment.Filename),
            };
        }

        /// <summary>The value of one field of an issue as Jira shows it; null when unset.</summary>
        public JToken FieldValue(Issue _issue, string _fieldId, string _base)
        {
            Project project = ProjectByIdOrKey(_issue.ProjectId);
            switch (_fieldId)
            {
                case "issuetype": return IssueTypeJson(IssueTypeById(_issue.TypeId), _base);
                case "project": return ProjectJson(project, _base);
                case "status": return StatusJson(_issue.StatusId, _base);
                case "created": return Date(_issue.Created);
                case "updated": return Date(_issue.Updated);
                case "creator": return UserJson(User(_issue.Creator), _base);
                case "customfield_10000": return SprintValueJson(_issue);
                case "comment":
                    return new JObject { ["comments"] = new JArray(_issue.Comments.Select(c => CommentJson(_issue, c, _base))), ["maxResults"] = _issue.Comments.Count,
                        ["total"] = _issue.Comments.Count, ["startAt"] = 0 };
                case "attachment": return new JArray(_issue.Attachments.Select(a => AttachmentJson(a, _base)));
                case "parent":
                    if (_issue.ParentId == null) return null;
                    Issue parent = IssueByIdOrKey(_issue.ParentId);
                    // Jira also puts the parent's priority and issue type under fields; here only
                    // summary and status are given.
                    return new JObject { ["id"] = parent.Id, ["key"] = parent.Key, ["self"] = _base + "rest/api/2/issue/" + parent.Id,
                        ["fields"] = new JObject { ["summary"] = parent.Values["summary"], ["status"] = StatusJson(parent.StatusId, _base) } };
            }
            JToken value;
            if (!_issue.Values.TryGetValue(_fieldId, out value) || value == null || value.Type == JTokenType.Null)
            {
                return null;
            }
            Field field = FieldById(_fieldId);
            switch (field.Type == "array" ? field.Items : field.Type)
            {
                case "user": return UserJson(User((string)value), _base);
                case "priority": return NamedJson(Priorities.First(p => p.Id == (string)value), _base + "rest/api/2/priority/");
                case "resolution": return NamedJson(Resolutions.First(r => r.Id == (string)value), _base + "rest/api/2/resolution/");
                case "component": return new JArray(value.Select(id => NamedJson(project.Components.First(c => c.Id == (string)id), _base + "rest/api/2/component/")));
                case "version": return new JArray(value.Select(id => NamedJson(project.Versions.First(v => v.Id == (string)id), _base + "rest/api/2/version/")));
                case "option": return NamedJson(field.Options.First(o => o.Id == (string)value), _base + "rest/api/2/customFieldOption/", "value");
                default: return value.DeepClone();
            }
        }

        public IEnumerable<string> IssueFieldIds(Issue _issue)
        {
            return Fields.Select(f => f.Id).Where(id => id != "parent" || _issue.ParentId != null);
        }

        #endregion

        #region Setting field values

        /// <summary>
        /// Stores a value a caller sent for a field, given as Jira takes it ({id}, {name}, {value},
        /// users by name, "yyyy-MM-dd" dates, arrays); a value that does not fit is refused.
        /// </summary>
        public void SetValue(Issue _issue, Field _field, JToken _value)
        {
            Project project = ProjectByIdOrKey(_issue.ProjectId);
            if (_value == null || _value.Type == JTokenType.Null || (_value.Type == JTokenType.Array && !_value.HasValues && _field.Items != "string"))
            {
                if (_field.Id == "summary")
                {
                    throw new JiraError(400, "You must specify a summary of the issue.", "summary");
                }
                _issue.Values[_field.Id] = null;
                return;
            }
            JToken stored;
            switch (_field.Type == "array" ? _field.Items : _field.Type)
            {
                case "string":
                    if (_field.Type == "array")
                    {
                        if (_field.Custom != null)
                        {
                            // Any custom string array, which among these fields is only Sprint, is
                            // refused here, while Jira Software takes a sprint id in this field on
                            // create and edit.
                            throw new JiraError(400, "Sprint is set through the agile API.", _field.Id);
                        }
                        stored = new JArray(_value.Select(v => (string)v));
                    }
                    else if (_value.Type != JTokenType.String)
                    {
                        throw new JiraError(400, "Operation value must be a string", _field.Id);
                    }
                    else if (_field.Id == "summary" && string.IsNullOrWhiteSpace((string)_value))
                    {
                        throw new JiraError(400, "You must specify a summary of the issue.", "summary");
                    }
                    else
                    {
                        stored = _value;
                    }
                    break;
                case "number":
                    if (_value.Type != JTokenType.Float && _value.Type != JTokenType.Integer)
                    {
                        throw new JiraError(400, "Operation value must be a number", _field.Id);
                    }
                    stored = new JValue((double)_value);
                    break;
                case "date":
                    DateTime date;
                    // Any date form the invariant culture can parse is taken and stored as
                    // yyyy-MM-dd; for example "01/02/2024" is read month first and becomes
                    // 2024-01-02. Jira accepts only yyyy-MM-dd.
                    if (!DateTime.TryParse((string)_value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    {
                        throw new JiraError(400, "Error parsing date string: " + _value, _field.Id);
                    }
                    stored = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case "user":
                    stored = FindUser(_value, _field);
                    break;
                case "priority": stored = Find(Priorities, _value, _field).Id; break;
                case "resolution": stored = Find(Resolutions, _value, _field).Id; break;
                case "option": stored = Find(_field.Options, _value, _field).Id; break;
                case "component": stored = new JArray(_value.Select(v => Find(project.Components, v, _field).Id)); break;
                case "version": stored = new JArray(_value.Select(v => Find(project.Versions, v, _field).Id)); break;
                default:
                    throw new JiraError(400, "Field '" + _field.Id + "' cannot be set. It is not on the appropriate screen, or unknown.", _field.Id);
            }
            _issue.Values[_field.Id] = stored;
        }

        private string FindUser(JToken _value, Field _field)
        {
            string name = _value.Type == JTokenType.String ? (string)_value : (string)(_value["name"] ?? _value["key"] ?? _value["accountId"]);
            Account user = User(name);
            if (user == null)
            {
                throw new JiraError(400, "User '" + name + "' does not exist.", _field.Id);
            }
            return user.Name;
        }

        private static Named Find(IEnumerable<Named> _values, JToken _value, Field _field)
        {
            string id = _value.Type == JTokenType.Object ? (string)_value["id"] : null;
            string name = _value.Type == JTokenType.Object ? (string)(_value["name"] ?? _value["value"]) : (string)_value;
            Named found = _values.FirstOrDefault(v => (id != null && v.Id == id) || (id == null && string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase)));
            if (found == null)
            {
                throw new JiraError(400, "Specify a valid value for " + _field.Name, _field.Id);
            }
            return found;
        }

        /// <summary>Sets the given fields, each of which must be in the allowed ones; refuses all on the first error.</summary>
        public void SetFields(Issue _issue, JObject _fields, ICollection<string> _allowed)
        {
            if (_fields == null)
            {
                return;
            }
            var errors = new JiraError(400, null);
            var before = new Dictionary<string, JToken>(_issue.Values);
            foreach (JProperty property in _fields.Properties())
            {
                Field field = FieldById(property.Name);
                if (field == null || !_allowed.Contains(property.Name))
                {
                    errors.Errors[property.Name] = "Field '" + property.Name + "' cannot be set. It is not on the appropriate screen, or unknown.";
                    continue;
                }
                try
                {
                    SetValue(_issue, field, property.Value);
                }
                catch (JiraError e)
                {
                    errors.Errors[property.Name] = e.Message;
                }
            }
            if (errors.Errors.Count > 0)
            {
                _issue.Values = before;
                throw errors;
            }
        }

        #endregion
    }
}
