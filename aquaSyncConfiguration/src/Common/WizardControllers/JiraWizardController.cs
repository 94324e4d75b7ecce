/*
 * Builds a Jira synchronization configuration through a DevExpress wizard. It creates the Jira
 * page contents, routes Next and Back between them, and holds the shared data those pages read and
 * fill. The Initialize methods depend on each other: InitializeAquaProject supplies the aqua
 * template, field set and sprints, and InitializeIssueFields supplies the Jira fields and the
 * editable field mappings. InitializeDictionaries loads the Jira value lists, and
 * InitializeDictionaryMappings pairs those lists with aqua values. Finish turns the edited
 * mappings into the stored configuration XML and saves it through a remote call without retries.
 */
using JIRC.Domain;
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Cache.Folders;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Fields;
using aqua.SubTemplates;
using aqua.Utils;
using aquaSyncConfiguration.Common.Jira;
using aquaSyncConfiguration.Connectivity.Remote;
using aquaSyncConfiguration.Controls.Wizard;
using aquaSyncConfiguration.Controls.Wizard.Jira;
using aquaSyncConfiguration.Data;
using aquaSyncConfiguration.Data.ProjectTree;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.Do.Jira;
using aquaSyncConfiguration.ManagerClasses;
using static aquaSyncConfiguration.ManagerClasses.InterfaceManager;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraWizard;
using log4net;
using aqua.Dto.Sync;
using aqua.SyncJira.Configuration;
using System.Windows.Forms;
using aqua.Dto.Agile;
using aqua.Dto.Tree;

namespace aquaSyncConfiguration.Common.WizardControllers
{
    public class JiraWizardController : IWizardController
    {
        #region Fields

        /// <summary>
        /// Used only in _CreateNewDictionaryMapping, to log a failed fetch of custom field options.
        /// </summary>
        static ILog _Log = LogManager.GetLogger(typeof(JiraWizardController));
        
        /// <summary>
        /// Combined with IsRest in AllowAquaTemplateEdit; while it is false, the "(Create new)"
        /// entries for aqua fields and dictionary values are never offered.
        /// </summary>
        const bool ALLOWAQUATEMPLATEEDIT = false;
        /// <summary>
        /// Combined with IsRest in AllowSyncAquaTemplateEdit, so that property is true exactly when
        /// the module type is REST.
        /// </summary>
        const bool ALLOWSYNCAQUATEMPLATEEDIT = true;

        /// <summary>
        /// Wraps the Jira server queries for projects, issue types, fields, dictionaries, screens
        /// and transitions; recreated in Init from the specific Jira configuration and exposed to
        /// the pages.
        /// </summary>
        JiraConfigurationHelper _JiraConfigurationHelper;

       // Wizard  page enablers
        bool _ProjectSyncFieldInitializationEnabled;
        /// <summary>
        /// Each flag is exposed through an Enabled... property. Init turns on five of them,
        /// InitializeIssueFields turns mapping initialization on again, and InitializeAquaProject
        /// turns on project sync field initialization.
        /// </summary>
        bool _MappingInitializationEnabled;
        bool _ConnectionVerificationEnabled;
        bool _ProjectFieldInitializationEnabled;
        bool _DictionaryMappingInitializationEnabled;
        bool _TransitionInitializationEnabled;
        bool _GeneralInfoInitializationEnabled;
        /// <summary>
        /// Has no public setter and is fixed by Init; InitializeGeneralInfo and FindMappingInItems
        /// read it to choose between stored values and defaults.
        /// </summary>
        bool _InitializationFromConfigEnabled;

        /// <summary>
        /// Both are set in Init; the Jira configuration is the SpecificConfiguration of the module
        /// configuration, and PrepareForSave reads from both.
        /// </summary>
        DoSyncModuleConfiguration _DoSyncModuleConfiguration = null;
        DoJiraConfiguration _DoJiraConfiguration = null;

        /// <summary>
        /// Keyed by Jira project key; GetTransitionsForProjectAndIssueType indexes it directly, so
        /// InitializeJiraProjects must run before that method.
        /// </summary>
        Dictionary<string, BasicProject> _JiraProjectsByKey; // from configuration Jira server
        /// <summary>
        /// Issue types per Jira project key, as returned by the helper; filled by
        /// InitializeIssueTypes.
        /// </summary>
        Dictionary<string, IEnumerable<aqua.SyncJira.Dto.JiraIssuetypeInfo>> _JiraIssueTypesByProjectKey;

        /// <summary>
        /// Fields read from the Jira server; they are the source for _MappingsForEdit and are
        /// passed on to the dictionary lookup in InitializeDictionaries.
        /// </summary>
        List<Field> _JiraFields;
        /// <summary>
        /// Jira value lists keyed by the Jira field's Id; _CreateNewDictionaryMapping indexes it
        /// directly, so a field missing here throws KeyNotFoundException.
        /// </summary>
        Dictionary<string, DoJiraDictionary> _JiraDictionariesByFieldId;
        /// <summary>
        /// One editable mapping per usable Jira field; recreated by InitializeIssueFields, and read
        /// by dictionary building, screen visibility and PrepareForSave.
        /// </summary>
        List<DoJiraFieldMappingEdit> _MappingsForEdit;
        /// <summary>
        /// Result of InitializeDictionaryMappings with the status dictionary first;
        /// _PrepareJiraDictionaryMappings looks entries up by aqua property.
        /// </summary>
        List<DoJiraDictionaryEdit> _JiraDictionaryMappings;
        /// <summary>
        /// Kept apart from the list because GetTransitionsForProjectAndIssueType translates Jira
        /// status ids through its pairs.
        /// </summary>
        DoJiraDictionaryEdit _StatusDictionaryMapping;
        /// <summary>
        /// Reset to an empty list by InitializeIssueFields; within this class it is only exposed.
        /// </summary>
        List<string> _BlockedAquaFieldTitlesInConf;
        /// <summary>
        /// Aqua fields offered as mapping targets, keyed by aqua property. After
        /// InitializeAquaFields it contains an "UNMAPPED" entry, which FindMappingInItems returns
        /// as its fallback.
        /// </summary>
        Dictionary<string, MappingAquaFieldHolder> _MappingAquaFieldsByProperty;

        /// <summary>
        /// These four are loaded by InitializeAquaProject and stay null until then, so
        /// InitializeAquaFields and _CreateNewDictionaryMapping depend on that call.
        /// </summary>
        Project _AquaProject = null;
        BaseObjectTemplate _AquaBaseObjectTemplate = null;
        ReferenceFieldSet _AquaReferenceFieldSet = null;
        IList<Sprint> _AquaSprints = null;
        
        // pages and their contents
        BaseWizardPage _WelcomePage;
        /// <summary>
        /// Welcome and completion pages come from the caller; the completion page receives the
        /// completion content instead of being created here.
        /// </summary>
        BaseWizardPage _CompletionPage;

        /// <summary>
        /// Each step pairs a WizardPage with a content control docked into it; PageChanging
        /// identifies the page being left by comparing references to these fields.
        /// </summary>
        WizardPage _ServerCredentialsPage;
        WizardPageContent _ServerCredentialsContent;
        WizardPage _VerifyJiraServerPage;
        WizardPageContent _VerifyJiraServerContent;
        WizardPage _ProjectConfigurationPage;
        WizardPageContent _ProjectConfigurationContent;
        WizardPage _VerifyJiraProjectPage;
        WizardPageContent _VerifyJiraProjectContent;
        WizardPage _ProjectFieldConfigurationPage;
        WizardPageContent _ProjectFieldConfigurationContent;
        WizardPage _FieldMappingPage;
        WizardPageContent _FieldMappingContent;
        WizardPage _DictionaryMappingPage;
        WizardPageContent _DictionaryMappingContent;
        WizardPage _TransitionMappingPage;
        WizardPageContent _TransitionMappingContent;
        /// <summary>
        /// Hosted in the caller's _CompletionPage, not in a page of its own.
        /// </summary>
        WizardPageContent _CompletionContent;
        #endregion Fields

        #region Public Methods
        /// <summary>
        /// Must run before InitPages, because the page contents are initialized with
        /// _DoSyncModuleConfiguration, and IsSoap and IsRest read its module type.
        /// </summary>
        public void Init(DoSyncModuleConfiguration _syncModuleConfiguration)
        {
            _DoSyncModuleConfiguration = _syncModuleConfiguration;
            // The cast throws InvalidCastException when the module's specific configuration is not
            // a DoJiraConfiguration.
            _DoJiraConfiguration = (DoJiraConfiguration)_syncModuleConfiguration.SpecificConfiguration;
            
            // A new helper is created on each Init, so it always works against the configuration
            // just passed in.
            _JiraConfigurationHelper = new JiraConfigurationHelper( _DoJiraConfiguration );

            _MappingInitializationEnabled = true;
            _ConnectionVerificationEnabled = true;
            _ProjectFieldInitializationEnabled = true;
            _DictionaryMappingInitializationEnabled = true;
            _TransitionInitializationEnabled = true;
            // Example: a loaded configuration with three stored field mappings gives true; a new
            // one with a null or empty mapping list gives false.
            _InitializationFromConfigEnabled = (_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraFieldMappings != null &&
                    _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraFieldMappings.Count > 0);
        }

        /// <summary>
        /// Clears the page collection, builds each step so its content is initialized with this
        /// controller, adds all pages in order from welcome to completion, and returns the
        /// credentials page as the starting page.
        /// </summary>
        public WizardPage InitPages(WizardPageCollection _wpc, BaseWizardPage _welcomePage, BaseWizardPage _completionPage)
        {
            _WelcomePage = _welcomePage;
            _CompletionPage = _completionPage;

            // Clearing first means the collection holds only the pages added below.
            _wpc.Clear();

            _ServerCredentialsContent = new WizardJiraPage1Credentials() { Dock = DockStyle.Fill };
            // The page title comes from its content control, so every step's heading is defined by
            // that content.
            _ServerCredentialsPage = new WizardPage() { Text = _ServerCredentialsContent.PageText };
            _ServerCredentialsPage.Controls.Add(_ServerCredentialsContent);
            _ServerCredentialsContent.Initialize(_DoSyncModuleConfiguration, this);
            
            _VerifyJiraServerContent = new WizardJiraPage2VerifyServer() { Dock = DockStyle.Fill };
            _VerifyJiraServerPage = new WizardPage() { Text = _VerifyJiraServerContent.PageText };
            _VerifyJiraServerPage.Controls.Add(_VerifyJiraServerContent);
            _VerifyJiraServerContent.Initialize(_DoSyncModuleConfiguration, this);
            
            _ProjectConfigurationContent = new WizardJiraPage3Project() { Dock = DockStyle.Fill };
            _ProjectConfigurationPage = new WizardPage() { Text = _ProjectConfigurationContent.PageText };
            _ProjectConfigurationPage.Controls.Add(_ProjectConfigurationContent);
            _ProjectConfigurationContent.Initialize(_DoSyncModuleConfiguration, this);
            
            _VerifyJiraProjectContent = new WizardJiraPage4VerifyProject() { Dock = DockStyle.Fill };
            _VerifyJiraProjectPage = new WizardPage() { Text = _VerifyJiraProjectContent.PageText };
            _VerifyJiraProjectPage.Controls.Add(_VerifyJiraProjectContent);
            _VerifyJiraProjectContent.Initialize(_DoSyncModuleConfiguration, this);

            _ProjectFieldConfigurationContent = new WizardJiraPage5ProjectFields() { Dock = DockStyle.Fill };
            _ProjectFieldConfigurationPage = new WizardPage() { Text = _ProjectFieldConfigurationContent.PageText };
            _ProjectFieldConfigurationPage.Controls.Add(_ProjectFieldConfigurationContent);
            _ProjectFieldConfigurationContent.Initialize(_DoSyncModuleConfiguration, this);

            _FieldMappingContent = new WizardJiraPage6FieldMappings() { Dock = DockStyle.Fill };
            _FieldMappingPage = new WizardPage() { Text = _FieldMappingContent.PageText };
            _FieldMappingPage.Controls.Add(_FieldMappingContent);
            _FieldMappingContent.Initialize(_DoSyncModuleConfiguration, this);

            _DictionaryMappingContent = new WizardJiraPage7Dictionaries() { Dock = DockStyle.Fill };
            _DictionaryMappingPage = new WizardPage() { Text = _DictionaryMappingContent.PageText };
            _DictionaryMappingPage.Controls.Add(_DictionaryMappingContent);
            _DictionaryMappingContent.Initialize(_DoSyncModuleConfiguration, this);

            _TransitionMappingContent = new WizardJiraPage8Transitions() { Dock = DockStyle.Fill };
            _TransitionMappingPage = new WizardPage() { Text = _TransitionMappingContent.PageText };
            _TransitionMappingPage.Controls.Add(_TransitionMappingContent);
            _TransitionMappingContent.Initialize(_DoSyncModuleConfiguration, this);

            _CompletionContent = new WizardJiraPage9Completion() { Dock = DockStyle.Fill };
            // The caller's completion page is reused; only its text and content are set here.
            _CompletionPage.Text = _CompletionContent.PageText;
            _CompletionPage.Controls.Add(_CompletionContent);
            _CompletionContent.Initialize(_DoSyncModuleConfiguration, this);

            // The order of addition is the visual order, but PageChanging sets the target page
            // itself on every routed move.
            _wpc.Add(_WelcomePage);
            // The casts widen each WizardPage to the BaseWizardPage type that the collection's Add
            // takes.
            _wpc.Add((BaseWizardPage)_ServerCredentialsPage);
            _wpc.Add((BaseWizardPage)_VerifyJiraServerPage);
            _wpc.Add((BaseWizardPage)_ProjectConfigurationPage);
            _wpc.Add((BaseWizardPage)_VerifyJiraProjectPage);
            _wpc.Add((BaseWizardPage)_ProjectFieldConfigurationPage);
            _wpc.Add((BaseWizardPage)_FieldMappingPage);
            _wpc.Add((BaseWizardPage)_DictionaryMappingPage);
            _wpc.Add((BaseWizardPage)_TransitionMappingPage);
            _wpc.Add(_CompletionPage);

            // No page change leads to the starting page, so its InitializeOnSwitch is called here
            // before it is returned.
            _ServerCredentialsContent.InitializeOnSwitch();
            return _ServerCredentialsPage;
        }

        /// <summary>
        /// Overrides the wizard's default target: each branch sets e.Page from the page being left
        /// and calls InitializeOnSwitch on the new content, so that content refreshes from shared
        /// state before it is shown. A move that matches no branch keeps the wizard's own choice.
        /// </summary>
        public void PageChanging(object sender, WizardPageChangingEventArgs e)
        {
            if (e.Direction == Direction.Forward)
            {
                // Next from the welcome page always lands on the credentials page.
                if (e.PrevPage == _WelcomePage)
                {
                    e.Page = _ServerCredentialsPage;
                    _ServerCredentialsContent.InitializeOnSwitch();
                    return;
                }

                if (e.PrevPage == _ServerCredentialsPage)
                {
                    e.Page = _VerifyJiraServerPage;
                    _VerifyJiraServerContent.InitializeOnSwitch();
                    return;
                }

                if (e.PrevPage == _VerifyJiraServerPage)
                {
                    e.Page = _ProjectConfigurationPage;
                     _ProjectConfigurationContent.InitializeOnSwitch();
                    return;
                }

                if (e.PrevPage == _ProjectConfigurationPage)
                {
                    e.Page = _VerifyJiraProjectPage;
                    _VerifyJiraProjectContent.InitializeOnSwitch();
                    return;
                }

                if (e.PrevPage == _VerifyJiraProjectPage)
                {
                    e.Page = _ProjectFieldConfigurationPage;
                    _ProjectFieldConfigurationContent.InitializeOnSwitch();
                    return;
                }

                if (e.PrevPage == _ProjectFieldConfigurationPage)
                {
                    e.Page = _FieldMappingPage;
                    _FieldMappingContent.InitializeOnSwitch();
                    return;
                }

                if (e.PrevPage == _FieldMappingPage)
                {
                    e.Page = _DictionaryMappingPage;
                    _DictionaryMappingContent.InitializeOnSwitch();
                    return;
                }

                // For SOAP the transition page follows the dictionary page; for REST the next
                // branch skips it.
                if (IsSoap && e.PrevPage == _DictionaryMappingPage)
                {
                    e.Page = _TransitionMappingPage;
                    _TransitionMappingContent.InitializeOnSwitch();
                    return;
                }

                // Example: for a REST module, Next on the dictionary page goes straight to
                // completion; for SOAP it goes to transitions first and reaches completion from
                // there.
                if ((IsRest && e.PrevPage == _DictionaryMappingPage) || e.PrevPage == _TransitionMappingPage)
                {
                    e.Page = _CompletionPage;
                    _CompletionContent.InitializeOnSwitch();
                    return;
                }
            }

            // Backward moves mirror the forward chain, with the same SOAP-only transition step.
            if (e.Direction == Direction.Backward)
            {
                // Back from completion returns to transitions under SOAP; under REST the next
                // branch returns to dictionaries.
                if (IsSoap && e.PrevPage == _CompletionPage)
                {
                    e.Page = _TransitionMappingPage;
                    _TransitionMappingContent.InitializeOnSwitch();
                    return;
                }

                if ((IsRest && e.PrevPage == _CompletionPage) || e.PrevPage == _TransitionMappingPage)
                {
                    e.Page = _DictionaryMappingPage;
                    _DictionaryMappingContent.InitializeOnSwitch();
                    return;
                }

                if (e.PrevPage == _DictionaryMappingPage)
                {
                    e.Page = _FieldMappingPage;
                    _FieldMappingContent.InitializeOnSwitch();
                    return;
                }

                if (e.PrevPage == _FieldMappingPage)
                {
                    e.Page = _ProjectFieldConfigurationPage;
                    _ProjectFieldConfigurationContent.InitializeOnSwitch();
                    return;
                }

                if (e.PrevPage == _ProjectFieldConfigurationPage)
                {
                    e.Page = _VerifyJiraProjectPage;
                    _VerifyJiraProjectContent.InitializeOnSwitch();
                    return;
                }

                if (e.PrevPage == _VerifyJiraProjectPage)
                {
                    e.Page = _ProjectConfigurationPage;
                    _ProjectConfigurationContent.InitializeOnSwitch();
                    return;
                }

                if (e.PrevPage == _ProjectConfigurationPage)
                {
                    e.Page = _VerifyJiraServerPage;
                    _VerifyJiraServerContent.InitializeOnSwitch();
                    return;
                }

                if (e.PrevPage == _VerifyJiraServerPage)
                {
                    e.Page = _ServerCredentialsPage;
                    _ServerCredentialsContent.InitializeOnSwitch();
                    return;
                }

                // Back from the first Jira page is cancelled, so the welcome page cannot be
                // reached again from here.
                if (e.PrevPage == _ServerCredentialsPage)
                {
                    e.Cancel = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Always false while ALLOWAQUATEMPLATEEDIT is false; it gates the "(Create new)" entries
        /// in InitializeAquaFields and _CreateNewDictionaryMapping.
        /// </summary>
        public bool AllowAquaTemplateEdit
        {
            get
            {
                return IsRest && ALLOWAQUATEMPLATEEDIT;
            }
        }

        /// <summary>
        /// True only for the REST module type, since the constant it combines with is true.
        /// </summary>
        public bool AllowSyncAquaTemplateEdit
        {
            get
            {
                return IsRest && ALLOWSYNCAQUATEMPLATEEDIT;
            }
        }

        /// <summary>
        /// Rebuilds _MappingAquaFieldsByProperty for the configured aqua object type. An UNMAPPED
        /// entry comes first, then each field that has a Jira category, a handle mode, a base
        /// object mapping and a template title, and outside SOAP also each HTML custom field as
        /// Text. InitializeAquaProject must run first.
        /// </summary>
        public void InitializeAquaFields()
        {
            // Status is left out because PrepareForSave always adds its own fixed Status mapping;
            // ItemVersion is left out as well.
            HashSet<string> ignoreAquaFieldProperties = new HashSet<string>();
            ignoreAquaFieldProperties.Add("Status");
            ignoreAquaFieldProperties.Add("ItemVersion");

            // SOAP also hides Points.
            if (IsSoap)
            {
                 ignoreAquaFieldProperties.Add("Points");
            }

            _MappingAquaFieldsByProperty = new Dictionary<string, MappingAquaFieldHolder>();
            // UNMAPPED has an empty title; PrepareForSave writes no stored mapping for an edit
            // mapping that points at it.
            _MappingAquaFieldsByProperty.Add("UNMAPPED", new MappingAquaFieldHolder() { AquaFieldProperty = "UNMAPPED", AquaFieldTitle = "", FieldCategory = JiraFieldCategory.Unmapped, ReadOnly = false });

            MappingAquaFieldHolder createNewAquaField = null;
            if (AllowAquaTemplateEdit)
            {
                createNewAquaField = new MappingAquaFieldHolder() { AquaFieldProperty = "CREATENEW", AquaFieldTitle = "(Create new)", FieldCategory = JiraFieldCategory.Unmapped, ReadOnly = false };
                _MappingAquaFieldsByProperty.Add("CREATENEW", createNewAquaField);
            }

            // The fields come from the aqua object type tied to the configured issue type, so a
            // different type selection changes the list.
            foreach (AbstractField abstractField in _AquaReferenceFieldSet.GetAllFieldsForObjectType(_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.aquaObjectType))
            {
                JiraFieldCategory jiraFieldCategory = GetFieldCategoryForAbstractField(abstractField);
                // A field is skipped when no category fits, when its HandleMode is None, when it
                // has no base object mapping, or when its mapped name is on the ignore list.
                if (jiraFieldCategory == JiraFieldCategory.Unmapped ||
                    abstractField.HandleMode == HandleMode.None ||
                    abstractField.BaseObjectFieldMapping == null ||
                    ignoreAquaFieldProperties.Contains(abstractField.BaseObjectFieldMapping.Name)
                   )
                {
                    continue;
                }

                // User multi choice fields are not offered for SOAP.
                if (IsSoap && jiraFieldCategory == JiraFieldCategory.UserMultiChoice)
                {
                    continue;
                }

                // The title comes from the folder's template; a field without a title there is not
                // offered.
                FieldTitle fieldTitle = _AquaBaseObjectTemplate.GetFieldTitleByPropertyName(abstractField.PropertyName);
                if (fieldTitle == null)
                {
                    continue;
                }

                // only typeselected fields + custom fields
                MappingAquaFieldHolder mappingAquaFieldHolder = new MappingAquaFieldHolder() { AquaFieldProperty = abstractField.BaseObjectFieldMapping.Name, AquaFieldTitle = fieldTitle.Title, FieldCategory = jiraFieldCategory, ReadOnly = abstractField.HandleMode != HandleMode.Normal && abstractField.HandleMode != HandleMode.ReadOnly };
                // The holder above is read-only unless HandleMode is Normal or ReadOnly; example:
                // a field in ReadOnly handle mode gets ReadOnly false. Holders with a null title
                // are skipped.
                if (mappingAquaFieldHolder.AquaFieldTitle == null)
                {
                    continue;
                }
                // Add throws ArgumentException if two fields share the same base object property
                // name.
                _MappingAquaFieldsByProperty.Add(mappingAquaFieldHolder.AquaFieldProperty, mappingAquaFieldHolder);
            }
            // Outside SOAP, HTML custom fields are added as Text targets keyed by their custom
            // property; Add throws if that key is already present.
            if (!IsSoap)
            {
                foreach (CustomField customField in _AquaBaseObjectTemplate.CustomFields)
                {
                    if (customField.CustomFieldType == CustomFieldType.Html)
                    {
                        _MappingAquaFieldsByProperty.Add(customField.CustomProperty, new MappingAquaFieldHolder() { AquaFieldProperty = customField.CustomProperty, AquaFieldTitle = customField.Name, FieldCategory = JiraFieldCategory.Text, ReadOnly = false });
                    }
                }
            }
        }

        /// <summary>
        /// Maps an aqua field class to the Jira category used for matching. The checks run in order
        /// and the first match wins, so a class deriving from an earlier one gets that earlier
        /// category. FieldId is treated as String and FieldSprint as DropDown; any other class is
        /// Unmapped, which InitializeAquaFields skips.
        /// </summary>
        private JiraFieldCategory GetFieldCategoryForAbstractField(AbstractField _field)
        {
            if (_field is aqua.Fields.FieldDictionary)
            {
                return JiraFieldCategory.DropDown;
            }
            if (_field is FieldDictionaryMultiChoice)
            {
                return JiraFieldCategory.DropDownMultiChoice;
            }
            if (_field is FieldUser)
            {
                return JiraFieldCategory.User;
            }
            if (_field is FieldUserMultiChoice)
            {
                return JiraFieldCategory.UserMultiChoice;
            }
            if (_field is FieldDateTime)
            {
                return JiraFieldCategory.DateTime;
            }
            if (_field is FieldDecimal)
            {
                return JiraFieldCategory.Decimal;
            }
            if (_field is aqua.Fields.FieldString)
            {
                return JiraFieldCategory.String;
            }
            if (_field is FieldText)
            {
                return JiraFieldCategory.Text;
            }
            if (_field is FieldId)
            {
                return JiraFieldCategory.String;
            }
            if (_field is FieldSprint)
            {
                return JiraFieldCategory.DropDown;
            }
            return JiraFieldCategory.Unmapped;
        }

        public JiraConfigurationHelper JiraConfigurationHelper { get { return _JiraConfigurationHelper; } }

        /// <summary>
        /// Both dictionaries stay null until InitializeJiraProjects and InitializeIssueTypes have
        /// run.
        /// </summary>
        public Dictionary<string, BasicProject> JiraProjectsByKey { get { return _JiraProjectsByKey; } }
        public Dictionary<string, IEnumerable<aqua.SyncJira.Dto.JiraIssuetypeInfo>> JiraIssueTypesByProjectKey { get { return _JiraIssueTypesByProjectKey; } }

        /// <summary>
        /// Replaces any earlier project dictionary with the projects currently reported by the
        /// configured server.
        /// </summary>
        public void InitializeJiraProjects()
        {
            _JiraProjectsByKey = _JiraConfigurationHelper.GetProjects();
        }

        public void InitializeIssueTypes()
        {
            _JiraIssueTypesByProjectKey = _JiraConfigurationHelper.GetIssueTypes();
        }

        /// <summary>
        /// Loads the Jira fields and rebuilds the editable mappings from them. Dictionary mappings
        /// and blocked titles are reset to empty, so any earlier dictionary work is discarded and
        /// InitializeDictionaryMappings has to run again.
        /// </summary>
        public void InitializeIssueFields()
        {
            _JiraFields = _JiraConfigurationHelper.GetIssueFields();

            _MappingsForEdit = CreateInitialFieldMappingList(_JiraFields);
            // Mapping initialization is turned on again because the mapping list was just
            // recreated.
            EnabledMappingInitialization = true;

            _JiraDictionaryMappings = new List<DoJiraDictionaryEdit>();
            _BlockedAquaFieldTitlesInConf = new List<string>();
        }

        /// <summary>
        /// Needs the selected project key, the issue type id and the _JiraFields from
        /// InitializeIssueFields; .Value throws InvalidOperationException when no issue type id is
        /// set.
        /// </summary>
        public void InitializeDictionaries()
        {
            _JiraDictionariesByFieldId = _JiraConfigurationHelper.GetDictionaries(_DoJiraConfiguration.JiraProjectKey, (int)_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeId.Value, _JiraFields);
        }

        /// <summary>
        /// Builds one DoJiraDictionaryEdit for Status and one for each DropDown or
        /// DropDownMultiChoice field mapping, fills each from the stored configuration or by name
        /// matching, and then replaces _JiraDictionaryMappings. The parameter chooses stored pairs
        /// over implicit matching.
        /// </summary>
        internal void InitializeDictionaryMappings(bool _initDictionaryMappingsFromConfig)
        {
            List<DoJiraDictionaryEdit> allDictionaryMappings = new List<DoJiraDictionaryEdit>();
            // Status is looked up under the Jira key "status", which must be present in
            // _JiraDictionariesByFieldId.
            _StatusDictionaryMapping = _CreateNewDictionaryMapping("Status", "Status", "status", "status", null);
            if (_StatusDictionaryMapping != null)
            {
                if (_initDictionaryMappingsFromConfig)
                {
                    _InitDictionaryMappingsFromConfig(_StatusDictionaryMapping);
                }
                else
                {
                    // in case we have no configuration, we will just create an implicit mapping based on names.
                    MapDictionaryImplicit(_StatusDictionaryMapping);
                }
                // Under SOAP the status pairs are always stored explicitly, so ImplicitMapping is
                // cleared after the pairing above.
                if (IsSoap)
                {
                    _StatusDictionaryMapping.ImplicitMapping = false;
                }
                allDictionaryMappings.Add(_StatusDictionaryMapping);
            }

            foreach (DoJiraFieldMappingEdit mappingForEdit in _MappingsForEdit)
            {
                // Only dictionary-type mappings need value pairing.
                if (mappingForEdit.FieldCategory != JiraFieldCategory.DropDown && mappingForEdit.FieldCategory != JiraFieldCategory.DropDownMultiChoice)
                {
                    continue;
                }

                // see if the dictionary has already been defined for a mapped field (has happened twice for users)
                DoJiraDictionaryEdit preexistingDictMapping = null;

                // The search stops at the first earlier mapping that shares either the aqua
                // property or the Jira field id; only a match on both is reused.
                foreach (DoJiraDictionaryEdit preexistingDictMappingX in allDictionaryMappings)
                {
                    if (preexistingDictMappingX.AquaFieldProperty == mappingForEdit.AquaItemField.AquaFieldProperty && preexistingDictMappingX.JiraFieldId == mappingForEdit.JiraFieldId)
                    {
                        preexistingDictMapping = preexistingDictMappingX;
                        break;
                    }
                    
                    if (preexistingDictMappingX.AquaFieldProperty == mappingForEdit.AquaItemField.AquaFieldProperty) // field names are the same for Jira v. 6.2 soap... no sense checking multiple times if the id is different, if the name is the same
                    {
                        break;
                    }
                    
                    if (preexistingDictMappingX.JiraFieldId == mappingForEdit.JiraFieldId) // can't happen
                    {
                        break;
                    }
                }

                // use an existing mapping
                if (preexistingDictMapping != null)
                {
                    // The reused instance is appended again, so the same object can appear twice
                    // in the list and an edit through one entry shows in both.
                    allDictionaryMappings.Add(preexistingDictMapping);
                    continue;
                }

                // The schema's CustomId lets _CreateNewDictionaryMapping fetch options for an
                // empty custom dictionary; a field without a schema passes null and skips that
                // fetch.
                long? schemaCustomId = mappingForEdit.JiraField.Schema == null ? (long?)null : mappingForEdit.JiraField.Schema.CustomId;
                DoJiraDictionaryEdit newDictionaryMapping = _CreateNewDictionaryMapping(mappingForEdit.AquaItemField.AquaFieldProperty, mappingForEdit.AquaItemField.AquaFieldTitle, mappingForEdit.JiraField.Id, mappingForEdit.JiraFieldId, schemaCustomId);

                if (newDictionaryMapping != null)
                {
                    if (_initDictionaryMappingsFromConfig)
                    {
                        _InitDictionaryMappingsFromConfig(newDictionaryMapping);
                    }
                    // SOAP matches by name whenever the mapping is still implicit after reading
                    // the configuration. REST matches by name only when no configuration was used,
                    // so stored REST pairs are not overwritten here.
                    if ((IsSoap && newDictionaryMapping.ImplicitMapping) ||
                        (IsRest && !_initDictionaryMappingsFromConfig))  // for rest, do implicit mapping only when there is no configuration
                    {
                        MapDictionaryImplicit(newDictionaryMapping);
                    }

                    allDictionaryMappings.Add(newDictionaryMapping);
                }
            }
            // The whole list is replaced, dropping any mappings built by an earlier call.
            _JiraDictionaryMappings = allDictionaryMappings;
        }

        /// <summary>
        /// Pairs Jira values with aqua values by name and marks each paired aqua value InUse;
        /// values without a partner keep their current aqua item.
        /// </summary>
        public void MapDictionaryImplicit(DoJiraDictionaryEdit _dictionaryMapping)
        {
            if (IsSoap)
            {
                // ToDictionary throws ArgumentException when two aqua values share a name; SOAP
                // then needs exact, case-sensitive equality of names.
                var aquaFieldValuesByName = _dictionaryMapping.AquaFieldValues.ToDictionary(a => a.AquaItemValueName, a => a);
                foreach (DoJiraDictionaryItemMapping itemMapping in _dictionaryMapping.Mappings)
                {
                    if (aquaFieldValuesByName.ContainsKey(itemMapping.JiraItemName))
                    {
                        itemMapping.AquaItem = aquaFieldValuesByName[itemMapping.JiraItemName];
                        itemMapping.AquaItem.InUse = true;
                    }
                }
            }
            if (IsRest)
            {
                // REST hands the matching to MappingHelper.AutoMap, with Jira names on the left
                // and aqua names on the right; Jira names must also be unique, or ToDictionary
                // throws.
                var aquaFieldValuesByName = _dictionaryMapping.AquaFieldValues.ToDictionary(a => a.AquaItemValueName, a => a);
                List<string> aquaFieldValueNames = new List<string>(aquaFieldValuesByName.Keys);
                var jiraFieldValuesByName = _dictionaryMapping.Mappings.ToDictionary(a => a.JiraItemName, a => a);

                foreach (var mapping in MappingHelper.AutoMap(new List<string>(jiraFieldValuesByName.Keys), aquaFieldValueNames))
                {
                    // Only pairs that the helper marks Mapped, with a Score above 250000, are
                    // applied; any other pair leaves the Jira item's current aqua value.
                    if (mapping.Mapped && mapping.Score > 250000)
                    {
                        DoJiraDictionaryItemMapping dictItemMapping = jiraFieldValuesByName[mapping.Left];
                        dictItemMapping.AquaItem = aquaFieldValuesByName[mapping.Right];
                        dictItemMapping.AquaItem.InUse = true;
                    }
                }
            }

            // For resolution dictionaries, the Jira item with id -1 is tied to an aqua value named
            // "unresolved", compared case-insensitively, overriding any name match. If either side
            // is missing, nothing changes.
            if (_dictionaryMapping.JiraDictionary.DictionaryType == DoJiraDictionary.DictionaryTypeEnum.Resolution)
            {
                MappingAquaDictionaryItem unresolvedAquaItem = _dictionaryMapping.AquaFieldValues.FirstOrDefault(afv => afv.AquaItemValueName.Equals("unresolved", StringComparison.InvariantCultureIgnoreCase));
                DoJiraDictionaryItemMapping unmappedItemMapping = _dictionaryMapping.Mappings.FirstOrDefault(m => m.JiraItem.JiraItemId == -1);
                if (unmappedItemMapping != null && unresolvedAquaItem != null)
                {
                    unmappedItemMapping.AquaItem = unresolvedAquaItem;
                }
            }
        }

        /// <summary>
        /// Builds the edit object for one aqua property and Jira field. The aqua side lists the
        /// fixed entries -3 "(null)", -1 "(not mapped)" and, when allowed, -2 "(Create new)",
        /// followed by the live aqua values, and every Jira value starts paired with "(not
        /// mapped)". Returns null for UNMAPPED.
        /// </summary>
        private DoJiraDictionaryEdit _CreateNewDictionaryMapping(string _aquaFieldProperty, string _aquaFieldTitle, string _jiraFieldDotId, string _jiraFieldId, long? _schemaCustomId)
        {
            if ("UNMAPPED".Equals(_aquaFieldProperty))
            { return null; }

            // _jiraFieldDotId is the dictionary key, the Jira Field.Id, while _jiraFieldId is
            // stored for matching against the configuration; ImplicitMapping starts as true.
            DoJiraDictionaryEdit newDictionaryMapping = new DoJiraDictionaryEdit() { AquaFieldProperty = _aquaFieldProperty, AquaFieldTitle = _aquaFieldTitle, ImplicitMapping = true, JiraDictionary = _JiraDictionariesByFieldId[_jiraFieldDotId], JiraFieldId = _jiraFieldId };
            // A custom dictionary that arrived empty is filled directly from the server through a
            // separate web connector, using the configured credentials and proxy settings.
            if (_schemaCustomId != null && (newDictionaryMapping.JiraDictionary.DictionaryType == DoJiraDictionary.DictionaryTypeEnum.Custom) && newDictionaryMapping.JiraDictionary.Items.Count == 0)
            {
                JiraWebConnector webConnector = new JiraWebConnector(_DoJiraConfiguration.JiraServer, _DoJiraConfiguration.GetActualJiraLoginForConfig(), _DoJiraConfiguration.GetActualJiraPasswordForConfig(), _DoJiraConfiguration.ProxyUrl, _DoJiraConfiguration.ProxyUsername, _DoJiraConfiguration.ProxyPassword, _DoJiraConfiguration.ProxyUserDomain);
                try
                {
                    var itemsForField = webConnector.GetOptionIdsForCustomField((long)_schemaCustomId);
                    foreach (KeyValuePair<long, string> item in itemsForField)
                    {
                        newDictionaryMapping.JiraDictionary.Items.Add(new DoJiraDictionaryItem() { JiraItemId = item.Key, JiraItemName = item.Value });
                    }

                    // A Jira item with id -1 named "(null)" is appended so that an empty Jira
                    // value can be mapped; it is added only when the fetch above completed.
                    newDictionaryMapping.JiraDictionary.Items.Add(new DoJiraDictionaryItem() { JiraItemId = -1, JiraItemName = "(null)" });
                }
                catch (Exception e)
                {
                    // A failed fetch is logged, and the dictionary keeps whatever items were added
                    // before the failure.
                    _Log.Error("Error getting options for field: " + _jiraFieldId + "(" + _jiraFieldDotId + ")", e);
                }
            }

            // prepare aqua fields
            MappingAquaDictionaryItem aquaNullValueIndicator = new MappingAquaDictionaryItem() { AquaItemValueId = -3, AquaItemValueName = "(null)" };
            // The fixed entries come before the real values, and ValidateDictionary and
            // _PrepareJiraDictionaryMappings recognize them by their ids -3, -1 and -2.
            newDictionaryMapping.AquaFieldValues.Add(aquaNullValueIndicator);
            MappingAquaDictionaryItem aquaNotMapped = new MappingAquaDictionaryItem() { AquaItemValueId = -1, AquaItemValueName = "(not mapped)" };
            newDictionaryMapping.AquaFieldValues.Add(aquaNotMapped);
            if (AllowAquaTemplateEdit)
            {
                newDictionaryMapping.AquaFieldValues.Add(new MappingAquaDictionaryItem() { AquaItemValueId = -2, AquaItemValueName = "(Create new)" });
            }
            // Fields backed by a value set supply their values from the folder template; sprint
            // fields supply the project's sprints; any other field gets only the fixed entries.
            AbstractField abstractField = _AquaReferenceFieldSet.GetFieldByBaseObjectPropertyName(_aquaFieldProperty, _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.aquaObjectType);
            IFieldValueSetProvider aquaField = abstractField as IFieldValueSetProvider;
            if (aquaField != null)
            {
                string fieldSetUniqueId = aquaField.FieldSetUniqueId;
                FieldValueSet aquaContainerValues = _AquaBaseObjectTemplate.GetFieldValueSetByFVSUniqueId( fieldSetUniqueId );
                if (aquaContainerValues != null)
                {
                    // Values follow their template Position, deleted values are skipped, and a
                    // null name becomes empty.
                    foreach (FieldValue fieldValue in aquaContainerValues.FieldValues.OrderBy(a => a.Position))
                    {
                        if (fieldValue.Deleted)
                        {
                            continue;
                        }
                        newDictionaryMapping.AquaFieldValues.Add(new MappingAquaDictionaryItem() { AquaItemValueId = fieldValue.Id, AquaItemValueName = fieldValue.Name ?? "" });
                    }
                }
            }
            else if (abstractField is FieldSprint)
            {
                // Sprints come from the list loaded by InitializeAquaProject, skipping those in
                // the recycle bin.
                foreach (Sprint sprint in _AquaSprints)
                {
                    if (sprint.InRecycleBin)
                    {
                        continue;
                    }
                    newDictionaryMapping.AquaFieldValues.Add(new MappingAquaDictionaryItem() { AquaItemValueId = sprint.Id, AquaItemValueName = sprint.Name != null ? sprint.Name : "" });
                }
            }

            // Every Jira item, including the -1 null item when present, starts at "(not mapped)",
            // so ValidateDictionary reports each one still unpaired.
            foreach (DoJiraDictionaryItem jiraItem in newDictionaryMapping.JiraDictionary.Items)
            {
                newDictionaryMapping.Mappings.Add(new DoJiraDictionaryItemMapping() { JiraItem = jiraItem, AquaItem = aquaNotMapped });
            }
            return newDictionaryMapping;
        }

        /// <summary>
        /// Copies stored value pairs from the loaded configuration onto one edit object. REST finds
        /// the stored mapping by Jira field id and aqua property and pairs values by id. SOAP
        /// matches the aqua title and pairs values by name, trying the Jira field id first and the
        /// Jira field name second.
        /// </summary>
        private void _InitDictionaryMappingsFromConfig(DoJiraDictionaryEdit editDictionaryMapping)
        {
            if (_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraFieldMappings != null)
            {
                if (IsRest)
                {
                    // REST aqua values are keyed by id; a repeated id throws ArgumentException.
                    Dictionary<int, MappingAquaDictionaryItem> aquaDictionaryValuesById = editDictionaryMapping.AquaFieldValues.ToDictionary(a => a.AquaItemValueId, a => a);
                    foreach (JiraFieldMapping jiraFieldMapping in _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraFieldMappings)
                    {
                        // Only the stored mapping for the same Jira field and aqua property
                        // applies, and the break statements below end the loop at the first such
                        // match.
                        if (!editDictionaryMapping.JiraFieldId.Equals(jiraFieldMapping.JiraItemFieldId) || !editDictionaryMapping.AquaFieldProperty.Equals(jiraFieldMapping.AquaItemFieldProperty))
                        {
                            continue;
                        }

                        editDictionaryMapping.Automap = (jiraFieldMapping.DictionaryItemMappings?.JiraDictionaryType == JiraDictionaryType.AutoMapAndCreateNewValues || jiraFieldMapping.DictionaryItemMappings?.JiraDictionaryType == JiraDictionaryType.AutoMapNewValues);
                        editDictionaryMapping.Autocreate = (jiraFieldMapping.DictionaryItemMappings?.JiraDictionaryType == JiraDictionaryType.AutoMapAndCreateNewValues);

                        // The Automap and Autocreate flags are read before this null check; a
                        // mapping whose DictionaryItemMappings is null turns both off.
                        if (jiraFieldMapping.DictionaryItemMappings == null || jiraFieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings == null || jiraFieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings.Count == 0)
                        {
                            break;
                        }

                        foreach (JiraDictionaryElementMapping jiraDictionaryElementMapping in jiraFieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings)
                        {
                            foreach (DoJiraDictionaryItemMapping itemMapping in editDictionaryMapping.Mappings)
                            {
                                // Stored Jira ids are strings, so the edit item's numeric id is
                                // compared in string form; example: item 10001 matches a stored
                                // "10001".
                                if (itemMapping.JiraItem.JiraItemId.ToString() != jiraDictionaryElementMapping.JiraFieldValueId)
                                {
                                    continue;
                                }

                                // A stored aqua id of AQUA_NULL_ID or 0 selects the aqua null
                                // entry, which has id -3 in the edit list.
                                if (jiraDictionaryElementMapping.AquaFieldValueId == JiraDictionaryElementMapping.AQUA_NULL_ID || jiraDictionaryElementMapping.AquaFieldValueId == 0)
                                {
                                    if (!aquaDictionaryValuesById.ContainsKey(-3))
                                    {
                                        break;
                                    }
                                    itemMapping.AquaItem = aquaDictionaryValuesById[-3];
                                    break;
                                }

                                // A stored aqua value that is no longer present, such as a deleted
                                // one, leaves the item at its current pairing.
                                if (!aquaDictionaryValuesById.ContainsKey(jiraDictionaryElementMapping.AquaFieldValueId))
                                {
                                    break;
                                }

                                itemMapping.AquaItem = aquaDictionaryValuesById[jiraDictionaryElementMapping.AquaFieldValueId];
                                break;
                            }
                        }
                        break;
                    }
                }
                 else if (IsSoap)
                 {
                    // SOAP keys the aqua values by value name, because its stored pairs hold
                    // names.
                    Dictionary<string, MappingAquaDictionaryItem> aquaDictionaryValuesById = editDictionaryMapping.AquaFieldValues.ToDictionary(a => a.AquaItemValueName, a => a);
                    foreach (JiraFieldMapping jiraFieldMapping in _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraFieldMappings)
                    {
                        // SOAP configurations hold the aqua title in AquaItemFieldProperty, so the
                        // title is compared here.
                        if (!editDictionaryMapping.JiraFieldId.Equals(jiraFieldMapping.JiraItemFieldId) || !editDictionaryMapping.AquaFieldTitle.Equals(jiraFieldMapping.AquaItemFieldProperty))
                        {
                            continue;
                        }

                        // Implicit mapping stays on when no value pairs are stored or when the
                        // stored dictionary type is anything other than 0.
                        editDictionaryMapping.ImplicitMapping = jiraFieldMapping.DictionaryItemMappings == null || jiraFieldMapping.DictionaryItemMappings.JiraDictionaryType != 0;

                        if (jiraFieldMapping.DictionaryItemMappings == null || jiraFieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings == null || jiraFieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings.Count == 0)
                        {
                            return;
                        }

                        foreach (JiraDictionaryElementMapping jiraDictionaryElementMapping in jiraFieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings)
                        {
                            foreach (DoJiraDictionaryItemMapping itemMapping in editDictionaryMapping.Mappings)
                            {
                                // The Jira null item with id -1 matches a stored Jira value named
                                // "--null--", the marker written by
                                // _PrepareJiraDictionaryMappings.
                                var jiraNullValueIndicator = itemMapping.JiraItem.JiraItemId == -1 && jiraDictionaryElementMapping.JiraFieldValueName == "--null--";

                                if (itemMapping.JiraItem.JiraItemName != jiraDictionaryElementMapping.JiraFieldValueName && !jiraNullValueIndicator)
                                {
                                    continue;
                                }

                                if (!aquaDictionaryValuesById.ContainsKey(jiraDictionaryElementMapping.AquaFieldValueName))
                                {
                                    break;
                                }

                                // An aqua value stored as "--null--" is paired with the aqua
                                // "(null)" entry.
                                if (jiraDictionaryElementMapping.AquaFieldValueName == "--null--")
                                {
                                    if (!aquaDictionaryValuesById.ContainsKey("(null)"))
                                    {
                                        break;
                                    }
                                    itemMapping.AquaItem = aquaDictionaryValuesById["(null)"];
                                    break;
                                }

                                if (!aquaDictionaryValuesById.ContainsKey(jiraDictionaryElementMapping.AquaFieldValueName))
                                {
                                    break;
                                }

                                itemMapping.AquaItem = aquaDictionaryValuesById[jiraDictionaryElementMapping.AquaFieldValueName];
                                break;
                            }
                        }
                        // Returns after the first stored mapping matched by Jira field id, so the
                        // name-based pass below runs only when no such mapping exists.
                        return;
                    }

                    // Fallback pass: compares the stored JiraItemFieldId with the Jira field name
                    // instead of the id, and pairs values by the same rules.
                    foreach (JiraFieldMapping jiraFieldMapping in _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraFieldMappings)
                    {
                        if (!editDictionaryMapping.JiraFieldName.Equals(jiraFieldMapping.JiraItemFieldId) || !editDictionaryMapping.AquaFieldTitle.Equals(jiraFieldMapping.AquaItemFieldProperty))
                        {
                            continue;
                        }

                        editDictionaryMapping.ImplicitMapping = jiraFieldMapping.DictionaryItemMappings.JiraDictionaryType != 0;

                        if (jiraFieldMapping.DictionaryItemMappings == null || jiraFieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings == null || jiraFieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings.Count == 0)
                        {
                            break;
                        }

                        foreach (JiraDictionaryElementMapping jiraDictionaryElementMapping in jiraFieldMapping.DictionaryItemMappings.JiraDictionaryElementMappings)
                        {
                            foreach (DoJiraDictionaryItemMapping itemMapping in editDictionaryMapping.Mappings)
                            {
                                // The same null rule as above applies: the Jira -1 item pairs with
                                // a stored Jira value of "--null--".
                                if (itemMapping.JiraItem.JiraItemName != jiraDictionaryElementMapping.JiraFieldValueName && (jiraDictionaryElementMapping.JiraFieldValueName != "--null--" || itemMapping.JiraItem.JiraItemId != -1))
                                {
                                    continue;
                                }

                                if (!aquaDictionaryValuesById.ContainsKey(jiraDictionaryElementMapping.AquaFieldValueName))
                                {
                                    break;
                                }

                                if (jiraDictionaryElementMapping.AquaFieldValueName == "--null--")
                                {
                                    if (!aquaDictionaryValuesById.ContainsKey("(null)"))
                                    {
                                        break;
                                    }
                                    itemMapping.AquaItem = aquaDictionaryValuesById["(null)"];
                                    break;
                                }

                                if (!aquaDictionaryValuesById.ContainsKey(jiraDictionaryElementMapping.AquaFieldValueName))
                                {
                                    break;
                                }

                                itemMapping.AquaItem = aquaDictionaryValuesById[jiraDictionaryElementMapping.AquaFieldValueName];
                                break;
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes three flags for one dictionary, together with InUse and DuplicateUsage on
        /// each aqua value. The flags report a Jira item left unmapped, an aqua value used by more
        /// than one Jira item, and an aqua value that no Jira item uses.
        /// </summary>
        internal void ValidateDictionary(DoJiraDictionaryEdit _jiraDict)
        {
            _jiraDict.UnmappedAquaItem = false;
            _jiraDict.UnmappedJiraItem = false;
            _jiraDict.DuplicateItemMapping = false;

            // SOAP version dictionaries are not checked, so their three flags stay cleared and the
            // per-value flags keep their previous state.
            if (IsSoap && _jiraDict.JiraDictionary.DictionaryType == DoJiraDictionary.DictionaryTypeEnum.Version)
            {
                return;
            }

            // Per-value flags are reset first, so the count below reflects only the current pairs.
            _jiraDict.AquaFieldValues.ForEach(a => { a.InUse = false; a.DuplicateUsage = false; });
            foreach (DoJiraDictionaryItemMapping dictionaryItemMapping in _jiraDict.Mappings)
            {
                if (dictionaryItemMapping.AquaItem.AquaItemValueId == -1)  // "not mapped"
                {
                    _jiraDict.UnmappedJiraItem = true;
                    continue;
                }

                if (dictionaryItemMapping.AquaItem.AquaItemValueId == -2)  // "(Create new)"
                {
                    continue;
                }

                // The second Jira item that reaches an aqua value marks it as a duplicate;
                // example: Jira "Open" and "New" both mapped to aqua "Open" set
                // DuplicateItemMapping and flag aqua "Open".
                if (dictionaryItemMapping.AquaItem.InUse)
                {
                    _jiraDict.DuplicateItemMapping = true;
                    dictionaryItemMapping.AquaItem.DuplicateUsage = true;
                }
                else
                {
                    dictionaryItemMapping.AquaItem.InUse = true;
                }
            }

            // Example: aqua values (null), (not mapped), A and B with only A used give
            // UnmappedAquaItem true, because B and the (null) entry -3 are both unused.
            _jiraDict.AquaFieldValues.ForEach(a => { _jiraDict.UnmappedAquaItem |= ((!a.InUse) && a.AquaItemValueId != -2 && a.AquaItemValueId != -1); }); // not  -2 (Create new) nor -1 (not mapped)
        }

        public List<DoJiraFieldMappingEdit> MappingsForEdit { get { return _MappingsForEdit; } }

        public List<string> BlockedAquaFieldTitlesInConf { get { return _BlockedAquaFieldTitlesInConf; } }

        public List<DoJiraDictionaryEdit> JiraDictionaryMappings { get { return _JiraDictionaryMappings; } }

        public Dictionary<string, MappingAquaFieldHolder> MappingAquaFieldsByProperty { get { return _MappingAquaFieldsByProperty; } }

        /// <summary>
        /// Creates one edit mapping per Jira field, dropping fields whose guessed category is
        /// Unmapped as well as the description field. Under SOAP it also drops read-only, user
        /// multi choice and text fields, and fields off the SOAP whitelist.
        /// </summary>
        private List<DoJiraFieldMappingEdit> CreateInitialFieldMappingList(List<Field> _fieldsFromJira)
        {
            List<DoJiraFieldMappingEdit> initialFieldMappings = new List<DoJiraFieldMappingEdit>();
            foreach (Field field in _fieldsFromJira)
            {
                DoJiraFieldMappingEdit fieldMapping = new DoJiraFieldMappingEdit(field, IsSoap);  // initializes with "best guess at data type"
                if (fieldMapping.FieldCategory == JiraFieldCategory.Unmapped ||
                    "description".Equals(fieldMapping.JiraFieldId))
                {
                    continue;
                }

                if (IsSoap)
                {
                    if (fieldMapping.JiraFieldReadOnly ||
                        fieldMapping.FieldCategory == JiraFieldCategory.UserMultiChoice ||
                        fieldMapping.FieldCategory == JiraFieldCategory.Text ||
                        !_JiraConfigurationHelper.IsOnSoapWhiteList(fieldMapping.JiraFieldId)
                       )
                    {
                        continue;
                    }
                }

                initialFieldMappings.Add(fieldMapping);
            }
            return initialFieldMappings;
        }

        #endregion

        #region properties
        
        public bool EnabledProjectSyncFieldInitialization
        {
            get { return _ProjectSyncFieldInitializationEnabled; }
            set { _ProjectSyncFieldInitializationEnabled = value; }
        }

        public bool EnabledMappingInitialization
        {
            get { return _MappingInitializationEnabled; }
            set { _MappingInitializationEnabled = value; }
        }

        public bool EnabledConnectionVerification
        {
            get { return _ConnectionVerificationEnabled; }
            set { _ConnectionVerificationEnabled = value; }
        }

        public bool EnabledProjectFieldInitialization
        {
            get { return _ProjectFieldInitializationEnabled; }
            set { _ProjectFieldInitializationEnabled = value; }
        }

        public bool EnabledDictionaryMappingInitialization
        {
            get { return _DictionaryMappingInitializationEnabled; }
            set { _DictionaryMappingInitializationEnabled = value; }
        }

        public bool EnabledTransitionInitialization
        {
            get { return _TransitionInitializationEnabled; }
            set { _TransitionInitializationEnabled = value; }
        }

        public bool EnabledGeneralInfoInitialization
        {
            get { return _GeneralInfoInitializationEnabled; }
            set { _GeneralInfoInitializationEnabled = value; }
        }

        /// <summary>
        /// Has no setter; the value is fixed by Init from the stored field mappings.
        /// </summary>
        public bool EnabledInitializationFromConfig
        {
            get { return _InitializationFromConfigEnabled; }
        }

        /// <summary>
        /// The module type is decided by an exact name. A type named neither way makes both IsSoap
        /// and IsRest false, so the dictionary page has no routed successor and PrepareForSave
        /// throws.
        /// </summary>
        public bool IsSoap
        {
            get { return _DoSyncModuleConfiguration.SyncModuleType.Name == "Jira Soap"; }
        }

        public bool IsRest
        {
            get { return _DoSyncModuleConfiguration.SyncModuleType.Name == "Jira Rest"; }
        }

        public Project AquaProject
        {
            get { return _AquaProject; }
        }

        public BaseObjectTemplate AquaBaseObjectTemplate
        {
            get { return _AquaBaseObjectTemplate; }
        }

        public ReferenceFieldSet AquaReferenceFieldSet
        {
            get { return _AquaReferenceFieldSet; }
        }

        #endregion

        #region other  

        // called before entering field mapping page
        internal void InitializeAquaProject()
        {
            // ProjectId.Value throws when no project is set. The project is loaded with its tree,
            // template and sub-templates because the folder template below needs all three.
            _AquaProject = SyncProjectManager.GetInstance().GetProjectWithContainersById(_DoSyncModuleConfiguration.ProjectId.Value, ProjectContainers.ProjectTree | ProjectContainers.ProjectTemplate | ProjectContainers.ProjectSubTemplates);

            // The tree cache supplies parent folder ids, or 0 when there is none, to
            // ProjectSubTemplatesTree, which yields the template in effect for the configured
            // folder.
            CachedProjectTree projectTreeCache = new CachedProjectTree(_AquaProject.Id, _AquaProject.ProjectTreeTransfer);
            ProjectSubTemplatesTree.ParentFolderGetter parentFolderGetter = (int folderId) => projectTreeCache.GetParentFolderId(folderId) ?? 0;
            ProjectTemplate projectTemplatepartial = new ProjectSubTemplatesTree(_AquaProject.ProjectTemplate, _AquaProject.ProjectSubTemplates, _AquaProject.ProjectSubTemplatesVersion, parentFolderGetter).GetProjectTemplatePerFolder(_DoSyncModuleConfiguration.FolderId);

            // The object template and the reference field set both come from that folder template,
            // and the object template is chosen by the issue type's aqua object type.
            _AquaBaseObjectTemplate = projectTemplatepartial.GetBaseObjectTemplateByType(_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.aquaObjectType);
            _AquaReferenceFieldSet = new ReferenceFieldSet(projectTemplatepartial);
            // A project missing from the result gets an empty sprint list, so the sprint loop in
            // _CreateNewDictionaryMapping sees an empty list rather than null.
            IDictionary<int, IList<Sprint>> aquaSprints = SyncProjectManager.GetInstance().GetSprintsForMultipleProjects(new[] { _DoSyncModuleConfiguration.ProjectId.Value }, false );
            _AquaSprints = aquaSprints.ContainsKey(_DoSyncModuleConfiguration.ProjectId.Value) ? aquaSprints[_DoSyncModuleConfiguration.ProjectId.Value] : new List<Sprint>();
            
            EnabledProjectSyncFieldInitialization = true;
        }

        /// <summary>
        /// Resolves the folder template the same way as InitializeAquaProject, but for any project,
        /// folder and object type, and returns the dictionary fields that have more than one live
        /// value. It works from its arguments only, not from controller state.
        /// </summary>
        internal List<SimpleAquaDictionaryField> GetDropDownFieldsWithValues(Project project, int folderid, ObjectType objectType)
        {
            List<SimpleAquaDictionaryField> allDropDownFields = new List<SimpleAquaDictionaryField>();

            CachedProjectTree projectTreeCache = new CachedProjectTree(project.Id, project.ProjectTreeTransfer);
            ProjectSubTemplatesTree.ParentFolderGetter parentFolderGetter = (int folderId) => projectTreeCache.GetParentFolderId(folderId) ?? 0;
            ProjectTemplate folderProjectTemplate = new ProjectSubTemplatesTree(project.ProjectTemplate, project.ProjectSubTemplates, project.ProjectSubTemplatesVersion, parentFolderGetter).GetProjectTemplatePerFolder(folderid);
            
            ReferenceFieldSet referenceFieldSet = new ReferenceFieldSet(folderProjectTemplate);
            foreach( AbstractField abstractField in referenceFieldSet.GetAllFieldsForObjectType(objectType) )
            {
                SimpleAquaDictionaryField simpleField = GetSimpleAquaDictionaryField(abstractField, objectType, folderProjectTemplate);

                // Example: a dictionary with one non-deleted value is left out; one with two or
                // more is kept.
                if (simpleField !=null && simpleField.Values.Count > 1)
                {
                    allDropDownFields.Add(simpleField);
                }
            }
            return allDropDownFields;
        }

        /// <summary>
        /// Only non-Status FieldDictionary fields that have a template title and an existing value
        /// set produce a result; its values keep template Position order and exclude deleted ones.
        /// </summary>
        private SimpleAquaDictionaryField GetSimpleAquaDictionaryField(AbstractField field, ObjectType objectType, ProjectTemplate folderProjectTemplate)
        {
            if (field is aqua.Fields.FieldDictionary)
            {
                aqua.Fields.FieldDictionary fieldDictionary = (aqua.Fields.FieldDictionary)field;
                BaseObjectTemplate baseObjectTemplate = folderProjectTemplate.GetBaseObjectTemplateByType(objectType);
                FieldTitle fieldTitle = baseObjectTemplate.GetFieldTitleByPropertyName(field.PropertyName);
                if ( fieldTitle != null && fieldDictionary.BaseObjectFieldMapping.Name != "Status" )
                {
                    SimpleAquaDictionaryField simpleDictionaryField = new SimpleAquaDictionaryField() { FieldProperty = field.BaseObjectFieldMapping.Name, FieldTitle = fieldTitle.Title };
                    FieldValueSet fvs = folderProjectTemplate.GetFieldValueSetByFVSUniqueId(fieldDictionary.FieldSetUniqueId);
                    if ( fvs != null )
                    {
                        foreach (FieldValue fieldValue in fvs.FieldValues.OrderBy( a => a.Position ))
                        {
                            if (fieldValue.Deleted)
                            {
                                continue;
                            }
                            simpleDictionaryField.Values.Add(new SimpleAquaDictionaryFieldValue() { Id = fieldValue.Id, Name = fieldValue.Name });
                        }
                        return simpleDictionaryField;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Looks up one dictionary field by property and returns its title with only the requested
        /// value. It returns null when the field is not a dictionary, has no title, is Status, or
        /// the value is deleted.
        /// </summary>
        public SimpleAquaDictionaryField GetTitleAndValueTitle(Project project, int folderid, ObjectType objectType, string property, int fieldvalueId)
        {
            // The folder template is resolved the same way as in GetDropDownFieldsWithValues.
            CachedProjectTree projectTreeCache = new CachedProjectTree(project.Id, project.ProjectTreeTransfer);
            ProjectSubTemplatesTree.ParentFolderGetter parentFolderGetter = (int folderId) => projectTreeCache.GetParentFolderId(folderId) ?? 0;
            ProjectTemplate folderProjectTemplate = new ProjectSubTemplatesTree(project.ProjectTemplate, project.ProjectSubTemplates, project.ProjectSubTemplatesVersion, parentFolderGetter).GetProjectTemplatePerFolder(folderid);

            ReferenceFieldSet referenceFieldSet = new ReferenceFieldSet(folderProjectTemplate);
            AbstractField abstractField = referenceFieldSet.GetFieldByBaseObjectPropertyName(property, objectType);
            if (abstractField is aqua.Fields.FieldDictionary)
            {
                aqua.Fields.FieldDictionary fieldDictionary = (aqua.Fields.FieldDictionary)abstractField;
                BaseObjectTemplate baseObjectTemplate = folderProjectTemplate.GetBaseObjectTemplateByType(objectType);
                FieldTitle fieldTitle = baseObjectTemplate.GetFieldTitleByPropertyName(abstractField.PropertyName);
                // Status is excluded here by PropertyName, whereas GetSimpleAquaDictionaryField
                // excludes it by BaseObjectFieldMapping.Name.
                if (fieldTitle != null && fieldDictionary.PropertyName != "Status")
                {
                    FieldValue fieldValue = folderProjectTemplate.GetFieldValue(fieldvalueId);
                    if (fieldValue.Deleted == false)
                    {
                        SimpleAquaDictionaryField simpleDictionaryField = new SimpleAquaDictionaryField() { FieldProperty = property, FieldTitle = fieldTitle.Title };
                        simpleDictionaryField.Values = new List<SimpleAquaDictionaryFieldValue>() { new SimpleAquaDictionaryFieldValue() { Id = fieldvalueId, Name = fieldValue.Name } };
                        return simpleDictionaryField;
                    }
                }
            }
            return null;
        }

        // called before entering dictionary mapping page ( first see if project and issue type are enough ) 
        internal void GetTransitionsForProjectAndIssueType(string _projectKey, long? _issueId )
        {
            // Does nothing when there is no issue type id. Otherwise it rebuilds the transition
            // mappings: a Jira transition is kept only when both its source and target Jira status
            // ids appear in _StatusDictionaryMapping, and it stores the aqua statuses those ids
            // are paired with.
            if (_issueId!=null)
            {
                Dictionary<long, MappingAquaDictionaryItem> aquaStatusByItemId = new Dictionary<long, MappingAquaDictionaryItem>();
                // InitializeDictionaryMappings must have run so that _StatusDictionaryMapping is
                // set; Add throws ArgumentException on a repeated Jira status id.
                foreach (DoJiraDictionaryItemMapping mapping in _StatusDictionaryMapping.Mappings)
                {
                    aquaStatusByItemId.Add(mapping.JiraItem.JiraItemId, mapping.AquaItem);
                }

                // Throws KeyNotFoundException when the project key is not among the loaded Jira
                // projects.
                BasicProject jiraProject = _JiraProjectsByKey[_projectKey];
                List<JiraTransitionHolder> transitionHolders = _JiraConfigurationHelper.GetTransitionsForProjectAndIssueType(_projectKey, jiraProject.Id, _issueId.Value.ToString());
                // Existing transition mappings are cleared first, so the list reflects only the
                // current project and issue type.
                _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.TransitionMappings.Clear();
                foreach (JiraTransitionHolder transitionHolder in transitionHolders)
                {
                    
                    MappingAquaDictionaryItem statusFromItem, statusToItem;
                    // Example: a transition from Jira status 1 to 3, with 1 paired to aqua "Open"
                    // and 3 to "Closed", becomes Open to Closed. If 3 is absent from the status
                    // dictionary, the transition is dropped; a status still at "(not mapped)" is
                    // stored with that entry.
                    if (aquaStatusByItemId.TryGetValue(transitionHolder.StatusFrom, out statusFromItem) && aquaStatusByItemId.TryGetValue(transitionHolder.StatusTo, out statusToItem))
                    {
                        _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.TransitionMappings.Add(new JiraTransitionMapping() { AquaStatusFrom = statusFromItem.AquaItemValueName, AquaStatusFromId = statusFromItem.AquaItemValueId, AquaStatusTo = statusToItem.AquaItemValueName, AquaStatusToId = statusToItem.AquaItemValueId, JiraTransitionId = transitionHolder.ActionId });
                    }
                }
            }
        }

        /// <summary>
        /// Fills the default name, activation and interval for a new configuration only; a loaded
        /// configuration keeps its stored values.
        /// </summary>
        internal void InitializeGeneralInfo()
        {
            if (!_InitializationFromConfigEnabled)
            {
                // Folder 0 uses the aqua project name; any other folder uses its path from
                // SyncTree.
                string _aquaProjectName = _DoSyncModuleConfiguration.FolderId == 0 ? _DoSyncModuleConfiguration.AquaProjectName : SyncTree.GetInstance().GetFolderById(_DoSyncModuleConfiguration.ProjectId.Value, _DoSyncModuleConfiguration.FolderId).Path;
                // Example: Jira key ABC and aqua project P give "Jira(ABC)<->aqua(P)".
                _DoSyncModuleConfiguration.Name = "Jira(" + _DoJiraConfiguration.JiraProjectKey + ")<->aqua(" + _aquaProjectName + ")";
                _DoSyncModuleConfiguration.Active = true;
                _DoSyncModuleConfiguration.SyncInterval = 30;
            }
        }

        /// <summary>
        /// Copies the edit state into the module's JiraSyncConfiguration and serializes it into
        /// ConfigurationXml, handling only REST. OAuth settings are normalized, the special aqua
        /// field links are resolved, and the field mappings are rebuilt from _MappingsForEdit plus
        /// a fixed Status mapping.
        /// </summary>
        private void PrepareForSave()
        {
            SyncModuleConfiguration syncModuleConfiguration = _DoSyncModuleConfiguration.GetSyncModuleConfiguration();
            JiraSyncConfiguration jiraSyncConfiguration = _DoJiraConfiguration.GetJiraSyncConfiguration();
            DoJiraIssueTypeSyncConfiguration doJiraIssueTypeSyncConfiguration = _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration;
            if (IsRest)
            {
                // Without OAuth2 the OAuth block is dropped entirely; with Azure AD the extra
                // header is dropped; otherwise the tenant is cleared and the header strings are
                // trimmed, with a blank extra header becoming null.
                if (_DoJiraConfiguration.UseOauth2)
                {
                    if (!_DoJiraConfiguration.Oauth2UseAzureAD)
                    {
                        jiraSyncConfiguration.JiraOauthConfiguration.TenantId = null;
                        // Example: ExtraHeader "  X-Key  " with value " v " becomes "X-Key" and
                        // "v"; a whitespace-only ExtraHeader clears both the header and its value.
                        if (String.IsNullOrWhiteSpace(jiraSyncConfiguration.JiraOauthConfiguration.ExtraHeader))
                        {
                            jiraSyncConfiguration.JiraOauthConfiguration.ExtraHeader = null;
                            jiraSyncConfiguration.JiraOauthConfiguration.ExtraHeaderValue = null;
                        }
                        else
                        {
                            jiraSyncConfiguration.JiraOauthConfiguration.ExtraHeader = jiraSyncConfiguration.JiraOauthConfiguration.ExtraHeader.Trim();
                            jiraSyncConfiguration.JiraOauthConfiguration.ExtraHeaderValue = jiraSyncConfiguration.JiraOauthConfiguration.ExtraHeaderValue.Trim();
                        }
                        jiraSyncConfiguration.JiraOauthConfiguration.TokenHeader = jiraSyncConfiguration.JiraOauthConfiguration.TokenHeader.Trim();
                        jiraSyncConfiguration.JiraOauthConfiguration.TokenHeaderPrefix = jiraSyncConfiguration.JiraOauthConfiguration.TokenHeaderPrefix.Trim();
                    }
                    else
                    {
                        jiraSyncConfiguration.JiraOauthConfiguration.ExtraHeader = null;
                        jiraSyncConfiguration.JiraOauthConfiguration.ExtraHeaderValue = null;
                    }
                }
                else
                {
                    jiraSyncConfiguration.JiraOauthConfiguration = null;
                }

                // UNMAPPED counts as no field, so the Jira id field is stored as null in that case
                // too.
                if (doJiraIssueTypeSyncConfiguration.JiraIdFieldInAquaEdit != null && doJiraIssueTypeSyncConfiguration.JiraIdFieldInAquaEdit.AquaFieldProperty != "UNMAPPED")
                {
                    jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.JiraIdFieldInAqua = doJiraIssueTypeSyncConfiguration.JiraIdFieldInAquaEdit.AquaFieldProperty;
                }
                else
                {
                    jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.JiraIdFieldInAqua = null;
                }

                // The version field link is stored whenever an edit value exists, without an
                // UNMAPPED check.
                jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.JiraVersionFieldInAqua = doJiraIssueTypeSyncConfiguration.JiraVersionFieldInAquaEdit != null ? doJiraIssueTypeSyncConfiguration.JiraVersionFieldInAquaEdit.AquaFieldProperty : null;

                // ParentIssueFieldInAquaEdit is read only for sub-task issue types and must be set
                // for them.
                if (doJiraIssueTypeSyncConfiguration.JiraIssueTypeIsSubTask)
                {
                    jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.ParentIssueFieldInAqua = doJiraIssueTypeSyncConfiguration.ParentIssueFieldInAquaEdit.AquaFieldProperty;
                }
                else
                {
                    jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.ParentIssueFieldInAqua = null;
                }
                // The link field follows the same UNMAPPED rule as the Jira id field.
                if (doJiraIssueTypeSyncConfiguration.JiraLinkFieldEdit != null && doJiraIssueTypeSyncConfiguration.JiraLinkFieldEdit.AquaFieldProperty != "UNMAPPED")
                {
                    jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.JiraLinkField = doJiraIssueTypeSyncConfiguration.JiraLinkFieldEdit.AquaFieldProperty;
                }
                else
                {
                    jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.JiraLinkField = null;
                }
                // The sync time field is stored whenever an edit value exists.
                if (doJiraIssueTypeSyncConfiguration.SyncTimeFieldInAquaEdit != null)
                {
                    jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.SyncTimeFieldInAqua = doJiraIssueTypeSyncConfiguration.SyncTimeFieldInAquaEdit.AquaFieldProperty;
                }
                else
                {
                    jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.SyncTimeFieldInAqua = null;
                }

                // A condition is stored only with a field and a positive value; otherwise it is
                // cleared to null and 0.
                if (doJiraIssueTypeSyncConfiguration.ConditionFieldInAquaEdit != null && doJiraIssueTypeSyncConfiguration.ConditionValueInAquaEdit > 0)
                {
                    jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.ConditionFieldInAqua = doJiraIssueTypeSyncConfiguration.ConditionFieldInAquaEdit;
                    jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.ConditionValueInAqua = doJiraIssueTypeSyncConfiguration.ConditionValueInAquaEdit;
                }
                else
                {
                    jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.ConditionFieldInAqua = null;
                    jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.ConditionValueInAqua = 0;
                }
                
                // Field mappings are rebuilt from scratch on every save, so removed edits do not
                // linger.
                jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.FieldMappings.Clear();

                foreach (DoJiraFieldMappingEdit fieldMapping in _MappingsForEdit)
                {
                    // UNMAPPED and CREATENEW selections produce no stored mapping.
                    if (fieldMapping.AquaItemField.AquaFieldProperty != "UNMAPPED" && fieldMapping.AquaItemField.AquaFieldProperty != "CREATENEW")
                    {
                        JiraFieldMapping jiraFieldMapping = new JiraFieldMapping();
                        // The category decides the stored type name and, for dictionaries, the
                        // value pairs; categories not listed, such as String and DateTime, leave
                        // JiraItemFieldName unset.
                        switch (fieldMapping.FieldCategory)
                        {
                            case JiraFieldCategory.Decimal:
                                jiraFieldMapping.JiraItemFieldName = "NumericWithoutDecimals";  //rest
                                break;
                            case JiraFieldCategory.DropDown:
                                jiraFieldMapping.JiraItemFieldName = "Dictionary";
                                // Sprint fields are flagged so that the stored dictionary is
                                // marked as a Jira sprint.
                                jiraFieldMapping.DictionaryItemMappings = _PrepareJiraDictionaryMappings(fieldMapping.AquaItemField.AquaFieldProperty, false, fieldMapping.JiraFieldIsSprint);
                                break;
                            case JiraFieldCategory.DropDownMultiChoice:
                                jiraFieldMapping.JiraItemFieldName = "Dictionary";
                                jiraFieldMapping.DictionaryItemMappings = _PrepareJiraDictionaryMappings(fieldMapping.AquaItemField.AquaFieldProperty, true, false);
                                break;
                            case JiraFieldCategory.User:
                            case JiraFieldCategory.UserMultiChoice:
                                jiraFieldMapping.JiraItemFieldName = "User";
                                break;
                             case JiraFieldCategory.Text:
                                // only for jira rest
                                break;
                        }
                        jiraFieldMapping.AquaItemFieldProperty = fieldMapping.AquaItemField.AquaFieldProperty;
                        jiraFieldMapping.FieldSyncDirection = fieldMapping.FieldSyncDirection;
                        jiraFieldMapping.JiraItemFieldId = fieldMapping.JiraFieldId;
                        jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.FieldMappings.Add(jiraFieldMapping);
                    }
                }

                // Status is always appended last and synced only toward aqua, using the status
                // dictionary edit.
                JiraFieldMapping jiraFieldMappingForStatus = new JiraFieldMapping();
                jiraFieldMappingForStatus.JiraItemFieldName = "Status";  // does not matter for rest
                jiraFieldMappingForStatus.DictionaryItemMappings = _PrepareJiraDictionaryMappings("Status", false, false);
                jiraFieldMappingForStatus.AquaItemFieldProperty = "Status";
                jiraFieldMappingForStatus.FieldSyncDirection = JiraFieldSyncDirection.ToAquaOnly;
                jiraFieldMappingForStatus.JiraItemFieldId = "status";
                jiraSyncConfiguration.JiraIssueTypeSyncConfiguration.FieldMappings.Add(jiraFieldMappingForStatus);
            }
            else
            {
                throw new NotImplementedException("Only jira REST syncs are supported anymore");
            }
            // The XML is written to the object returned by GetSyncModuleConfiguration, which
            // Finish then passes to SaveSync.
            syncModuleConfiguration.ConfigurationXml = jiraSyncConfiguration.ToXml();
        }

        /// <summary>
        /// Turns the first edit dictionary with the given aqua property into a stored
        /// JiraDictionaryMapping, or returns null when there is none. SOAP version and implicit
        /// dictionaries return their type with no value pairs. Otherwise the type is Default,
        /// upgraded for REST by the Automap and Autocreate flags, and each Jira item not at "(not
        /// mapped)" becomes an element mapping.
        /// </summary>
        private JiraDictionaryMapping _PrepareJiraDictionaryMappings(string _name, bool _multiChoice, bool _isJiraSprint)
        {
            foreach (DoJiraDictionaryEdit dictEdit in _JiraDictionaryMappings)
            {
                if (_name == dictEdit.AquaFieldProperty)
                {
                    JiraDictionaryMapping retVal = new JiraDictionaryMapping();
                    retVal.MultiChoice = _multiChoice;
                    retVal.JiraSprint = _isJiraSprint;
                    if (IsSoap && (dictEdit.JiraDictionary.DictionaryType == DoJiraDictionary.DictionaryTypeEnum.Version))
                    {
                        retVal.JiraDictionaryType = JiraDictionaryType.Version;
                        return retVal;
                    }

                    if (IsSoap && dictEdit.ImplicitMapping)
                    {
                        retVal.JiraDictionaryType = JiraDictionaryType.ImplicitMapping;
                        return retVal;
                    }

                    retVal.JiraDictionaryType = JiraDictionaryType.Default;
                    if (IsRest)
                    {
                        // Example: Automap on and Autocreate off give AutoMapNewValues; both on
                        // give AutoMapAndCreateNewValues; Autocreate alone stays Default.
                        if (dictEdit.Automap && !dictEdit.Autocreate)
                        {
                            retVal.JiraDictionaryType = JiraDictionaryType.AutoMapNewValues;
                        }

                        if (dictEdit.Automap && dictEdit.Autocreate)
                        {
                            retVal.JiraDictionaryType = JiraDictionaryType.AutoMapAndCreateNewValues;
                        }
                    }

                    foreach (DoJiraDictionaryItemMapping dictItemMapping in dictEdit.Mappings)
                    {
                        if (dictItemMapping.AquaItem.AquaItemValueId != -1) // not mapped
                        {
                            // The aqua null entry is written as the literal "--null--" with
                            // AQUA_NULL_ID, which _InitDictionaryMappingsFromConfig reads back as
                            // the null entry.
                            if (dictItemMapping.AquaItem.AquaItemValueId == -3)  // null
                            {
                                JiraDictionaryElementMapping jdemnull = new JiraDictionaryElementMapping();
                                jdemnull.AquaFieldValueName = "--null--";  // do not translate!!
                                jdemnull.AquaFieldValueId = JiraDictionaryElementMapping.AQUA_NULL_ID;
                                // The Jira -1 item is written under the name "--null--" with the
                                // id "-1"; any other Jira item keeps its own name.
                                jdemnull.JiraFieldValueName = dictItemMapping.JiraItem.JiraItemId != -1 ? dictItemMapping.JiraItem.JiraItemName : "--null--"; // do not translate!!
                                jdemnull.JiraFieldValueId = dictItemMapping.JiraItem.JiraItemId.ToString();
                                retVal.JiraDictionaryElementMappings.Add(jdemnull);
                            }
                            else
                            {
                                JiraDictionaryElementMapping jdem = new JiraDictionaryElementMapping();
                                jdem.AquaFieldValueName = dictItemMapping.AquaItem.AquaItemValueName;
                                jdem.AquaFieldValueId = dictItemMapping.AquaItem.AquaItemValueId;
                                jdem.JiraFieldValueName = dictItemMapping.JiraItem.JiraItemId != -1 ? dictItemMapping.JiraItem.JiraItemName : "--null--"; // do not translate!!
                                jdem.JiraFieldValueId = dictItemMapping.JiraItem.JiraItemId.ToString();
                                retVal.JiraDictionaryElementMappings.Add(jdem);
                            }
                        }
                    }
                    return retVal;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds the XML first, then saves through RemoteCall with NoRetries and returns the list
        /// that SaveSync gives back; an exception from PrepareForSave, such as for a non-REST
        /// module, stops the save.
        /// </summary>
        public IList<string> Finish()
        {
            PrepareForSave();
            return RemoteCall.Execute<IList<string>>(delegate
                                                 {
                                                     return (IList<string>)SyncConfigurationManager.SaveSync(_DoSyncModuleConfiguration.GetSyncModuleConfiguration());
                                                 }, RemoteCallParameters.NoRetries);
        }

        /// <summary>
        /// Marks each editable mapping visible when its Jira field id appears on a screen for the
        /// project and issue type; an empty screen set makes every field visible.
        /// </summary>
        internal void ApplyTypeScreenFields()
        {
            HashSet<string> allFieldsOnScreensForType = _JiraConfigurationHelper.GetFieldIdsFromScreens(_DoJiraConfiguration.JiraProjectKey, _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeId.Value, _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeName);
            foreach (DoJiraFieldMappingEdit _editFieldMapping in _MappingsForEdit)
            {
                _editFieldMapping.VisibleOnAnyScreen = allFieldsOnScreensForType.Count == 0 ? true : allFieldsOnScreensForType.Contains(_editFieldMapping.JiraFieldId);
            }
        }

        /// <summary>
        /// Picks the combo item for one field. An existing edit selection is matched by property;
        /// otherwise, for a loaded configuration, the stored value is matched by title (SOAP only)
        /// and then by property. With neither, the UNMAPPED holder is returned.
        /// </summary>
        internal MappingAquaFieldHolder FindMappingInItems(MappingAquaFieldHolder _editAquaField, string _configAquaField, ImageComboBoxItemCollection _items)
        {
            if (_editAquaField != null)// for editing, we replace min field with max fiels on items
            {
                foreach (ImageComboBoxItem item in _items)
                {
                    MappingAquaFieldHolder itemField = (MappingAquaFieldHolder)item.Value;
                    // Returns the item's own holder rather than _editAquaField, so the selection
                    // points at an object in the combo's item list.
                    if (itemField.AquaFieldProperty == _editAquaField.AquaFieldProperty)
                    { return itemField; }
                }
            }
            else if (EnabledInitializationFromConfig)
            {
                if (IsSoap)
                {
                    foreach (ImageComboBoxItem item in _items)
                    {
                        MappingAquaFieldHolder itemField = (MappingAquaFieldHolder)item.Value;
                        if (itemField.AquaFieldTitle == _configAquaField) // soap had title in config, for rest we had property...
                        { return itemField; }
                    }
                }
                foreach (ImageComboBoxItem item in _items)
                {
                    MappingAquaFieldHolder itemField = (MappingAquaFieldHolder)item.Value;
                    if (itemField.AquaFieldProperty == _configAquaField)
                    { return itemField; }
                }
            }
            // The fallback also applies when the edit value or the stored value is missing from
            // the items.
            return MappingAquaFieldsByProperty["UNMAPPED"];
        }
        #endregion
    }
}
