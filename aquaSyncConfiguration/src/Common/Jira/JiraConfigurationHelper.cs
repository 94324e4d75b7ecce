/*
 * Connects to a Jira server described by a DoJiraConfiguration and turns what it reads there into
 * inputs for a field mapping: projects, issue types, fields, value dictionaries, the fields shown
 * on workflow screens, and workflow transitions with their action ids. CheckServerCredentials
 * validates the configuration, builds the authenticated JiraSyncRestClient and a JIRC client, and
 * sets IsJiraAdmin. Every instance method that reads from the server uses those clients, so that
 * call must succeed first. GetIssueFields produces the field list that GetDictionaries needs for
 * titles and extra custom fields. The static members need no connection:
 * MapJiraTypeToFieldCategory classifies a field, and Automap with ValidMappingDirection fills
 * unmapped DoJiraFieldMappingEdit entries by name and by category.
 */
using aqua.SyncJira.Configuration;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Dto.Private;
using aqua.SyncJira.Rest;
using aqua.Utils;
using aquaSyncConfiguration.Data;
using aquaSyncConfiguration.Do.Jira;
using log4net;
using JIRC;
using JIRC.Domain;
using JIRC.Domain.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace aquaSyncConfiguration.Common.Jira
{
    /// <summary>
    /// Instance state is the configuration, the whitelist, the two clients and IsJiraAdmin. The
    /// constructor or CheckServerCredentials sets all of it, and no other method changes it.
    /// </summary>
    public class JiraConfigurationHelper
    {
        /// <summary>
        /// Only GetTransitionsForProjectAndIssueType writes to this logger, when the fetched
        /// workflow text lacks a workflow element.
        /// </summary>
        private static ILog _Log = LogManager.GetLogger(typeof(JiraConfigurationHelper));

        /// <summary>
        /// Null until CheckServerCredentials reaches its end. It reads projects, fields,
        /// priorities, resolutions, and project components and versions.
        /// </summary>
        private IJiraRestClient _jiraJircClient = null;
        /// <summary>
        /// Created in CheckServerCredentials and possibly replaced there by a second client for the
        /// configuration login. It serves permissions, statuses, create metadata, sprints,
        /// workflows and screens.
        /// </summary>
        private IJiraSyncRestClient _jiraSyncRestClient = null;

        private DoJiraConfiguration _DoJiraConfiguration;
        /// <summary>
        /// Fixed field ids accepted by IsOnSoapWhiteList, besides any id starting with
        /// customfield_. List.Contains matches them case-sensitively.
        /// </summary>
        private List<string> _SoapWhiteList;

        /// <summary>
        /// Stays false until CheckServerCredentials reads the ADMINISTER permission. While it is
        /// false, GetFieldIdsFromScreens returns an empty set.
        /// </summary>
        public bool IsJiraAdmin { get; set; }

        /// <summary>
        /// Only stores the configuration and fills the whitelist. Nothing is validated and the
        /// server is not contacted until CheckServerCredentials runs.
        /// </summary>
        public JiraConfigurationHelper(DoJiraConfiguration _doJiraConfiguration)
        {
            _DoJiraConfiguration = _doJiraConfiguration;
            _SoapWhiteList = new List<string>();
            _SoapWhiteList.Add("affectsVersions");
            _SoapWhiteList.Add("assignee");
            _SoapWhiteList.Add("components");
            _SoapWhiteList.Add("description");
            _SoapWhiteList.Add("duedate");
            _SoapWhiteList.Add("environment");
            _SoapWhiteList.Add("fixVersions");
            _SoapWhiteList.Add("priority");
            _SoapWhiteList.Add("reporter");
            _SoapWhiteList.Add("resolution");
            _SoapWhiteList.Add("status");
            _SoapWhiteList.Add("summary");
            _SoapWhiteList.Add("votes");
        }
        /// <summary>
        /// Checks the configuration in a fixed order and returns false with the first problem found
        /// in _message. The out URL is the raw JiraServer on early failures, null when the scheme
        /// is rejected, and the normalized URI string otherwise. A true result means both clients
        /// exist and IsJiraAdmin is set. _message may then still carry a warning about missing
        /// admin rights, or whatever InitAuthenticatedRestClient left in it.
        /// </summary>
        public bool CheckServerCredentials(out string _jiraConnectionString, out string _message)
        {
            _jiraConnectionString = _DoJiraConfiguration.JiraServer;
            // Testing for an empty value before parsing makes a missing URL report as missing
            // rather than as malformed.
            if (string.IsNullOrEmpty(_DoJiraConfiguration.JiraServer))
            {
                _message = "No Jira server URL has been provided";
                return false;
            }
            Uri jiraServer;
            if (!Uri.TryCreate(_jiraConnectionString, UriKind.Absolute, out jiraServer))
            {
                _message = "The provided Jira server URL is malformed";
                return false;
            }
            if (jiraServer.Scheme != "http" && jiraServer.Scheme != "https")
            {
                _jiraConnectionString = null;
                _message = "The REST API must be accessed via HTTP or HTTPS";
                return false;
            }
            // Uri.ToString normalizes the text, so a bare server URL gains a trailing slash. The
            // normalized form is what the clients and the credentials cache receive.
            _jiraConnectionString = jiraServer.ToString();
            // OAuth2 requires a client id, a secret, a token header and its prefix, plus a tenant
            // id with Azure AD or an authority without it. Basic authentication only requires a
            // login here; the password is not checked.
            if (_DoJiraConfiguration.UseOauth2)
            {
                if (string.IsNullOrEmpty(_DoJiraConfiguration.Oauth2ClientId))
                {
                    _message = "No Oauth2 ClientId has been provided";
                    return false;
                }
                if (string.IsNullOrEmpty(_DoJiraConfiguration.Oauth2ClientSecret))
                {
                    _message = "No Oauth2 ClientSecret has been provided";
                    return false;
                }
                if (string.IsNullOrEmpty(_DoJiraConfiguration.Oauth2TokenHeader))
                {
                    _message = "No Oauth2 Header has been provided";
                    return false;
                }
                if (string.IsNullOrEmpty(_DoJiraConfiguration.Oauth2TokenHeaderPrefix))
                {
                    _message = "No Oauth2 Header Prefix has been provided";
                    return false;
                }
                if (_DoJiraConfiguration.Oauth2UseAzureAD)
                {
                    if (string.IsNullOrEmpty(_DoJiraConfiguration.Oauth2TenantId))
                    {
                        _message = "No TenantId has been provided";
                        return false;
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(_DoJiraConfiguration.Oauth2Authority))
                    {
                        _message = "No Oauth2 Authority has been provided";
                        return false;
                    }
                }
            }
            else
            {
                if (string.IsNullOrEmpty(_DoJiraConfiguration.JiraLogin))
                {
                    _message = "No Jira login has been provided";
                    return false;
                }
            }
            // The third argument is the negation of UseOauth2. On failure
            // InitAuthenticatedRestClient fills _message, which is returned unchanged.
            _jiraSyncRestClient = new JiraSyncRestClient(_DoJiraConfiguration.GetJiraSyncConfiguration(), _jiraConnectionString, !_DoJiraConfiguration.UseOauth2);
            if (!_jiraSyncRestClient.InitAuthenticatedRestClient(out _message))
            {
                return false;
            }

            // if Jira login for global settings is distinct from login for mapping configuration do another login
            if (_DoJiraConfiguration.SeparateJiraLoginForConfig && !_DoJiraConfiguration.UseOauth2)
            {
                // This branch applies only with basic authentication. The new client replaces the
                // first one, so the permission check below and every later REST call run under the
                // configuration login.
                if (string.IsNullOrEmpty(_DoJiraConfiguration.JiraLoginForConfig))
                {
                    _message = "No Jira login for the configuration has been provided";
                    return false;
                }
                _jiraSyncRestClient = new JiraSyncRestClient(_DoJiraConfiguration.GetJiraSyncConfiguration(), _jiraConnectionString, true);

                if (!_jiraSyncRestClient.InitAuthenticatedRestClient(out _message))
                {
                    return false;
                }
            }

            // Only ADMINISTER is requested. A null result means permissions could not be read,
            // which fails the whole check. Lacking the right is not an error: the method still
            // returns true with the warning below, and IsJiraAdmin becomes false.
            JiraPermission adminPermission = _jiraSyncRestClient.GetMyPermissions(new string[] { "ADMINISTER" }).GetJiraAdminPermission();
            if (adminPermission == null)
            {
                _message = "Could not load permissions for Jira user ";
                return false;
            }
            if (!adminPermission.havePermission)
            {
                IsJiraAdmin = false;
                _message = "Jira user is not a global Jira administrator (permission SYSTEM_ADMIN). Thus visibility of fields can not be checked, please make sure to map only visible fields.";
            }
            else
            {
                IsJiraAdmin = true;
            }

            if (_DoJiraConfiguration.SeparateJiraLoginForConfig && !_DoJiraConfiguration.UseOauth2)
            {
                // The configuration credentials are cached under the connection string only after
                // their login above has succeeded.
                JiraCredentialsCache.Instance.StoreCredentials(_jiraConnectionString, _DoJiraConfiguration.JiraLoginForConfig, _DoJiraConfiguration.JiraPasswordForConfig);
            }

            // With basic auth the JIRC client uses the configuration login, password and proxy
            // settings. With OAuth2 it is anonymous and carries the sync client's authentication
            // headers, so the sync client must be authenticated first.
            if (!_DoJiraConfiguration.UseOauth2)
            {
                WebProxyInfo wpinfo = new WebProxyInfo(
                    _DoJiraConfiguration.ProxyUrl,
                    _DoJiraConfiguration.ProxyUsername,
                    _DoJiraConfiguration.ProxyPassword,
                    _DoJiraConfiguration.ProxyUserDomain
                    );
                // only used for dictionary loading atm
                _jiraJircClient = JiraRestClientFactory.CreateWithBasicHttpAuth(new Uri(_jiraConnectionString),
                _DoJiraConfiguration.GetActualJiraLoginForConfig(), _DoJiraConfiguration.GetActualJiraPasswordForConfig(), wpinfo);
            }
            else
            {
                // only used for dictionary loading atm
                _jiraJircClient = JiraRestClientFactory.CreateWithAnonymous(new Uri(_jiraConnectionString), _jiraSyncRestClient.Authentication.GetAuthenticationHeaders());
            }

            return true;
        }

        /// <summary>
        /// Keyed by project key. Dictionary.Add throws ArgumentException if two projects share a
        /// key.
        /// </summary>
        public Dictionary<string, BasicProject> GetProjects()
        {
            Dictionary<string, BasicProject> result = new Dictionary<string, BasicProject>();
            foreach (BasicProject basicProject in this._jiraJircClient.ProjectClient.GetAllProjects())
            {
                result.Add(basicProject.Key, basicProject);
            }
            return result;
        }

        /// <summary>
        /// Projects come from the JIRC client, but each project's issue types come from one
        /// GetProject call on the sync client. There is one request per project, and a repeated key
        /// overwrites the earlier entry.
        /// </summary>
        public Dictionary<string, IEnumerable<JiraIssuetypeInfo>> GetIssueTypes()
        {
            Dictionary<string, IEnumerable<JiraIssuetypeInfo>> result = new Dictionary<string, IEnumerable<JiraIssuetypeInfo>>();
            foreach (BasicProject basicProject in this._jiraJircClient.ProjectClient.GetAllProjects())
            {
                result[basicProject.Key] = _jiraSyncRestClient.GetProject(basicProject.Key).issuetypes;
            }
            return result;
        }

        /// <summary>
        /// Materializes all field metadata into a list. Callers pass this list to GetDictionaries
        /// for titles and for the second pass over custom fields.
        /// </summary>
        public List<Field> GetIssueFields()
        {
            return new List<Field>(this._jiraJircClient.MetadataClient.GetFields());
        }

        /// <summary>
        /// Builds value dictionaries keyed by Jira field id for one project and issue type. Fixed
        /// system dictionaries come first, then selectable custom fields from create metadata with
        /// their allowed values, then selectable fields from _jiraFields not yet present. Finally
        /// each dictionary gets its display name from _jiraFields.
        /// </summary>
        public Dictionary<string, DoJiraDictionary> GetDictionaries(string _projectKey, int _issueTypeId, List<Field> _jiraFields)
        {
            // ToDictionary throws ArgumentException if _jiraFields repeats a field id. This map is
            // only read in the final naming loop.
            Dictionary<string, string> titleMap = _jiraFields.ToDictionary(a => a.Id, a => a.Name);
            Dictionary<string, DoJiraDictionary> dictionaries = new Dictionary<string, DoJiraDictionary>();

            // special case issue status got into jirc
            DoJiraDictionary statuses = new DoJiraDictionary() { DictionaryType = DoJiraDictionary.DictionaryTypeEnum.Status, MultiChoice = false, JiraFieldId = "status" };
            // Issue type ids are compared as strings, so _issueTypeId 3 matches id "3". If no
            // entry matches, the status dictionary is still added, but with no items.
            JiraIssuetypeStatus ist = _jiraSyncRestClient.GetDefinedStatusesForProject(_projectKey).Where(it => it.id == _issueTypeId.ToString()).FirstOrDefault();
            if (ist != null)
            {
                foreach (JiraStatus st in ist.Statuses)
                {
                    // long.Parse requires every status id to be numeric text.
                    statuses.Items.Add(new DoJiraDictionaryItem() { JiraItemId = long.Parse(st.id), JiraItemName = st.name });
                }
            }
            dictionaries.Add(statuses.JiraFieldId, statuses);

            // special case priority also into rest client
            IEnumerable<Priority> priors = this._jiraJircClient.MetadataClient.GetPriorities();
            DoJiraDictionary priorities = new DoJiraDictionary() { DictionaryType = DoJiraDictionary.DictionaryTypeEnum.Priority, MultiChoice = false, JiraFieldId = "priority" };
            foreach (Priority pr in priors)
            {
                priorities.Items.Add(new DoJiraDictionaryItem() { JiraItemId = pr.Id, JiraItemName = pr.Name });
            }
            dictionaries.Add(priorities.JiraFieldId, priorities);

            // special case resolution also into rest client
            IEnumerable<Resolution> resos = this._jiraJircClient.MetadataClient.GetResolutions();
            DoJiraDictionary resolutions = new DoJiraDictionary() { DictionaryType = DoJiraDictionary.DictionaryTypeEnum.Resolution, MultiChoice = false, JiraFieldId = "resolution" };
            // Resolution starts with a (null) item with id -1 so that an empty resolution can be
            // mapped. Priorities get no such item.
            resolutions.Items.Add(new DoJiraDictionaryItem() { JiraItemId = -1, JiraItemName = "(null)" });
            foreach (Resolution res in resos)
            {
                resolutions.Items.Add(new DoJiraDictionaryItem() { JiraItemId = res.Id, JiraItemName = res.Name });
            }
            dictionaries.Add(resolutions.JiraFieldId, resolutions);

            // components are retrieved together with project and not via REST client
            Project project = this._jiraJircClient.ProjectClient.GetProject(_projectKey);
            var components = project.Components;
            // Components are multi-choice and get no (null) item.
            DoJiraDictionary dctComponents = new DoJiraDictionary() { DictionaryType = DoJiraDictionary.DictionaryTypeEnum.Components, MultiChoice = true, JiraFieldId = "components" };
            foreach (BasicComponent comp in components)
            {
                dctComponents.Items.Add(new DoJiraDictionaryItem() { JiraItemId = comp.Id, JiraItemName = comp.Name });
            }
            dictionaries.Add(dctComponents.JiraFieldId, dctComponents);

            // versions are retrieved together with project and not via REST client
            IEnumerable<JiraVersion> versions = project.Versions;
            // standard SOAP ids and schema types for multi choice are "affectsversions" / "fixversions"
            DoJiraDictionary dctAffectsVersions = new DoJiraDictionary() { DictionaryType = DoJiraDictionary.DictionaryTypeEnum.Version, MultiChoice = true, JiraFieldId = "fixVersions" };
            // standard SOAP ids and schema types for single choice are "affectedversions" / "fixversion"
            DoJiraDictionary dctAffectedVersions = new DoJiraDictionary() { DictionaryType = DoJiraDictionary.DictionaryTypeEnum.Version, MultiChoice = true, JiraFieldId = "versions" };
            // The project versions fill dctAffectsVersions, whose items are then reused for the
            // "versions" dictionary. The same items also go into every version-type custom field
            // added later.
            foreach (JiraVersion jv in versions)
            {
                dctAffectsVersions.Items.Add(new DoJiraDictionaryItem() { JiraItemId = jv.Id.Value, JiraItemName = jv.Name });
            }
            dctAffectedVersions.Items.AddRange(dctAffectsVersions.Items);
            dictionaries.Add(dctAffectsVersions.JiraFieldId, dctAffectsVersions);
            dictionaries.Add(dctAffectedVersions.JiraFieldId, dctAffectedVersions);

            GetCreateIssueMetadataOptions createIssueOpts = new GetCreateIssueMetadataOptions(
                new List<string>() { "projects.issuetypes.fields" },
                null,
                new List<long>() { _issueTypeId },
                new List<string>() { _projectKey },
                null
                );

            // Create metadata is read for exactly this project and issue type. A null or empty
            // result aborts the whole method with an exception.
            IList<JiraFieldMeta> fieldsMeta = _jiraSyncRestClient.GetCreateMeta(_projectKey, _issueTypeId);
            if (fieldsMeta == null || fieldsMeta.Count() == 0)
            {
                throw new Exception("Selected Issuetype not available in Project");
            }
            foreach (JiraFieldMeta fmeta in fieldsMeta)
            {
                bool mapPossible = true;
                bool isVersion = false;
                bool isMulti = false;

                // Only six custom schema types are taken. Multicheckboxes and multiselect become
                // multi-choice Custom, version becomes single Version, multiversion becomes multi
                // Version, and radiobuttons and select become single Custom. A system field has no
                // custom type and falls to the default, so it is skipped.
                switch (fmeta.schema.custom)
                {
                    default:
                        mapPossible = false;
                        break;
                    case "com.atlassian.jira.plugin.system.customfieldtypes:multicheckboxes":
                    case "com.atlassian.jira.plugin.system.customfieldtypes:multiselect":
                        isMulti = true;
                        break;
                    case "com.atlassian.jira.plugin.system.customfieldtypes:version":
                        isVersion = true;
                        break;
                    case "com.atlassian.jira.plugin.system.customfieldtypes:multiversion":
                        isVersion = true;
                        isMulti = true;
                        break;
                    case "com.atlassian.jira.plugin.system.customfieldtypes:radiobuttons":
                    case "com.atlassian.jira.plugin.system.customfieldtypes:select":
                        break;
                }
                if (mapPossible)
                {
                    DoJiraDictionary d1 = new DoJiraDictionary()
                    {
                        DictionaryType = isVersion ? DoJiraDictionary.DictionaryTypeEnum.Version : DoJiraDictionary.DictionaryTypeEnum.Custom,
                        MultiChoice = isMulti,
                        JiraFieldId = fmeta.fieldId
                    };
                    // Dictionary.Add throws if a field id was already added by the fixed system
                    // dictionaries above.
                    dictionaries.Add(d1.JiraFieldId, d1);
                    // Single-choice dictionaries start with (null)/-1 so that an empty value can
                    // be mapped. Multi-choice ones get no such item.
                    if (!isMulti)
                    {
                        d1.Items.Add(new DoJiraDictionaryItem() { JiraItemId = -1, JiraItemName = "(null)" });
                    }
                    if (isVersion)
                    {
                        d1.Items.AddRange(dctAffectsVersions.Items);
                    }
                    else
                    {
                        // allowedValues must be a List<object>, or the cast throws. Entries that
                        // are not Dictionary<string,object> are skipped, and the rest need a
                        // numeric "id" and a "value". Example: an entry with id "10100" and value
                        // "Red" on a select field yields the items (null)/-1 and 10100/Red.
                        foreach (object allowedValueObject in (List<object>)fmeta.allowedValues)
                        {
                            Dictionary<string, object> allowedValue = allowedValueObject as Dictionary<string, object>;
                            if (allowedValue != null)
                            {
                                d1.Items.Add(new DoJiraDictionaryItem() { JiraItemId = long.Parse(allowedValue["id"].ToString()), JiraItemName = allowedValue["value"].ToString() });
                            }
                        }
                    }
                }
            }

            // The second pass only adds fields whose id is not already a key. This is where sprint
            // fields enter. Only Version and Sprint dictionaries get items here; select, radio and
            // multi fields added in this pass stay empty, because no allowed values are read for
            // them.
            foreach (Field field in _jiraFields)
            {
                if (field.Schema != null)
                {
                    DoJiraDictionary.DictionaryTypeEnum dictionaryTypeEnum = DoJiraDictionary.DictionaryTypeEnum.Custom;
                    bool mapPossible = true;
                    bool isMutli = false;
                    switch (field.Schema.Custom)
                    {
                        default:
                            mapPossible = false;
                            break;
                        case "com.atlassian.jira.plugin.system.customfieldtypes:multicheckboxes":
                        case "com.atlassian.jira.plugin.system.customfieldtypes:multiselect":
                            isMutli = true;
                            break;
                        case "com.atlassian.jira.plugin.system.customfieldtypes:version":
                            dictionaryTypeEnum = DoJiraDictionary.DictionaryTypeEnum.Version;
                            break;
                        case "com.atlassian.jira.plugin.system.customfieldtypes:multiversion":
                            dictionaryTypeEnum = DoJiraDictionary.DictionaryTypeEnum.Version;
                            isMutli = true;
                            break;
                        case "com.pyxis.greenhopper.jira:gh-sprint":        // very special case for now...
                            dictionaryTypeEnum = DoJiraDictionary.DictionaryTypeEnum.Sprint;
                            break;
                        case "com.atlassian.jira.plugin.system.customfieldtypes:radiobuttons":
                        case "com.atlassian.jira.plugin.system.customfieldtypes:select":
                            break;
                    }
                    if (mapPossible && !dictionaries.ContainsKey(field.Id))
                    {
                        DoJiraDictionary d2 = new DoJiraDictionary()
                        {
                            DictionaryType = dictionaryTypeEnum,
                            MultiChoice = isMutli,
                            JiraFieldId = field.Id
                        };
                        dictionaries.Add(d2.JiraFieldId, d2);
                        if (dictionaryTypeEnum == DoJiraDictionary.DictionaryTypeEnum.Version)
                        {
                            d2.Items.AddRange(dctAffectsVersions.Items);
                        }
                        else if (dictionaryTypeEnum == DoJiraDictionary.DictionaryTypeEnum.Sprint)
                        {
                            // Sprints are fetched for the project and put after a (null)/-1 item.
                            // Sprint dictionaries are always single-choice.
                            List<DoJiraDictionaryItem> remoteSprints = _jiraSyncRestClient.GetAllSprints(_projectKey).Select(s => new DoJiraDictionaryItem() { JiraItemId = s.id, JiraItemName = s.name }).ToList();
                            d2.Items.Add(new DoJiraDictionaryItem() { JiraItemId = -1, JiraItemName = "(null)" });
                            d2.Items.AddRange(remoteSprints);
                        }
                    }
                }
            }
            // Every dictionary id, including the fixed ones such as status, priority, resolution,
            // components, fixVersions and versions, must be an id in _jiraFields. Otherwise the
            // indexer throws KeyNotFoundException.
            foreach (DoJiraDictionary dctr in dictionaries.Values)
            {
                dctr.JiraFieldName = titleMap[dctr.JiraFieldId];
            }
            return dictionaries;
        }

        /// <summary>
        /// Returns list of field ids used during issue create/edit
        /// considers existence of Screens
        ///     if the user does not have SYSTEM_ADMIN global permission we have no access to any screens and will return an empty list
        /// </summary>
        /// <param name="_projectKey"></param>
        /// <param name="_issueTypeId"></param>
        /// <returns></returns>
        public HashSet<string> GetFieldIdsFromScreens(string _projectKey, long _issueTypeId, string _issueTypeName)
        {
            // Screens are found through the transitions of the workflow that the project uses for
            // this issue type. Every tab of every such screen is then read, so the result holds
            // the ids of all fields on those screens.
            HashSet<string> jiraFieldsActuallyUsed = new HashSet<string>();
            if (IsJiraAdmin)
            {
                HashSet<string> usedScreenIds = new HashSet<string>();

                // Screen ids are collected into a set first, so that each screen's tabs and fields
                // are requested once even when several transitions share it.
                JiraWorkflowInfo wfInfo = _jiraSyncRestClient.GetWorkflowInfoForIssueTypeAndProject(_projectKey, _issueTypeId.ToString());
                foreach (JiraWorkflowSource wfs in _jiraSyncRestClient.GetWorkflow(wfInfo.name).sources)
                {
                    foreach (JiraWorkflowTarget wft in wfs.targets)
                    {
                        if (wft.screen != null)
                        {
                            usedScreenIds.Add(wft.screen.id.ToString());
                        }
                    }
                }

                foreach (string screenId in usedScreenIds)
                {
                    var joTabs = _jiraSyncRestClient.GetTabsOfScreen(screenId);
                    foreach (JiraScreenTab joTab in joTabs)
                    {
                        foreach (JiraScreenField joField in _jiraSyncRestClient.GetFieldsOfScreenTab(screenId, joTab.id.ToString()))
                        {
                            jiraFieldsActuallyUsed.Add(joField.id);
                            // The id "versions" is also recorded as "affectsVersions", the id used
                            // in _SoapWhiteList, so that a lookup by either id finds it.
                            if ("versions".Equals(joField.id))
                            {
                                jiraFieldsActuallyUsed.Add("affectsVersions");
                            }
                        }
                    }
                }
            }
            return jiraFieldsActuallyUsed;
        }

        /// <summary>
        /// Works offline. System fields are classified by Id and custom fields by Schema.Custom,
        /// which must then be non-null. Any other FieldType yields Unmapped with every flag false.
        /// Only "updated", "status" and "issuekey" come back mandatory, and _isSoap only changes
        /// the result for "description".
        /// </summary>
        public static JiraFieldCategory MapJiraTypeToFieldCategory(Field _jiraField, out bool _isReadOnly, out bool _mandatory, out bool _isCustomString, out bool _isSprint, bool _isSoap)
        {
            JiraFieldCategory category = JiraFieldCategory.Unmapped;
            bool isReadOnly = false;
            bool isMandatory = false;
            bool isString = false;
            bool isSprint = false;

            if (_jiraField.FieldType == Field.Type.System)
            {
                switch (_jiraField.Id)
                {
                    case "duedate":
                        category = JiraFieldCategory.DateTime;
                        break;
                    case "updated":
                        category = JiraFieldCategory.DateTime;
                        isReadOnly = true;
                        isMandatory = true;
                        break;
                    case "created":
                    case "lastViewed":
                        category = JiraFieldCategory.DateTime;
                        isReadOnly = true;
                        break;
                    case "resolutiondate":
                        category = JiraFieldCategory.DateTime;
                        break;
                    case "timespent":
                    case "workratio":
                    case "timeoriginalestimate":
                    case "timeestimate":
                        category = JiraFieldCategory.Decimal;
                        break;
                    case "resolution":
                    case "priority":
                        category = JiraFieldCategory.DropDown;
                        break;
                    case "status":
                        category = JiraFieldCategory.DropDown;
                        isReadOnly = true;
                        isMandatory = true;
                        break;
                    case "description":
                        // that's an ugly hack... mapping System.Xml.XmlNode[] desc; maps to XMLNODE...           
                        if (!_isSoap)
                        {
                            category = JiraFieldCategory.Text;
                        }
                        else
                        {
                            category = JiraFieldCategory.Unmapped;
                        }
                        break;
                    case "environment":
                        category = JiraFieldCategory.Text;
                        break;
                    case "summary":
                        category = JiraFieldCategory.String;
                        break;
                    case "issuekey":
                        category = JiraFieldCategory.String;
                        isReadOnly = true;
                        isMandatory = true;
                        break;
                    case "reporter":
                        category = JiraFieldCategory.User;
                        break;
                    case "assignee":
                        category = JiraFieldCategory.User;
                        break;
                    case "components":
                    case "versions":
                    case "fixVersions":
                        category = JiraFieldCategory.DropDownMultiChoice;
                        break;
                    default:
                        category = JiraFieldCategory.Unmapped;
                        break;
                }
            }
            // Unlisted custom types whose schema type is "string" become String with
            // _isCustomString true; all other unlisted types are Unmapped. Only the gh-sprint type
            // sets _isSprint, and it is classified as a single DropDown.
            if (_jiraField.FieldType == Field.Type.Custom)
            {
                switch (_jiraField.Schema.Custom)
                {
                    case "com.atlassian.jira.plugin.system.customfieldtypes:multiversion":
                    case "com.atlassian.jira.plugin.system.customfieldtypes:multiselect":
                    case "com.atlassian.jira.plugin.system.customfieldtypes:multicheckboxes":
                        category = JiraFieldCategory.DropDownMultiChoice;
                        break;
                    case "com.atlassian.jira.plugin.system.customfieldtypes:radiobuttons":
                    case "com.atlassian.jira.plugin.system.customfieldtypes:version":
                    case "com.atlassian.jira.plugin.system.customfieldtypes:select":
                        category = JiraFieldCategory.DropDown;
                        break;
                    case "com.atlassian.jira.plugin.system.customfieldtypes:url":
                    case "com.atlassian.jira.plugin.system.customfieldtypes:textfield":
                        category = JiraFieldCategory.String;
                        break;
                    case "com.atlassian.jira.plugin.system.customfieldtypes:datetime":
                    case "com.atlassian.jira.plugin.system.customfieldtypes:datepicker":
                        category = JiraFieldCategory.DateTime;
                        break;
                    case "com.atlassian.jira.plugin.system.customfieldtypes:userpicker":
                        category = JiraFieldCategory.User;
                        break;
                    case "com.atlassian.jira.plugin.system.customfieldtypes:float":
                        category = JiraFieldCategory.Decimal;
                        break;
                    case "com.atlassian.jira.plugin.system.customfieldtypes:textarea":
                        category = JiraFieldCategory.Text;
                        break;
                    case "com.atlassian.jira.plugin.system.customfieldtypes:multiuserpicker":
                        category = JiraFieldCategory.UserMultiChoice;
                        break;
                    case "com.pyxis.greenhopper.jira:gh-sprint":        // very special case for now...
                        category = JiraFieldCategory.DropDown;
                        isSprint = true;
                        break;
                    default:
                        if (_jiraField.Schema.Type == "string")
                        {
                            isString = true;
                            category = JiraFieldCategory.String;
                        }
                        else
                        {
                            category = JiraFieldCategory.Unmapped;
                        }
                        break;
                }
            }
            _isCustomString = isString;
            _isReadOnly = isReadOnly;
            _mandatory = isMandatory;
            _isSprint = isSprint;
            return category;
        }

        /// <summary>
        /// Fills unmapped Jira fields in place. It first applies two fixed id-to-property pairs,
        /// then pairs the remaining candidates by title similarity within each JiraFieldCategory.
        /// Mapped entries get AutoMapped set and a direction from ValidMappingDirection.
        /// </summary>
        internal static void Automap(List<DoJiraFieldMappingEdit> _mappings, Dictionary<string, MappingAquaFieldHolder> _aquaFields, List<string> _blockedFieldTitles)
        {
            // ToDictionary throws on a repeated AquaFieldTitle. The Jira map below uses the
            // indexer instead, so for a repeated JiraFieldName the last mapping wins.
            Dictionary<string, MappingAquaFieldHolder> titleToAquaField = _aquaFields.Values.ToDictionary(a => a.AquaFieldTitle);
            Dictionary<string, DoJiraFieldMappingEdit> titleToJiraField = new Dictionary<string, DoJiraFieldMappingEdit>();
            _mappings.ForEach(a => titleToJiraField[a.JiraFieldName] = a);

            // Keys are Jira field ids and values are keys into _aquaFields, which must contain
            // "Name" and "Owner" when their Jira fields are unmapped. Entries are removed as they
            // are applied, and the values still present are used later to hold those properties
            // back.
            Dictionary<string, string> simpleNameSimpleMapping = new Dictionary<string, string>();
            simpleNameSimpleMapping.Add("summary", "Name");
            simpleNameSimpleMapping.Add("reporter", "Owner");

            // do the simple name based mappings
            foreach (DoJiraFieldMappingEdit me in _mappings)
            {
                string aquaFieldName;
                if (simpleNameSimpleMapping.TryGetValue(me.JiraFieldId, out aquaFieldName))
                {
                    // A pair is applied only if the Jira side still carries the "UNMAPPED"
                    // placeholder and no mapping yet uses that property. The loop stops as soon as
                    // both pairs have been applied.
                    if ("UNMAPPED".Equals(me.AquaItemField.AquaFieldProperty) && !_ExistsMappingForAquaProperty(_mappings, aquaFieldName))
                    {
                        me.AquaItemField = _aquaFields[aquaFieldName];
                        me.FieldSyncDirection = ValidMappingDirection(me, me.AquaItemField);
                        me.AutoMapped = true;
                        simpleNameSimpleMapping.Remove(me.JiraFieldId);
                        if (simpleNameSimpleMapping.Count == 0)
                        {
                            break;
                        }
                    }
                }
            }

            // try to map the rest by category
            // group by categories
            int TYPE_JIRA = 0;
            int TYPE_AQUA = 1;
            Dictionary<JiraFieldCategory, List<string>[]> mappingsByCategory = new Dictionary<JiraFieldCategory, List<string>[]>();
            foreach (JiraFieldCategory category in Enum.GetValues(typeof(JiraFieldCategory)))
            {
                List<string>[] lists = new List<string>[2];
                lists[TYPE_JIRA] = new List<string>();
                lists[TYPE_AQUA] = new List<string>();
                mappingsByCategory.Add(category, lists);
            }
            foreach (DoJiraFieldMappingEdit me in _mappings)
            {
                // Jira candidates must be unmapped and not mandatory, and they must be visible on
                // some screen. Resolution is the only field admitted without the visibility check.
                if ("UNMAPPED".Equals(me.AquaItemField.AquaFieldProperty))
                {
                    if (me.VisibleOnAnyScreen || me.JiraFieldId == "resolution")
                    {
                        if (!me.JiraFieldMandatory)
                        {
                            mappingsByCategory[me.FieldCategory][TYPE_JIRA].Add(me.JiraFieldName);
                        }
                    }
                }
            }
            foreach (MappingAquaFieldHolder aqfh in titleToAquaField.Values)
            {
                // Aqua candidates must not be blocked or read-only. Their property must also not
                // be a simple-mapping value that was left unapplied, so Name and Owner stay
                // reserved when their Jira counterpart was already mapped.
                if (!_blockedFieldTitles.Contains(aqfh.AquaFieldTitle) && !aqfh.ReadOnly)
                {
                    if (!simpleNameSimpleMapping.Values.Contains(aqfh.AquaFieldProperty))
                    {
                        mappingsByCategory[aqfh.FieldCategory][TYPE_AQUA].Add(aqfh.AquaFieldTitle);
                    }
                }
            }
            foreach (List<string>[] pair in mappingsByCategory.Values)
            {
                // MappingHelper.AutoMap pairs titles within one category. Results are taken
                // highest score first, so stronger matches claim a property before weaker ones,
                // and only mapped results scoring above 250000 are applied.
                foreach (AutoStringMapping asm in MappingHelper.AutoMap(pair[TYPE_JIRA], pair[TYPE_AQUA]).OrderByDescending(a => a.Score))
                {
                    if (asm.Mapped && asm.Score > 250000)
                    {
                        // Left is a Jira field name and Right an aqua field title, as they were
                        // added to the candidate lists.
                        DoJiraFieldMappingEdit jiraField = titleToJiraField[asm.Left];
                        MappingAquaFieldHolder aquaField = titleToAquaField[asm.Right];
                        if (jiraField.JiraFieldReadOnly && aquaField.ReadOnly)
                        {
                            continue;
                        }
                        // The property check is repeated because an earlier, higher-scored match
                        // may already hold this aqua property.
                        if (!_ExistsMappingForAquaProperty(_mappings, aquaField.AquaFieldProperty))
                        {
                            jiraField.AquaItemField = aquaField;
                            jiraField.FieldSyncDirection = ValidMappingDirection(jiraField, aquaField);
                            jiraField.AutoMapped = true;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Linear scan over all mappings. Every mapping needs a non-null AquaItemField, and
        /// unmapped ones carry the "UNMAPPED" property value.
        /// </summary>
        private static bool _ExistsMappingForAquaProperty(List<DoJiraFieldMappingEdit> _mappings, string _aquaProperty)
        {
            foreach (DoJiraFieldMappingEdit me in _mappings)
            {
                if (_aquaProperty.Equals(me.AquaItemField.AquaFieldProperty))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The read-only flags are checked before the categories. Read-only Jira with writable aqua
        /// gives ToAquaOnly, and writable Jira with read-only aqua gives ToJiraOnly. Otherwise
        /// differing categories give ToAquaOnly and equal ones Bidirectional, so two read-only
        /// fields of the same category come out Bidirectional.
        /// </summary>
        public static JiraFieldSyncDirection ValidMappingDirection(DoJiraFieldMappingEdit _jiraMapping, MappingAquaFieldHolder _aquaField)
        {
            if (_jiraMapping.JiraFieldReadOnly && !_aquaField.ReadOnly)
            {
                return JiraFieldSyncDirection.ToAquaOnly;
            }
            if (!_jiraMapping.JiraFieldReadOnly && _aquaField.ReadOnly)
            {
                return JiraFieldSyncDirection.ToJiraOnly;
            }
            if (_jiraMapping.FieldCategory != _aquaField.FieldCategory)
            {
                return JiraFieldSyncDirection.ToAquaOnly;
            }
            return JiraFieldSyncDirection.Bidirectional;
        }

        /// <summary>
        /// Resolves the workflow action id of every transition the REST workflow lists for this
        /// project and issue type. The REST data supplies source status, target status and
        /// transition name, and the workflow XML supplies the action id. The first transition that
        /// cannot be resolved aborts the method with an exception, so either every transition is
        /// returned or none.
        /// </summary>
        public List<JiraTransitionHolder> GetTransitionsForProjectAndIssueType(string _projectKey, long _projectId, string _issueTypeId)
        {
            List<JiraTransitionHolder> result = new List<JiraTransitionHolder>();

            // The workflow XML is fetched through JiraWebConnector, using the configuration login
            // and proxy settings, not through the REST clients.
            JiraWebConnector jiraSoapClient = new JiraWebConnector(
                _DoJiraConfiguration.JiraServer,
                _DoJiraConfiguration.GetActualJiraLoginForConfig(),
                _DoJiraConfiguration.GetActualJiraPasswordForConfig(),
                _DoJiraConfiguration.ProxyUrl,
                _DoJiraConfiguration.ProxyUsername,
                _DoJiraConfiguration.ProxyPassword,
                _DoJiraConfiguration.ProxyUserDomain
                );

            string wfName = _jiraSyncRestClient.GetWorkflowInfoForIssueTypeAndProject(_projectKey, _issueTypeId).name;

            JiraWorkflow workflow = _jiraSyncRestClient.GetWorkflow(wfName);
            string wfRawString = jiraSoapClient.GetTransitionXmlForWorkflowAndProject(wfName, _projectId);
            // Unexpected content only produces a warning with at most 400 characters of it.
            // Parsing still follows, and LoadXml throws if the text is not XML.
            if (!wfRawString.Contains("<workflow>"))
            {
                _Log.WarnFormat("Fetched XML seems to be incorrect. Most likely the WebSudo access failed\n{0}", wfRawString.Substring(0, Math.Min(wfRawString.Length, 400)));
            }

            var xdoc = new System.Xml.XmlDocument();
            // With a null resolver, LoadXml fetches no external DTDs or entities.
            xdoc.XmlResolver = null;
            xdoc.LoadXml(wfRawString);
            // The common-actions section may be missing. In that case only actions inside the step
            // itself are searched.
            System.Xml.XmlNode commonActionsNode = xdoc.DocumentElement.SelectSingleNode(".//common-actions");
            foreach (JiraWorkflowSource src in workflow.sources)
            {
                string xpStep = string.Format(".//step[.//meta[@name='jira.status.id']='{0}']", src.fromStatus.id);
                // The step is the one whose meta element jira.status.id equals the source status
                // id. If none matches, an exception is thrown.
                System.Xml.XmlNode stepNode = xdoc.DocumentElement.SelectSingleNode(xpStep);
                if (stepNode == null)
                {
                    throw new Exception(string.Format("Cannot find step in workflow XML for source status {0}(id={1})", src.fromStatus.name, src.fromStatus.id));
                }
                foreach (JiraWorkflowTarget target in src.targets)
                {
                    // step have actions that are resolvers...
                    string actionId = null;
                    // The transition name is quoted with _ToXPathLiteral, so names containing
                    // quotes still form a valid XPath.
                    string xpAct = string.Format(".//action[@name={0}]", _ToXPathLiteral(target.transitionName));
                    System.Xml.XmlNode actionNode = stepNode.SelectSingleNode(xpAct);
                    if (actionNode != null)
                    {
                        actionId = actionNode.Attributes["id"].Value;
                    }
                    // ... and have common actions, that are also resolvers
                    if (actionId == null && commonActionsNode != null)
                    {
                        // Each common-action reference in the step is looked up by id in
                        // common-actions. The first one whose name equals the transition name
                        // supplies the id.
                        foreach (System.Xml.XmlNode act in stepNode.SelectNodes(".//common-action"))
                        {
                            string actId = act.Attributes["id"].Value;
                            string xpComAct = string.Format(".//action[@id={0}]", _ToXPathLiteral(actId));
                            System.Xml.XmlNode commonActionNode = commonActionsNode.SelectSingleNode(xpComAct);
                            if (commonActionNode != null && commonActionNode.Attributes["name"].Value == target.transitionName)
                            {
                                actionId = actId;
                                break;
                            }
                        }
                    }
                    if (actionId == null)
                    {
                        throw new Exception(string.Format("Cannot find transition with name {0} originating status {1}(id={2})", target.transitionName, src.fromStatus.name, src.fromStatus.id));
                    }
                    // long.Parse requires both status ids to be numeric text.
                    result.Add(new JiraTransitionHolder()
                    {
                        StatusFrom = long.Parse(src.fromStatus.id),
                        StatusTo = long.Parse(target.toStatus.id),
                        ActionId = actionId,
                    });
                }


            }

            return result;
        }

        /// <summary>
        /// Quotes a string as an XPath literal. Without an apostrophe the result is 'a b'; with
        /// only an apostrophe it is "it's". A string with both kinds of quotes, such as a'b"c,
        /// becomes concat('a',"'",'b"c'). Null yields an empty literal.
        /// </summary>
        private static string _ToXPathLiteral(string _value)
        {
            if (_value == null)
            {
                return "''";
            }
            if (!_value.Contains("'"))
            {
                return "'" + _value + "'";
            }
            if (!_value.Contains("\""))
            {
                return "\"" + _value + "\"";
            }
            return "concat('" + _value.Replace("'", "',\"'\",'") + "')";
        }

        public bool IsOnSoapWhiteList(string _jiraId)
        {
            // The match is case-sensitive. For example, customfield_10010 passes by its prefix and
            // summary passes through the list, while labels does not. A null _jiraId is not found
            // in the list and then throws at StartsWith.
            if (this._SoapWhiteList.Contains(_jiraId) || _jiraId.StartsWith("customfield_"))
            {
                return true;
            }
            return false;
        }
    }
}
