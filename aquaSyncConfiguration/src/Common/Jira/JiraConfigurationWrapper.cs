/*
 * Wraps one Jira sync module configuration of type "Jira Soap" or "Jira Rest" for editing. Jira
 * projects and issue types come through a REST client built once from the configuration's server,
 * login and proxy settings. Sync module names and ids come through a remote call, and each of
 * these results stays cached in a field until a caller passes refresh. The collision checks share
 * one index of the other active syncs of the same module type, built on first use. PrepareForSave
 * copies edited field selections and mappings into the Jira sync configuration and writes it back
 * as configuration XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aquaSyncConfiguration.Data.ProjectTree;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.Do.Jira;
using aquaSyncConfiguration.ManagerClasses;
using aquaSyncConfiguration.Connectivity.Remote;

using log4net;

namespace aquaSyncConfiguration.Common.Jira
{
    public partial class JiraConfigurationWrapper
    {
        /// <summary>
        /// Filled once by the static constructor with thirteen Jira field ids and shared by all
        /// instances.
        /// </summary>
        private static List<string> _SoapWhiteList;
        private static ILog _Log = LogManager.GetLogger(typeof(JiraConfigurationWrapper));

        private DoSyncModuleConfiguration _DoSyncModuleConfiguration;
        /// <summary>
        /// Cast from the module configuration's SpecificConfiguration in the constructor; both
        /// fields refer to the configuration being edited.
        /// </summary>
        private DoJiraConfiguration _DoJiraConfiguration;
        /// <summary>
        /// Null until _GetJiraClient first runs, then reused for every Jira call of this instance.
        /// </summary>
        private JIRC.IJiraRestClient _jiraClient;

        /// <summary>
        /// Caches filled by GetJiraProjectsByKey and GetJiraIssueTypesByKey; null means not fetched
        /// yet, and a refresh replaces the whole dictionary.
        /// </summary>
        private Dictionary<string, JIRC.Domain.BasicProject> _JiraProjectsByKey;
        private Dictionary<long?, JIRC.Domain.IssueType> _JiraIssueTypesByKey; 

        /// <summary>
        /// Maps a Jira project key to the issue type names synced by other active syncs; built
        /// together with _SyncsInProject by _InitSyncsForCollisions.
        /// </summary>
        private Dictionary<string, HashSet<string>> _JiraIssueTypesinSyncsByJiraProjectKey;
        private Dictionary<string, int> _SyncIdsByName;
        /// <summary>
        /// Maps an aqua project id to the folders other syncs use. It is null until the first
        /// collision check and never rebuilt afterwards, so this instance does not see later
        /// changes to other syncs.
        /// </summary>
        private Dictionary<int, SyncsInProject> _SyncsInProject = null;

        /// <summary>
        /// Holds the edited field mapping rows; while it is null, PrepareForSave keeps the stored
        /// FieldMappings unchanged.
        /// </summary>
        private List<DoJiraFieldMappingEdit> _MappingsForEdit = null;
        /// <summary>
        /// While false, PrepareForSave does not touch the id, version, parent, link and sync time
        /// field settings.
        /// </summary>
        private bool _AreAquaProjectJiraFieldsInitialized = false;

        static JiraConfigurationWrapper()
        {
            InitSoapWhiteList();
        }
        private static void InitSoapWhiteList()
        {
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
        /// Accepts only the exact, case-sensitive module type names "Jira Soap" and "Jira Rest" and
        /// throws ArgumentException for any other. The cast that follows throws
        /// InvalidCastException if the specific configuration is not a DoJiraConfiguration.
        /// </summary>
        public JiraConfigurationWrapper(DoSyncModuleConfiguration doSyncModuleConfiguration)
        {
            _DoSyncModuleConfiguration = doSyncModuleConfiguration;
            if (!((_DoSyncModuleConfiguration.SyncModuleType.Name.Equals("Jira Soap"))
              || (_DoSyncModuleConfiguration.SyncModuleType.Name.Equals("Jira Rest"))))
            {
              throw new ArgumentException(_DoSyncModuleConfiguration.SyncModuleType.Name + " is no Jira type");
            }

            _DoJiraConfiguration = (DoJiraConfiguration)_DoSyncModuleConfiguration.SpecificConfiguration;
        }

        /// <summary>
        /// IsSoap and IsRest test the same names as the constructor, so for every constructed
        /// instance exactly one of them is true.
        /// </summary>
        public bool IsSoap
        {
            get
            {
                return _DoSyncModuleConfiguration.SyncModuleType.Name == "Jira Soap";
            }
        }

      public bool IsRest
        {
            get
            {
                return _DoSyncModuleConfiguration.SyncModuleType.Name == "Jira Rest";
            }
        }

        /// <summary>
        /// Built on first call with basic HTTP auth against JiraServer, using the login and
        /// password from the GetActual methods and the configured proxy. The Uri constructor throws
        /// if JiraServer is not an absolute URI. Later edits to these settings do not reach the
        /// cached client.
        /// </summary>
        private JIRC.IJiraRestClient _GetJiraClient()
        {
            if (_jiraClient == null)
            {
                var webProxyInfo = new aqua.SyncJira.Rest.WebProxyInfo(_DoJiraConfiguration.ProxyUrl,
                  _DoJiraConfiguration.ProxyUsername, _DoJiraConfiguration.ProxyPassword, _DoJiraConfiguration.ProxyUserDomain);
                _jiraClient = JIRC.JiraRestClientFactory.CreateWithBasicHttpAuth(new Uri(_DoJiraConfiguration.JiraServer),
                  _DoJiraConfiguration.GetActualJiraLoginForConfig(), _DoJiraConfiguration.GetActualJiraPasswordForConfig(), webProxyInfo);
            }
            return _jiraClient;
        }

        /// <summary>
        /// Returns the cached map unless refresh is set or nothing is cached yet. A rebuild fetches
        /// all projects and keys them by project key; Dictionary.Add throws ArgumentException if a
        /// key arrives twice.
        /// </summary>
        internal IEnumerable<KeyValuePair<string, JIRC.Domain.BasicProject>> GetJiraProjectsByKey(bool _refresh)
        {
            if (_refresh || _JiraProjectsByKey == null)
            {
                _JiraProjectsByKey = new Dictionary<string, JIRC.Domain.BasicProject>();
                foreach (var jiraProject in _GetJiraClient().ProjectClient.GetAllProjects())
                {
                    _JiraProjectsByKey.Add(jiraProject.Key, jiraProject);
                }
            }
            return _JiraProjectsByKey;
        }

        /// <summary>
        /// Follows the same caching rule as GetJiraProjectsByKey, keyed by the issue type's
        /// nullable Id.
        /// </summary>
        internal Dictionary<long?, JIRC.Domain.IssueType> GetJiraIssueTypesByKey(bool _refresh)
        {
            if (_refresh || _JiraIssueTypesByKey == null)
            {
                _JiraIssueTypesByKey = new Dictionary<long?, JIRC.Domain.IssueType>();
                var issueTypes = _GetJiraClient().MetadataClient.GetIssueTypes();
                foreach (var issueType in issueTypes)
                {
                    _JiraIssueTypesByKey.Add(issueType.Id, issueType);
                }
            }
            return _JiraIssueTypesByKey;
        }

        /// <summary>
        /// Follows the same caching rule, filled through RemoteCall.Execute; names must be unique,
        /// since a duplicate makes Dictionary.Add throw.
        /// </summary>
        internal Dictionary<string, int> GetSyncIdsByName(bool _refresh)
        {
          if (_refresh || _SyncIdsByName == null)
          {
            _SyncIdsByName = new Dictionary<string, int>();
            var syncModuleConfigurations = RemoteCall.Execute(() => {
                return ManagerClasses.InterfaceManager.SyncConfigurationManager.GetSyncModuleNameIds();
            });
            foreach (var cfg in syncModuleConfigurations)
            {
              _SyncIdsByName.Add(cfg.Name, cfg.Id);
            }
          }
          return _SyncIdsByName;
        }

        /// <summary>
        /// Rebuilds both collision indexes from SyncSyncManager's configurations. It skips inactive
        /// ones, this configuration itself and those of another module type, so Soap and Rest syncs
        /// never collide with each other. ProjectId.Value throws InvalidOperationException for a
        /// sync without a project.
        /// </summary>
        private void _InitSyncsForCollisions()
        {
            _SyncsInProject = new Dictionary<int, SyncsInProject>();
            _JiraIssueTypesinSyncsByJiraProjectKey = new Dictionary<string, HashSet<string>>();

            foreach (var self in SyncSyncManager.GetInstance().SyncModuleConfigurations)
            {
                if (self.Active &&
                    self.Id != _DoSyncModuleConfiguration.Id &&
                    self.SyncModuleType.Id == _DoSyncModuleConfiguration.SyncModuleType.Id)
                {
                    DoJiraConfiguration jiradoc = (DoJiraConfiguration)self.SpecificConfiguration;

                    SyncsInProject sip;
                    if (_SyncsInProject.ContainsKey(self.ProjectId.Value))
                    {
                        sip = _SyncsInProject[self.ProjectId.Value];
                    }
                    else
                    {
                        sip = new SyncsInProject(self.ProjectId.Value);
                        _SyncsInProject[self.ProjectId.Value] = sip;
                    }
                    // Registers, under the sync's aqua object type, the folder ids that
                    // GetSubFolderIds returns for the sync's folder in its aqua project.
                    sip.AddSyncFolders(jiradoc.DoJiraIssueTypeSyncConfiguration.aquaObjectType, (SyncTree.GetInstance()).
                        GetProjectTreeWrapperId(self.ProjectId.Value).GetSubFolderIds(self.FolderId));

                    // Example: two syncs on Jira project key ABC for Bug and Task give ABC ->
                    // {Bug, Task}; a second Bug sync adds nothing because the set ignores
                    // duplicates.
                    if (_JiraIssueTypesinSyncsByJiraProjectKey.ContainsKey(jiradoc.JiraProjectKey))
                    {
                        _JiraIssueTypesinSyncsByJiraProjectKey[jiradoc.JiraProjectKey].Add(jiradoc.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeName);
                    }
                    else
                    {
                        HashSet<string> issueTypesInSyncs = new HashSet<string>();
                        issueTypesInSyncs.Add(jiradoc.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeName);
                        _JiraIssueTypesinSyncsByJiraProjectKey[jiradoc.JiraProjectKey] = issueTypesInSyncs;
                    }
                }
            }
        }

        /// <summary>
        /// True when another sync in the same aqua project registered the current folder for the
        /// same aqua object type; false when no other sync uses this aqua project.
        /// </summary>
        internal bool SyncCollisionInCurrentFolder()
        {
            if (_SyncsInProject == null)
            {
                _InitSyncsForCollisions();
            }

            if (_SyncsInProject.ContainsKey(_DoSyncModuleConfiguration.ProjectId.Value))
            {
                return (_SyncsInProject[_DoSyncModuleConfiguration.ProjectId.Value]).ExistsSyncForFolder(
                  _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.aquaObjectType, _DoSyncModuleConfiguration.FolderId);
            }

            return false;
        }

        /// <summary>
        /// Works like SyncCollisionInCurrentFolder, but passes the ids GetSubFolderIds returns for
        /// the current folder to ExistsSyncInSubfolder instead of the folder itself.
        /// </summary>
        internal bool SyncCollisionInAquaTypeSubFolder()
        {
            if (_SyncsInProject == null)
            {
              _InitSyncsForCollisions();
            }

            if (_SyncsInProject.ContainsKey(_DoSyncModuleConfiguration.ProjectId.Value))
            {
              return (_SyncsInProject[_DoSyncModuleConfiguration.ProjectId.Value]).ExistsSyncInSubfolder(
                _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.aquaObjectType, SyncTree.GetInstance().
                    GetProjectTreeWrapperId(_DoSyncModuleConfiguration.ProjectId.Value).GetSubFolderIds(_DoSyncModuleConfiguration.FolderId));
            }

            return false;
        }

        /// <summary>
        /// Tests the other index, but _InitSyncsForCollisions fills both, so either null check
        /// starts the same build. True when another active sync of this type covers the same Jira
        /// project key and issue type name.
        /// </summary>
        internal bool SyncCollisionInJiraTypeProject()
        {
            if (_JiraIssueTypesinSyncsByJiraProjectKey == null)
            {
                _InitSyncsForCollisions();
            }

            return (_JiraIssueTypesinSyncsByJiraProjectKey.ContainsKey(_DoJiraConfiguration.JiraProjectKey)
                && _JiraIssueTypesinSyncsByJiraProjectKey[_DoJiraConfiguration.JiraProjectKey].Contains(_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeName));
        }

        public void PrepareForSave()
        {
            var jiraSyncCfg = _DoJiraConfiguration.GetJiraSyncConfiguration();
            var issueTypeCfg = _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration;

            // JiraIdFieldInAquaEdit and JiraVersionFieldInAquaEdit are read without null checks,
            // so they must be set whenever this flag is true. The link and sync time fields are
            // optional and are stored as null when not chosen.
            if(_AreAquaProjectJiraFieldsInitialized)
            {
                jiraSyncCfg.JiraIssueTypeSyncConfiguration.JiraIdFieldInAqua = issueTypeCfg.JiraIdFieldInAquaEdit.AquaFieldTitle;
                jiraSyncCfg.JiraIssueTypeSyncConfiguration.JiraVersionFieldInAqua = issueTypeCfg.JiraVersionFieldInAquaEdit.AquaFieldTitle;
              // A parent issue field only applies to sub-task issue types; for other types any
              // stored value is cleared.
              if (issueTypeCfg.JiraIssueTypeIsSubTask)
              {
                jiraSyncCfg.JiraIssueTypeSyncConfiguration.ParentIssueFieldInAqua = issueTypeCfg.ParentIssueFieldInAquaEdit.AquaFieldTitle;
              }
              else
              {
                jiraSyncCfg.JiraIssueTypeSyncConfiguration.ParentIssueFieldInAqua = null;
              }
              if (issueTypeCfg.JiraLinkFieldEdit != null)
              {
                jiraSyncCfg.JiraIssueTypeSyncConfiguration.JiraLinkField = issueTypeCfg.JiraLinkFieldEdit.AquaFieldTitle;
              }
              else
              {
                jiraSyncCfg.JiraIssueTypeSyncConfiguration.JiraLinkField = null;
              }
              if (issueTypeCfg.SyncTimeFieldInAquaEdit != null)
              {
                jiraSyncCfg.JiraIssueTypeSyncConfiguration.SyncTimeFieldInAqua = issueTypeCfg.SyncTimeFieldInAquaEdit.AquaFieldTitle;
              }
              else
              {
                jiraSyncCfg.JiraIssueTypeSyncConfiguration.SyncTimeFieldInAqua = null;
              }
            }

            // The stored mappings are replaced as a whole, not merged, so every mapping to keep
            // must be in _MappingsForEdit.
            if (_MappingsForEdit != null)
            {
                jiraSyncCfg.JiraIssueTypeSyncConfiguration.FieldMappings.Clear();
                foreach (var mappingdef in _MappingsForEdit)
                {
                    // Rows whose aqua field is "UNMAPPED" are dropped rather than saved.
                    if (mappingdef.AquaItemField.AquaFieldProperty != "UNMAPPED")
                    {
                        var mappingCfg = new aqua.SyncJira.Configuration.JiraFieldMapping();
                        // String, Text, DateTime and Unmapped rows get no case here and keep the
                        // JiraItemFieldName that a new JiraFieldMapping starts with.
                        switch (mappingdef.FieldCategory)
                        {
                            case JiraFieldCategory.Decimal:
                                mappingCfg.JiraItemFieldName = "NumericWithoutDecimals";
                                break;
                            case JiraFieldCategory.DropDown:
                                mappingCfg.JiraItemFieldName = "Dictionary";
                                // The second argument tells _PrepareJiraDictionaryMappings whether
                                // the Jira field allows several values: false here, true for
                                // DropDownMultiChoice.
                                mappingCfg.DictionaryItemMappings = _PrepareJiraDictionaryMappings(mappingdef.AquaItemField.AquaFieldProperty, false);
                                break;
                            case JiraFieldCategory.DropDownMultiChoice:
                                mappingCfg.JiraItemFieldName = "Dictionary";
                                mappingCfg.DictionaryItemMappings = _PrepareJiraDictionaryMappings(mappingdef.AquaItemField.AquaFieldProperty, true);
                                break;
                            case JiraFieldCategory.User:
                            case JiraFieldCategory.UserMultiChoice:
                                mappingCfg.JiraItemFieldName = "User";
                                break;
                        }
                        mappingCfg.AquaItemFieldProperty = mappingdef.AquaItemField.AquaFieldTitle;
                        mappingCfg.FieldSyncDirection = mappingdef.FieldSyncDirection;
                        mappingCfg.JiraItemFieldId = mappingdef.JiraFieldId;
                        jiraSyncCfg.JiraIssueTypeSyncConfiguration.FieldMappings.Add(mappingCfg);
                    }
                }

                // A Status mapping is appended after the user rows on each save with edited
                // mappings. It syncs to Jira only, and its dictionary is built by
                // _PrepareJiraDictionaryMappings for "Status".
                var statusMap = new aqua.SyncJira.Configuration.JiraFieldMapping();
                statusMap.JiraItemFieldName = "Status";
                statusMap.DictionaryItemMappings = _PrepareJiraDictionaryMappings("Status", false);
                statusMap.AquaItemFieldProperty = "Status";
                statusMap.FieldSyncDirection = aqua.SyncJira.Configuration.JiraFieldSyncDirection.ToJiraOnly;
                statusMap.JiraItemFieldId = "status";
                jiraSyncCfg.JiraIssueTypeSyncConfiguration.FieldMappings.Add(statusMap);
            }
            // Runs even when neither block above changed anything, so the XML is always
            // regenerated from the current Jira sync configuration.
            _DoSyncModuleConfiguration.GetSyncModuleConfiguration().ConfigurationXml = jiraSyncCfg.ToXml();
        }
    }
}
