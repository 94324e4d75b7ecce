/*
 * Lets the user pick a Jira project and issue type, plus an aqua project, folder, item type, user
 * and an optional condition field and value. Three binding sources carry these choices onto the
 * configuration objects handed to Initialize, which must run before anything else.
 * InitializeOnSwitch then fills the lists from the wizard controller and the project manager and
 * tree singletons. Each selection handler commits its editor with DoValidate, rebuilds the lists
 * that depend on it and re-runs ValidateConfiguration, which paints invalid editors pink and sets
 * AllowNext. The condition lists are cached for the project, folder and object type they were
 * built for.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;

using aqua.SyncJira.Dto;

using aquaSyncConfiguration.Do.Jira;
using aquaSyncConfiguration.ManagerClasses;
using aquaSyncConfiguration.Data.ProjectTree;

using aqua.Dto.Tree;
using aqua.Dto.RightsManagement;
using aqua.Dto;

using aquaSyncConfiguration.Common.WizardControllers;
using DevExpress.Utils;
using aqua.SyncJira;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using aqua.Dto.Security;
using aquaSyncConfiguration.Data;

namespace aquaSyncConfiguration.Controls.Wizard.Jira
{
    public partial class WizardJiraPage3Project : WizardPageContent
    {
        private DoJiraConfiguration _DoJiraConfiguration;
        private JiraWizardController _JiraWizardController;
        private ProjectTreePopup _ProjectTreePopup;
        /// <summary>
        /// Project id the condition lists were last built for. It starts at 0, and
        /// InitializeAquaConditionfield only runs its check when the project id is above 0, so the
        /// first real project never matches and always triggers a load.
        /// </summary>
        private int _CurrentlyLoadedDictionariesForProjectId;
        /// <summary>
        /// Folder part of the condition cache key. Only when all three key fields match the current
        /// configuration does InitializeAquaConditionfield skip rebuilding.
        /// </summary>
        private int _CurrentlyLoadedDictionariesForFolderId = -1;
        private ObjectType _CurrentlyLoadedDictionariesForObjectType;
        /// <summary>
        /// Projects loaded with their class containers, keyed by id, so each project is fetched at
        /// most once between calls to Initialize.
        /// </summary>
        private Dictionary<int, Project> _LoadedProjectsById = new Dictionary<int, Project>();
        /// <summary>
        /// Fields currently offered in the condition field combo. The field handler searches this
        /// list by FieldProperty to fill the value combo. It stays null until the from-config
        /// branch or InitializeAquaConditionfield sets it.
        /// </summary>
        private List<SimpleAquaDictionaryField> _CurrentDictionaryFields;
        /// <summary>
        /// Keeps the aqua user warning to a single showing per page instance.
        /// </summary>
        bool _AquaUserWarningShown = false;

        public WizardJiraPage3Project()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both casts throw InvalidCastException if the controller is not a JiraWizardController or
        /// the specific configuration is not a DoJiraConfiguration. The designer bindings write
        /// into these objects whenever an editor calls DoValidate.
        /// </summary>
        public override void Initialize(Do.DoSyncModuleConfiguration _doSyncModuleConfiguration, IWizardController _wizardController)
        {
            // A fresh cache per configuration, so a project loaded earlier is not reused. It also
            // means the Add in the from-config branch never meets a key that is already present.
            _LoadedProjectsById = new Dictionary<int, Project>();

            _WizardController = _wizardController;

            _JiraWizardController = (JiraWizardController)_wizardController;
            _DoSyncModuleConfiguration = _doSyncModuleConfiguration;
            _DoJiraConfiguration = (DoJiraConfiguration)_doSyncModuleConfiguration.SpecificConfiguration;

            _BindingSourceJiraConfiguration.DataSource = _DoJiraConfiguration;
            _BindingSourceSyncModuleConfiguration.DataSource = _DoSyncModuleConfiguration;
            _BindingSourceJiraIssueTypeSyncConfiguration.DataSource = _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration;

            // The folder tree is built in code and hosted in a new popup container. The popup's
            // handlers supply both the display text and the result value, so the bound FolderId is
            // whatever HandleQueryResultValue returns.
            _ProjectTreePopup = new ProjectTreePopup();
            _ProjectTreePopup.Dock = DockStyle.Fill;
            _PopupContainerTree.Properties.PopupControl = new DevExpress.XtraEditors.PopupContainerControl();
            _PopupContainerTree.Properties.PopupControl.Controls.Add(_ProjectTreePopup);
            _PopupContainerTree.QueryDisplayText += new DevExpress.XtraEditors.Controls.QueryDisplayTextEventHandler(_ProjectTreePopup.HandleQueryDisplayText);
            _PopupContainerTree.QueryResultValue += new DevExpress.XtraEditors.Controls.QueryResultValueEventHandler(_ProjectTreePopup.HandleQueryResultValue);
            _ProjectTreePopup.FolderSelected += new EventHandler(_ProjectTreePopup_FolderSelected);

            // Reads _JiraWizardController.IsRest, so it must come after the cast above.
            InitializeStaticEntries();


            // When the page is filled from an existing configuration, the project, issue type,
            // item type and condition editors are locked. The aqua user and folder path stay
            // editable.
            if (_JiraWizardController.EnabledInitializationFromConfig)
            {
                _ComboBoxEditJiraProject.Properties.ReadOnly = true;
                _ComboBoxJiraIssueType.Properties.ReadOnly = true;
                _ComboBoxAquaProject.Properties.ReadOnly = true;
                _ComboBoxItemType.Properties.ReadOnly = true;
                _ImageComboBoxConditionField.ReadOnly = true;
                _ImageComboBoxConditionValue.ReadOnly = true;


                // A stored condition counts only when its field is non-null and its value id is
                // positive. ProjectId must then have a value, because .Value is read directly.
                if (_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionFieldInAqua != null && _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionValueInAqua > 0)
                {
                    Project project = SyncProjectManager.GetInstance().GetProjectWithContainersById(_DoSyncModuleConfiguration.ProjectId.Value, ProjectContainers.Classes);
                    _LoadedProjectsById.Add(_DoSyncModuleConfiguration.ProjectId.Value, project);
                    // The controller resolves the stored field and value to display titles. A null
                    // result sends the code to the else branch, which clears the edit copies.
                    SimpleAquaDictionaryField dictionaryField = _JiraWizardController.GetTitleAndValueTitle(project, _DoSyncModuleConfiguration.FolderId, _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.aquaObjectType, _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionFieldInAqua, _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionValueInAqua);
                    if (dictionaryField != null)
                    {
                        // Each combo gets exactly one entry: the stored field, and the first value
                        // of the returned field. This is enough to display the stored condition
                        // without loading every dictionary.
                        _ImageComboBoxConditionField.Properties.Items.Clear();
                        _ImageComboBoxConditionField.Properties.Items.Add(new ImageComboBoxItem(dictionaryField.FieldTitle, dictionaryField.FieldProperty));

                        _ImageComboBoxConditionValue.Properties.Items.Clear();
                        _ImageComboBoxConditionValue.Properties.Items.Add(new ImageComboBoxItem(dictionaryField.Values[0].Name, dictionaryField.Values[0].Id));
                        // The combos are bound to the Edit properties, so copying the stored
                        // values into them makes the combos show the stored condition.
                        _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionFieldInAquaEdit = _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionFieldInAqua;
                        _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionValueInAquaEdit = _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionValueInAqua;
                        // Recording the cache key means a later InitializeAquaConditionfield call,
                        // for example from QueryPopUp, returns early and keeps this single-entry
                        // list as long as project, folder and object type stay the same.
                        _CurrentlyLoadedDictionariesForProjectId = _DoSyncModuleConfiguration.ProjectId.Value;
                        _CurrentlyLoadedDictionariesForFolderId = _DoSyncModuleConfiguration.FolderId;
                        _CurrentlyLoadedDictionariesForObjectType = _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.aquaObjectType;

                        _CurrentDictionaryFields = new List<SimpleAquaDictionaryField>() { dictionaryField };
                    }
                    else
                    {
                        _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionFieldInAquaEdit = null;
                        _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionValueInAquaEdit = 0;
                    }
                }
                else
                {
                    _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionFieldInAquaEdit = null;
                    _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionValueInAquaEdit = 0;
                }
                _ImageComboBoxConditionField.ReadOnly = true;
                _ImageComboBoxConditionValue.ReadOnly = true;

            }
            else
            {
                _ComboBoxEditJiraProject.Properties.ReadOnly = false;
                _ComboBoxJiraIssueType.Properties.ReadOnly = false;
                _ComboBoxAquaProject.Properties.ReadOnly = false;
                _ComboBoxItemType.Properties.ReadOnly = false;
                _ImageComboBoxConditionField.ReadOnly = false;
                _ImageComboBoxConditionValue.ReadOnly = false;

            }

            // The page starts blocked. Only ValidateConfiguration, called from InitializeOnSwitch
            // and every handler, can enable Next.
            AllowNext = false;
        }

        /// <summary>
        /// Defect is always offered; Requirement is added only for a REST controller. Clearing
        /// first keeps repeated calls from duplicating entries.
        /// </summary>
        private void InitializeStaticEntries()
        {
            _ComboBoxItemType.Properties.Items.Clear();

            _ComboBoxItemType.Properties.Items.Add(new ImageComboBoxItem() { Value = ObjectType.Defect, Description = "Defect" });
            if (_JiraWizardController.IsRest)
            {
                _ComboBoxItemType.Properties.Items.Add(new ImageComboBoxItem() { Value = ObjectType.Requirement, Description = "Requirement" });
            }

        }

        /// <summary>
        /// Called each time the page is shown. The lists are filled before ValidateConfiguration
        /// runs, so the pink marks reflect the current values. The folder tree and user list depend
        /// on the ProjectId already stored.
        /// </summary>
        public override void InitializeOnSwitch()
        {
            InitializeJiraProjects();
            InitializeIssueTypes();
            InitializeAquaProjects();
            InitializeAquaProjectFolders();
            InitializeAquaProjectUsers();

            ValidateConfiguration();

            //Empty popup for display
            this._PopupContainerTree.ShowPopup();
            this._PopupContainerTree.ClosePopup();

            // These flags are raised on every visit to the page, whether or not any selection
            // changed.
            _JiraWizardController.EnabledProjectFieldInitialization = true;
            _JiraWizardController.EnabledGeneralInfoInitialization = true;

            // In from-config mode, the edit copies are restored from the stored condition on every
            // visit. This undoes any clearing done since Initialize.
            if (_JiraWizardController.EnabledInitializationFromConfig)
            {
                _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionFieldInAquaEdit = _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionFieldInAqua;
                _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionValueInAquaEdit = _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionValueInAqua;
            }
        }

        private void InitializeAquaProjects()
        {
            _ComboBoxAquaProject.Properties.Items.Clear();

            // Entries are sorted by name. Each item's value is the project id, which matches the
            // ProjectId binding.
            foreach (Project project in SyncProjectManager.GetInstance().Projects.OrderBy(a => a.Name))
            {
                _ComboBoxAquaProject.Properties.Items.Add(new ImageComboBoxItem() { Value = project.Id, Description = project.Name });
            }
        }

        private void InitializeJiraProjects()
        {
            _ComboBoxEditJiraProject.Properties.Items.Clear();

            foreach (KeyValuePair<string, JIRC.Domain.BasicProject> kvp in _JiraWizardController.JiraProjectsByKey.OrderBy(a => a.Value.Name))
            {
                // A project key missing from the issue type map gets a suffix, for example "Alpha
                // (ALP) Permission denied or Project deleted". DrawItem uses the same test to
                // paint the row pink.
                string msg2 = _JiraWizardController.JiraIssueTypesByProjectKey.ContainsKey(kvp.Key) ? "" : " Permission denied or Project deleted";
                ImageComboBoxItem item = new ImageComboBoxItem() { Value = kvp.Key, Description = kvp.Value.Name + " (" + kvp.Key + ")" + msg2 };

                _ComboBoxEditJiraProject.Properties.Items.Add(item);
            }
        }

        private void InitializeIssueTypes()
        {
            _ComboBoxJiraIssueType.Properties.Items.Clear();

            // With no Jira project key stored, the issue type list stays empty.
            if (_DoJiraConfiguration.JiraProjectKey != null)
            {
                InitializeIssueTypesOnProjectSelection(_DoJiraConfiguration.JiraProjectKey);
            }
        }

        private void InitializeIssueTypesOnProjectSelection(string _projectKey)
        {
            _ComboBoxJiraIssueType.Properties.Items.Clear();

            // An unknown or null key leaves the list cleared and empty.
            if (_projectKey == null || !_JiraWizardController.JiraIssueTypesByProjectKey.ContainsKey(_projectKey))
            {
                return;
            }

            // Types are ordered by their string id, so "10" comes before "9". Ids that do not
            // parse as a long are skipped, because item values must be longs to match
            // JiraIssueTypeId. A description reads like "Bug(ID:1) - A problem".
            foreach (JiraIssuetypeInfo info in _JiraWizardController.JiraIssueTypesByProjectKey[_projectKey].OrderBy(a => a.id))
            {
                long? valueAsLong = null;

                if (long.TryParse(info.id, out long l))
                {
                    valueAsLong = l;
                    _ComboBoxJiraIssueType.Properties.Items.Add(new ImageComboBoxItem() { Value = valueAsLong, Description = string.Format("{0}(ID:{1}) - {2}", info.name, info.id, info.description) });
                }
            }

            // In from-config mode, if the configured id is not among the project's types, a
            // placeholder item carrying that id is added so the locked combo can still display it.
            // ValidateConfiguration still marks this case pink, because it checks the same map.
            if (_JiraWizardController.EnabledInitializationFromConfig && !_JiraWizardController.JiraIssueTypesByProjectKey[_projectKey].Any(it => it.id == _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeId?.ToString()))
            {
                _ComboBoxJiraIssueType.Properties.Items.Add(new ImageComboBoxItem() { Value = _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeId, Description = string.Format("Unknown(ID:{0}) - The configured issue type is no longer present in the Jira project", _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeId) });
            }
        }

        private void InitializeAquaProjectFolders()
        {
            // A null ProjectId compares as false, so the tree is loaded only for a real project,
            // with the current FolderId preselected.
            if (_DoSyncModuleConfiguration.ProjectId > 0)
            {
                ProjectTreeWrapper wrap = SyncTree.GetInstance().GetProjectTreeWrapperId(_DoSyncModuleConfiguration.ProjectId.Value);

                _ProjectTreePopup.SetTreeData(wrap.ProjectTree, _DoSyncModuleConfiguration.FolderId);
            }
        }

        private void InitializeAquaProjectUsers()
        {
            _ComboBoxAquaUser.Properties.Items.Clear();

            if (_DoSyncModuleConfiguration.ProjectId > 0)
            {
                // Only members assigned the Manager role are offered. Their user names are looked
                // up through UsersById and used as both value and text, matching the AquaUserLogin
                // binding.
                foreach (ProjectUserAssignment pua in SyncProjectManager.GetInstance().GetPreloadedProjectById(_DoSyncModuleConfiguration.ProjectId).ProjectUsers.ProjectUserAssignments)
                {
                    if (pua.Role.Id == (int)eProjectRoles.Manager)
                    {
                        User user = SyncProjectManager.GetInstance().UsersById[pua.User.Id];
                        _ComboBoxAquaUser.Properties.Items.Add(new ImageComboBoxItem() { Value = user.UserName, Description = user.UserName });
                    }
                }
            }
        }

        private void InitializeAquaConditionfield()
        {
            if (_DoSyncModuleConfiguration.ProjectId.HasValue && _DoSyncModuleConfiguration.ProjectId.Value > 0)
            {
                // Rebuilding happens only when the project, folder or object type differs from the
                // last load.
                if (_CurrentlyLoadedDictionariesForProjectId == _DoSyncModuleConfiguration.ProjectId && _CurrentlyLoadedDictionariesForFolderId == _DoSyncModuleConfiguration.FolderId && _CurrentlyLoadedDictionariesForObjectType == _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.aquaObjectType)
                {
                    return;
                }

                // A change of context clears the edit copies, so a field or value chosen for the
                // previous project, folder or type does not carry over.
                _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionFieldInAquaEdit = null;
                _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionValueInAquaEdit = 0;

                _CurrentlyLoadedDictionariesForProjectId = _DoSyncModuleConfiguration.ProjectId.Value;
                _CurrentlyLoadedDictionariesForFolderId = _DoSyncModuleConfiguration.FolderId;
                _CurrentlyLoadedDictionariesForObjectType = _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.aquaObjectType;

                _ImageComboBoxConditionField.Properties.Items.Clear();
                _ImageComboBoxConditionValue.Properties.Items.Clear();

                // A first item with empty text and value lets the user choose no condition. The
                // value combo stays empty until a field is picked.
                _ImageComboBoxConditionField.Properties.Items.Add(new ImageComboBoxItem(String.Empty, String.Empty));

                _CurrentDictionaryFields = GetDropDownFieldListForCondition();
                if (_CurrentDictionaryFields.Count() > 0)
                {
                    foreach (SimpleAquaDictionaryField fieldInfo in _CurrentDictionaryFields)
                    {
                        _ImageComboBoxConditionField.Properties.Items.Add(new ImageComboBoxItem(fieldInfo.FieldTitle, fieldInfo.FieldProperty));
                    }
                }
            }

        }

        private void _ProjectTreePopup_FolderSelected(object sender, EventArgs e)
        {
            this._PopupContainerTree.ClosePopup();
            // DoValidate writes the popup's value into FolderId before the condition reload and
            // validation read it.
            this._PopupContainerTree.DoValidate();
            InitializeAquaConditionfield();

            ValidateConfiguration();
        }

        private void _ComboBoxJiraIssueType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // DoValidate stores the chosen id in JiraIssueTypeId before the lookup below. If the
            // id is not in the project's metadata, as with the placeholder item, the name and
            // subtask flag keep their previous values.
            _ComboBoxJiraIssueType.DoValidate();

            JiraIssuetypeInfo projectIssueType = null;
            if (_DoJiraConfiguration.JiraProjectKey != null && _JiraWizardController.JiraIssueTypesByProjectKey.ContainsKey(_DoJiraConfiguration.JiraProjectKey))
            {
                projectIssueType = _JiraWizardController.JiraIssueTypesByProjectKey[_DoJiraConfiguration.JiraProjectKey].Where(a => a.id == _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeId?.ToString()).FirstOrDefault();
            }

            if (projectIssueType != null)
            {
                _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeName = projectIssueType.name;
                // The read-only Is Subtask check box shows this flag through its binding.
                _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeIsSubTask = projectIssueType.subtask;
            }


            ValidateConfiguration();

            // Any change here marks the mapping and sync field pages for reinitialization.
            _JiraWizardController.EnabledMappingInitialization = true;
            _JiraWizardController.EnabledProjectSyncFieldInitialization = true;
        }

        private void _ComboBoxItemType_SelectedIndexChanged(object sender, EventArgs e)
        {
            _ComboBoxItemType.DoValidate();
            // The item type is part of the condition cache key, so changing it reloads the
            // condition fields.
            InitializeAquaConditionfield();

            ValidateConfiguration();

            _JiraWizardController.EnabledMappingInitialization = true;
            _JiraWizardController.EnabledProjectSyncFieldInitialization = true;
        }

        private void _ComboBoxAquaProject_SelectedIndexChanged(object sender, EventArgs e)
        {
            _ComboBoxAquaProject.DoValidate();
            // The folder is reset to 0 and the aqua user cleared, since both belonged to the
            // previous project. The tree, user list, project name and condition fields are then
            // rebuilt for the new project.
            _DoSyncModuleConfiguration.FolderId = 0;

            InitializeAquaProjectFolders();
            // Redraws the path text so it matches the tree just loaded and the reset folder.
            this._PopupContainerTree.RefreshEditValue();
            InitializeAquaProjectUsers();
            _DoJiraConfiguration.AquaUserLogin = null;
            // Takes the name from the selected item's description, or null when nothing is
            // selected.
            _DoSyncModuleConfiguration.AquaProjectName = (_ComboBoxAquaProject.SelectedItem as ImageComboBoxItem)?.Description;

            InitializeAquaConditionfield();

            ValidateConfiguration();

            _JiraWizardController.EnabledMappingInitialization = true;
            _JiraWizardController.EnabledProjectSyncFieldInitialization = true;
        }

        private void _ComboBoxEditJiraProject_SelectedIndexChanged(object sender, EventArgs e)
        {
            _ComboBoxEditJiraProject.DoValidate();

            // JiraIssueTypeId is not reset here. ValidateConfiguration accepts it only if the new
            // project lists the same id.
            InitializeIssueTypesOnProjectSelection(_DoJiraConfiguration.JiraProjectKey);

            ValidateConfiguration();

            _JiraWizardController.EnabledMappingInitialization = true;
            _JiraWizardController.EnabledProjectSyncFieldInitialization = true;
        }

        /// <summary>
        /// Shared handler; the designer wires it only to the aqua user combo. The pattern match
        /// ignores any other kind of sender.
        /// </summary>
        private void _ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (sender is ImageComboBoxEdit item)
            {
                item.DoValidate();
                ValidateConfiguration();

                _JiraWizardController.EnabledMappingInitialization = true;
                _JiraWizardController.EnabledProjectSyncFieldInitialization = true;

                // The warning appears after the first selection change only; the flag suppresses
                // it from then on.
                if (!_AquaUserWarningShown)
                {
                    XtraMessageBox.Show(item, "Warning!\r\nThe selected aqua user should only be used for syncing.\r\nManually editing items with this user\r\n will interfere with sync logic.", "Warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    _AquaUserWarningShown = true;
                }
            }
        }

        /// <summary>
        /// Next is allowed only if all of these hold: a Jira project key is set; the issue type
        /// exists in that project's map; an aqua project is set and its folder is found in
        /// SyncTree; and the aqua user is non-empty. For example, right after the aqua project
        /// changes, FolderId is 0, so unless GetFolderById finds folder 0 the path turns pink and
        /// Next stays disabled.
        /// </summary>
        private void ValidateConfiguration()
        {
            bool allow = true;

            if (_DoJiraConfiguration.JiraProjectKey != null)
            {
                _ComboBoxEditJiraProject.Properties.Appearance.BackColor = Color.Empty;
            }
            else
            {
                allow = false;
                _ComboBoxEditJiraProject.Properties.Appearance.BackColor = Color.LightPink;
            }

            // With no issue type map, the issue type check is skipped entirely: the combo keeps
            // its color and does not block Next.
            if (_JiraWizardController.JiraIssueTypesByProjectKey != null)
            {
                if (_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeId != null && _DoJiraConfiguration.JiraProjectKey != null && _JiraWizardController.JiraIssueTypesByProjectKey.ContainsKey(_DoJiraConfiguration.JiraProjectKey) && _JiraWizardController.JiraIssueTypesByProjectKey[_DoJiraConfiguration.JiraProjectKey].Any(a => a.id == _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeId.ToString()))
                {
                    _ComboBoxJiraIssueType.Properties.Appearance.BackColor = Color.Empty;
                }
                else
                {
                    allow = false;
                    _ComboBoxJiraIssueType.Properties.Appearance.BackColor = Color.LightPink;
                }
            }

            if (_DoSyncModuleConfiguration.ProjectId != null)
            {
                _ComboBoxAquaProject.Properties.Appearance.BackColor = Color.Empty;

                if (SyncTree.GetInstance().GetFolderById(_DoSyncModuleConfiguration.ProjectId.Value, _DoSyncModuleConfiguration.FolderId) != null)
                {
                    _PopupContainerTree.Properties.Appearance.BackColor = Color.Empty;
                }
                else
                {
                    allow = false;
                    _PopupContainerTree.Properties.Appearance.BackColor = Color.LightPink;
                }
            }
            else
            {
                allow = false;
                _ComboBoxAquaProject.Properties.Appearance.BackColor = Color.LightPink;
            }

            if (_DoJiraConfiguration.AquaUserLogin != null && _DoJiraConfiguration.AquaUserLogin.Length > 0)
            {
                _ComboBoxAquaUser.Properties.Appearance.BackColor = Color.White;
            }
            else
            {
                allow = false;
                _ComboBoxAquaUser.Properties.Appearance.BackColor = Color.LightPink;
            }

            AllowNext = allow;
        }

        /// <summary>
        /// Colors JiraProjects without assigned issuetypes pink
        /// </summary>
        private void _ComboBoxEditJiraProject_DrawItem(object sender, ListBoxDrawItemEventArgs e)
        {
            // Only items whose value is a string, meaning Jira keys, are checked. The pink
            // rectangle is filled first and the default drawing is layered over it. Handled stops
            // the editor from drawing the row again.
            if (e.Item is ImageComboBoxItem item && item.Value is string str)
            {
                if (!_JiraWizardController.JiraIssueTypesByProjectKey.ContainsKey(str))
                {
                    e.Graphics.FillRectangle(new SolidBrush(Color.LightPink), e.Bounds);

                    e.DefaultDraw();
                    e.Handled = true;
                }
            }
        }

        private void _ImageComboBoxConditionField_QueryPopUp(object sender, CancelEventArgs e)
        {
            // Builds the condition lists lazily when the dropdown opens. The cache key makes
            // repeat openings return at once. The popup itself is never cancelled.
            InitializeAquaConditionfield();
        }

        private List<SimpleAquaDictionaryField> GetDropDownFieldListForCondition()
        {
            if(_DoSyncModuleConfiguration.ProjectId.HasValue)
            {
                // The project is taken from the cache if present; otherwise it is loaded once and
                // stored.
                if(!_LoadedProjectsById.TryGetValue(_DoSyncModuleConfiguration.ProjectId.Value, out Project project))
                {
                    project = SyncProjectManager.GetInstance().GetProjectWithContainersById(_DoSyncModuleConfiguration.ProjectId.Value, ProjectContainers.Classes);
                    _LoadedProjectsById.Add(_DoSyncModuleConfiguration.ProjectId.Value, project);
                }
                // Keeps only fields offering more than one value, sorted by title. A field with
                // values [Open] is dropped; one with [Open, Closed] is kept.
                return _JiraWizardController.GetDropDownFieldsWithValues(project, _DoSyncModuleConfiguration.FolderId, _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.aquaObjectType).Where(a => a.Values.Count > 1).OrderBy(a => a.FieldTitle).ToList();
            }

            // With no project selected, the result is an empty list.
            return new List<SimpleAquaDictionaryField>();
        }

        private void _ImageComboBoxConditionField_SelectedIndexChanged(object sender, EventArgs e)
        {
            // DoValidate stores the selected field in ConditionFieldInAquaEdit before the value
            // list is rebuilt from it.
            _ImageComboBoxConditionField.DoValidate();

            _ImageComboBoxConditionValue.Properties.Items.Clear();

            // The empty choice clears the value list and adds nothing back. A real field gets an
            // empty first item, followed by its values.
            if (!String.IsNullOrEmpty(_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionFieldInAquaEdit))
            {
                _ImageComboBoxConditionValue.Properties.Items.Add(new ImageComboBoxItem(String.Empty, String.Empty));

                SimpleAquaDictionaryField selectedDictionaryField = _CurrentDictionaryFields.FirstOrDefault(a => a.FieldProperty == _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionFieldInAquaEdit);
                if (selectedDictionaryField != null)
                {
                    foreach (SimpleAquaDictionaryFieldValue fieldValue in selectedDictionaryField.Values)
                    {
                        // The third argument is the image index; -1 means no image, and the value
                        // is the dictionary value id.
                        _ImageComboBoxConditionValue.Properties.Items.Add(new ImageComboBoxItem(fieldValue.Name, fieldValue.Id, -1));
                    }
                }
            }
        }
    }
}
