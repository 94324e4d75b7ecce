/*
 * Runs one module of a two-way synchronisation between local requirement or defect items of a
 * project folder and the issues of one Jira project and issue type, keeping a JiraSyncItem link
 * for each linked pair. Init parses the module's XML configuration and builds the field-mapping
 * lookups. Each Sync call then refreshes the configuration, logs the sync user in and does a
 * one-time AutoMerge on the first successful run. After that it pushes changed local items, pulls
 * changed Jira issues, retries items that were locked, runs forced merges and stores dictionary
 * mappings found during the run. Push and pull are incremental, driven by the LastLocalSync and
 * LastRemoteSync timestamps of the configuration and by the push and pull dates of each link, and
 * every outcome, failures included, is stored as a status on the link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Objects.Security;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.DI;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.Discussions;
using aqua.Dto.History;
using aqua.Dto.History.Elements;
using aqua.Dto.Requirements;
using aqua.Dto.RightsManagement;
using aqua.Dto.Sync;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using aqua.Exceptions;
using aqua.Services.FolderTree;
using aqua.SyncJira.Common;
using aqua.SyncJira.Common.Exceptions;
using aqua.SyncJira.Configuration;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Dto.SyncDataXml;
using aqua.SyncJira.Rest;
using aqua.Sync;
using aqua.Utils;
using aqua.Utils.DataSynchronization.Configuration;
using aqua.Utils.TextExtraction;
using log4net;

namespace aqua.SyncJira
{
    /// <summary>
    /// One instance keeps its state across repeated Sync calls: the mapping dictionaries, the REST
    /// client and _FirstIteration live until Prepare sees a newer configuration version and calls
    /// Init again, which rebuilds everything derived from the configuration.
    /// </summary>
    public class SyncJira : ISyncModule
    {
        /// <summary>
        /// Managers used to load and save requirements and defects in _SaveBaseObject and
        /// _LoadBaseObjectOutsideSession; the discussion manager is only handed on to the field
        /// value helper.
        /// </summary>
        private readonly IServerRequirementManager _serverRequirementManager;
        private readonly IServerDefectManager _serverDefectManager;
        private readonly IServerDiscussionManager _serverDiscussionManager;
        /// <summary>
        /// Creates the read-only and read-write scopes around each database step; most writes open
        /// and commit a scope per item, so one failing item does not undo what was saved for
        /// earlier items.
        /// </summary>
        private readonly ISessionScopeProvider _SessionScopeProvider;
        /// <summary>
        /// Supplies the parent folder chain used by the folder scope check in _ExistsForSyncing.
        /// </summary>
        private readonly IFolderTreeService _FolderTreeService;
        /// <summary>
        /// Both are only passed on to the field value helper that Init builds.
        /// </summary>
        private readonly IAttachmentDataManager _attachmentDataManager;
        private readonly INHibernateHelper _nHibernateHelper;

        /// <summary>
        /// Persisted module configuration; Prepare replaces it with a freshly loaded copy on every
        /// run, so LastLocalSync, LastRemoteSync and Version are read from the database state at
        /// the start of the run.
        /// </summary>
        private SyncModuleConfiguration _SyncConfig = null;
        /// <summary>
        /// Parsed form of ConfigurationXml; rebuilt only by Init, which Prepare calls when the
        /// stored Version is higher than the one in memory.
        /// </summary>
        private JiraSyncConfiguration _JiraSyncConfig = null;
        /// <summary>
        /// Issue type section of _JiraSyncConfig, kept in its own field because many steps read its
        /// mappings, issue type id, sync flags and scope conditions.
        /// </summary>
        private JiraIssueTypeSyncConfiguration _JiraTypeSync = null;
        /// <summary>
        /// Stays true until the first run whose preparation and authentication both succeed; it
        /// makes AutoMerge happen once per instance.
        /// </summary>
        private bool _FirstIteration = true;

        /// <summary>
        /// Converts values between the two sides and collects dictionary entries discovered while
        /// pulling; Prepare re-initialises it on every run with the current user, rights and
        /// project template.
        /// </summary>
        private IJiraFieldValueHelper _JiraFieldValueHelper = null;
        /// <summary>
        /// REST client for the Jira server; Sync calls InitAuthenticatedRestClient on it at the
        /// start of each run.
        /// </summary>
        private IJiraSyncRestClient _RestClient = null;
        /// <summary>
        /// Field list built in Init from every mapped Jira field id plus issuetype, project and,
        /// for sub-task types, parent; it is passed to each issue fetch and search so the same set
        /// of fields is requested everywhere.
        /// </summary>
        private string _RestFieldQueryString = null;

        /// <summary>
        /// Sync user looked up from the configured login in Prepare; its id marks history entries
        /// written by the sync, which _PushAquaItem skips, and it is the owner of items created
        /// from Jira.
        /// </summary>
        private User _LocalUser = null;
        /// <summary>
        /// Rights of the sync user in the project; their SessionId and UserId own the edit locks
        /// taken and released around pulls and merges.
        /// </summary>
        private UserRightsInProject _LocalUserRights = null;
        /// <summary>
        /// CLR type of the local items (Defect, Requirement, TestCase or TestScenario), used for
        /// reflection on mapped property names and for creating new items with Activator.
        /// </summary>
        private Type _LocalElementType = null;

        /// <summary>
        /// Mappings keyed by local property name and by Jira field id; both are built with
        /// ToDictionary, so each property and each Jira field id may occur in only one mapping or
        /// Init throws ArgumentException.
        /// </summary>
        private Dictionary<string, JiraFieldMapping> _FieldMappingsByAquaProperty = null;
        private Dictionary<string, JiraFieldMapping> _FieldMappingsByJiraFieldId = null;
        /// <summary>
        /// Format string ending in browse/{0}; _SetJiraInfoFields fills the placeholder with the
        /// issue key to produce the link stored in the configured link field.
        /// </summary>
        private string _JiraIssueUrlTemplate = null;

        /// <summary>
        /// Read from the SyncResetScreenshotMappings app setting at the start of every Sync; only
        /// forced merges look at it.
        /// </summary>
        private bool _ResetScreenshotMappings;

        /// <summary>
        /// Mappings split by whether the mapped local property carries a PropertyAttribute with
        /// type LongText. Long text goes through text mapping that also resolves embedded images,
        /// the rest through plain value mapping; the name set answers membership checks by property
        /// name.
        /// </summary>
        private HashSet<string> _CustomLongTextAquaFieldNames = null;
        private List<JiraFieldMapping> _CustomLongTextFieldMappings = null;
        private List<JiraFieldMapping> _FieldMappingsNoCustomLongText = null;

        private static ILog _Log = LogManager.GetLogger(typeof (SyncJira));

        /// <summary>
        /// Stores the collaborators only; configuration, REST client and field value helper arrive
        /// later through Init.
        /// </summary>
        public SyncJira(ISessionScopeProvider sessionScopeProvider, IFolderTreeService folderTreeService, IAttachmentDataManager attachmentDataManager, INHibernateHelper nHibernateHelper, IServerRequirementManager serverRequirementManager, IServerDefectManager serverDefectManager, IServerDiscussionManager serverDiscussionManager)
        {
            this._SessionScopeProvider = sessionScopeProvider;
            this._FolderTreeService = folderTreeService;
            this._attachmentDataManager = attachmentDataManager;
            this._nHibernateHelper = nHibernateHelper;
            this._serverRequirementManager = serverRequirementManager;
            this._serverDefectManager = serverDefectManager;
            this._serverDiscussionManager = serverDiscussionManager;
        }

        /// <summary>
        /// Resolves the collaborators from the global ServiceLocator. The session scope provider
        /// comes from GetService, which returns null when nothing is registered, while the others
        /// come from GetRequiredService, which throws in that case.
        /// </summary>
        public SyncJira()
            : this(
                ServiceLocator.ServiceProvider.GetService<ISessionScopeProvider>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IFolderTreeService>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IAttachmentDataManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IServerRequirementManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IServerDefectManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IServerDiscussionManager>()
                )
        {
        }

        /// <summary>
        /// The module status is derived only from preparation and authentication: errors inside the
        /// sync steps are caught per item and recorded on the links, so a run can end with module
        /// status OK while single items failed.
        /// </summary>
        public void Sync()
        {
            try
            {
                // A missing value and text that Boolean.TryParse rejects both leave the flag
                // false.
                String resetBool = System.Configuration.ConfigurationManager.AppSettings["SyncResetScreenshotMappings"];
                if (String.IsNullOrEmpty(resetBool) || !Boolean.TryParse(resetBool, out _ResetScreenshotMappings))
                {
                    _ResetScreenshotMappings = false;
                }
                String prepErr;
                // The && short-circuits, so authentication is attempted only after Prepare
                // succeeds, and whichever step fails leaves its message in prepErr. Prepare sets
                // prepErr to null on success, so a null value afterwards means both steps worked.
                if (this.Prepare(out prepErr) && _RestClient.InitAuthenticatedRestClient(out prepErr))
                {
                    // AutoMerge runs only on the first run of this instance that got past
                    // preparation; later runs rely on push and pull alone.
                    if (_FirstIteration)
                    {
                        AutoMerge();
                        _FirstIteration = false;
                    }

                    // Push runs before Pull. Each step catches exceptions per item, so a failing
                    // item does not stop the rest; an error outside those loops, such as a failing
                    // search request, leaves Sync directly, passing only through the finally
                    // block.
                    this.Push();
                    this.Pull();
                    this.RetryLockedItems();
                    this.ForcedMerge();
                    // Runs last so that all dictionary entries the helper collected during the
                    // pulls above are written together in one save of the configuration.
                    _ProcessDiscoveredDictionaryMappings();
                }
                // The module status is written in its own committed session; on error a sync
                // history entry for the module carrying the preparation message is saved as well.
                using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                {
                    if (prepErr != null)
                    {
                        _Log.Error(prepErr);
                        _UpdateSyncModuleStatus(_SyncConfig, SyncItemStatus.Error);
                        ServerSyncManager.SaveSyncHistoryEntryForSyncModuleConfiguration(_SyncConfig, prepErr);
                    }
                    else
                    {
                        _UpdateSyncModuleStatus(_SyncConfig, SyncItemStatus.OK);
                    }
                    session.Commit();
                }
                // Email notifications need the sync user; when Prepare could not find it, only an
                // error is logged and the scope is left without a commit.
                using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                {
                    if(_LocalUser != null)
                    {
                        ServerNotificationManager.SendEmailNotificationsForSyncModle(_SyncConfig, _LocalUser);
                        session.Commit();
                    }
                    else
                    {
                        _Log.ErrorFormat("Cannot send email notification for failures in data synchronization module {0} as the local user for the sync does not exist.", _SyncConfig.Name);
                    }
                }
            }
            finally
            {
                // The logout runs even when a step above throws, ending the internal login made in
                // Prepare; it is also called when Prepare returned before logging in.
                using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                {
                    string warning;
                    SecurityManager.LogoutInternal(out warning);
                    session.Commit();
                }
            }
        }

        /// <summary>
        /// Adds the dictionary element mappings discovered during this run to the mapping of their
        /// Jira field, then serialises the whole configuration back into ConfigurationXml and saves
        /// the module configuration. The mappings are reached through _FieldMappingsByJiraFieldId,
        /// which Init built from the mapping list of _JiraSyncConfig, and ToXml then serialises
        /// that configuration. Nothing is saved unless at least one field gained a mapping.
        /// </summary>
        private void _ProcessDiscoveredDictionaryMappings()
        {
            if (_JiraFieldValueHelper.DiscoveredDictionaryElementMappingsDuringSync != null && _JiraFieldValueHelper.DiscoveredDictionaryElementMappingsDuringSync.Count > 0)
            {
                Boolean addedMappings = false;
                foreach (var dictionaryForFieldId in _JiraFieldValueHelper.DiscoveredDictionaryElementMappingsDuringSync)
                {
                    String fieldId = dictionaryForFieldId.Key;
                    List<JiraDictionaryElementMapping> mappings = dictionaryForFieldId.Value;
                    if (mappings.Count > 0)
                    {
                        // The indexer requires each discovered field id to be one of the mapped
                        // Jira fields; an unknown id throws KeyNotFoundException.
                        _FieldMappingsByJiraFieldId[fieldId].DictionaryItemMappings.JiraDictionaryElementMappings.AddRange(mappings);
                        addedMappings = true;
                    }
                }
                if (addedMappings)
                {
                    _SyncConfig.ConfigurationXml = _JiraSyncConfig.ToXml();
                    using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                    {
                        session.SaveOrUpdate(_SyncConfig);
                        session.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Parses the configuration XML, picks the local CLR type for the configured object type
        /// and builds the REST client and the field value helper before delegating to the second
        /// overload. Object types other than defect, requirement, test case and test scenario throw
        /// NotImplementedException. Prepare calls this overload again whenever the stored
        /// configuration has a higher Version, so every derived field is rebuilt from scratch.
        /// </summary>
        public void Init(SyncModuleConfiguration _configuration)
        {
            JiraSyncConfiguration jiraConf = JiraSyncConfiguration.FromXml(_configuration.ConfigurationXml);
            // Sync calls InitAuthenticatedRestClient on this client at the start of each run.
            JiraSyncRestClient jiraSyncRestClient = new JiraSyncRestClient(jiraConf, null, false);
            Type localElementType;
            switch (jiraConf.JiraIssueTypeSyncConfiguration.aquaObjectType)
            {
                case ObjectType.Defect:
                    localElementType = typeof (Defect);
                    break;
                case ObjectType.Requirement:
                    localElementType = typeof (Requirement);
                    break;
                case ObjectType.TestCase:
                    localElementType = typeof (TestCase);
                    break;
                case ObjectType.TestScenario:
                    localElementType = typeof (TestScenario);
                    break;
                default:
                    throw new NotImplementedException("ObjectType " + jiraConf.JiraIssueTypeSyncConfiguration.aquaObjectType.ToString() + " not valid for Jira sync");
            }

            // ProjectId must have a value here; reading Value on an empty nullable throws
            // InvalidOperationException.
            JiraFieldValueHelper jiraFieldValueHelper = new JiraFieldValueHelper(_configuration.ProjectId.Value, _configuration.FolderId, jiraConf.JiraProjectKey, jiraConf.JiraIssueTypeSyncConfiguration.aquaObjectType, localElementType,
                new JiraUserHelper(),
                new JiraRtfHelper(_attachmentDataManager, ServiceLocator.ServiceProvider.GetRequiredService<IJiraHtmlParserService>(), ServiceLocator.ServiceProvider.GetRequiredService<IHtmlUtil>()), new RtfHelper(),
                _attachmentDataManager, _nHibernateHelper, _serverDiscussionManager);
            this.Init(_configuration, jiraConf, localElementType, jiraFieldValueHelper, jiraSyncRestClient);
        }

        /// <summary>
        /// Stores the configuration and collaborators and derives everything that depends only on
        /// the mappings: the two lookup dictionaries, the long-text split, the REST field list and
        /// the issue URL template. No remote or database call happens here, so it can run with
        /// substitute helper and client objects.
        /// </summary>
        public void Init(SyncModuleConfiguration configuration, JiraSyncConfiguration jiraConf, Type localElementType, IJiraFieldValueHelper jiraFieldValueHelper, IJiraSyncRestClient restClient)
        {
            this._SyncConfig = configuration;
            this._JiraSyncConfig = jiraConf;
            this._JiraTypeSync = this._JiraSyncConfig.JiraIssueTypeSyncConfiguration;
            this._LocalElementType = localElementType;

            _FieldMappingsByAquaProperty = _JiraTypeSync.FieldMappings.ToDictionary(a => a.AquaItemFieldProperty, a => a);
            _FieldMappingsByJiraFieldId = _JiraTypeSync.FieldMappings.ToDictionary(a => a.JiraItemFieldId, a => a);

            _CustomLongTextAquaFieldNames = new HashSet<string>();
            _CustomLongTextFieldMappings = new List<JiraFieldMapping>();
            _FieldMappingsNoCustomLongText = new List<JiraFieldMapping>();
            foreach (JiraFieldMapping fieldMapping in _JiraTypeSync.FieldMappings)
            {
                // GetProperty must find every mapped property on the element type, or this line
                // throws NullReferenceException. A property marked LongText lands in
                // _CustomLongTextFieldMappings and its name in _CustomLongTextAquaFieldNames;
                // every other mapping lands in _FieldMappingsNoCustomLongText, so each mapping is
                // in exactly one list.
                if (_LocalElementType.GetProperty(fieldMapping.AquaItemFieldProperty).GetCustomAttributes(typeof(PropertyAttribute), false).Any(
                            pa => (pa as PropertyAttribute).PropertyType == AquaElementPropertyType.LongText))
                {
                    _CustomLongTextAquaFieldNames.Add(fieldMapping.AquaItemFieldProperty);
                    _CustomLongTextFieldMappings.Add(fieldMapping);
                }
                else
                {
                    _FieldMappingsNoCustomLongText.Add(fieldMapping);
                }
            }

            // These fields are requested in addition to the mapped ones: _ExistsForSyncing
            // compares an issue's type and project against the configuration, and sub-task types
            // also need the parent.
            List<string> fields = _FieldMappingsByJiraFieldId.Keys.ToList();
            fields.Add("issuetype");
            fields.Add("project");
            if (_JiraTypeSync.JiraIssueTypeIsSubTask)
            {
                fields.Add("parent");
            }

            _RestFieldQueryString = JiraSyncRestClient.CreateFieldString(fields);

            // A server value without a trailing slash gets one appended before browse/{0};
            // String.Format with key ABC-7 later yields the server followed by browse/ABC-7.
            _JiraIssueUrlTemplate = _JiraSyncConfig.JiraServer;
            _JiraIssueUrlTemplate = _JiraIssueUrlTemplate.EndsWith("/") ? _JiraIssueUrlTemplate : _JiraIssueUrlTemplate + "/";
            _JiraIssueUrlTemplate = _JiraIssueUrlTemplate + "browse/{0}";


            this._RestClient = restClient;
            this._JiraFieldValueHelper = jiraFieldValueHelper;
        }

        /// <summary>
        /// Refreshes the module configuration, logs the sync user in internally and re-initialises
        /// the field value helper, all inside one read-only session. It returns false with a
        /// message only when the configured login matches no user; other failures throw and pass
        /// through the finally block in Sync.
        /// </summary>
        private bool Prepare(out String _preparationError)
        {
            using (this._SessionScopeProvider.CreateReadOnlySessionScope())
            {
                SyncModuleConfiguration newSyncModuleConfig = SynchronizationDataManager.GetSyncModuleConfigurationById(_SyncConfig.Id);
                // A higher stored Version means the stored configuration differs from the one Init
                // last processed, so Init rebuilds every derived field; otherwise only the
                // configuration object is swapped, so the sync timestamps read later are current.
                if (newSyncModuleConfig.Version > _SyncConfig.Version)
                {
                    Init(newSyncModuleConfig);
                }
                else
                {
                    _SyncConfig = newSyncModuleConfig;
                }

                // The project template is handed to the helper's Init below together with the user
                // and rights.
                ProjectTemplate projectTemplate = ProjectCache.Instance.GetProjectTemplateByProjectFolder(_SyncConfig.ProjectId.Value, _SyncConfig.FolderId);

                this._LocalUser = ServerUserManager.GetUser(_JiraSyncConfig.AquaUserLogin, false);
                if (_LocalUser == null)
                {
                    _preparationError = "Cannot find user with login " + _JiraSyncConfig.AquaUserLogin + " for data synchronization module " + _SyncConfig.Name;
                    return false;
                }
                LicenseProfilesUtilizationInfo licenseProfilesUtilizationInfo;
                // Login proceeds even when some license profiles are missing; that case only
                // produces a warning listing their codes.
                SecurityManager.LoginInternal(_LocalUser, DateTime.Now.Ticks, "SyncJiraRest", out licenseProfilesUtilizationInfo);
                if (licenseProfilesUtilizationInfo.IsIncludeMissing()) 
                {
                    _Log.WarnFormat("Jira sync user logged in but some licenses were not available. Missing license profiles: {0}", String.Join(", ", licenseProfilesUtilizationInfo.GetMissing().Select(e => e.ProfileCode).ToArray()));
                }
                SessionInfo session = SecurityManager.GetSession();
                // Rights are read for the session just created; its SessionId and UserId later own
                // the edit locks.
                this._LocalUserRights = ServerRightsManager.GetUserRightsInProjectPrivate(session, session.SessionId, _SyncConfig.ProjectId.Value);

                this._JiraFieldValueHelper.Init(this._RestClient, projectTemplate, this._LocalUser, this._LocalUserRights);
            }
            _preparationError = null;
            return true;
        }

        /// <summary>
        /// Searches the configured project and issue type in Jira, either all issues on the first
        /// run or only those changed since LastRemoteSync, gathers the result pages and handles
        /// each issue: creating a local item, applying remote changes or marking the link deleted.
        /// When any issue carries dictionary values that have to be created first, those values are
        /// added and no issue is processed in this run. Because LastRemoteSync is then not
        /// advanced, the next run fetches the same issues again.
        /// </summary>
        private void Pull()
        {
            JiraIssueSearchResult jqlResult;
            if (!_SyncConfig.LastRemoteSync.HasValue)
            {
                // Without a LastRemoteSync a single search with a limit of 1000 is issued, and
                // only its result is used further down.
                jqlResult = _RestClient.GetJqlSearchResult(_JiraSyncConfig.JiraProjectKey, _RestFieldQueryString, (int) _JiraTypeSync.JiraIssueTypeId.Value, 1000);
            }
            else
            {
                jqlResult = _RestClient.GetJqlSearchResult(_JiraSyncConfig.JiraProjectKey, _RestFieldQueryString, (int) _JiraTypeSync.JiraIssueTypeId.Value, 1000, 0, _SyncConfig.LastRemoteSync.Value);
            }
            
            if(jqlResult != null && jqlResult.issues.Count > 0)
            {
                List<JiraIssueSearchResult> jqlResults = new List<JiraIssueSearchResult>();
                // More issues match than the first response contained.
                if (jqlResult.total > jqlResult.issues.Count)
                {
                    if (_SyncConfig.LastRemoteSync.HasValue)
                    {
                        //multiple pages
                        int pageSize = jqlResult.issues.Count;
                        // Paging starts at the reported total and walks backwards by pageSize down
                        // to zero. Example with 120 matches and pages of 50: startAt 120 returns
                        // nothing, 70 returns 70 to 119, 20 returns 20 to 69, 0 returns 0 to 49,
                        // then startAt becomes -50 and the loop ends; the overlap 20 to 49 is
                        // removed further down.
                        int startAt = jqlResult.total;
                        while(startAt >= 0)
                        {
                            JiraIssueSearchResult currentJqlResult = _RestClient.GetJqlSearchResult(_JiraSyncConfig.JiraProjectKey, _RestFieldQueryString, (int)_JiraTypeSync.JiraIssueTypeId.Value, 
                                pageSize, startAt, _SyncConfig.LastRemoteSync.Value);
                            // A page shorter than pageSize is either the last page or a sign that
                            // the result set changed while paging. At startAt 0 it completes the
                            // walk. Otherwise, if pages were already collected, they are discarded
                            // and the walk restarts from the new total, using the short page's
                            // size as page size, or the old size when that page was empty.
                            if (currentJqlResult.issues.Count < pageSize)
                            {
                                if (startAt == 0)
                                {
                                    jqlResults.Add(currentJqlResult);
                                    break;
                                }
                                else if(jqlResults.Count != 0)
                                {
                                    //stale results, re-init with smaller page count
                                    jqlResults.Clear();
                                    pageSize = currentJqlResult.issues.Count > 0 ? currentJqlResult.issues.Count : pageSize;
                                    startAt = currentJqlResult.total;
                                    continue;
                                }
                            }
                            // Clamps the last step to zero so the first page is always fetched:
                            // startAt 20 with pageSize 50 becomes 0 instead of -30.
                            if (startAt > 0 && startAt <= pageSize)
                            {
                                startAt = 0;
                            }
                            else
                            {
                                startAt -= pageSize;
                            }
                            if (currentJqlResult.issues.Count > 0)
                            {
                                jqlResults.Add(currentJqlResult);
                            }
                        }

                        //do we have duplicates? remove them
                        if (jqlResults.Count > 1)
                        {
                            var idsToRemove = new HashSet<string>();
                            // After reversing, the pages run from startAt 0 upward; each issue id
                            // stays in the first page where it appears and is removed from every
                            // later page.
                            jqlResults.Reverse();
                            foreach (var resultRemoveDuplicate in jqlResults)
                            {
                                resultRemoveDuplicate.issues.Where(a => idsToRemove.Contains(a.id)).ToList().ForEach(a => resultRemoveDuplicate.issues.Remove(a));
                                resultRemoveDuplicate.issues.ForEach(a => idsToRemove.Add(a.id));
                            }
                        }
                    }
                    else
                    {
                        //we pull everything and jira decided to behave stupidly
                        jqlResults.Add(jqlResult);
                    }
                }
                else
                {
                    jqlResults.Add(jqlResult);
                }

                // Only mappings configured to auto-map and create new values take part in the
                // check for unknown dictionary entries.
                var dictionaryMappingFieldsToDiscover = _JiraSyncConfig.JiraIssueTypeSyncConfiguration.FieldMappings.Where(a => a.DictionaryItemMappings?.JiraDictionaryType == JiraDictionaryType.AutoMapAndCreateNewValues).ToList();
                Dictionary<String, List<JiraGenericDictionaryEntry>> dictionaryFieldsValuesToCreate;
                // Checks the issues of all pages at once; a true result means missing dictionary
                // values were found, they are added, and issue processing is skipped for this run.
                if (_JiraFieldValueHelper.CheckForUnknownDictionaryEntries(jqlResults.SelectMany(a => a.issues).ToList(), dictionaryMappingFieldsToDiscover, out dictionaryFieldsValuesToCreate))
                {
                    _JiraFieldValueHelper.AddMissingFieldValues(dictionaryFieldsValuesToCreate);
                }
                else
                {
                    foreach (JiraIssueSearchResult jiraIssues in jqlResults)
                    {
                        if (jiraIssues.issues.Count > 0)
                        {
                            Dictionary<string, JiraSyncItem> syncItemsByRemoteId;
                            using (this._SessionScopeProvider.CreateReadOnlySessionScope())
                            {
                                // Existing links for the page are loaded in one query and keyed by
                                // Jira issue id; links created below are added to the same
                                // dictionary.
                                syncItemsByRemoteId = JiraSyncDataManager.GetSyncItemsByRemoteIds(_SyncConfig.Id, jiraIssues.issues.Select(a => a.id).ToList()).ToDictionary(a => a.RemoteId, a => a);
                            }
                            // Each page starts from the LastRemoteSync read at the start of the
                            // run, or the 1970 constant when unset, and raises it to the newest
                            // last-modified time among the in-scope issues of that page; the value
                            // is stored after that page.
                            DateTime newLastRemoteSyncDate = _SyncConfig.LastRemoteSync.HasValue ? _SyncConfig.LastRemoteSync.Value : SyncItem.JAN1ST1970;
                            foreach (JiraIssue jiraIssue in jiraIssues.issues)
                            {
                                try
                                {
                                    // An issue whose type or project no longer matches only marks
                                    // an existing link deleted; without a link nothing happens.
                                    if (_ExistsForSyncing(jiraIssue))
                                    {
                                        DateTime jiraLastModified = _JiraFieldValueHelper.GetJiraLastModified(jiraIssue.fields);
                                        if (jiraLastModified > newLastRemoteSyncDate)
                                        {
                                            newLastRemoteSyncDate = jiraLastModified;
                                        }

                                        JiraSyncItem syncItem = null;
                                        if (syncItemsByRemoteId.ContainsKey(jiraIssue.id))
                                        {
                                            syncItem = syncItemsByRemoteId[jiraIssue.id];
                                        }
                                        // No link yet: create a local item, subject to the sync
                                        // type; a returned link is remembered for the rest of the
                                        // page.
                                        if (syncItem == null)
                                        {
                                            syncItem = _HandleNewIssue(jiraIssue, syncItem, jiraIssues.schema);
                                            if (syncItem != null)
                                            {
                                                syncItemsByRemoteId.Add(syncItem.RemoteId, syncItem);
                                            }
                                        }
                                        else if (syncItem.SyncStatus == JiraSyncItemStatus.Ok)
                                        {
                                            _PullIssue(jiraIssue, syncItemsByRemoteId[jiraIssue.id], jiraIssues.schema);
                                        }
                                        else
                                        {
                                            _Log.DebugFormat("Skipping Jira issue {0}(id={1}) during pull as its sync status is {2}. Corresponding aqua item {3}", jiraIssue.key, jiraIssue.id, syncItem.SyncStatus.ToString(), syncItem.LocalId);
                                        }
                                    }
                                    else
                                    {
                                        _Log.DebugFormat("Jira issue {0}(id={1}) was deleted or moved out of sync scope. Marking sync item as deleted", jiraIssue.key, jiraIssue.id);
                                        JiraSyncItem syncItem;
                                        if (syncItemsByRemoteId.TryGetValue(jiraIssue.id, out syncItem))
                                        {
                                            using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                                            {
                                                syncItem.Deleted = true;
                                                _SaveSyncItem(syncItem, JiraSyncItemStatus.Ok, JiraSyncItemOperation.Pull);
                                                session.Commit();
                                            }
                                        }
                                    }

                                }
                                catch (Exception e)
                                {
                                    _Log.Error("Exception during iteration in Pull", e);
                                }
                            }

                            //Store last remote sync date
                            using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                            {
                                SynchronizationDataManager.UpdateLastRemoteSync(_SyncConfig.Id, newLastRemoteSyncDate);
                                session.Commit();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the current state of a linked Jira issue to its local item when Jira reports a
        /// modification newer than the last pull. The local item is loaded, checked for scope,
        /// edit-locked, mapped, saved only if a value changed, and the link is saved with its new
        /// dates; the lock is released in finally. A lock conflict leaves the link in
        /// FailedPullObjectLocked for a later retry, any other error in FailedPullNoRetry.
        /// </summary>
        private void _PullIssue(JiraIssue _jiraIssue, JiraSyncItem _syncItem, Dictionary<String, JiraFieldSchema> _jiraFieldSchemasByFieldname)
        {
            if (_syncItem.Deleted)
            {
                _Log.DebugFormat("Skipping Jira issue {0}(id={1}) during pull as the SyncItem is marked as deleted.", _jiraIssue.key, _jiraIssue.id);
                return;
            }

            // Example: PullRemoteModifiedDate 10:00 and a Jira modification at 10:05 pulls; equal
            // times skip the issue, so repeated searches do not reapply the same state.
            if (_syncItem.PullRemoteModifiedDate < _JiraFieldValueHelper.GetJiraLastModified(_jiraIssue.fields))
            {
                _Log.DebugFormat("Going to pull changes of Jira issue {0}(id={1}) to aqua", _jiraIssue.key, _jiraIssue.id);

                aquaBaseObject localElement = null;
                // Local attachment ids known before the attempt; on failure _SaveSyncItem drops
                // the links that carry these ids from the sync data.
                List<int> existingAquaHostedFileIds = _syncItem.SyncItemData.Attachments.Where(a => a.AquaId != 0).Select(a => a.AquaId).ToList();
                try
                {
                    //Load element outside session, locking should not be affected by session
                    localElement = _LoadBaseObjectOutsideSession(_syncItem.LocalId);

                    if (!_ExistsForSyncing(localElement))
                    {
                        _Log.DebugFormat("aqua item (id={0}) for Jira issue {1}(id={2}) not found, deleted or moved out of sync scope. Marking sync item as deleted", _syncItem.LocalId, _jiraIssue.key, _jiraIssue.id);
                        _syncItem.Deleted = true;
                        using (ReadWriteSessionScope session = new ReadWriteSessionScope())
                        {
                            this._SaveSyncItem(_syncItem, JiraSyncItemStatus.Ok, JiraSyncItemOperation.Pull);
                            session.Commit();
                        }
                        return;
                    }
                
                    // The lock is taken outside the write session and before _MapToLocal, so a
                    // lock conflict throws before PullRemoteModifiedDate is touched and the retry
                    // in RetryLockedItems still passes the date check above.
                    this._AcquireItemLock(localElement.Id);

                    using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                    {
                        List<Tuple<Post, JiraComment>> newPosts = new List<Tuple<Post, JiraComment>>();
                        // The non-short-circuit | makes both calls run even when the first one
                        // already reports a change.
                        bool changed = _MapToLocal(localElement, _jiraIssue, _syncItem, _jiraFieldSchemasByFieldname, newPosts) | _SetJiraInfoFields(localElement, _jiraIssue);
                        if (changed)
                        {
                            this._SaveBaseObject(localElement, false);
                        }
                        // Posts created from new Jira comments are saved even when no field of the
                        // item changed.
                        this._JiraFieldValueHelper.SaveNewPostsMappedFromJira(localElement, newPosts, _syncItem.SyncItemData);
                        // Dates advance only on change; _MapToLocal has already set
                        // PullRemoteModifiedDate on the link either way.
                        if (changed)
                        {
                            _syncItem.PullRemoteModifiedDate = _JiraFieldValueHelper.GetJiraLastModified(_jiraIssue.fields);
                            _syncItem.PullLocalModifiedDate = DateTime.Now;
                        }
                        this._SaveSyncItem(_syncItem, JiraSyncItemStatus.Ok, JiraSyncItemOperation.Pull);
                        session.Commit();
                    }

                    _Log.DebugFormat("Finished pulling changes of Jira issue {0}(id={1}) to aqua item {2}", _jiraIssue.key, _jiraIssue.id, localElement.FormattedId);
                }
                catch (ObjectLockedException)
                {
                    _Log.InfoFormat("aqua item (id={0}) was locked during pull of Jira issue {1}(id={2}). Will retry later.", _syncItem.LocalId, _jiraIssue.key, _jiraIssue.id);
                    using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                    {
                        this._SaveSyncItem(_syncItem, JiraSyncItemStatus.FailedPullObjectLocked, JiraSyncItemOperation.Pull);
                        session.Commit();
                    }
                }
                catch (Exception e)
                {
                    String message = String.Format("Exception when pulling changes of Jira issue {0}(id={1}) to aqua item {2}", _jiraIssue.key, _jiraIssue.id, _syncItem.LocalId);
                    _Log.Error(message, e);
                    using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                    {
                        this._SaveSyncItem(_syncItem, JiraSyncItemStatus.FailedPullNoRetry, JiraSyncItemOperation.Pull, message, existingAquaHostedFileIds, e);
                        session.Commit();
                    }
                }
                finally
                {
                    // localElement is null when loading failed, so no lock was taken; a failing
                    // release is only logged, so the status already saved above stays as it is.
                    if (localElement != null)
                    {
                        try
                        {
                            this._ReleaseItemLock(localElement.Id);                            
                        }
                        catch (Exception e)
                        {
                            _Log.Warn("Exception when releasing edit lock during pull", e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a local item for a Jira issue without a usable link, unless the sync type is
        /// OnlyCreatedInAqua, in which case null is returned. Fields, description, comments and
        /// attachments are mapped, the item is saved with edit mode finished, and for mappings that
        /// only flow to Jira the local values are written to the issue. On failure a link with
        /// LocalId 0 and status FailedPullNoRetry is saved and returned; ForcedMerge treats LocalId
        /// 0 as a request to run this method again with that link.
        /// </summary>
        private JiraSyncItem _HandleNewIssue(JiraIssue _jiraIssue, JiraSyncItem _syncItem, Dictionary<String, JiraFieldSchema> _jiraFieldSchemasByFieldname)
        {
            if (_JiraSyncConfig.JiraSyncType != JiraSyncType.OnlyCreatedInAqua)
            {
                try
                {
                    using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                    {
                        _Log.DebugFormat("New Jira issue {0}(id={1}) found. Creating corresponding aqua item", _jiraIssue.key, _jiraIssue.id);
                
                        //Create local element of proper type
                        aquaBaseObject localElement = (aquaBaseObject)Activator.CreateInstance(this._LocalElementType);

                        localElement.ProjectId = _SyncConfig.ProjectId.Value;
                        localElement.ProjectFolderId = _SyncConfig.FolderId;
                        localElement.Owner = _LocalUser;

                        //Update local remote references
                        if (_syncItem == null)
                        {
                            _syncItem = new JiraSyncItem();
                        }
                        _syncItem.SyncModuleConfigurationId = _SyncConfig.Id;
                        _syncItem.RemoteId = _jiraIssue.id;
                        _syncItem.RemoteKey = _jiraIssue.key;

                        // Screenshot links gathered while mapping text fields for Jira are reused
                        // when attachments are mapped back to Jira below.
                        var screenShotAttachmentLinks = new List<ScreenShotAttachmentLink>();
                        List<Tuple<Post, JiraComment>> newPosts = new List<Tuple<Post, JiraComment>>();
                        _MapToLocal(localElement, _jiraIssue, _syncItem, _jiraFieldSchemasByFieldname, newPosts);
                        _SetJiraInfoFields(localElement, _jiraIssue);
                        // Saving assigns the local id that the link records below.
                        _SaveBaseObject(localElement, true);
                        _JiraFieldValueHelper.SaveNewPostsMappedFromJira(localElement, newPosts, _syncItem.SyncItemData);

                        //Store sync data
                        _syncItem.LocalId = localElement.Id;
                        _syncItem.PullLocalModifiedDate = DateTime.Now;
                        _syncItem.PushLocalModifiedDate = DateTime.Now;
                        _syncItem.PullRemoteModifiedDate = _JiraFieldValueHelper.GetJiraLastModified(_jiraIssue.fields);
                        _syncItem.PushRemoteModifiedDate = _JiraFieldValueHelper.GetJiraLastModified(_jiraIssue.fields);

                        // Mappings that only flow to Jira take their values from the new local
                        // item. The issue is fetched again for its editMeta, and only fields
                        // listed there are written.
                        if (_JiraTypeSync.ExistsUnidirectionalFieldMappingToJira)
                        {

                            _Log.DebugFormat("Going to push unidirectionally mapped fields to Jira");

                            JiraIssue jiraIssue = _RestClient.GetJiraIssueSafeForUpdate(_jiraIssue.id, _RestFieldQueryString);
                            if (jiraIssue == null)
                            {
                                // Throwing here lands in the catch below, which records the link
                                // with LocalId 0.
                                throw new JiraSyncJiraItemNotFoundException(String.Format("Jira issue {0}(id={1}) disappeared during pull", _jiraIssue.key, _jiraIssue.id));
                            }

                            Dictionary<String, Object> uniDirectionalFieldValues = new Dictionary<String, Object>();
                            foreach (JiraFieldMapping fieldMapping in _JiraTypeSync.UnidirectionalFieldMappingsToJira)
                            {
                                JiraFieldMeta jiraFieldMeta;
                                if (jiraIssue.editMeta.fields.TryGetValue(fieldMapping.JiraItemFieldId, out jiraFieldMeta))
                                {
                                    // Long text goes through text mapping, which may add
                                    // screenshot links; other fields are converted using the
                                    // editMeta entry of the field.
                                    if(_CustomLongTextAquaFieldNames.Contains(fieldMapping.AquaItemFieldProperty))
                                    {
                                        String aquaText = (String)_LocalElementType.GetProperty(fieldMapping.AquaItemFieldProperty).GetValue(localElement, null);
                                        String mappedText = _JiraFieldValueHelper.MapAquaText(aquaText, _jiraIssue.fields, _syncItem.SyncItemData, localElement.ScreenShots, screenShotAttachmentLinks);
                                        uniDirectionalFieldValues.Add(fieldMapping.JiraItemFieldId, mappedText);
                                    }
                                    else
                                    {
                                        uniDirectionalFieldValues.Add(fieldMapping.JiraItemFieldId, _JiraFieldValueHelper.MapAquaValueToJira(fieldMapping, jiraFieldMeta, localElement));
                                    }
                                    
                                }
                                else
                                {
                                    _Log.InfoFormat("Skipping aqua field {0}. Not allowed to set the corresponding Jira field {1}.", fieldMapping.AquaItemFieldProperty, fieldMapping.JiraItemFieldId);
                                }
                            }

                            _JiraFieldValueHelper.MapAquaAttachments(_jiraIssue.id, localElement.AttachedFiles, localElement.ScreenShots, screenShotAttachmentLinks, _jiraIssue.fields, _syncItem.SyncItemData);

                            this._RestClient.UpdateIssue(_jiraIssue.id, uniDirectionalFieldValues);

                            _Log.DebugFormat("Pushed unidirectionally mapped fields to Jira");
                        }

                        this._SaveSyncItem(_syncItem, JiraSyncItemStatus.Ok, JiraSyncItemOperation.Pull);
                        session.Commit();
                        _Log.DebugFormat("Created new aqua item {0} for new Jira issue {1}(id={2})", localElement.FormattedId, _jiraIssue.key, _jiraIssue.id);

                        return _syncItem;
                    }
                }
                catch (Exception e)
                {
                    String message = String.Format("Exception when pulling new Jira issue {0}(id={1}) to aqua", _jiraIssue.key, _jiraIssue.id);
                    _Log.Error(message, e);
                    using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                    {
                        if (_syncItem == null)
                        {
                            _syncItem = new JiraSyncItem();
                        }
                        _syncItem.SyncModuleConfigurationId = _SyncConfig.Id;
                        _syncItem.RemoteId = _jiraIssue.id;
                        _syncItem.RemoteKey = _jiraIssue.key;
                        // LocalId 0 marks a link for which no local item exists.
                        _syncItem.LocalId = 0;
                        this._SaveSyncItem(_syncItem, JiraSyncItemStatus.FailedPullNoRetry, JiraSyncItemOperation.Pull, message, null, e);
                        session.Commit();
                        return _syncItem;
                    }
                }
            }
            else
            {
                _Log.DebugFormat("Found unsynced issue {0}. Sync type prohibits creation in aqua.", _jiraIssue.id);
                return null;
            }
        }

        //For testing purposes
        internal bool _MapToLocal(aquaBaseObject _localElement, JiraIssue _jiraIssue, JiraSyncItem _syncItem, Dictionary<String, JiraFieldSchema> _jiraFieldSchemasByFieldname, IList<Tuple<Post, JiraComment>> _newPosts)
        {
            bool changed = false;
            // Recorded before mapping so the link holds the Jira time of the state being applied,
            // even when nothing turns out to differ.
            _syncItem.PullRemoteModifiedDate = _JiraFieldValueHelper.GetJiraLastModified(_jiraIssue.fields);

            //Apply bidirectional changes to localElement
            foreach (JiraFieldMapping fieldMapping in _FieldMappingsNoCustomLongText.Where(a => a.ToAquaOrBoth))
            {
                JiraFieldSchema schema;
                // A mapped field missing from the issue's schema is skipped with a warning instead
                // of failing the pull.
                if (!_jiraFieldSchemasByFieldname.TryGetValue(fieldMapping.JiraItemFieldId, out schema))
                {
                    _Log.WarnFormat("Synced Jira field {0}(id={1}) not found in Jira issue! Most likely, the field was removed from a screen in Jira.", fieldMapping.JiraItemFieldName, fieldMapping.JiraItemFieldId);
                    continue;
                }

                Object mappedValue = _JiraFieldValueHelper.MapJiraValueToAqua(_jiraIssue, fieldMapping, schema, _jiraIssue.fields[fieldMapping.JiraItemFieldId]);
                PropertyInfo fieldInfo = _LocalElementType.GetProperty(fieldMapping.AquaItemFieldProperty);
                changed |= _JiraFieldValueHelper.SetValueInAquaIfChanged(fieldInfo, _localElement, mappedValue);
            }

            var screenShotAttachmentLinks = new List<ScreenShotAttachmentLink>();
            if (_localElement.ObjectType == ObjectType.Defect)
            {
                changed |= _JiraFieldValueHelper.MapJiraDescriptionAndCommentsForDefect(_localElement, _jiraIssue.fields, _syncItem.SyncItemData, screenShotAttachmentLinks);
            }
            else
            {
                changed |= _JiraFieldValueHelper.MapJiraDescription(_localElement, _jiraIssue.fields, _syncItem.SyncItemData, screenShotAttachmentLinks);
                changed |= _JiraFieldValueHelper.MapJiraComments(_localElement, _jiraIssue.fields, _syncItem.SyncItemData, screenShotAttachmentLinks, _newPosts);
            }

            foreach (JiraFieldMapping fieldMapping in _CustomLongTextFieldMappings.Where(a => a.ToAquaOrBoth))
            {
                if (!_jiraFieldSchemasByFieldname.ContainsKey(fieldMapping.JiraItemFieldId))
                {
                    string message = String.Format("Synced Jira field {0}(id={1}) not found in Jira issue! Most likely, the field was removed from a screen in Jira.", fieldMapping.JiraItemFieldName, fieldMapping.JiraItemFieldId);
                    _Log.Warn(message);
                    continue;
                }

                PropertyInfo propertyInfo = _LocalElementType.GetProperty(fieldMapping.AquaItemFieldProperty);
                String aquaText = (String)propertyInfo.GetValue(_localElement, null);
                String jiraText = (String)_jiraIssue.fields[fieldMapping.JiraItemFieldId];
                String mappedText;
                // MapJiraText returns true when the converted Jira text differs from the local
                // text; only then is the property written and a change reported.
                if (_JiraFieldValueHelper.MapJiraText(aquaText, jiraText, _localElement, _jiraIssue.fields, _syncItem.SyncItemData, screenShotAttachmentLinks, out mappedText))
                {
                    _JiraFieldValueHelper.SetValueInAqua(propertyInfo, _localElement, mappedText);
                    changed = true;
                }
            }

            // Runs after all text steps so the screenshot links they collected are available to
            // the attachment mapping.
            changed |= _JiraFieldValueHelper.MapJiraAttachments(_localElement.AttachedFiles, _jiraIssue.fields, _syncItem.SyncItemData, screenShotAttachmentLinks);
 
            return changed;
        }

        //For testing purposes
        internal bool _SetJiraInfoFields(aquaBaseObject _baseObject, JiraIssue _jiraIssue)
        {
            // Writes the issue key, the browse link and, for sub-task types, the parent key into
            // the optional local fields named in the configuration; an empty field name turns that
            // part off. Returns true if any written value differed from the one already there.
            bool anyFieldValueChanged = false;
            if (!String.IsNullOrEmpty(_JiraTypeSync.JiraIdFieldInAqua))
            {
                PropertyInfo jiraIdField = _LocalElementType.GetProperty(_JiraTypeSync.JiraIdFieldInAqua);
                anyFieldValueChanged |= _JiraFieldValueHelper.SetValueInAquaIfChanged(jiraIdField, _baseObject, _jiraIssue.key);
            }
            if (!String.IsNullOrEmpty(_JiraTypeSync.JiraLinkField))
            {
                PropertyInfo jiraLinkField = _LocalElementType.GetProperty(_JiraTypeSync.JiraLinkField);
                String jiraLink = String.Format(_JiraIssueUrlTemplate, _jiraIssue.key);
                anyFieldValueChanged |= _JiraFieldValueHelper.SetValueInAquaIfChanged(jiraLinkField, _baseObject, jiraLink);
            }
            if (_JiraTypeSync.JiraIssueTypeIsSubTask && !String.IsNullOrEmpty(_JiraTypeSync.ParentIssueFieldInAqua))
            {
                PropertyInfo parentIssueField = _LocalElementType.GetProperty(_JiraTypeSync.ParentIssueFieldInAqua);
                var parentKey = _JiraFieldValueHelper.GetJiraParentIssueKey(_jiraIssue.fields);
                anyFieldValueChanged |= _JiraFieldValueHelper.SetValueInAquaIfChanged(parentIssueField, _baseObject, parentKey);
            }
            return anyFieldValueChanged;
        }

        /// <summary>
        /// Finds local items of the configured type, project and folder modified since
        /// LastLocalSync minus two minutes. It then creates Jira issues for unlinked items, pushes
        /// changes of linked ones and marks links deleted when their local item left the scope.
        /// Jira create metadata and project are fetched at most once per run, and only if an
        /// unlinked item needs them. LastLocalSync advances only when at least one item was found.
        /// </summary>
        private void Push()
        {
            Dictionary<String, JiraTransition> jiraTransitionCache = new Dictionary<String, JiraTransition>();
            
            Dictionary<String, JiraFieldMeta> fieldConfigsByFieldId = null;
            JiraProject jiraProject = null;
            IList<int> changedElements;
            Dictionary<int, JiraSyncItem> syncItemsByLocalId = null;
            DateTime newLastLocalSyncDate = _SyncConfig.LastLocalSync.HasValue ? _SyncConfig.LastLocalSync.Value : SyncItem.JAN1ST1970;
            // The two-minute overlap re-examines items saved close to the previous run's
            // timestamp; items without newer changes are then skipped by the date check in
            // _PushAquaItem.
            DateTime changedBaseObjectIdCutOffDate = _DateTimeSaveSubstraction(newLastLocalSyncDate, 2);
            using (this._SessionScopeProvider.CreateReadOnlySessionScope())
            {
                changedElements = BaseObjectDataManager.GetChangedBaseObjectIds(changedBaseObjectIdCutOffDate, _SyncConfig.ProjectId.Value, _SyncConfig.FolderId, this._JiraTypeSync.aquaObjectType);
                if (changedElements.Count > 0)
                {
                    syncItemsByLocalId = JiraSyncDataManager.GetSyncItemsByLocalIds(_SyncConfig.Id, changedElements).ToDictionary(a => a.LocalId, a => a);
                }
                else
                {
                    syncItemsByLocalId = new Dictionary<int, JiraSyncItem>();
                }
            }
            // Taken after the query and stored only after every item has been handled.
            newLastLocalSyncDate = DateTime.Now;

            if (changedElements.Count > 0)
            {
                //Push changes to existing items
                foreach (int localElementId in changedElements)
                {
                    try
                    {
                        aquaBaseObject localElement = _LoadBaseObjectOutsideSession(localElementId);
                        // A local item that cannot be loaded, is in the recycle bin or left the
                        // scope only marks an existing link deleted.
                        if (!_ExistsForSyncing(localElement))
                        {
                            JiraSyncItem jiraSyncItem;
                            if (syncItemsByLocalId.TryGetValue(localElementId, out jiraSyncItem))
                            {
                                using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                                {

                                    _Log.DebugFormat("aqua item {0} was not found, deleted or moved out of sync scope. Marking sync item as deleted", localElementId);
                                    jiraSyncItem.Deleted = true;
                                    _SaveSyncItem(jiraSyncItem, JiraSyncItemStatus.Ok, JiraSyncItemOperation.Push);
                                    session.Commit();
                                }
                            }
                            continue;
                        }

                        //Check for existing sync item
                        JiraSyncItem syncItem = null;
                        if (syncItemsByLocalId.ContainsKey(localElementId))
                        {
                            syncItem = syncItemsByLocalId[localElementId];
                        }
                        //If no sync item exists, create and post new jira issue
                        if (syncItem == null)
                        {
                            //Load project meta only when required in _HandleNewAquaItem
                            if (fieldConfigsByFieldId == null || jiraProject == null)
                            {
                                fieldConfigsByFieldId = _RestClient.GetCreateMeta(_JiraSyncConfig.JiraProjectKey, (int) this._JiraTypeSync.JiraIssueTypeId).ToDictionary(f => f.fieldId, f => f);
                                jiraProject = _RestClient.GetProject(_JiraSyncConfig.JiraProjectKey);
                            }
                            this._HandleNewAquaItem(localElement, fieldConfigsByFieldId, syncItem, jiraTransitionCache, jiraProject, _JiraTypeSync.JiraIssueTypeId.Value.ToString());
                        }
                        else if (syncItem.SyncStatus == JiraSyncItemStatus.Ok || syncItem.SyncStatus == JiraSyncItemStatus.FailedPullObjectLocked)
                        {
                            this._PushAquaItem(localElement, syncItem, jiraTransitionCache);
                        }
                        else
                        {
                            _Log.DebugFormat("Skipping aqua item {0} during push as its sync status is {1}. Corresponding jira issue id={2}", localElementId, syncItem.SyncStatus.ToString(), syncItem.RemoteId);
                        }
                    }
                    catch (Exception e)
                    {
                        _Log.Error("Exception during iteration in Push", e);
                    }
                }

                //Store last local sync date
                using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                {
                    SynchronizationDataManager.UpdateLastLocalSync(_SyncConfig.Id, newLastLocalSyncDate);
                    session.Commit();
                }
            }
        }

        /// <summary>
        /// Pushes local changes made after the last push to the linked Jira issue. The item's
        /// history since PushLocalModifiedDate is cut into checkpoints, each closed by a status
        /// change, so field edits and workflow transitions reach Jira in the order they happened
        /// locally. Description, comments, long text and attachments are compared against the
        /// stored sync data instead of the history. Any failure records FailedPushNoRetry with the
        /// error.
        /// </summary>
        private void _PushAquaItem(aquaBaseObject _baseObject, JiraSyncItem _syncItem, Dictionary<string, JiraTransition> _jiraTransitionCache)
        {
            if (_syncItem.Deleted)
            {
                _Log.DebugFormat("Skipping aqua item {0} during push as the SyncItem is marked as deleted.", _baseObject.FormattedId);
                return;
            }

            // Example: last push at 10:00 and item modified at 10:03 goes on; a modification time
            // at or before 10:00 skips the item.
            if (_baseObject.LastModifiedDateTime > _syncItem.PushLocalModifiedDate)
            {
                _Log.DebugFormat("Going to push changes of aqua item {0} to Jira", _baseObject.FormattedId);

                List<int> existingAquaHostedFileIds = _syncItem.SyncItemData.Attachments.Where(a => a.AquaId != 0).Select(a => a.AquaId).ToList();

                try
                {
                    //Fetch corresponding jira issue
                    JiraIssue jiraIssue = _RestClient.GetJiraIssueSafeForUpdate(_syncItem.RemoteId, _RestFieldQueryString);
                    if (!_ExistsForSyncing(jiraIssue))
                    {
                        _Log.DebugFormat("Jira issue {0} for aqua item {1} was not found, deleted or moved out of sync scope. Marking sync item as deleted", _syncItem.RemoteId, _baseObject.FormattedId);
                        using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                        {
                            _syncItem.Deleted = true;                            
                            this._SaveSyncItem(_syncItem, JiraSyncItemStatus.Ok, JiraSyncItemOperation.Push);
                            session.Commit();
                        }
                        return;
                    }
                    _syncItem.RemoteKey = jiraIssue.key;

                    //Handle field changes
                    IList<HistoryEntry> historyItems = null;
                    using (new ReadOnlySessionScope())
                    {
                        historyItems = HistoryDataManager.GetHistory(_baseObject.Id, _baseObject.ObjectType);
                    }

                    if (historyItems != null)
                    {
                        List<HistoryEntry> sortedHistory = new List<HistoryEntry>(historyItems);
                        // Newest entry first, so the walk can stop at the first entry that is not
                        // newer than the last push.
                        sortedHistory.Sort((a, b) => b.TimeStamp.CompareTo(a.TimeStamp));

                        List<AquaItemCheckPoint> checkpoints = new List<AquaItemCheckPoint>();
                        AquaItemCheckPoint lastCheckPoint = null;
                        Boolean foundDescriptionChange = false;
                        HashSet<int> changedEnclosureIds = new HashSet<int>();
                        HashSet<String> changedCustomTextFields = new HashSet<String>();

                        foreach (HistoryEntry historyEntry in sortedHistory)
                        {
                            // Entries are sorted, so once one lies at or before
                            // PushLocalModifiedDate every remaining one does too.
                            if (_syncItem.PushLocalModifiedDate >= historyEntry.TimeStamp) break;
                            // Entries written by the sync user come from its own pulls and merges;
                            // skipping them keeps pulled values from being pushed back.
                            if (historyEntry.UserId.HasValue && historyEntry.UserId == _LocalUser.Id) continue;
                            // A new checkpoint starts at the newest entry of each stretch between
                            // status changes.
                            if (lastCheckPoint == null)
                            {
                                lastCheckPoint = new AquaItemCheckPoint(historyEntry.TimeStamp);
                            }

                            //On change of status, stop and finalize checkpoint.
                            foreach (HistoryEntryElement historyItem in historyEntry.ChangedElements)
                            {
                                HistoryPropertyChanged propertyChange = historyItem as HistoryPropertyChanged;
                                // A status change closes the current checkpoint, which is kept
                                // only if it has changes, and opens one that carries the target
                                // status. The indexer needs a mapping for the Status property;
                                // without one it throws KeyNotFoundException and the push of this
                                // item fails.
                                if (propertyChange != null && propertyChange.PropertyName == "Status")
                                {
                                    if (lastCheckPoint.HasChanges) checkpoints.Add(lastCheckPoint);
                                    lastCheckPoint = new AquaItemCheckPoint(historyEntry.TimeStamp, _FieldMappingsByAquaProperty["Status"], propertyChange.OriginalValueAfter);
                                    break;
                                }
                            }
                            //Ignore all other changes on status change, and evaluate other changes
                            foreach (HistoryEntryElement historyItem in historyEntry.ChangedElements)
                            {
                                HistoryPropertyChanged propertyChange = historyItem as HistoryPropertyChanged;
                                if (propertyChange != null)
                                {
                                    //Get map to jira
                                    JiraFieldMapping fieldMapping;
                                    // Status is handled above; other properties count only if
                                    // mapped. Long text properties are only noted here and their
                                    // current value is mapped later, while other fields record the
                                    // value the history shows after the change.
                                    if (propertyChange.PropertyName != null && propertyChange.PropertyName != "Status" && _FieldMappingsByAquaProperty.TryGetValue(propertyChange.PropertyName, out fieldMapping))
                                    {
                                        if (_CustomLongTextAquaFieldNames.Contains(propertyChange.PropertyName))
                                        {
                                            changedCustomTextFields.Add(propertyChange.PropertyName);
                                        }
                                        else
                                        {
                                            lastCheckPoint.AddChange(fieldMapping, propertyChange.OriginalValueAfter);
                                        }
                                    }

                                    // Defects hold their descriptive content as enclosures; an RTF
                                    // change whose attribute names an enclosure records that
                                    // enclosure id so the helper knows which enclosures changed.
                                    if (_baseObject.ObjectType == ObjectType.Defect)
                                    {
                                        if( propertyChange.IsRtf != null && ((bool) propertyChange.IsRtf))
                                        {
                                            string type;
                                            int? id;
                                            if (HistoryUtil.IsAttributeNameForEnclosure(propertyChange.AttributeName, out id, out type))
                                            {
                                                if (id != null)
                                                {
                                                    changedEnclosureIds.Add((int) id);
                                                    _Log.DebugFormat("Found enclosure change in history: enclosure(id: {0}, type:{1}) was changed on {2}", id, type, historyEntry.TimeStamp);
                                                }
                                                else
                                                {
                                                    _Log.WarnFormat("Found enclosure change in history: unknown enclosure of type {0} was changed on {1}", type, historyEntry.TimeStamp);
                                                }
                                            }
                                        }
                                    }
                                    else if (propertyChange.IsRtf != null)
                                    {
                                        if(((bool) propertyChange.IsRtf) && String.Equals(propertyChange.PropertyName, "Description"))
                                        {
                                            foundDescriptionChange = true;
                                        }
                                    }
                                }
                            }
                            //End with a checkpoint in the case of a status change
                            if (lastCheckPoint.JiraStatusFieldMapping != null)
                            {
                                checkpoints.Add(lastCheckPoint);
                                lastCheckPoint = null;
                            }
                        }
                        // When the last walked entry was a status change, or no entry was walked,
                        // a fresh checkpoint collects the description, comment and text changes;
                        // it is timed at the oldest checkpoint or at the item's last modification.
                        if (lastCheckPoint == null)
                        {
                            lastCheckPoint = new AquaItemCheckPoint(checkpoints.Count > 0 ? checkpoints.Last().When : _baseObject.LastModifiedDateTime.Value);
                        }

                        //Always check and create new comments
                        List<Tuple<String, CommentLink>> newComments = new List<Tuple<String, CommentLink>>();
                        List<Tuple<String, CommentLink>> updatedComments = new List<Tuple<String, CommentLink>>();
                        List<String> deletedComments = new List<String>();
                        List<ScreenShotAttachmentLink> screenShotAttachmentLinks = new List<ScreenShotAttachmentLink>();
                        // For defects, enclosures are mapped to the Jira description and to
                        // comments in one step; a non-null description means it differs from Jira
                        // and is pushed.
                        if (_baseObject.ObjectType == ObjectType.Defect)
                        {
                            String jiraDescription;
                            this._JiraFieldValueHelper.MapDefectEnclosuresToJiraDescriptionAndComments(_baseObject.Description, jiraIssue.fields, _syncItem.SyncItemData, newComments, 
                                updatedComments, deletedComments, out jiraDescription, _baseObject.ScreenShots, screenShotAttachmentLinks, changedEnclosureIds);
                            if (jiraDescription != null)
                            {
                                lastCheckPoint.Description = jiraDescription;
                                _Log.DebugFormat("aqua description changed. Going to update Jira description");
                            }
                        }
                        else
                        {
                            String mappedDescriptionValue;
                            // The description is pushed only if the mapped text differs from Jira
                            // and the history walk saw an RTF Description change since the last
                            // push.
                            if (this._JiraFieldValueHelper.MapAquaDescription(_baseObject.Description, jiraIssue.fields, _syncItem.SyncItemData, out mappedDescriptionValue, _baseObject.ScreenShots, screenShotAttachmentLinks) && foundDescriptionChange)
                            {
                                lastCheckPoint.Description = mappedDescriptionValue;
                                _Log.DebugFormat("aqua description changed. Going to update Jira description");
                            }
                            using (new ReadOnlySessionScope())
                            {
                                IList<Post> changedPosts = DiscussionDataManager.GetPostsByBaseObjectId(_baseObject.Id, true);
                                if (changedPosts != null && changedPosts.Count > 0)
                                {
                                    this._JiraFieldValueHelper.MapPostsToJiraComments(changedPosts, jiraIssue.fields, _syncItem.SyncItemData, newComments, updatedComments, deletedComments,
                                        screenShotAttachmentLinks);
                                }
                            }
                        }

                        foreach (JiraFieldMapping fieldMapping in _CustomLongTextFieldMappings)
                        {
                            String aquaText = (String)_LocalElementType.GetProperty(fieldMapping.AquaItemFieldProperty).GetValue(_baseObject, null);
                            String mappedText;
                            // A long text field is pushed only if its mapped text differs from
                            // Jira and history shows a change of that property since the last
                            // push; the already mapped text goes into the checkpoint, so
                            // _ProcessCheckpointMapFields sends it as it is.
                            if(this._JiraFieldValueHelper.MapAquaText(aquaText, fieldMapping, jiraIssue.fields, _syncItem.SyncItemData, out mappedText, _baseObject.ScreenShots, screenShotAttachmentLinks)
                                && changedCustomTextFields.Contains(fieldMapping.AquaItemFieldProperty))
                            {
                                lastCheckPoint.AddChange(fieldMapping, mappedText);
                            }
                        }

                        // Being appended at the end, this checkpoint is replayed first.
                        if (lastCheckPoint.HasChanges) checkpoints.Add(lastCheckPoint);

                        //Save new jira date info
                        DateTime jiraLastModified = _JiraFieldValueHelper.GetJiraLastModified(jiraIssue.fields);
                        // Remote time before the checkpoints; _ProcessCheckpoint overwrites it
                        // after each checkpoint it sends.
                        _syncItem.PushRemoteModifiedDate = jiraLastModified;

                        // Checkpoints, attachments and comments all go to Jira inside one write
                        // session that commits the link at the end; a failure in between skips
                        // that commit and leads to FailedPushNoRetry in the catch.
                        using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                        {
                            //Process checkpoints
                            jiraIssue = _ProcessCheckPoints(checkpoints, _baseObject, jiraIssue, _syncItem, screenShotAttachmentLinks, _jiraTransitionCache);

                            //Update attachments
                            this._JiraFieldValueHelper.MapAquaAttachments(jiraIssue.id, _baseObject.AttachedFiles, _baseObject.ScreenShots, screenShotAttachmentLinks, jiraIssue.fields, _syncItem.SyncItemData);
                            
                            //Update comments
                            this._CreateJiraComments(jiraIssue.id, newComments, _syncItem.SyncItemData);
                            this._UpdateJiraComments(jiraIssue.id, updatedComments, _syncItem.SyncItemData);
                            this._DeleteJiraComments(jiraIssue.id, deletedComments);

                            //Remember what we just pushed to jira.
                            _syncItem.PushLocalModifiedDate = (DateTime)_baseObject.LastModifiedDateTime;

                            _SaveSyncItem(_syncItem, JiraSyncItemStatus.Ok, JiraSyncItemOperation.Push);
                            session.Commit();
                        }
                    }
                    _Log.DebugFormat("Finished to push changes of aqua item {0} to Jira issue {1}(id={2})", _baseObject.FormattedId, jiraIssue.key, jiraIssue.id);
                }
                catch (Exception e)
                {
                    String message = String.Format("Exception when pushing changes of aqua item {0} to Jira issue (id={1})", _baseObject.FormattedId, _syncItem.RemoteId);
                    _Log.Error(message, e);
                    using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                    {
                        this._SaveSyncItem(_syncItem, JiraSyncItemStatus.FailedPushNoRetry, JiraSyncItemOperation.Push, message, existingAquaHostedFileIds, e);
                        session.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Replays checkpoints from the last list entry to the first, which is oldest to newest
        /// because _PushAquaItem builds the list newest first. Each step returns the fetched issue
        /// that the next step works on.
        /// </summary>
        internal JiraIssue _ProcessCheckPoints(List<AquaItemCheckPoint> checkPoints, aquaBaseObject _baseObject, JiraIssue _issue, JiraSyncItem _syncItem, List<ScreenShotAttachmentLink> screenShotAttachmentLinks, Dictionary<String, JiraTransition> _jiraTransitionCache)
        {
            for (int i = checkPoints.Count - 1; i >= 0; i--)
            {
                AquaItemCheckPoint checkPoint = checkPoints[i];
                _issue = this._ProcessCheckpoint(checkPoint, _issue, _baseObject, _syncItem, screenShotAttachmentLinks, _jiraTransitionCache);
            }
            return _issue;
        }

        /// <summary>
        /// Sends one checkpoint: plain changes go through an issue update followed by special
        /// fields such as sprint, and a status checkpoint goes through a workflow transition. The
        /// issue is then fetched again so the next checkpoint sees current transitions and
        /// editMeta. The link's push dates move to this checkpoint, so a failure in a later
        /// checkpoint saves the link with the dates of the last finished one.
        /// </summary>
        private JiraIssue _ProcessCheckpoint(AquaItemCheckPoint checkPoint, JiraIssue _issue, aquaBaseObject _baseObject, JiraSyncItem _syncItem, List<ScreenShotAttachmentLink> screenShotAttachmentLinks, Dictionary<String, JiraTransition> _jiraTransitionCache)
        {
            //Get changes mapped to jira
            JiraSyncCheckpointFields checkpointFields = new JiraSyncCheckpointFields();
            _ProcessCheckpointMapFields(checkPoint, _issue, _baseObject, _syncItem, screenShotAttachmentLinks, checkpointFields);
            
            if (checkPoint.JiraStatusFieldMapping == null)
            {
                this._RestClient.UpdateIssue(_issue.id, checkpointFields.Changed);
                this._UpdateJiraSpecialFields(_issue.id, checkpointFields.Special);
            }
            else
            {
                _ProcessCheckpointProgressTransition(checkPoint, _issue, _baseObject, _syncItem, screenShotAttachmentLinks, _jiraTransitionCache, checkpointFields);
            }

            //Refetch jira issue for next iteration
            _issue = this._RestClient.GetJiraIssueSafeForUpdate(_issue.id, _RestFieldQueryString);
            DateTime jiraLastModified = _JiraFieldValueHelper.GetJiraLastModified(_issue.fields);
            _syncItem.RemoteKey = _issue.key;
            _syncItem.PushRemoteModifiedDate = jiraLastModified;
            _syncItem.PushLocalModifiedDate = checkPoint.When;
            _Log.DebugFormat("Pushing changes of aqua item {0} to Jira issue {1}(id={2}): finished check point {3:yyyy-MM-dd HH:mm:ss}", _baseObject.FormattedId, _issue.key, _issue.id, checkPoint.When);
            return _issue;
        }

        /// <summary>
        /// Executes a status checkpoint as a Jira transition. Exactly one transition available from
        /// the current status must lead to the target status: two or more throw
        /// ObjectNotUniqueException and none throws JiraSyncInvalidOperationException. The
        /// transition's own field screen, cached per run, decides which values go with the
        /// transition and which are written first by a plain update; special fields such as sprint
        /// are applied before the transition.
        /// </summary>
        internal void _ProcessCheckpointProgressTransition(AquaItemCheckPoint checkPoint, JiraIssue _issue, aquaBaseObject _baseObject, JiraSyncItem _syncItem, List<ScreenShotAttachmentLink> screenShotAttachmentLinks, Dictionary<String, JiraTransition> _jiraTransitionCache, JiraSyncCheckpointFields _checkpointFields)
        {
            JiraStatus jiraStatusValue = this._JiraFieldValueHelper.MapAquaStatusValueToJira(checkPoint.JiraStatusFieldMapping, _issue.transitions, checkPoint.AquaStatusIdTo);
            // Example: two transitions both lead to status 3; the count is 2 and the push of this
            // item fails with a request to adjust the workflow.
            IEnumerable<JiraTransition> possibleJiraTransitions = _issue.transitions.Where(a => a.to.id == jiraStatusValue.id);
            if (possibleJiraTransitions.Count() > 1)
            {
                throw new ObjectNotUniqueException(String.Format("Cannot push aqua status change to Jira. The Jira workflow allows {0} " +
                    "transitions to the Jira status {1}, please adjust workflow in jira for sync user", possibleJiraTransitions.Count(), jiraStatusValue.id));
            }
            JiraTransition jiraTransition = possibleJiraTransitions.FirstOrDefault();
            if (jiraTransition == null)
            {
                throw new JiraSyncInvalidOperationException(String.Format("Cannot push aqua status change to Jira. The Jira workflow does not allow a transition to the Jira status {0}.",
                    jiraStatusValue.id));
            }

            //Initiate progress transition
            String jiraTransitionId = jiraTransition.id;
            JiraTransition extendedJiraTransition = this._GetJiraTransitionById(_issue.key, jiraTransitionId, _jiraTransitionCache);
            _ProcessRequiredFieldsForTransition(_issue, _baseObject, _syncItem, screenShotAttachmentLinks, _checkpointFields, extendedJiraTransition);

            foreach (String skippedFieldId in _checkpointFields.Skipped)
            {
                if (!_checkpointFields.Changed.ContainsKey(skippedFieldId))
                {
                    _Log.WarnFormat("The Jira field '{0}' was skipped because it is not included in the editMeta but was not mapped based on the transition either", skippedFieldId);
                }
            }

            // Changed values that are not on the transition screen are written by a normal update
            // before the transition and then removed, so the transition request carries only
            // screen fields.
            Dictionary<string, Object> transitionFields = new Dictionary<string, Object>();
            foreach (var fieldIdToJiraValue in _checkpointFields.Changed)
            {
                String jiraFieldId = fieldIdToJiraValue.Key;
                Object jiraFieldValue = fieldIdToJiraValue.Value;
                if (!extendedJiraTransition.Fields.ContainsKey(jiraFieldId))
                {
                    transitionFields.Add(jiraFieldId, jiraFieldValue);
                }
            }
            if (transitionFields.Count > 0)
            {
                //Update these fields in the issue
                foreach (string jiraFieldId in transitionFields.Keys.ToList())
                {
                    _checkpointFields.Changed.Remove(jiraFieldId);
                }
                this._RestClient.UpdateIssue(_issue.id, transitionFields);
            }

            this._UpdateJiraSpecialFields(_issue.id, _checkpointFields.Special);

            this._RestClient.ProgressTransition(_issue.key, jiraTransitionId, _checkpointFields.Changed);
        }

        /// <summary>
        /// Adds values the transition needs: each field on its screen that is required, or that was
        /// skipped earlier because the issue's editMeta lacked it, and that has no value yet.
        /// Mapped fields get the local item's current value. A long text field only produces a
        /// warning, and a required field without a mapping produces a warning while the transition
        /// is still attempted.
        /// </summary>
        internal void _ProcessRequiredFieldsForTransition(JiraIssue _issue, aquaBaseObject _baseObject, JiraSyncItem _syncItem, List<ScreenShotAttachmentLink> screenShotAttachmentLinks, JiraSyncCheckpointFields _checkpointFields, JiraTransition transition)
        {
            foreach (var jiraFieldMetaPair in transition.Fields)
            {
                String jiraFieldId = jiraFieldMetaPair.Key;
                JiraFieldMeta jiraFieldMeta = jiraFieldMetaPair.Value;

                if(!jiraFieldMeta.required && !_checkpointFields.Skipped.Contains(jiraFieldId))
                {
                    continue;
                }
                if (_checkpointFields.Changed.ContainsKey(jiraFieldId))
                {
                    continue; //Some Fields may be required due to workflow validation but are risen again as the workflow condition was changed
                }

                JiraFieldMapping fieldMapping;
                if (_FieldMappingsByJiraFieldId.TryGetValue(jiraFieldId, out fieldMapping))
                {
                    //Map required field
                    if (_CustomLongTextAquaFieldNames.Contains(fieldMapping.AquaItemFieldProperty))
                    {
                        _Log.Warn(fieldMapping.AquaItemFieldProperty + " is a required field for transition, long text fields should not be part of workflows");
                    }
                    else
                    {
                        _checkpointFields.Changed.Add(jiraFieldId, this._JiraFieldValueHelper.MapAquaValueToJira(fieldMapping, jiraFieldMeta, _baseObject));
                    }
                }
                else if (jiraFieldMeta.required)
                {
                    _Log.WarnFormat("Jira field (id={0}) is required for transition {1}(id={2}) but it is not synced. The progress transistion call to Jira will most likely fail.", jiraFieldId, transition.name, transition.id);
                }
            }
        }

        /// <summary>
        /// Sorts the checkpoint's changes into three groups: sprint mappings into Special for a
        /// separate call, fields a transition checkpoint cannot edit into Skipped, and all others
        /// into Changed. Mappings that only flow to the local side are ignored. Long text values
        /// were already converted when the checkpoint was built and are taken as they are; a
        /// description in the checkpoint is added under the Jira field id description.
        /// </summary>
        internal void _ProcessCheckpointMapFields(AquaItemCheckPoint checkPoint, JiraIssue _issue, aquaBaseObject _baseObject, JiraSyncItem _syncItem, List<ScreenShotAttachmentLink> screenShotAttachmentLinks, JiraSyncCheckpointFields _checkpointFields)
        {
            foreach (AquaStringFieldValue aquaStringFieldValue in checkPoint.GetChanges())
            {
                if (aquaStringFieldValue.JiraFieldMapping.ToJiraOrBoth)
                {
                    JiraFieldMeta jiraFieldMeta;
                    // jiraFieldMeta stays null when the field is not in editMeta; for a plain
                    // checkpoint the value is still mapped with that null meta.
                    _issue.editMeta.fields.TryGetValue(aquaStringFieldValue.JiraFieldMapping.JiraItemFieldId, out jiraFieldMeta);
                    if (aquaStringFieldValue.JiraFieldMapping.MapsJiraSprint)
                    {
                        //Sprint does not belong directly to the issue so we have to map this after pushing the issue data itself
                        Object mappedJiraValue = this._JiraFieldValueHelper.MapAquaStringValueToJira(aquaStringFieldValue.JiraFieldMapping, jiraFieldMeta, aquaStringFieldValue.StringValue, _baseObject, _issue, screenShotAttachmentLinks, _syncItem.SyncItemData);
                        _checkpointFields.Special.Add(new Tuple<JiraFieldMapping, object>(aquaStringFieldValue.JiraFieldMapping, mappedJiraValue));
                    }
                    else if (checkPoint.JiraStatusFieldMapping != null && jiraFieldMeta == null)
                    {
                        //this is a progress transaction and field is not in transition fields, hence it is not part of the checkpoint fields
                        _checkpointFields.Skipped.Add(aquaStringFieldValue.JiraFieldMapping.JiraItemFieldId);
                    }
                    else
                    {
                        if (_CustomLongTextAquaFieldNames.Contains(aquaStringFieldValue.JiraFieldMapping.AquaItemFieldProperty))
                        {
                            _checkpointFields.Changed.Add(aquaStringFieldValue.JiraFieldMapping.JiraItemFieldId, aquaStringFieldValue.StringValue);
                        }
                        else
                        {
                            object mappedJiraValue = this._JiraFieldValueHelper.MapAquaStringValueToJira(aquaStringFieldValue.JiraFieldMapping, jiraFieldMeta, aquaStringFieldValue.StringValue, _baseObject, _issue, screenShotAttachmentLinks, _syncItem.SyncItemData);
                            _checkpointFields.Changed.Add(aquaStringFieldValue.JiraFieldMapping.JiraItemFieldId, mappedJiraValue);
                        }
                    }
                }
            }
            if (checkPoint.Description != null)
            {
                _checkpointFields.Changed.Add("description", checkPoint.Description);
            }
        }

        /// <summary>
        /// The cache is keyed by transition id only, filled from the first issue that asks for a
        /// transition, and shared by all items of one Push, AutoMerge or ForcedMerge run.
        /// </summary>
        private JiraTransition _GetJiraTransitionById(String _issueKey, String _transitionId, Dictionary<String, JiraTransition> _jiraTransitionCache)
        {
            if (_jiraTransitionCache.ContainsKey(_transitionId))
            {
                return _jiraTransitionCache[_transitionId];
            }
            else
            {
                var transition = _RestClient.GetTransition(_issueKey, _transitionId);
                _jiraTransitionCache.Add(_transitionId, transition);
                return transition;
            }
        }

        /// <summary>
        /// Creates a Jira issue for a local item without a link, unless the sync type is
        /// OnlyCreatedInJira. Fields on the create screen are sent with the create call, and the
        /// link is saved right after. Then sprint, attachments and comments follow, fields missing
        /// from the create screen are set afterwards, possibly through a status transition, and the
        /// link gets its final dates. Failures record FailedPushNoRetry.
        /// </summary>
        private void _HandleNewAquaItem(aquaBaseObject _baseObject, Dictionary<String, JiraFieldMeta> _fieldConfigsByFieldId, JiraSyncItem _syncItem, Dictionary<String, JiraTransition> _jiraTransitionCache, 
            JiraProject _jiraProject, String _issueTypeId)
        {
            if (_JiraSyncConfig.JiraSyncType != JiraSyncType.OnlyCreatedInJira)
            {
                try
                {
                    _Log.DebugFormat("New aqua item {0} found. Going to create corresponding Jira issue", _baseObject.FormattedId);

                    //Post create meta data fields
                    //This should work for all Jira versions, but on jira 7.3, create_meta does not validate fields
                    //against create screen. As ou as create_meta does not filter for editable fields, we have to add this hack. Hopefully we can resolve this in later releases.
                    //For now, add this hack to filter create fields

                    JiraIssue jiraIssue = new JiraIssue();
                    jiraIssue.fields = new Dictionary<String, Object>();

                    if (_syncItem == null)
                    {
                        _syncItem = new JiraSyncItem();
                    }

                    _syncItem.SyncModuleConfigurationId = _SyncConfig.Id;
                    _syncItem.LocalId = _baseObject.Id;
                    // Set before the create call so the link keeps the local state that the new
                    // issue reflects.
                    _syncItem.PushLocalModifiedDate = (DateTime) _baseObject.LastModifiedDateTime;

                    jiraIssue.fields.Add("project", new JiraItemId(_jiraProject.id));
                    jiraIssue.fields.Add("issuetype", new JiraItemId(_issueTypeId));

                    // Sub-task issues need their parent, read as a key from the configured parent
                    // field of the local item.
                    if (_JiraTypeSync.JiraIssueTypeIsSubTask)
                    {
                        String parentKey = (String) _LocalElementType.GetProperty(_JiraTypeSync.ParentIssueFieldInAqua).GetValue(_baseObject, null);
                        jiraIssue.fields.Add("parent", new JiraItemKey(parentKey));
                    }

                    List<Tuple<JiraFieldMapping, Object>> specialFields = new List<Tuple<JiraFieldMapping, Object>>();
                    List<JiraFieldMapping> missedFields = new List<JiraFieldMapping>();

                    // Fields absent from the create metadata are collected in missedFields and
                    // written after creation, when the new issue's editMeta may allow them.
                    foreach (JiraFieldMapping fieldMapping in _FieldMappingsNoCustomLongText.Where(a => a.ToJiraOrBoth))
                    {
                        if (fieldMapping.MapsJiraSprint)
                        {
                            //Sprint does not belong directly to the issue so we have to map this after pushing the issue data itself
                            Object mappedJiraValue = this._JiraFieldValueHelper.MapAquaValueToJira(fieldMapping, null, _baseObject);
                            specialFields.Add(new Tuple<JiraFieldMapping, Object>(fieldMapping, mappedJiraValue));
                        }
                        else
                        {
                            JiraFieldMeta jiraFieldMeta;
                            if (_fieldConfigsByFieldId.TryGetValue(fieldMapping.JiraItemFieldId, out jiraFieldMeta))
                            {
                                Object mappedJiraValue = this._JiraFieldValueHelper.MapAquaValueToJira(fieldMapping, jiraFieldMeta, _baseObject);
                                jiraIssue.fields.Add(fieldMapping.JiraItemFieldId, mappedJiraValue);
                            }
                            else
                            {
                                _Log.InfoFormat("Skipping aqua field {0} during push of new aqua item. Not allowed to set the corresponding Jira field {1} in a new issue.", fieldMapping.AquaItemFieldProperty, fieldMapping.JiraItemFieldId);
                                missedFields.Add(fieldMapping);
                            }
                        }
                    }

                    List<Tuple<String, CommentLink>> newComments = new List<Tuple<String, CommentLink>>();
                    List<Tuple<String, CommentLink>> ignoredChangedComments = new List<Tuple<String, CommentLink>>();
                    List<String> ignoredDeletedComments = new List<String>();
                    List<ScreenShotAttachmentLink> screenShotAttachmentLinks = new List<ScreenShotAttachmentLink>();

                    if (_baseObject.ObjectType == ObjectType.Defect)
                    {
                        // Enclosure change ids do not matter for a new issue, so an empty set is
                        // passed.
                        HashSet<int> unused = new HashSet<int>();
                        String description;
                        this._JiraFieldValueHelper.MapDefectEnclosuresToJiraDescriptionAndComments(_baseObject.Description, jiraIssue.fields, _syncItem.SyncItemData, newComments, ignoredChangedComments,
                            ignoredDeletedComments, out description, _baseObject.ScreenShots, screenShotAttachmentLinks, unused);
                        if (description != null)
                        {
                            jiraIssue.fields.Add("description", description);
                        }
                    }
                    else
                    {
                        String mappedDescriptionValue;
                        if (this._JiraFieldValueHelper.MapAquaDescription(_baseObject.Description, jiraIssue.fields, _syncItem.SyncItemData, out mappedDescriptionValue, _baseObject.ScreenShots, screenShotAttachmentLinks))
                        {
                            jiraIssue.fields.Add("description", mappedDescriptionValue);
                        }
                        IList<Post> postsForBaseObjectId = null;
                        using (new ReadOnlySessionScope())
                        {
                            postsForBaseObjectId = DiscussionDataManager.GetPostsByBaseObjectId(_baseObject.Id, true);
                        }
                        if (postsForBaseObjectId != null && postsForBaseObjectId.Count > 0)
                        {
                            // Null issue fields are passed since the issue has no Jira comments
                            // yet.
                            this._JiraFieldValueHelper.MapPostsToJiraComments(postsForBaseObjectId, null, _syncItem.SyncItemData, newComments, ignoredChangedComments, ignoredDeletedComments,
                                screenShotAttachmentLinks);
                        }
                    }

                    foreach (JiraFieldMapping fieldMapping in _CustomLongTextFieldMappings.Where(a => a.ToJiraOrBoth))
                    {
                        if (_fieldConfigsByFieldId.ContainsKey(fieldMapping.JiraItemFieldId))
                        {
                            String aquaText = (String)_LocalElementType.GetProperty(fieldMapping.AquaItemFieldProperty).GetValue(_baseObject, null);
                            String mappedJiraText = this._JiraFieldValueHelper.MapAquaText(aquaText, jiraIssue.fields, _syncItem.SyncItemData, _baseObject.ScreenShots, screenShotAttachmentLinks);
                            jiraIssue.fields.Add(fieldMapping.JiraItemFieldId, mappedJiraText);
                        }
                        else
                        {
                            _Log.InfoFormat("Skipping aqua field {0} during push of new aqua item. Not allowed to set the corresponding Jira field {1} in a new issue.", fieldMapping.AquaItemFieldProperty, fieldMapping.JiraItemFieldId);
                            missedFields.Add(fieldMapping);
                        }
                    }

                    JiraIssue createdJiraIssue = this._RestClient.CreateIssue(jiraIssue);
                    _syncItem.RemoteId = createdJiraIssue.id;
                    _syncItem.RemoteKey = createdJiraIssue.key;

                    using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                    {
                        // Saved in its own committed session right after creation: from here on
                        // the link carries the RemoteId, so a later failure is recorded on a
                        // linked item, and the next Push skips that failed link instead of
                        // creating a second issue.
                        this._SaveSyncItem(_syncItem, JiraSyncItemStatus.Ok, JiraSyncItemOperation.Push);
                        session.Commit();
                    }

                    this._UpdateJiraSpecialFields(_syncItem.RemoteId, specialFields);

                    using (new ReadOnlySessionScope())
                    {
                        this._JiraFieldValueHelper.MapAquaAttachments(createdJiraIssue.id, _baseObject.AttachedFiles, _baseObject.ScreenShots, screenShotAttachmentLinks, jiraIssue.fields, _syncItem.SyncItemData);
                    }

                    this._CreateJiraComments(createdJiraIssue.id, newComments, _syncItem.SyncItemData);

                    //Update missed fields refetch issue first to get edit meta
                    if (missedFields.Count > 0)
                    {
                        JiraIssue jiraIssueLastModified = this._RestClient.GetJiraIssueLastModifiedById(createdJiraIssue.id, true);
                        _ProcessMissedFieldsOnCreate(missedFields, _baseObject, jiraIssueLastModified, _syncItem, _jiraTransitionCache);
                    }

                    //Fetch last modified date
                    JiraIssue issueLastModified = this._RestClient.GetJiraIssueLastModifiedById(createdJiraIssue.id, false);
                    DateTime jiraLastModified = _JiraFieldValueHelper.GetJiraLastModified(issueLastModified.fields);
                    // Push dates are taken after every update above, so the next push compares
                    // against the issue as this method left it.
                    _syncItem.PushRemoteModifiedDate = jiraLastModified;
                    _syncItem.PushLocalModifiedDate = (DateTime) _baseObject.LastModifiedDateTime;
                    
                    using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                    {
                        this._SaveSyncItem(_syncItem, JiraSyncItemStatus.Ok, JiraSyncItemOperation.Push);
                        session.Commit();
                    }
                    _Log.DebugFormat("Created new Jira issue {0}(id={1}) for new aqua item {2}", issueLastModified.key, issueLastModified.id, _baseObject.FormattedId);
                }
                catch (Exception e)
                {
                    String message = String.Format("Exception when pushing new aqua item {0} to Jira", _baseObject.FormattedId);
                    _Log.Error(message, e);
                    using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                    {
                        // The link is null only when the failure came before it was created; the
                        // new one then carries the local id.
                        if (_syncItem == null)
                        {
                            _syncItem = new JiraSyncItem();
                            _syncItem.LocalId = _baseObject.Id;
                        }

                        _syncItem.SyncModuleConfigurationId = _SyncConfig.Id;
                        this._SaveSyncItem(_syncItem, JiraSyncItemStatus.FailedPushNoRetry, JiraSyncItemOperation.Push, message, null, e);
                        session.Commit();
                    }
                }
            }
            else
            {
                _Log.Debug("Found unsynced item " + _baseObject.FullName + " - sync type prohibits creation in jira.");
            }
        }

        /// <summary>
        /// Posts each new comment whose link is a post link or an enclosure link, stores the Jira
        /// id and creation time returned by Jira on the link and adds the link to the sync data;
        /// other link types are skipped.
        /// </summary>
        private void _CreateJiraComments(String _issueId, List<Tuple<String, CommentLink>> _newComments, SyncItemData _syncData)
        {
            foreach (var newComment in _newComments)
            {
                PostLink postLink = newComment.Item2 as PostLink;
                EnclosureLink enclosureLink = newComment.Item2 as EnclosureLink;
                if (postLink != null || enclosureLink != null)
                {
                    JiraComment jiraComment = new JiraComment();
                    jiraComment.body = newComment.Item1;

                    if (String.IsNullOrWhiteSpace(jiraComment.body))
                    {
                        jiraComment.body = "·/·"; //Edge case when pushing, jira does not except empty comments (NullPointerException)
                    }

                    jiraComment = this._RestClient.AddCommentToIssue(_issueId, jiraComment);
                    newComment.Item2.JiraId = jiraComment.id;
                    newComment.Item2.JiraDate = jiraComment.created;
                    if (postLink != null)
                    {
                        _syncData.PostLinks.Add(postLink);
                    }
                    if (enclosureLink != null)
                    {
                        _syncData.EnclosureLinks.Add(enclosureLink);
                    }
                }
            }
        }

        /// <summary>
        /// Rewrites each changed comment by its stored Jira id and records Jira's updated time on
        /// the link; blank text gets the same placeholder that new comments get.
        /// </summary>
        private void _UpdateJiraComments(String _issueId, List<Tuple<String, CommentLink>> _updatedComments, SyncItemData _syncItemData)
        {
            foreach (var updatedComment in _updatedComments)
            {
                String updatedCommentText = updatedComment.Item1;
                if (String.IsNullOrWhiteSpace(updatedCommentText))
                {
                    updatedCommentText = "·/·";
                }
                JiraComment returnedJiraComment = this._RestClient.UpdateCommentInIssue(_issueId, updatedComment.Item2.JiraId, updatedCommentText);
                updatedComment.Item2.JiraDate = returnedJiraComment.updated;
            }
        }

        /// <summary>
        /// Deletes by Jira comment id only; the sync data is not touched here.
        /// </summary>
        private void _DeleteJiraComments(String _issueId, List<String> _deletedComments)
        {
            foreach (var deletedComment in _deletedComments)
            {
                this._RestClient.DeleteCommentInIssue(_issueId, deletedComment);
            }
        }

        /// <summary>
        /// Only sprint mappings are acted on; other entries are ignored. A sprint value must be a
        /// JiraGenericDictionaryEntry, or the cast throws InvalidCastException.
        /// </summary>
        private void _UpdateJiraSpecialFields(String _issueId, List<Tuple<JiraFieldMapping, Object>> _specialFields)
        {
            foreach (var jiraFieldMappingToMappedAquaValue in _specialFields)
            {
                JiraFieldMapping fieldMapping = jiraFieldMappingToMappedAquaValue.Item1;
                Object mappedJiraValue = jiraFieldMappingToMappedAquaValue.Item2;

                if (fieldMapping.MapsJiraSprint)
                {
                    JiraGenericDictionaryEntry sprint = (JiraGenericDictionaryEntry)mappedJiraValue;
                    _JiraFieldValueHelper.UpdateSprintInJira(_issueId, sprint);
                }
            }
        }

        /// <summary>
        /// Sets fields that could not be sent with the create call, using the editMeta of the newly
        /// created issue. A Status mapping among them becomes a transition when the mapped Jira
        /// status differs from the issue's current one. Fields the transition screen requires, or
        /// that editMeta did not allow, are then sent with the transition. Without a transition,
        /// editable values go through a plain update and the rest are only logged.
        /// </summary>
        private void _ProcessMissedFieldsOnCreate(List<JiraFieldMapping> _mappings, aquaBaseObject _baseObject, JiraIssue _issue, JiraSyncItem _syncItem, Dictionary<String, JiraTransition> _jiraTransitionCache)
        {
            //Deprecated mappings with no status
            JiraFieldMapping statusMapping = null;

            List<ScreenShotAttachmentLink> screenShotAttachmentLinks = new List<ScreenShotAttachmentLink>();

            Dictionary<String, Object> fieldValues = new Dictionary<string, object>();
            HashSet<String> unmappedFields = new HashSet<string>();

            //Map values and handle remaining special fields
            foreach (var mapping in _mappings)
            {
                if (mapping.AquaItemFieldProperty == "Status")
                {
                    statusMapping = mapping;
                    continue;
                }
                JiraFieldMeta jiraFieldMeta;

                if (!_issue.editMeta.fields.TryGetValue(mapping.JiraItemFieldId, out jiraFieldMeta))
                {
                    unmappedFields.Add(mapping.JiraItemFieldId);
                    continue;
                }
                if (_CustomLongTextAquaFieldNames.Contains(mapping.AquaItemFieldProperty))
                {
                    String aquaText = (String)_LocalElementType.GetProperty(mapping.AquaItemFieldProperty).GetValue(_baseObject, null);
                    String mappedJiraText = this._JiraFieldValueHelper.MapAquaText(aquaText, _issue.fields, _syncItem.SyncItemData, _baseObject.ScreenShots, screenShotAttachmentLinks);
                    fieldValues.Add(mapping.JiraItemFieldId, mappedJiraText);
                }
                else
                {
                    Object mappedJiraValue = this._JiraFieldValueHelper.MapAquaValueToJira(mapping, jiraFieldMeta, _baseObject);
                    fieldValues.Add(mapping.JiraItemFieldId, mappedJiraValue);
                }
            }

            //Only apply status changes if status is still the same or if there is an explicit workflow for the status
            JiraStatus newJiraStatusValue = null;
            if (statusMapping != null)
            {
                // A status of 0 gets no transition, so the issue keeps the status Jira gave it on
                // creation.
                if (_baseObject.Status != 0)
                {
                    newJiraStatusValue = this._JiraFieldValueHelper.MapAquaStatusValueToJira(statusMapping, _issue.transitions, _baseObject.Status.ToString());
                    String currentIssueStatusId = this._JiraFieldValueHelper.GetJiraStatusId(_issue.fields);
                    // The issue already has the mapped status, so no transition is needed.
                    if (newJiraStatusValue.id == currentIssueStatusId)
                    {
                        newJiraStatusValue = null;
                    }
                }
                else
                {
                    _Log.Warn("aqua Item (Id:" + _baseObject.FormattedId + "), has status NULL, this should not happen, on pull item will receive jira's item status.");
                }
            }

            //No progress transitions needed
            if (newJiraStatusValue == null)
            {
                if (unmappedFields.Count > 0)
                {
                    _Log.Warn("Could not sync all fields post creation of Issue " + _issue.id + ", unsynced fields:" + String.Join(",",unmappedFields));
                }
                if (fieldValues.Count > 0)
                {
                    //Only update if fields have changed.
                    this._RestClient.UpdateIssue(_issue.id, fieldValues);
                }
            }
            else
            {
                // SingleOrDefault throws InvalidOperationException when two transitions lead to
                // the target status and returns null for none, which the check below turns into an
                // exception.
                JiraTransition transition = _issue.transitions.SingleOrDefault(a => a.to.id == newJiraStatusValue.id);

                if (transition == null)
                {
                    throw new JiraSyncInvalidOperationException(String.Format("Cannot push aqua status change to Jira. The Jira workflow does not allow a transition to the Jira status {0}.",
                        newJiraStatusValue.id));
                }

                //Update required fields for the transition
                //The mapped value does not have to be in the new status' workflow and can therefore be unsupported

                transition = this._GetJiraTransitionById(_issue.key, transition.id, _jiraTransitionCache);

                foreach (var jiraFieldMetaPair in transition.Fields)
                {
                    String fieldId = jiraFieldMetaPair.Key;
                    JiraFieldMeta fieldMeta = jiraFieldMetaPair.Value;

                    // Example: a field that editMeta lacked is in unmappedFields; if the
                    // transition screen lists it and a missed mapping exists for it, its value
                    // joins the transition request and it leaves unmappedFields.
                    if ((fieldMeta.required || unmappedFields.Contains(fieldId)) && !fieldValues.ContainsKey(fieldId))
                    {
                        JiraFieldMapping mapping;
                        // Only the missed mappings are searched, not every mapping of the module.
                        mapping = _mappings.FirstOrDefault(a => a.JiraItemFieldId == fieldId);

                        if (mapping != null)
                        {
                            if (_CustomLongTextAquaFieldNames.Contains(mapping.AquaItemFieldProperty))
                            {
                                String aquaText = (String)_LocalElementType.GetProperty(mapping.AquaItemFieldProperty).GetValue(_baseObject, null);
                                String mappedJiraText = this._JiraFieldValueHelper.MapAquaText(aquaText, _issue.fields, _syncItem.SyncItemData, _baseObject.ScreenShots, screenShotAttachmentLinks);
                                fieldValues.Add(mapping.JiraItemFieldId, mappedJiraText);
                            }
                            else
                            {
                                Object mappedJiraValue = this._JiraFieldValueHelper.MapAquaValueToJira(mapping, fieldMeta, _baseObject);
                                fieldValues.Add(mapping.JiraItemFieldId, mappedJiraValue);
                            }
                            unmappedFields.Remove(fieldId);
                            continue;
                        }
                        if (fieldMeta.required)
                        {
                            _Log.WarnFormat("Jira field (id={0}) is required for transition {1}(id={2}) but it is not synced. The progress transistion call to Jira will most likely fail.",
                                    fieldId, transition.name, transition.id);
                        }
                    }
                }

                if (unmappedFields.Count > 0)
                {
                    _Log.Warn("Could not sync all fields post creation of Issue " + _issue.id + ", unsynced fields:" + String.Join(",", unmappedFields));
                }
                this._RestClient.ProgressTransition(_issue.key, transition.id, fieldValues);


                using(new ReadOnlySessionScope())
                {
                    //Order Matters, problems with comments markup included in placeholder
                    this._JiraFieldValueHelper.MapAquaAttachments(_issue.id, _baseObject.AttachedFiles, _baseObject.ScreenShots, screenShotAttachmentLinks, _issue.fields, _syncItem.SyncItemData);
                }

            }

        }

        /// <summary>
        /// Second chance for links whose last pull or automatic merge failed because the local item
        /// was edit-locked. Links in FailedPullObjectLocked are pulled again from a freshly read
        /// issue, links in FailedAutoMergeObjectLocked are merged again without force, and links
        /// without a remote id are left out. A retry that meets a lock again puts the link back
        /// into the same status for the next run.
        /// </summary>
        public void RetryLockedItems()
        {
            IList<JiraSyncItem> lockedItems;
            using (new ReadOnlySessionScope())
            {
                IList<JiraSyncItem> jiraSyncItems = JiraSyncDataManager.GetSyncItemsByStatus(_SyncConfig.Id, new List<JiraSyncItemStatus>() {JiraSyncItemStatus.FailedPullObjectLocked});
                lockedItems = jiraSyncItems.Where(jsi => !String.IsNullOrEmpty(jsi.RemoteId)).ToList();
            }
            foreach (JiraSyncItem jiraSyncItem in lockedItems)
            {
                _Log.DebugFormat("Retrying to pull changes from Jira issue {0} to aqua item {1}", jiraSyncItem.RemoteId, jiraSyncItem.LocalId);
                try
                {
                    // The schema of this single issue is passed to _PullIssue, where Pull passes
                    // the schema of the result page.
                    JiraIssue jiraIssue = _RestClient.GetJiraIssueSafeForReading(jiraSyncItem.RemoteId, _RestFieldQueryString);
                    if (_ExistsForSyncing(jiraIssue))
                    {
                        jiraSyncItem.RemoteKey = jiraIssue.key;
                        this._PullIssue(jiraIssue, jiraSyncItem, jiraIssue.schema);
                    }
                    else
                    {
                        using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                        {
                            _Log.DebugFormat("Jira issue {0} was deleted or moved out of sync scope. Marking sync item as deleted", jiraSyncItem.RemoteId);
                            jiraSyncItem.Deleted = true;
                            _SaveSyncItem(jiraSyncItem, JiraSyncItemStatus.Ok, JiraSyncItemOperation.Pull);
                            session.Commit();
                        }
                    }
                }
                catch (Exception e)
                {
                    _Log.Error("Exception during iteration in retry pull", e);
                }
                
            }
            using (new ReadOnlySessionScope())
            {
                IList<JiraSyncItem> jiraSyncItems = JiraSyncDataManager.GetSyncItemsByStatus(_SyncConfig.Id, new List<JiraSyncItemStatus>() { JiraSyncItemStatus.FailedAutoMergeObjectLocked });
                lockedItems = jiraSyncItems.Where(jsi => !String.IsNullOrEmpty(jsi.RemoteId)).ToList();
            }
            foreach (JiraSyncItem jiraSyncItem in lockedItems)
            {
                _Log.DebugFormat("Retrying to auto merge Jira issue {0} with aqua item {1}", jiraSyncItem.RemoteId, jiraSyncItem.LocalId);
                try
                {
                    MergeSyncItem(jiraSyncItem, false);
                }
                catch (Exception e)
                {
                    _Log.Error("Exception during iteration in retry auto merge", e);
                }
            }
        }

        /// <summary>
        /// Runs once per instance before the first push and reconciles local items changed since
        /// LastLocalSync minus two minutes. An unlinked item that has a link of another module is
        /// tied to that Jira issue by cloning the link, and one with no link anywhere gets a new
        /// Jira issue. A linked item in status Ok or FailedPullObjectLocked is merged without
        /// force. LastLocalSync advances only when items were found.
        /// </summary>
        private void AutoMerge()
        {
            Dictionary<String, JiraTransition> jiraTransitionCache = new Dictionary<String, JiraTransition>();

            Dictionary<String, JiraFieldMeta> fieldConfigsByFieldId = null;
            JiraProject jiraProject = null;

            IList<int> changedElements;
            DateTime newLastLocalSyncDate = _SyncConfig.LastLocalSync.HasValue ? _SyncConfig.LastLocalSync.Value : SyncItem.JAN1ST1970;
            DateTime changedBaseObjectIdCutOffDate = _DateTimeSaveSubstraction(newLastLocalSyncDate, 2);
            using (new ReadOnlySessionScope())
            {
                changedElements = BaseObjectDataManager.GetChangedBaseObjectIds(changedBaseObjectIdCutOffDate, _SyncConfig.ProjectId.Value, _SyncConfig.FolderId, this._JiraTypeSync.aquaObjectType);
            }
            newLastLocalSyncDate = DateTime.Now;

            if (changedElements.Count > 0)
            {
                //Push changes to existing items
                foreach (int localElementId in changedElements)
                {
                    try
                    {
                        //Check for existing sync item
                        JiraSyncItem syncItem;
                        using (new ReadOnlySessionScope())
                        {
                            // SingleOrDefault throws when this module has two links for the same
                            // local id; the per-item catch below logs it.
                            syncItem = JiraSyncDataManager.GetSyncItemsByLocalIds(_SyncConfig.Id, new List<int>{localElementId}).SingleOrDefault();
                        }

                        //If no sync item exists, create and post new jira issue
                        if (syncItem == null)
                        {
                            aquaBaseObject localElement = _LoadBaseObjectOutsideSession(localElementId);
                            if (_ExistsForSyncing(localElement))
                            {
                                JiraSyncItem lastUpToDateSyncItem;
                                using (new ReadOnlySessionScope())
                                {
                                    // Links are ranked by the later of their push and pull local
                                    // times: links with 09:00 and 09:30 against 10:00 and 08:00
                                    // compare 09:30 with 10:00, so the second one is cloned.
                                    lastUpToDateSyncItem = JiraSyncDataManager.GetSyncItemsByLocalId(localElement.Id).OrderByDescending(
                                        si => Math.Max(si.PushLocalModifiedDate.Ticks, si.PullLocalModifiedDate.Ticks)).FirstOrDefault();
                                }

                                if (lastUpToDateSyncItem != null)
                                {
                                    // The clone carries this module's id, and the merge saves it
                                    // as this module's link.
                                    var clonedSyncItem = new JiraSyncItem(new SyncItem(lastUpToDateSyncItem.SyncItem, _SyncConfig.Id));
                                    MergeSyncItem(clonedSyncItem, false);
                                    continue;
                                }
                                else
                                {
                                    //Load project meta only when required in _HandleNewAquaItem
                                    if (fieldConfigsByFieldId == null || jiraProject == null)
                                    {
                                        fieldConfigsByFieldId = _RestClient.GetCreateMeta(_JiraSyncConfig.JiraProjectKey, (int) this._JiraTypeSync.JiraIssueTypeId).ToDictionary(
                                            f => f.fieldId, f => f);
                                        jiraProject = _RestClient.GetProject(_JiraSyncConfig.JiraProjectKey);
                                    }
                                    this._HandleNewAquaItem(localElement, fieldConfigsByFieldId, syncItem, jiraTransitionCache, jiraProject, _JiraTypeSync.JiraIssueTypeId.Value.ToString());
                                }
                            }
                        }
                        else if (syncItem.SyncStatus == JiraSyncItemStatus.Ok || syncItem.SyncStatus == JiraSyncItemStatus.FailedPullObjectLocked)
                        {
                            this.MergeSyncItem(syncItem, false);
                        }
                        else
                        {
                            _Log.DebugFormat("Skipping aqua item {0} during automerge as its sync status is {1}. Corresponding jira issue id={2}", localElementId, syncItem.SyncStatus.ToString(), syncItem.RemoteId);
                        }
                    }
                    catch (Exception e)
                    {
                        _Log.Error("Exception during iteration in automerge", e);
                    }
                }
                
                //Store last local sync date
                using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                {
                    SynchronizationDataManager.UpdateLastLocalSync(_SyncConfig.Id, newLastLocalSyncDate);
                    session.Commit();
                }
            }
        }

        /// <summary>
        /// Handles links set to ForceMerge. LocalId 0 means only the Jira issue exists, so a local
        /// item is created from it. An empty RemoteId means only the local item exists, so a Jira
        /// issue is created. With both ids the pair is merged, and Jira values win for fields
        /// mapped toward the local side. A side that left the scope marks the link deleted.
        /// </summary>
        private void ForcedMerge()
        {
            Dictionary<String, JiraFieldMeta> fieldConfigsByFieldId = null;
            JiraProject jiraProject = null;

            Dictionary<String, JiraTransition> jiraTransitionCache = new Dictionary<String, JiraTransition>();

            IList<JiraSyncItem> forcedSyncItems = null;
            using (new ReadOnlySessionScope())
            {
                forcedSyncItems = JiraSyncDataManager.GetSyncItemsByStatus(_SyncConfig.Id, new List<JiraSyncItemStatus>() {JiraSyncItemStatus.ForceMerge}).ToList();
            }

            foreach (JiraSyncItem syncItem in forcedSyncItems)
            {
                _Log.DebugFormat("Forcing merge of aqua item {0} and Jira issue {1}", syncItem.LocalId, syncItem.RemoteId);
                try
                {
                    // LocalId 0 is what _HandleNewIssue stores after a failed creation, so forcing
                    // such a link retries the creation with the same link object.
                    if (syncItem.LocalId == 0)
                    {
                        JiraIssue jiraIssue = _RestClient.GetJiraIssueSafeForReading(syncItem.RemoteId, _RestFieldQueryString);
                        if (_ExistsForSyncing(jiraIssue))
                        {
                            syncItem.RemoteKey = jiraIssue.key;
                            this._HandleNewIssue(jiraIssue, syncItem, jiraIssue.schema);
                        }
                        else
                        {
                            using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                            {
                                _Log.DebugFormat("Jira issue {0} was deleted or moved out of sync scope. Marking sync item as deleted", syncItem.RemoteId);
                                syncItem.Deleted = true;
                                _SaveSyncItem(syncItem, JiraSyncItemStatus.Ok, JiraSyncItemOperation.ForcedMerge);
                                session.Commit();
                            }
                        }
                    }
                    else if (String.IsNullOrEmpty(syncItem.RemoteId))
                    {
                        aquaBaseObject localElement = _LoadBaseObjectOutsideSession(syncItem.LocalId);
                        if (_ExistsForSyncing(localElement))
                        {
                            if (fieldConfigsByFieldId == null || jiraProject == null)
                            {
                                fieldConfigsByFieldId = _RestClient.GetCreateMeta(_JiraSyncConfig.JiraProjectKey, (int) this._JiraTypeSync.JiraIssueTypeId).ToDictionary(
                                    f => f.fieldId, f => f);
                                jiraProject = _RestClient.GetProject(_JiraSyncConfig.JiraProjectKey);
                            }
                            this._HandleNewAquaItem(localElement, fieldConfigsByFieldId, syncItem, jiraTransitionCache, jiraProject, _JiraTypeSync.JiraIssueTypeId.Value.ToString());
                        }
                        else
                        {
                            using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                            {
                                _Log.DebugFormat("aqua item {0} was deleted or moved out of sync scope. Marking sync item as deleted", syncItem.LocalId);
                                syncItem.Deleted = true;
                                _SaveSyncItem(syncItem, JiraSyncItemStatus.Ok, JiraSyncItemOperation.ForcedMerge);
                                session.Commit();
                            }
                        }
                    }
                    else
                    {
                        this.MergeSyncItem(syncItem, true);
                    }
                }
                catch (Exception e)
                {
                    _Log.Error("Exception during iteration in ForceMerge", e);
                }
            }            
        }

        /// <summary>
        /// Compares or reconciles a linked pair under an edit lock on the local item. Without
        /// force, any field difference throws JiraSyncMergeException before description, comments
        /// or attachments are touched, and the link becomes FailedAutoMergeNoRetry; a lock conflict
        /// becomes FailedAutoMergeObjectLocked for RetryLockedItems. With force, Jira values are
        /// written locally, description, comments and attachments are merged, and a history entry
        /// marks the forced merge.
        /// </summary>
        private void MergeSyncItem(JiraSyncItem _syncItem, Boolean _forceMerge)
        {
            JiraSyncItemOperation operation = _forceMerge ? JiraSyncItemOperation.ForcedMerge : JiraSyncItemOperation.AutoMerge;
            String merge = _forceMerge ? "force" : "auto";
            String defaultMessage = String.Format("{0} merge of Jira issue (id={1}) with aqua item {2} failed", _forceMerge ? "Forced" : "Automatic", _syncItem.RemoteId, _syncItem.LocalId);

            aquaBaseObject localElement = null;
            List<int> existingAquaHostedFileIds = _syncItem.SyncItemData.Attachments.Where(a => a.AquaId != 0).Select(a => a.AquaId).ToList();

            try
            {
                //Store custom mappings for later merge
                Dictionary<String, Object> uniDirectionalFieldValues = new Dictionary<String, Object>();

                //Fetch corresponding jira issue
                JiraIssue jiraIssue = null;
                // Without a remote id the issue stays null and the link is treated as deleted
                // below.
                if (!String.IsNullOrWhiteSpace(_syncItem.RemoteId))
                {
                    jiraIssue = _JiraTypeSync.ExistsUnidirectionalFieldMappingToJira ? _RestClient.GetJiraIssueSafeForMerge(_syncItem.RemoteId, _RestFieldQueryString) : 
                        _RestClient.GetJiraIssueSafeForReading(_syncItem.RemoteId, _RestFieldQueryString);
                }
                if (!_ExistsForSyncing(jiraIssue))
                {
                    _Log.DebugFormat("Jira issue {0} was deleted or moved out of sync scope. Marking sync item as deleted", _syncItem.RemoteId);
                    _syncItem.Deleted = true;
                    using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                    {
                        this._SaveSyncItem(_syncItem, JiraSyncItemStatus.Ok, operation);
                        session.Commit();
                    }
                    return;
                }
                _syncItem.RemoteKey = jiraIssue.key;

                localElement = _LoadBaseObjectOutsideSession(_syncItem.LocalId);
                if (!_ExistsForSyncing(localElement))
                {
                    _Log.DebugFormat("aqua item {0} was deleted or moved out of sync scope. Marking sync item as deleted", _syncItem.LocalId);
                    _syncItem.Deleted = true;
                    using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                    {
                        this._SaveSyncItem(_syncItem, JiraSyncItemStatus.Ok, operation);
                        session.Commit();
                    }
                    return;
                }

                _Log.DebugFormat("Going to {0} merge Jira issue {1}(id={2}) with aqua item {3}", merge, jiraIssue.key, jiraIssue.id, localElement.FormattedId);
                // The message is rebuilt with the issue key and formatted local id once both are
                // known, so failures past this point name both.
                defaultMessage = String.Format("{0} merge of Jira issue {1}(id={2}) with aqua item {3} failed:", _forceMerge ? "Forced" : "Automatic", jiraIssue.key, jiraIssue.id, localElement.FormattedId);

                this._AcquireItemLock(localElement.Id);

                using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                {
                    Boolean changed = false; //send to jira post creation
                    List<ScreenShotAttachmentLink> screenShotAttachmentLinks = new List<ScreenShotAttachmentLink>();
                    // MergeFields throws on any difference when not forcing, so in automatic mode
                    // the lines below run only for pairs whose fields already match.
                    changed |= this.MergeFields(jiraIssue, localElement, _forceMerge, uniDirectionalFieldValues, screenShotAttachmentLinks, _syncItem);
                    _SetJiraInfoFields(localElement, jiraIssue);


                    List<Tuple<String, CommentLink>> newComments = new List<Tuple<String, CommentLink>>();
                    List<Tuple<String, CommentLink>> updatedComments = new List<Tuple<String, CommentLink>>();
                    List<String> deletedComments = new List<String>();

                    //On resetting mappings, we have to remove the screenshot mappings so that they will be recreated during merge
                    if (_forceMerge && _ResetScreenshotMappings)
                    {
                        foreach (var link in _syncItem.SyncItemData.Attachments)
                        {
                            link.AquaRawImageChecksums = new List<String>();
                            link.AquaScreenShotChecksums = new List<String>();
                        }
                        _Log.Debug("Screenshot mapping has been reset");

                    }

                    if (_JiraTypeSync.aquaObjectType == ObjectType.Defect)
                    {
                        changed |= this._JiraFieldValueHelper.MergeJiraDescriptionCommentsWithAquaEnclosures(
                            _syncItem.SyncItemData, _forceMerge, localElement, jiraIssue.fields, 
                            screenShotAttachmentLinks, newComments, updatedComments, deletedComments
                        );
                    }
                    else
                    {
                        changed |= this._JiraFieldValueHelper.MergeJiraDescription(_forceMerge, localElement, jiraIssue.fields, _syncItem.SyncItemData, screenShotAttachmentLinks);
                        changed |= this._JiraFieldValueHelper.MergeJiraCommentsWithAquaPosts(
                            _syncItem.SyncItemData, _forceMerge, localElement, jiraIssue.fields, 
                            screenShotAttachmentLinks, newComments, updatedComments, deletedComments
                        );
                    }
                    //Merge comments
                    _CreateJiraComments(jiraIssue.id, newComments, _syncItem.SyncItemData);
                    _UpdateJiraComments(jiraIssue.id, updatedComments, _syncItem.SyncItemData);
                    _DeleteJiraComments(jiraIssue.id, deletedComments);

                    //Merge attachments
                    changed |= this._JiraFieldValueHelper.MergeJiraAttachments(_syncItem.SyncItemData, _forceMerge, localElement, jiraIssue.id, jiraIssue.fields, screenShotAttachmentLinks);

                    // Both remote dates come from a fresh fetch after comments and attachments
                    // were written, so those writes do not show up as remote changes on the next
                    // pull.
                    JiraIssue mergedJiraIssue = _RestClient.GetJiraIssueLastModifiedById(jiraIssue.id, false);
                    _syncItem.PushRemoteModifiedDate = _JiraFieldValueHelper.GetJiraLastModified(mergedJiraIssue.fields);
                    _syncItem.PullRemoteModifiedDate = _JiraFieldValueHelper.GetJiraLastModified(mergedJiraIssue.fields);

                    if (changed)
                    {
                        this._SaveBaseObject(localElement, true);
                    }
                    // Both local dates are set from the clock after the save above, so that save
                    // does not count as a newer local change on the next push.
                    _syncItem.PullLocalModifiedDate = DateTime.Now;
                    _syncItem.PushLocalModifiedDate = DateTime.Now;

                    if (_forceMerge)
                    {
                        HistoryDataManager.SaveHistoryEntry(ServerHistoryManager.CreateHistoryEntryForSyncError(_LocalUser.Id, localElement, "Jira REST", _SyncConfig.Id, _SyncConfig.Name, null, true, false, false));
                    }

                    // Values for fields that only flow to Jira are written after the local save,
                    // inside the same session scope.
                    if (uniDirectionalFieldValues.Count > 0)
                    {
                        _RestClient.UpdateIssue(jiraIssue.id, uniDirectionalFieldValues);
                        _Log.DebugFormat("Pushed unidirectionally mapped fields to Jira");
                    }

                    this._SaveSyncItem(_syncItem, JiraSyncItemStatus.Ok, operation);
                    session.Commit();
                    _Log.DebugFormat("Finished {0} merging Jira issue {1}(id={2}) with aqua item {3}", merge, jiraIssue.key, jiraIssue.id, localElement.FormattedId);
                }
            }
            catch (Exception e)
            {
                using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
                {
                    JiraSyncItemStatus newStatus;
                    // Only an automatic merge blocked by a lock gets a retry status; a failed
                    // forced merge and any other error get the matching NoRetry status.
                    if (e is ObjectLockedException && !_forceMerge)
                    {
                        newStatus = JiraSyncItemStatus.FailedAutoMergeObjectLocked;
                        _Log.Info(defaultMessage + " the aqua item is currently locked. Will retry later.");
                    }
                    else
                    {
                        newStatus = _forceMerge ? JiraSyncItemStatus.FailedManualMergeNoRetry : JiraSyncItemStatus.FailedAutoMergeNoRetry;
                        _Log.Error(defaultMessage, e);
                    }
                    this._SaveSyncItem(_syncItem, newStatus, operation, defaultMessage, existingAquaHostedFileIds, e);
                    session.Commit();
                }
            }
            finally
            {
                if (localElement != null)
                {
                    try
                    {
                        this._ReleaseItemLock(localElement.Id);
                    }
                    catch (Exception e)
                    {
                        String message = String.Format("Exception when releasing edit lock during {0} merge", merge);
                        _Log.Warn(message, e);
                    }
                }
            }
        }

        /// <summary>
        /// Walks every mapping once, plain ones first, then long text. Fields flowing to the local
        /// side are compared, or written when forcing, and report whether the local item differs.
        /// Fields flowing only to Jira queue the local value in uniDirectionalFieldValues when Jira
        /// differs. Without force any difference throws, with one line per differing field in the
        /// form Diff detected: Jira field=value but local property=value.
        /// </summary>
        private Boolean MergeFields(JiraIssue jiraIssue, aquaBaseObject baseObject, Boolean forceMerge, Dictionary<String, Object> uniDirectionalFieldValues, List<ScreenShotAttachmentLink> screenShotAttachmentLinks, JiraSyncItem _syncItem)
        {
            Boolean changed = false;
            StringBuilder diffMsg = new StringBuilder();

            //Merge normal bidirectional fields
            foreach (JiraFieldMapping fieldMapping in this._FieldMappingsNoCustomLongText)
            {
                if (fieldMapping.ToAquaOrBoth)
                {
                    //Should always be part of the schema
                    changed |= this.MergeBidirectionalField(jiraIssue, baseObject, fieldMapping, forceMerge, diffMsg);
                }
                else if (fieldMapping.ToJiraOnly)
                {
                    this.MergeUnidirectionalField(jiraIssue, baseObject, fieldMapping, uniDirectionalFieldValues);
                }
            }

            //Merge custom bidirectional and unidirectional text fields
            foreach (JiraFieldMapping fieldMapping in this._CustomLongTextFieldMappings)
            {
                if (fieldMapping.ToAquaOrBoth)
                {
                    changed |= this.MergeBidirectionalCustomTextField(jiraIssue, baseObject, fieldMapping, screenShotAttachmentLinks, _syncItem, forceMerge, diffMsg);
                }
                else if (fieldMapping.ToJiraOnly)
                {
                    this.MergeUnidirectionalCustomTextField(jiraIssue, baseObject, fieldMapping, uniDirectionalFieldValues, screenShotAttachmentLinks, _syncItem);
                }
            }

            if (!forceMerge && changed)
            {
                throw new JiraSyncMergeException(diffMsg.ToString());
            }

            return changed;

        }

        /// <summary>
        /// Queues the converted local text for a Jira-only long text field when Jira's editMeta
        /// lets the field be set and the helper reports that the texts differ.
        /// </summary>
        private void MergeUnidirectionalCustomTextField(JiraIssue jiraIssue, aquaBaseObject baseObject, JiraFieldMapping fieldMapping, Dictionary<String, Object> uniDirectionalFieldValues, List<ScreenShotAttachmentLink> screenShotAttachmentLinks, JiraSyncItem _syncItem)
        {
            JiraFieldMeta jiraFieldMeta;
            if (jiraIssue.editMeta.fields.TryGetValue(fieldMapping.JiraItemFieldId, out jiraFieldMeta))
            {
                PropertyInfo aquaFieldInfo = _LocalElementType.GetProperty(fieldMapping.AquaItemFieldProperty);
                String aquaValue = (String)aquaFieldInfo.GetValue(baseObject, null);

                //Resolve embedded images
                String mappedJiraValue;
                if (_JiraFieldValueHelper.MapAquaText(aquaValue, fieldMapping, jiraIssue.fields, _syncItem.SyncItemData, out mappedJiraValue, baseObject.ScreenShots, screenShotAttachmentLinks))
                {
                    uniDirectionalFieldValues.Add(fieldMapping.JiraItemFieldId, mappedJiraValue);
                }
            }
            else
            {
                _Log.InfoFormat("Skipping aqua field {0}. Not allowed to set the corresponding Jira field {1}.", fieldMapping.AquaItemFieldProperty, fieldMapping.JiraItemFieldId);
            }
        }

        /// <summary>
        /// Returns true when the Jira text, converted to local form, differs from the local text;
        /// when forcing, the converted text is written to the item, otherwise a diff line is
        /// appended. A field missing from the issue's schema only logs a warning and counts as
        /// unchanged.
        /// </summary>
        private Boolean MergeBidirectionalCustomTextField(JiraIssue jiraIssue, aquaBaseObject baseObject, JiraFieldMapping fieldMapping, List<ScreenShotAttachmentLink> screenShotAttachmentLinks, JiraSyncItem _syncItem, Boolean forceMerge, StringBuilder diffMsg)
        {
            JiraFieldSchema schema;
            if (jiraIssue.schema.TryGetValue(fieldMapping.JiraItemFieldId, out schema))
            {
                PropertyInfo aquaFieldInfo = _LocalElementType.GetProperty(fieldMapping.AquaItemFieldProperty);
                String aquaValue = (String)aquaFieldInfo.GetValue(baseObject, null);
                String jiraValue = (String)jiraIssue.fields[fieldMapping.JiraItemFieldId];

                String mappedJiraValue;
                if (_JiraFieldValueHelper.MapJiraText(aquaValue, jiraValue, baseObject, jiraIssue.fields, _syncItem.SyncItemData, screenShotAttachmentLinks, out mappedJiraValue))
                {
                    if (forceMerge)
                    {
                        _JiraFieldValueHelper.SetValueInAqua(aquaFieldInfo, baseObject, mappedJiraValue);
                    }
                    else
                    {
                        diffMsg.AppendFormat("Diff detected: {0}(Jira)={1} but {2}(aqua)={3}", fieldMapping.JiraItemFieldId, mappedJiraValue, fieldMapping.AquaItemFieldProperty, aquaFieldInfo.GetValue(baseObject, null));
                        diffMsg.AppendLine();
                    }
                    return true;
                }
            }
            else
            {
                String message = String.Format("Synced Jira field {0}(id={1}) not found in Jira issue! Most likely, the field was removed from a screen in Jira.", fieldMapping.JiraItemFieldName, fieldMapping.JiraItemFieldId);
                _Log.Warn(message);
            }

            return false;
        }

        /// <summary>
        /// For a Jira-only field, converts the Jira value to local form and compares it with the
        /// local property; on a difference the local value is converted back and queued, so Jira is
        /// set back to the local value. The editMeta check decides whether Jira lets the field be
        /// set at all; the schema indexer below then expects the field in the schema as well.
        /// </summary>
        private void MergeUnidirectionalField(JiraIssue jiraIssue, aquaBaseObject baseObject, JiraFieldMapping fieldMapping, Dictionary<String, Object> uniDirectionalFieldValues)
        {
            JiraFieldMeta jiraFieldMeta;
            if (jiraIssue.editMeta.fields.TryGetValue(fieldMapping.JiraItemFieldId, out jiraFieldMeta))
            {
                JiraFieldSchema schema = jiraIssue.schema[fieldMapping.JiraItemFieldId];
                Object mappedAquaValue = _JiraFieldValueHelper.MapJiraValueToAqua(jiraIssue, fieldMapping, schema, jiraIssue.fields[fieldMapping.JiraItemFieldId]);

                //Get current aqua value
                PropertyInfo aquaFieldInfo = _LocalElementType.GetProperty(fieldMapping.AquaItemFieldProperty);

                if (_JiraFieldValueHelper.HasValueChanged(aquaFieldInfo, baseObject, ref mappedAquaValue))
                {
                    //Restore remote value
                    Object uniDirectionalFieldValue = _JiraFieldValueHelper.MapAquaValueToJira(fieldMapping, jiraFieldMeta, baseObject);
                    uniDirectionalFieldValues.Add(fieldMapping.JiraItemFieldId, uniDirectionalFieldValue);
                }
            }
            else
            {
                _Log.InfoFormat("Skipping aqua field {0}. Not allowed to set the corresponding Jira field {1}.", fieldMapping.AquaItemFieldProperty, fieldMapping.JiraItemFieldId);
            }
        }

        /// <summary>
        /// Returns whether the Jira value, converted to local form, differs from the local
        /// property. Forcing writes it through SetValueInAquaIfChanged and returns that call's
        /// result; otherwise only a diff line is appended. A field missing from the schema logs a
        /// warning and counts as unchanged.
        /// </summary>
        private Boolean MergeBidirectionalField(JiraIssue jiraIssue, aquaBaseObject baseObject, JiraFieldMapping fieldMapping, Boolean forceMerge, StringBuilder diffMsg)
        {
            JiraFieldSchema schema;
            if (jiraIssue.schema.TryGetValue(fieldMapping.JiraItemFieldId, out schema))
            {
                //Resolve ids from jira names
                Object mappedAquaValue = _JiraFieldValueHelper.MapJiraValueToAqua(jiraIssue, fieldMapping, schema, jiraIssue.fields[fieldMapping.JiraItemFieldId]);

                //Get current aqua value
                PropertyInfo aquaFieldInfo = _LocalElementType.GetProperty(fieldMapping.AquaItemFieldProperty);

                if (forceMerge)
                {
                    //Set aqua fields
                    return _JiraFieldValueHelper.SetValueInAquaIfChanged(aquaFieldInfo, baseObject, mappedAquaValue);
                }
                else
                {
                    if (_JiraFieldValueHelper.HasValueChanged(aquaFieldInfo, baseObject, ref mappedAquaValue))
                    {
                        diffMsg.AppendFormat("Diff detected: {0}(Jira)={1} but {2}(aqua)={3}", fieldMapping.JiraItemFieldId, mappedAquaValue, fieldMapping.AquaItemFieldProperty, aquaFieldInfo.GetValue(baseObject, null));
                        diffMsg.AppendLine();
                        return true;
                    }
                }
            }
            else
            {
                String message = String.Format("Synced Jira field {0}(id={1}) not found in Jira issue! Most likely, the field was removed from a screen in Jira.", fieldMapping.JiraItemFieldName, fieldMapping.JiraItemFieldId);
                _Log.Warn(message);
            }
            return false;
        }

        /// <summary>
        /// Saves through the manager for the element type and copies the id the save reports back
        /// onto the element, which gives newly created items their id. Requirement saves include
        /// sub-requirements and use the sync user's rights. Init accepts test case and test
        /// scenario types, but saving them here throws NotSupportedException, which the calling
        /// catch records as a failed item; any other type is not saved at all.
        /// </summary>
        private void _SaveBaseObject(aquaBaseObject _localElement, Boolean _finishEditMode)
        {
            switch (_localElement.ObjectType)
            {
                case ObjectType.Requirement:
                    int reqId;
                    IList<int> incorrectLinks;
                    this._serverRequirementManager.SaveRequirementWithSubrequirements((Requirement)_localElement, _finishEditMode, null, null, true, this._LocalUserRights, out reqId, out incorrectLinks);
                    if (_localElement.Id != reqId)
                    {
                        _localElement.Id = reqId;
                    }
                    break;
                case ObjectType.Defect:
                    Defect defect = this._serverDefectManager.Save((Defect)_localElement, _finishEditMode, this._LocalUserRights, false);
                    _localElement.Id = defect.Id;
                    break;
                case ObjectType.TestCase:
                    throw new NotSupportedException("Saving test cases is not supported by the Jira sync");
                case ObjectType.TestScenario:
                    throw new NotSupportedException("Saving test scenarios is not supported by the Jira sync");
                default:
                    break;
            }

        }

        /// <summary>
        /// Success path: no message, no attachment cleanup and no exception, so LastErrorMessage is
        /// cleared.
        /// </summary>
        private void _SaveSyncItem(JiraSyncItem _syncItem, JiraSyncItemStatus _newStatus, JiraSyncItemOperation _operation)
        {
            this._SaveSyncItem(_syncItem, _newStatus, _operation, null, null, null);
        }

        /// <summary>
        /// Sets the new status and, for errors, stores the message with the full exception text,
        /// writes a history entry on the local item and removes attachment links recorded before
        /// the failed attempt. A change from any non-Ok status back to Ok resolves the sync history
        /// entries of the link. The link is saved before the sync history entry for the exception
        /// is written.
        /// </summary>
        private void _SaveSyncItem(JiraSyncItem _syncItem, JiraSyncItemStatus _newStatus, JiraSyncItemOperation _operation, String msg, List<int> _existingAquaHostedFileIds, Exception _exception)
        {
            JiraSyncItemStatus oldStatus = _syncItem.SyncStatus;
            _syncItem.SyncStatus = _newStatus;

            if (_exception != null)
            {
                _syncItem.LastErrorMessage = msg + Environment.NewLine + _exception.ToString();

                // No history entry when there is no local item (LocalId 0) or during a forced
                // merge; the push flag of the entry is set only for push operations.
                if (_syncItem.LocalId != 0 && _operation != JiraSyncItemOperation.ForcedMerge)
                {
                    aquaThinBaseObject thinBaseObject = ServerBaseObjectManager.GetThinBaseObject(_syncItem.LocalId);
                    if (thinBaseObject != null)
                    {
                        HistoryDataManager.SaveHistoryEntry(ServerHistoryManager.CreateHistoryEntryForSyncError(_LocalUser.Id, thinBaseObject, "Jira REST", _SyncConfig.Id, _SyncConfig.Name, _exception.Message, false, _operation == JiraSyncItemOperation.Push, false));
                    }
                }
                
                if (_existingAquaHostedFileIds != null)
                {
                    // Example: recorded ids 5 and 8, and links with AquaId 0, 5 and 9: the links
                    // with 0 and 9 stay, the one with 5 is dropped.
                    _syncItem.SyncItemData.Attachments = _syncItem.SyncItemData.Attachments.Where(a => a.AquaId == 0 || !_existingAquaHostedFileIds.Contains(a.AquaId)).ToList();
                }
            }
            else
            {
                _syncItem.LastErrorMessage = null;
            }

            if (oldStatus != JiraSyncItemStatus.Ok && _newStatus == JiraSyncItemStatus.Ok)
            {
                SynchronizationDataManager.ResolveSyncHistoryEntriesForSyncItem(_syncItem.Id);
            }

            JiraSyncDataManager.SaveSyncItem(_syncItem);

            if (_exception != null)
            {
                ServerSyncManager.SaveSyncHistoryEntryForSyncItem(_syncItem.SyncItem, _exception);
            }
        }

        /// <summary>
        /// Loads through the manager for the configured type inside its own short read-only scope,
        /// separate from the write sessions opened later. Test case and test scenario syncs throw
        /// NotSupportedException; any other type returns null, which _ExistsForSyncing treats as
        /// missing.
        /// </summary>
        private aquaBaseObject _LoadBaseObjectOutsideSession(int _id)
        {
            using (new ReadOnlySessionScope())
            {
                aquaBaseObject baseObject = null;
                bool workingCopy;
                switch (_JiraTypeSync.aquaObjectType)
                {
                    case ObjectType.Requirement:
                        baseObject = this._serverRequirementManager.GetRequirementById(_id, null, out workingCopy, _LocalUser.Id);
                        break;
                    case ObjectType.Defect:
                        baseObject = this._serverDefectManager.GetDefectById(_id, null, out workingCopy, _LocalUser.Id);
                        break;
                    case ObjectType.TestCase:
                        throw new NotSupportedException("Loading test cases is not supported by the Jira sync");
                    case ObjectType.TestScenario:
                        throw new NotSupportedException("Loading test scenarios is not supported by the Jira sync");
                }

                return baseObject;
            }
        }

        /// <summary>
        /// Writes the module status only when it differs from the status on the given
        /// configuration, and a change to OK also resolves the module's sync history entries. The
        /// in-memory _SyncConfig status is updated too, so repeated OK runs cause no further
        /// database write.
        /// </summary>
        private void _UpdateSyncModuleStatus(SyncModuleConfiguration _syncModuleConfig, SyncItemStatus _newStatus)
        {
            if (_syncModuleConfig.Status != _newStatus)
            {
                //Update the status
                this._SyncConfig.Status = _newStatus;
                if (_newStatus == SyncItemStatus.OK)
                {
                    SynchronizationDataManager.ResolveSyncHistoryEntriesForSyncModule(_syncModuleConfig.Id);
                }
                SynchronizationDataManager.UpdateSyncModuleStatus(_syncModuleConfig.Id, _newStatus);
            }
        }

        /// <summary>
        /// Starts edit mode for the item under the sync user's session and commits it at once; the
        /// pull and merge paths catch ObjectLockedException around this call to set their locked
        /// statuses.
        /// </summary>
        private void _AcquireItemLock(int _baseObjectId)
        {
            using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
            {
                (new BaseObjectLockingManager()).StartEditMode(_baseObjectId, _LocalUserRights.SessionId, _LocalUserRights.UserId);
                session.Commit();
            }
        }

        /// <summary>
        /// Ends edit mode with the same session and user that started it, in its own committed
        /// scope, separate from the write session that may have failed before.
        /// </summary>
        private void _ReleaseItemLock(int _baseObjectId)
        {
            using (IReadWriteSessionScope session = this._SessionScopeProvider.CreateReadWriteSessionScope())
            {
                (new BaseObjectLockingManager()).CancelEditMode(_baseObjectId, _LocalUserRights.SessionId, _LocalUserRights.UserId);
                session.Commit();
            }            
        }

        /// <summary>
        /// Treats a Jira issue as in scope unless it is null or its issue type or project key
        /// differs from the configuration. When type or project cannot be read from the fields,
        /// only a warning is logged and that check passes.
        /// </summary>
        private Boolean _ExistsForSyncing(JiraIssue _jiraIssue)
        {
            if (_jiraIssue == null)
            {
                return false;
            }
            Int64? jiraIssueTypeId = this._JiraFieldValueHelper.GetJiraIssueTypeId(_jiraIssue.fields);
            if (jiraIssueTypeId != null)
            {
                if (jiraIssueTypeId.Value != this._JiraTypeSync.JiraIssueTypeId.Value)
                {
                    return false;
                }
            }
            else
            {
                _Log.WarnFormat("Could not find issue type in Jira issue {0}", _jiraIssue.id);
            }
            String jiraProjectKey = this._JiraFieldValueHelper.GetJiraProjectKey(_jiraIssue.fields);
            if (jiraProjectKey != null)
            {
                if (jiraProjectKey != this._JiraSyncConfig.JiraProjectKey)
                {
                    return false;
                }
            }
            else
            {
                _Log.WarnFormat("Could not find project key in Jira issue {0}", _jiraIssue.id);
            }
            return true;
        }


        /// <summary>
        /// A local item belongs to this module only if it exists, is outside the recycle bin and
        /// matches the configured project and object type. When FolderId is not 0 it must also lie
        /// in that folder or below it. When a condition field and a positive condition value are
        /// configured, that field must hold exactly that int value.
        /// </summary>
        internal Boolean _ExistsForSyncing(aquaBaseObject _baseObject)
        {
            if (_baseObject == null)
            {
                return false;
            }
            if (_baseObject.InRecycleBin)
            {
                return false;
            }
            if (_baseObject.ProjectId != this._SyncConfig.ProjectId.Value)
            {
                return false;
            }
            if (_baseObject.ObjectType != this._JiraTypeSync.aquaObjectType)
            {
                _Log.WarnFormat("Sync thinks that the object type of the aqua item {0} changed", _baseObject.Id);
                return false;
            }
            if (this._SyncConfig.FolderId != 0)
            {
                // Example: an item in folder 7 whose parents are 3 and 1 gives the list 7, 3, 1; a
                // module folder of 3 or 7 matches, a module folder of 5 does not.
                IList<int> folderTreeIds = this._FolderTreeService.GetParentFolderIds(this._SyncConfig.ProjectId.Value, _baseObject.ProjectFolderId);
                folderTreeIds.Insert(0, _baseObject.ProjectFolderId);
                if (!folderTreeIds.Contains(this._SyncConfig.FolderId))
                {
                    return false;
                }
            }
            if (this._JiraTypeSync.ConditionFieldInAqua != null && this._JiraTypeSync.ConditionValueInAqua > 0)
            {
                Object fieldValue = this._LocalElementType.GetProperty(this._JiraTypeSync.ConditionFieldInAqua).GetValue(_baseObject, null);
                // A null, non-int or different value excludes the item: with condition value 2 a
                // field value of 2 passes and 3 fails.
                if (!(fieldValue is int) || (int)fieldValue != this._JiraTypeSync.ConditionValueInAqua)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Subtracts minutes from a local time. DateTime.MinValue is returned as it is, since
        /// subtracting from it would fall below the DateTime range. If the result is a local time
        /// that does not exist because clocks jumped forward, another hour is subtracted: 03:01
        /// minus 2 minutes gives 02:59, which in a skipped hour from 02:00 to 03:00 becomes 01:59.
        /// </summary>
        private DateTime _DateTimeSaveSubstraction(DateTime _dateTime, int _minutes)
        {
            if (_dateTime == DateTime.MinValue) //otherwise dst wraps on negative time span
            {
                return _dateTime;
            }
            DateTime dateTimeMinusTimeSpan = _dateTime - TimeSpan.FromMinutes(_minutes);
            if (TimeZoneInfo.Local.IsInvalidTime(dateTimeMinusTimeSpan))
            {
                dateTimeMinusTimeSpan -= TimeSpan.FromMinutes(60);
            }
            return dateTimeMinusTimeSpan;
        }

        #region Interface methods

        /// <summary>
        /// Lists the settings that must stay equal between the old and the new configuration XML:
        /// project key and name, local object type, and issue type id and name. Each difference
        /// adds one message; an empty list allows the update.
        /// </summary>
        public IList<string> CheckXmlForUpdate(string _oldXml, string _newXml)
        {
            IList<String> errors = new List<String>();
            JiraSyncConfiguration oldConfig = JiraSyncConfiguration.FromXml(_oldXml);
            JiraSyncConfiguration newConfig = JiraSyncConfiguration.FromXml(_newXml);

            if (oldConfig.JiraProjectKey != newConfig.JiraProjectKey)
            {
                errors.Add("Jira project key can not be changed.");
            }
            if (oldConfig.JiraProjectName != newConfig.JiraProjectName)
            {
                errors.Add("Jira project can not be changed.");
            }
            if (oldConfig.JiraIssueTypeSyncConfiguration.aquaObjectType != newConfig.JiraIssueTypeSyncConfiguration.aquaObjectType)
            {
                errors.Add("Aqua element type can not be changed in jira sync.");
            }
            if (oldConfig.JiraIssueTypeSyncConfiguration.JiraIssueTypeId != newConfig.JiraIssueTypeSyncConfiguration.JiraIssueTypeId)
            {
                errors.Add("Jira issue type ID can not be changed.");
            }
            if (oldConfig.JiraIssueTypeSyncConfiguration.JiraIssueTypeName != newConfig.JiraIssueTypeSyncConfiguration.JiraIssueTypeName)
            {
                errors.Add("Jira issue type can not be changed.");
            }

            return errors;
        }

        /// <summary>
        /// Legacy configurations are not supported, so both conversion members throw
        /// NotSupportedException.
        /// </summary>
        public void ConvertAndSaveLegacyConfig(SynchronizationModuleConfiguration _oldConfiguration)
        {
            throw new NotSupportedException("Legacy configurations are not supported by the Jira sync");
        }

        public SynchronizationModuleConfiguration ConvertToLegacyConfig(SyncModuleConfiguration _newConf)
        {
            throw new NotSupportedException("Legacy configurations are not supported by the Jira sync");
        }

        #endregion
    }
}
