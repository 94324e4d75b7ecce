/*
 * Provides a wizard page that edits one Jira sync configuration: the Jira project and issue type,
 * the aqua project, folder, item type and user, and the sync name, interval and active flag.
 * Initialize points three binding sources at the configuration objects, builds the Jira wrapper
 * and fills every list in a fixed order. Each edit handler commits its control's value with
 * DoValidate or EndEdit and then reruns ValidateConfiguration, which recolours the fields, shows
 * or hides the collision and duplicate labels and sets IsSaveEnabled. SaveClicked prepares the
 * configuration through the wrapper and sends it in one remote call. The handlers read the fields
 * that Initialize sets, so Initialize must run before any edit.
 */
namespace aquaSyncConfiguration.Controls.Wizard.Jira
{
    using aqua.Dto;
    using aqua.Dto.RightsManagement;
    using aqua.Dto.Tree;
    using aquaSyncConfiguration.Common.Jira;
    using aquaSyncConfiguration.Connectivity.Remote;
    using aquaSyncConfiguration.Controls.Copy;
    using aquaSyncConfiguration.Data.ProjectTree;
    using aquaSyncConfiguration.Do;
    using aquaSyncConfiguration.Do.Jira;
    using aquaSyncConfiguration.Forms;
    using aquaSyncConfiguration.ManagerClasses;
    using static aquaSyncConfiguration.ManagerClasses.InterfaceManager;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraEditors.Repository;
    using JIRC.Domain;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// User Control to manage wizard functionality
    /// </summary>
    public class CopyDialogContentJira : CopyDialogContent
    {
        #region Private Variables
        /// <summary>
        /// Configuration Wrapper to Jira Specific Functionality
        /// </summary>
        private DoJiraConfiguration _DoJiraConfiguration;


        /// <summary>
        /// wrapper for jira specific stuff
        /// </summary>
        private JiraConfigurationWrapper _JiraConfigurationWrapper;

        /// <summary>
        /// Contains the TreeSelction Popup
        /// </summary>
        private ProjectTreePopup _ProjectTreePopup;
        #endregion


        /// <summary>
        /// Ctor.
        /// </summary>
        public CopyDialogContentJira()
            : base()
        {
            // Creates the controls, layout items and binding sources, and wires the name and
            // active-flag handlers. The binding sources have no data source until Initialize
            // assigns one.
            InitializeComponent();
        }

        /// <summary>
        /// Start binding the logic to wizard and dataobject
        /// </summary>
        /// <param name="_doSyncModuleConfiguration"></param>
        public override void Initialize(DoSyncModuleConfiguration _doSyncModuleConfiguration)
        {
            // The configuration objects must be set before the wrapper and the binding sources,
            // which read them.
            this._DoSyncModuleConfiguration = _doSyncModuleConfiguration;
            // The specific configuration must be a DoJiraConfiguration, or this cast throws
            // InvalidCastException.
            this._DoJiraConfiguration = (DoJiraConfiguration)_doSyncModuleConfiguration.SpecificConfiguration;

            // Feeds the Jira project box (JiraProjectKey) and the user box (AquaUserLogin) through
            // their designer bindings.
            _BindingSourceJiraConfiguration.DataSource = _DoJiraConfiguration;
            // Feeds the name, interval, active flag, project id and folder id bindings.
            _BindingSourceSyncModuleConfiguration.DataSource = _DoSyncModuleConfiguration;
            // Feeds the item type (aquaObjectType), issue type id and read-only subtask flag
            // bindings.
            _BindingSourceJiraIssueTypeSyncConfiguration.DataSource = _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration;
            // The wrapper is built from the already assigned configuration; every Initialize step
            // below relies on it.
            this._JiraConfigurationWrapper = new JiraConfigurationWrapper(this._DoSyncModuleConfiguration);

            // The tree popup is created here, not in the designer, so it can be given the project
            // tree later. The two query handlers let it turn the bound folder id into display text
            // and back.
            this._ProjectTreePopup = new ProjectTreePopup();
            // Fill docking lets the tree take up the whole popup area.
            this._ProjectTreePopup.Dock = DockStyle.Fill;
            // A new container is created on each Initialize call, and the tree popup becomes its
            // only child.
            _PopupContainerTree.Properties.PopupControl = new PopupContainerControl();
            _PopupContainerTree.Properties.PopupControl.Controls.Add(_ProjectTreePopup);
            _PopupContainerTree.QueryDisplayText += _ProjectTreePopup.HandleQueryDisplayText;
            _PopupContainerTree.QueryResultValue += _ProjectTreePopup.HandleQueryResultValue;

            // Order matters: folders and users depend on the project id that is already in the
            // configuration.
            this.InitializeStaticEntries();
            this.InitializeJiraProjects();
            this.InitializeIssueTypes();
            // The aqua project list comes from SyncProjectManager, not from the Jira wrapper.
            this.InitializeAquaProjects();
            this.InitializeAquaProjectFolders();
            this.InitializeAquaProjectUsers();

            // Save stays off until the first validation run, which only an edit starts.
            this.IsSaveEnabled = false;

            /* Register Event Handlers */
            this._ComboBoxAquaUser.SelectedIndexChanged += this._ComboBox_SelectedIndexChanged;
            // The lists are filled and the stored user is selected before these handlers are
            // attached, so that selection runs no validation during Initialize.
            this._ComboBoxItemType.SelectedIndexChanged += this._ComboBoxItemType_SelectedIndexChanged;
            this._ComboBoxJiraIssueType.SelectedIndexChanged += this._ComboBoxJiraIssueType_SelectedIndexChanged;
            this._ComboBoxAquaProject.SelectedIndexChanged += this._ComboBoxAquaProject_SelectedIndexChanged;
            // The Jira project box and the user box share one generic handler; the item type,
            // issue type and project boxes have their own.
            this._ComboBoxEditJiraProject.SelectedIndexChanged += this._ComboBox_SelectedIndexChanged;
            // The popup raises FolderSelected when a folder is picked in the tree.
            this._ProjectTreePopup.FolderSelected += this._ProjectTreePopup_FolderSelected;
        }

        /// <summary>
        /// Fills the item type list. Only the REST connection offers Requirement, TestCase and
        /// TestScenario; otherwise Defect is the only choice. Needs the wrapper, so it must run
        /// after it is created.
        /// </summary>
        private void InitializeStaticEntries()
        {
            // The list is cleared first, so calling this again does not duplicate entries.
            this._ComboBoxItemType.Properties.Items.Clear();
            // Each item's value is an ObjectType, so it can match the bound aquaObjectType
            // directly.
            this._ComboBoxItemType.Properties.Items.Add(new ImageComboBoxItem() { Value = ObjectType.Defect, Description = "Defect" });
            if (this._JiraConfigurationWrapper.IsRest)
            {
                this._ComboBoxItemType.Properties.Items.Add(new ImageComboBoxItem() { Value = ObjectType.Requirement, Description = "Requirement" });
                this._ComboBoxItemType.Properties.Items.Add(new ImageComboBoxItem() { Value = ObjectType.TestCase, Description = "TestCase" });
                this._ComboBoxItemType.Properties.Items.Add(new ImageComboBoxItem() { Value = ObjectType.TestScenario, Description = "TestScenario" });
            }
        }

        /// <summary>
        /// Loads all available projects from aqua
        /// </summary>
        private void InitializeAquaProjects()
        {
            // Each item's value is the project id, which the designer binding compares with the
            // configuration's ProjectId.
            this._ComboBoxAquaProject.Properties.Items.Clear();
            // Every project the manager holds is offered, in the order the manager returns them.
            foreach (aqua.Dto.Tree.Project entry in SyncProjectManager.GetInstance().Projects)
            {
                this._ComboBoxAquaProject.Properties.Items.Add(new ImageComboBoxItem() { Value = entry.Id, Description = entry.Name });
            }
        }

        /// <summary>
        /// Loads all projects from Jira
        /// </summary>
        private void InitializeJiraProjects()
        {
            // The list is cleared before reloading, so entries from an earlier Initialize do not
            // remain.
            this._ComboBoxEditJiraProject.Properties.Items.Clear();
            // Each Jira project is shown as "Name(KEY)", for example "Demo(DEM)", and stores the
            // key as its value.
            foreach (KeyValuePair<string, BasicProject> keyValuePair in this._JiraConfigurationWrapper.GetJiraProjectsByKey(true))
            {
                // The key, not the name, is what the binding writes into JiraProjectKey.
                this._ComboBoxEditJiraProject.Properties.Items.Add(new ImageComboBoxItem() { Value = keyValuePair.Key, Description = keyValuePair.Value.Name + "(" + keyValuePair.Key + ")" });
            }
        }

        /// <summary>
        /// Loads the available Jira issue types
        /// </summary>
        private void InitializeIssueTypes()
        {
            this._ComboBoxJiraIssueType.Properties.Items.Clear();

            // The dictionary is keyed by the nullable issue type id that the issue type box is
            // bound to.
            Dictionary<long?, IssueType> issueTypes = this._JiraConfigurationWrapper.GetJiraIssueTypesByKey(true);
            // Issue types are listed in ascending id order; the description shows name, id and
            // text, for example "Bug(ID:1) - A problem".
            foreach (long? issueTypeId in issueTypes.Keys.OrderBy(a => a))
            {
                // The key comes from the same dictionary, so this lookup always finds an entry.
                IssueType issueType = issueTypes[issueTypeId];
                // The value stays a long? so it compares equal to the bound JiraIssueTypeId.
                this._ComboBoxJiraIssueType.Properties.Items.Add(new ImageComboBoxItem()
                {
                    Value = issueTypeId,
                    Description = string.Format("{0}(ID:{1}) - {2}", issueType.Name, issueType.Id, issueType.Description)
                });
            }
        }

        /// <summary>
        /// Loads the project folders of the selected userproject and selcts the current folder.
        /// </summary>
        private void InitializeAquaProjectFolders()
        {
            // A null project id compares as false here, so nothing is loaded until a project is
            // chosen.
            if (this._DoSyncModuleConfiguration.ProjectId > 0)
            {
                // The earlier "> 0" test succeeds only when ProjectId has a value, so .Value
                // cannot throw here.
                ProjectTreeWrapper projectTreeWrapper = SyncTree.GetInstance().GetProjectTreeWrapperId(this._DoSyncModuleConfiguration.ProjectId.Value);
                // SetTreeData returns the folder id it selected, and that id is written back into
                // the configuration.
                this._DoSyncModuleConfiguration.FolderId = this._ProjectTreePopup.SetTreeData(projectTreeWrapper.ProjectTree, this._DoSyncModuleConfiguration.FolderId);
                //close tree
                if (this.Visible)
                {
                    // Only done while the page is visible. Opening and closing the popup once
                    // takes it through one open cycle without leaving it open.
                    _PopupContainerTree.ShowPopup();
                    _PopupContainerTree.ClosePopup();
                }
            }
        }

        /// <summary>
        /// Loads the project users of the selected userproject and selects the current user.
        /// </summary>
        private void InitializeAquaProjectUsers()
        {
            // The list is cleared even when no project is set, so a missing project leaves the
            // user box empty.
            this._ComboBoxAquaUser.Properties.Items.Clear();
            if (this._DoSyncModuleConfiguration.ProjectId > 0)
            {
                // The stored login is read before the list is rebuilt, because it is needed for
                // the match below.
                string aquaUserLogin = this._DoJiraConfiguration.AquaUserLogin;
                // Holds the list item whose user name equals the stored login. If more than one
                // matches, the last one wins.
                ImageComboBoxItem found = null;
                // Goes through the user assignments of the preloaded copy of the currently
                // configured project.
                foreach (ProjectUserAssignment projectUserAssignment in SyncProjectManager.GetInstance().GetPreloadedProjectById(this._DoSyncModuleConfiguration.ProjectId).ProjectUsers.ProjectUserAssignments)
                {
                    // Only assignments whose role id is 3 are listed as users.
                    if (projectUserAssignment.Role.Id == 3)
                    {
                        // The assignment carries only the user id. The full user, with its name,
                        // is looked up in the manager's user table.
                        aqua.Dto.User user = SyncProjectManager.GetInstance().UsersById[projectUserAssignment.User.Id];
                        // The user name is both the text shown and the value that the binding
                        // writes into AquaUserLogin.
                        ImageComboBoxItem imageComboBoxItem = new ImageComboBoxItem() { Description = user.UserName, Value = user.UserName };
                        this._ComboBoxAquaUser.Properties.Items.Add(imageComboBoxItem);
                        // The stored login is matched against the user names in the list, so the
                        // previous choice is kept if that user is still offered.
                        if (user.UserName != null && user.UserName.Equals(aquaUserLogin))
                        {
                            found = imageComboBoxItem;
                        }
                    }
                }
                if (found != null)
                {
                    // When this runs from the project handler, the user box's handler is already
                    // attached, so this selection can start another validation run.
                    this._ComboBoxAquaUser.SelectedItem = found;
                }
                else
                {
                    // A stored login that is not among the listed users is cleared, so validation
                    // marks the user field as missing instead of keeping a user that is not
                    // offered.
                    this._DoJiraConfiguration.AquaUserLogin = null;
                }
            }
        }

        /// <summary>
        /// Runs when a folder is picked in the tree popup.
        /// </summary>
        private void _ProjectTreePopup_FolderSelected(object sender, EventArgs e)
        {
            // The popup is closed before the value is committed, so the edit shows the new folder
            // path.
            _PopupContainerTree.ClosePopup();
            // DoValidate pushes the chosen folder into the bound value before the configuration is
            // checked.
            _PopupContainerTree.DoValidate();
            this.ValidateConfiguration();
        }

        /// <summary>
        /// Keeps the issue type name and subtask flag in step with the chosen issue type id, then
        /// revalidates.
        /// </summary>
        private void _ComboBoxJiraIssueType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // DoValidate first, so the bound issue type id read below is the newly selected one.
            this._ComboBoxJiraIssueType.DoValidate();
            // The bound id, just committed, is the key into the wrapper's issue types.
            IssueType issueType = this._JiraConfigurationWrapper.GetJiraIssueTypesByKey(false)[this._DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeId];
            // On a match, name and subtask flag are copied from the Jira issue type; the read-only
            // subtask box is bound to that flag.
            if (issueType != null)
            {
                this._DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeName = issueType.Name;
                this._DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeIsSubTask = issueType.Subtask;
            }
            else
            {
                // Fallback when no issue type is found: the id is set to 1 and the subtask flag is
                // cleared. The stored name is left unchanged.
                this._DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeId = 1L;
                this._DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeIsSubTask = false;
            }
            // Runs in both branches, so the issue type box's colour reflects the id that was
            // finally stored.
            this.ValidateConfiguration();
        }

        /// <summary>
        /// The designer binds this box to aquaObjectType. The collision checks in
        /// ValidateConfiguration can change with the type.
        /// </summary>
        private void _ComboBoxItemType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Commits the chosen ObjectType into the configuration, so the collision checks see
            // the new type.
            _ComboBoxItemType.DoValidate();
            ValidateConfiguration();
        }

        /// <summary>
        /// A project change makes the folder and user lists stale, so both are rebuilt before
        /// validation.
        /// </summary>
        private void _ComboBoxAquaProject_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Commits the new ProjectId first, because InitializeAquaProjectFolders and
            // InitializeAquaProjectUsers read it.
            this._ComboBoxAquaProject.DoValidate();
            // Folders are reloaded for the new project first, then the path text is refreshed and
            // the users are reloaded, because both depend on the project id that was just
            // validated.
            this.InitializeAquaProjectFolders();
            // Reruns the display-text query, so the path box shows the folder that SetTreeData
            // picked for the new project.
            this._PopupContainerTree.RefreshEditValue();
            /* as soon as we have a valid project we can load the users.
             * setting the property does not work because of the datasource binding
             * will result in listword.dispose.
             */
            this.InitializeAquaProjectUsers();
            // Assumes a project item is selected; the chosen project's description is kept as its
            // name.
            this._DoSyncModuleConfiguration.AquaProjectName = ((ImageComboBoxItem)this._ComboBoxAquaProject.SelectedItem).Description;
            // Validation runs last, after the folder, user and project name have been updated.
            this.ValidateConfiguration();
        }

        /// <summary>
        /// Serves both the aqua user box and the Jira project box.
        /// </summary>
        private void _ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Shared by the user and Jira project boxes; senders of other types are ignored.
            ImageComboBoxEdit imageComboBoxEdit = sender as ImageComboBoxEdit;
            if (imageComboBoxEdit != null)
            {
                // Commits the chosen value into the bound property (AquaUserLogin or
                // JiraProjectKey) before the configuration is checked.
                imageComboBoxEdit.DoValidate();
                this.ValidateConfiguration();
            }
        }

        /// <summary>
        /// Wired in the designer, so it is attached before Initialize runs.
        /// </summary>
        private void _TextEditSyncName_EditValueChanged(object sender, EventArgs e)
        {
            // Commits the typed text into the bound Name property.
            this._TextEditSyncName.DoValidate();
            // EndEdit writes the typed text into the configuration before the name is compared and
            // validated.
            this._BindingSourceSyncModuleConfiguration.EndEdit();
            // The text is copied again only when the stored name is set and differs from it.
            if (this._DoSyncModuleConfiguration.Name != null && !this._DoSyncModuleConfiguration.Name.Equals(this._TextEditSyncName.EditValue))
            {
                this._DoSyncModuleConfiguration.Name = (string)this._TextEditSyncName.EditValue;
            }
            // The name check in ValidateConfiguration uses the name that was just written.
            this.ValidateConfiguration();
        }

        /// <summary>
        /// Wired in the designer. The active flag decides whether a collision blocks saving, so
        /// every checkbox change is revalidated.
        /// </summary>
        private void _CheckEditSyncActive_CheckedChanged(object sender, EventArgs e)
        {
            // Only written when it differs, so the value already set through the binding is not
            // assigned a second time.
            if (this._CheckEditSyncActive.Checked != this._DoSyncModuleConfiguration.Active)
            {
                // Copies the checkbox state into Active, so ValidateConfiguration reads the new
                // state.
                this._DoSyncModuleConfiguration.Active = this._CheckEditSyncActive.Checked;
            }
            // Toggling the flag alone can switch the collision colours between LightPink and the
            // lighter pink.
            this.ValidateConfiguration();
        }

        /// <summary>
        /// validates everything
        /// </summary>
        private void ValidateConfiguration()
        {
            // Save is enabled only if every check below leaves this true. Each check also resets
            // its own colour and info labels, so running it again after any change always leaves
            // the page consistent.
            bool isOk = true;
            // The Jira collision check runs only when a Jira project key is set.
            if (this._DoJiraConfiguration.JiraProjectKey != null)
            {
                // The wrapper decides whether another sync already uses this Jira project and
                // type.
                if (this._JiraConfigurationWrapper.SyncCollisionInJiraTypeProject())
                {
                    // A collision blocks saving only while the sync is active. An inactive
                    // colliding sync gets the lighter pink (255, 218, 224), its info label stays
                    // hidden, and save stays allowed.
                    if (this._DoSyncModuleConfiguration.Active)
                    {
                        this._ComboBoxEditJiraProject.Properties.Appearance.BackColor = Color.LightPink;
                        this._LayoutItemJiraCollisionInfo.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                        isOk = false;
                    }
                    else
                    {
                        this._ComboBoxEditJiraProject.Properties.Appearance.BackColor = Color.FromArgb(255, 218, 224);
                        this._LayoutItemJiraCollisionInfo.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                    }
                }
                else
                {
                    // No collision: the white background and the hidden label undo anything left
                    // by an earlier run.
                    this._ComboBoxEditJiraProject.Properties.Appearance.BackColor = Color.White;
                    this._LayoutItemJiraCollisionInfo.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                }
            }
            else
            {
                // With no Jira project chosen there is nothing to check for collisions, so the
                // collision label is hidden and saving is blocked.
                isOk = false;
                // Marks the empty Jira project box so the user sees the required field.
                this._ComboBoxEditJiraProject.Properties.Appearance.BackColor = Color.LightPink;
                this._LayoutItemJiraCollisionInfo.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            }


            /* Check IssueType. */
            if (this._DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeId != null)
            {
                // The issue type passes whenever its id is set. The id is not checked against the
                // loaded issue types here.
                this._ComboBoxJiraIssueType.Properties.Appearance.BackColor = Color.White;
            }
            else
            {
                // A null issue type id blocks saving.
                isOk = false;
                // A missing issue type id marks the issue type box.
                this._ComboBoxJiraIssueType.Properties.Appearance.BackColor = Color.LightPink;
            }



            //check Aqua Projct & Folder
            if (this._DoSyncModuleConfiguration.ProjectId != null)
            {
                // A set project id turns the project box white before the folder checks below.
                this._ComboBoxAquaProject.Properties.Appearance.BackColor = Color.White;
                // The folder must exist in the selected project's tree. A folder id left over from
                // another project fails here, which marks the path and blocks saving.
                if (SyncTree.GetInstance().GetFolderById(this._DoSyncModuleConfiguration.ProjectId.Value, this._DoSyncModuleConfiguration.FolderId) != null)
                {
                    // Both collision results are computed before branching, so each one can drive
                    // its own label.
                    bool collisionInFolder = this._JiraConfigurationWrapper.SyncCollisionInCurrentFolder();
                    // The subfolder check is separate, because a sync in a subfolder of the chosen
                    // path also counts as a collision.
                    bool collisionInSubfolder = this._JiraConfigurationWrapper.SyncCollisionInAquaTypeSubFolder();
                    // Folder and subfolder collisions each show their own label, under the shared
                    // hint label, so the user sees which one applies.
                    if (collisionInFolder || collisionInSubfolder)
                    {
                        // As with the Jira collision, only an active sync turns the collision into
                        // an error.
                        if (this._DoSyncModuleConfiguration.Active)
                        {
                            // The shared hint label asks the user to deactivate the sync or change
                            // the type or path.
                            this._PopupContainerTree.Properties.Appearance.BackColor = Color.LightPink;
                            this._LayoutItemAquaCollisionInfo.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                            if (collisionInFolder)
                            {
                                this._LayoutItemAquaCollisionInfoFolder.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                            }
                            else
                            {
                                this._LayoutItemAquaCollisionInfoFolder.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                            }
                            if (collisionInSubfolder)
                            {
                                this._LayoutItemAquaCollisionInfoSubfolder.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                            }
                            else
                            {
                                this._LayoutItemAquaCollisionInfoSubfolder.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                            }
                        }
                        else
                        {
                            // An inactive colliding sync is only tinted lighter, all three labels
                            // stay hidden and isOk is not changed.
                            this._PopupContainerTree.Properties.Appearance.BackColor = Color.FromArgb(255, 218, 224);
                            this._LayoutItemAquaCollisionInfo.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                            this._LayoutItemAquaCollisionInfoFolder.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                            this._LayoutItemAquaCollisionInfoSubfolder.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                        }
                    }
                    else
                    {
                        // No collision: the colour and all three labels are reset, so nothing
                        // stale stays from a previous run.
                        this._PopupContainerTree.Properties.Appearance.BackColor = Color.White;
                        this._LayoutItemAquaCollisionInfo.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                        this._LayoutItemAquaCollisionInfoFolder.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                        this._LayoutItemAquaCollisionInfoSubfolder.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;

                    }
                }
                else
                {
                    // A folder that is not in the project's tree marks the path box and hides
                    // every collision label.
                    isOk = false;
                    this._PopupContainerTree.Properties.Appearance.BackColor = Color.LightPink;
                    this._LayoutItemAquaCollisionInfo.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                    this._LayoutItemAquaCollisionInfoFolder.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                    this._LayoutItemAquaCollisionInfoSubfolder.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                }
            }
            else
            {
                // With no project chosen the folder and user checks cannot pass either.
                isOk = false;
                // Only the project box is marked here. The path box keeps the colour and labels
                // from the previous run.
                this._ComboBoxAquaProject.Properties.Appearance.BackColor = Color.LightPink;
            }


            //check User
            if (this._DoJiraConfiguration.AquaUserLogin != null && this._DoJiraConfiguration.AquaUserLogin.Length > 0)
            {
                // A login passes when it is non-null and non-empty. InitializeAquaProjectUsers
                // sets it to null when the stored login is not in the user list.
                this._ComboBoxAquaUser.Properties.Appearance.BackColor = Color.White;
            }
            else
            {
                // An empty or cleared login blocks saving and marks the user box.
                isOk = false;
                this._ComboBoxAquaUser.Properties.Appearance.BackColor = Color.LightPink;
            }

            //check Sync Name:
            if (this._DoSyncModuleConfiguration.Name.Length > 0)
            {
                // A name that already exists among the syncs from the wrapper is a duplicate and
                // blocks saving.
                if (this._JiraConfigurationWrapper.GetSyncIdsByName(false).ContainsKey(this._DoSyncModuleConfiguration.Name))
                {
                    // Marks the name box, and the label below it asks for another name.
                    this._TextEditSyncName.Properties.Appearance.BackColor = Color.LightPink;
                    this._LayoutItemDuplicateInfo.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                    isOk = false;
                }
                else
                {
                    // A unique name clears the duplicate marker from an earlier run.
                    this._TextEditSyncName.Properties.Appearance.BackColor = Color.White;
                    this._LayoutItemDuplicateInfo.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                }
            }
            else
            {
                // An empty name blocks saving but does not show the duplicate label.
                this._TextEditSyncName.Properties.Appearance.BackColor = Color.LightPink;
                // An empty name marks the box, and the label stays in whatever state the last run
                // left it.
                isOk = false;
            }

            // Set once, at the end, so each check above can clear isOk without having to stop the
            // others.
            IsSaveEnabled = isOk;
        }

        /// <summary>
        /// Returns true when the remote save reports no failures. Otherwise the failures are listed
        /// in a modal dialog and false is returned. The call runs without retries, and a null
        /// result counts as success.
        /// </summary>
        public override bool SaveClicked()
        {
            /* prepereForSave */
            this._JiraConfigurationWrapper.PrepareForSave();
            /* execute the save */
            IList<string> failures = RemoteCall.Execute<IList<string>>(delegate () { return SyncConfigurationManager.SaveSync(this._DoSyncModuleConfiguration.GetSyncModuleConfiguration()); }, RemoteCallParameters.NoRetries);
            /* everythign ok? */
            if (failures != null && failures.Count > 0)
            {
                /* show errors */
                FormFinishFailure formFinishFailure = new FormFinishFailure(failures.ToArray());
                // Blocks until the failure dialog is closed.
                formFinishFailure.ShowDialog();
                // False reports to the caller that the save did not succeed.
                return false;
            }
            else
            {
                // Reached when the result is null or the failure list is empty.
                return true;
            }
        }

        #region OVERRIDENS
        /// <summary>
        /// Releases the designer container, which owns the three binding sources created with it.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // When disposing is false, the managed components are not touched, and only the base
            // class cleanup runs.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            // The base class disposes the child controls, including the layout control that holds
            // every editor.
            base.Dispose(disposing);
        }
        #region Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._BindingSourceJiraConfiguration = new System.Windows.Forms.BindingSource(this.components);
            this._BindingSourceJiraIssueTypeSyncConfiguration = new System.Windows.Forms.BindingSource(this.components);
            this._BindingSourceSyncModuleConfiguration = new System.Windows.Forms.BindingSource(this.components);
            this._LayoutControlProject = new DevExpress.XtraLayout.LayoutControl();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this._CheckEditSyncActive = new DevExpress.XtraEditors.CheckEdit();
            this._SpinEditInteval = new DevExpress.XtraEditors.SpinEdit();
            this._TextEditSyncName = new DevExpress.XtraEditors.TextEdit();
            this._CheckEditIsSubtask = new DevExpress.XtraEditors.CheckEdit();
            this._ComboBoxAquaUser = new DevExpress.XtraEditors.ImageComboBoxEdit();
            this._LabelJiraProject = new DevExpress.XtraEditors.LabelControl();
            this._ComboBoxItemType = new DevExpress.XtraEditors.ImageComboBoxEdit();
            this._PopupContainerTree = new DevExpress.XtraEditors.PopupContainerEdit();
            this._ComboBoxJiraIssueType = new DevExpress.XtraEditors.ImageComboBoxEdit();
            this._ComboBoxAquaProject = new DevExpress.XtraEditors.ImageComboBoxEdit();
            this._ComboBoxEditJiraProject = new DevExpress.XtraEditors.ImageComboBoxEdit();
            this._LayoutGroupMain = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutGroupAquaProject = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemAquaProject = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemAquaItemType = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem2 = new DevExpress.XtraLayout.EmptySpaceItem();
            this._LayoutItemAquaPath = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemAquaCollisionInfoFolder = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemAquaCollisionInfoSubfolder = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemAquaCollisionInfo = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemAquaUser = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem11 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem12 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem13 = new DevExpress.XtraLayout.EmptySpaceItem();
            this._LayoutGroupJiraProject = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemJiraCollisionInfo = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemJiraIssueType = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemJiraProject = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem4 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem8 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem9 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem3 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem5 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem5 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem7 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem6 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem7 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemDuplicateInfo = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem6 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)this._BindingSourceJiraConfiguration).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this._BindingSourceJiraIssueTypeSyncConfiguration).BeginInit();
            ((System.ComponentModel.ISupportInitialize)this._BindingSourceSyncModuleConfiguration).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlProject)).BeginInit();
            this._LayoutControlProject.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditSyncActive.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._SpinEditInteval.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditSyncName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditIsSubtask.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._ComboBoxAquaUser.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._ComboBoxItemType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._PopupContainerTree.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._ComboBoxJiraIssueType.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._ComboBoxAquaProject.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._ComboBoxEditJiraProject.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupAquaProject)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaProject)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaItemType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaPath)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaCollisionInfoFolder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaCollisionInfoSubfolder)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaCollisionInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaUser)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem13)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupJiraProject)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraCollisionInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraIssueType)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraProject)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemDuplicateInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
            this.SuspendLayout();
            // 
            // _LayoutControlProject
            // 
            this._LayoutControlProject.AllowCustomization = false;
            this._LayoutControlProject.Controls.Add(this.labelControl5);
            this._LayoutControlProject.Controls.Add(this.labelControl4);
            this._LayoutControlProject.Controls.Add(this.labelControl3);
            this._LayoutControlProject.Controls.Add(this.labelControl2);
            this._LayoutControlProject.Controls.Add(this.labelControl1);
            this._LayoutControlProject.Controls.Add(this._CheckEditSyncActive);
            this._LayoutControlProject.Controls.Add(this._SpinEditInteval);
            this._LayoutControlProject.Controls.Add(this._TextEditSyncName);
            this._LayoutControlProject.Controls.Add(this._CheckEditIsSubtask);
            this._LayoutControlProject.Controls.Add(this._ComboBoxAquaUser);
            this._LayoutControlProject.Controls.Add(this._LabelJiraProject);
            this._LayoutControlProject.Controls.Add(this._ComboBoxItemType);
            this._LayoutControlProject.Controls.Add(this._PopupContainerTree);
            this._LayoutControlProject.Controls.Add(this._ComboBoxJiraIssueType);
            this._LayoutControlProject.Controls.Add(this._ComboBoxAquaProject);
            this._LayoutControlProject.Controls.Add(this._ComboBoxEditJiraProject);
            this._LayoutControlProject.Dock = System.Windows.Forms.DockStyle.Fill;
            this._LayoutControlProject.Location = new System.Drawing.Point(0, 0);
            this._LayoutControlProject.Name = "_LayoutControlProject";
            this._LayoutControlProject.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(987, 236, 250, 350);
            this._LayoutControlProject.Root = this._LayoutGroupMain;
            this._LayoutControlProject.Size = new System.Drawing.Size(756, 439);
            this._LayoutControlProject.TabIndex = 0;
            this._LayoutControlProject.Text = "layoutControl1";
            // 
            // labelControl5
            // 
            this.labelControl5.Appearance.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.labelControl5.Location = new System.Drawing.Point(280, 307);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(452, 17);
            this.labelControl5.StyleController = this._LayoutControlProject;
            this.labelControl5.TabIndex = 18;
            this.labelControl5.Text = "There is already an active sync for this type and project path.";
            // 
            // labelControl4
            // 
            this.labelControl4.Appearance.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.labelControl4.Location = new System.Drawing.Point(280, 328);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(452, 17);
            this.labelControl4.StyleController = this._LayoutControlProject;
            this.labelControl4.TabIndex = 18;
            this.labelControl4.Text = "There is already an active sync for this type in a subfolder of the project path." +
    "\r\n";
            // 
            // labelControl3
            // 
            this.labelControl3.Appearance.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.labelControl3.Location = new System.Drawing.Point(280, 349);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(452, 17);
            this.labelControl3.StyleController = this._LayoutControlProject;
            this.labelControl3.TabIndex = 17;
            this.labelControl3.Text = "Deactivate the sync or change the type or project path.";
            // 
            // labelControl2
            // 
            this.labelControl2.Appearance.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.labelControl2.Location = new System.Drawing.Point(410, 147);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(322, 34);
            this.labelControl2.StyleController = this._LayoutControlProject;
            this.labelControl2.TabIndex = 16;
            this.labelControl2.Text = "There is already an active sync for this type and project\r\nDeactivate the sync o" +
    "r change the type or project.";
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.labelControl1.Location = new System.Drawing.Point(12, 37);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(365, 17);
            this.labelControl1.StyleController = this._LayoutControlProject;
            this.labelControl1.TabIndex = 11;
            this.labelControl1.Text = "There is already a sync by that name, please change the name.";
            // 
            // _CheckEditSyncActive
            // 
            this._CheckEditSyncActive.AutoSizeInLayoutControl = true;
            this._CheckEditSyncActive.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceSyncModuleConfiguration, "Active", true));
            this._CheckEditSyncActive.Location = new System.Drawing.Point(571, 402);
            this._CheckEditSyncActive.Name = "_CheckEditSyncActive";
            this._CheckEditSyncActive.Properties.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
            this._CheckEditSyncActive.Properties.Appearance.Options.UseFont = true;
            this._CheckEditSyncActive.Properties.Caption = "Activate Sync on Save";
            this._CheckEditSyncActive.Size = new System.Drawing.Size(173, 25);
            this._CheckEditSyncActive.StyleController = this._LayoutControlProject;
            this._CheckEditSyncActive.TabIndex = 15;
            this._CheckEditSyncActive.CheckedChanged += new System.EventHandler(this._CheckEditSyncActive_CheckedChanged);
            // 
            // _SpinEditInteval
            // 
            this._SpinEditInteval.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceSyncModuleConfiguration, "SyncInterval", true));
            this._SpinEditInteval.EditValue = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this._SpinEditInteval.Location = new System.Drawing.Point(151, 58);
            this._SpinEditInteval.Name = "_SpinEditInteval";
            this._SpinEditInteval.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._SpinEditInteval.Properties.MaxValue = new decimal(new int[] {
            600,
            0,
            0,
            0});
            this._SpinEditInteval.Properties.MinValue = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this._SpinEditInteval.Size = new System.Drawing.Size(110, 20);
            this._SpinEditInteval.StyleController = this._LayoutControlProject;
            this._SpinEditInteval.TabIndex = 14;
            // 
            // _TextEditSyncName
            // 
            this._TextEditSyncName.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceSyncModuleConfiguration, "Name", true));
            this._TextEditSyncName.Location = new System.Drawing.Point(151, 12);
            this._TextEditSyncName.Name = "_TextEditSyncName";
            this._TextEditSyncName.Properties.MaxLength = 127;
            this._TextEditSyncName.Size = new System.Drawing.Size(395, 20);
            this._TextEditSyncName.StyleController = this._LayoutControlProject;
            this._TextEditSyncName.TabIndex = 13;
            this._TextEditSyncName.EditValueChanged += new System.EventHandler(this._TextEditSyncName_EditValueChanged);
            // 
            // _CheckEditIsSubtask
            // 
            this._CheckEditIsSubtask.AutoSizeInLayoutControl = true;
            this._CheckEditIsSubtask.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraIssueTypeSyncConfiguration, "JiraIssueTypeIsSubTask", true));
            this._CheckEditIsSubtask.Location = new System.Drawing.Point(318, 147);
            this._CheckEditIsSubtask.Name = "_CheckEditIsSubtask";
            this._CheckEditIsSubtask.Properties.Caption = "Is Subtask";
            this._CheckEditIsSubtask.Properties.ReadOnly = true;
            this._CheckEditIsSubtask.Size = new System.Drawing.Size(72, 19);
            this._CheckEditIsSubtask.StyleController = this._LayoutControlProject;
            this._CheckEditIsSubtask.TabIndex = 12;
            // 
            // _ComboBoxAquaUser
            // 
            this._ComboBoxAquaUser.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraConfiguration, "AquaUserLogin", true));
            this._ComboBoxAquaUser.Location = new System.Drawing.Point(163, 335);
            this._ComboBoxAquaUser.Name = "_ComboBoxAquaUser";
            this._ComboBoxAquaUser.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._ComboBoxAquaUser.Size = new System.Drawing.Size(97, 20);
            this._ComboBoxAquaUser.StyleController = this._LayoutControlProject;
            this._ComboBoxAquaUser.TabIndex = 11;
            // 
            // _LabelJiraProject
            // 
            this._LabelJiraProject.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
            this._LabelJiraProject.Location = new System.Drawing.Point(265, 58);
            this._LabelJiraProject.Name = "_LabelJiraProject";
            this._LabelJiraProject.Size = new System.Drawing.Size(56, 21);
            this._LabelJiraProject.StyleController = this._LayoutControlProject;
            this._LabelJiraProject.TabIndex = 9;
            this._LabelJiraProject.Text = "seconds";
            // 
            // _ComboBoxItemType
            // 
            this._ComboBoxItemType.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraIssueTypeSyncConfiguration, "aquaObjectType", true));
            this._ComboBoxItemType.Location = new System.Drawing.Point(163, 307);
            this._ComboBoxItemType.Name = "_ComboBoxItemType";
            this._ComboBoxItemType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._ComboBoxItemType.Size = new System.Drawing.Size(97, 20);
            this._ComboBoxItemType.StyleController = this._LayoutControlProject;
            this._ComboBoxItemType.TabIndex = 8;
            // 
            // _PopupContainerTree
            // 
            this._PopupContainerTree.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceSyncModuleConfiguration, "FolderId", true));
            this._PopupContainerTree.Location = new System.Drawing.Point(163, 282);
            this._PopupContainerTree.Name = "_PopupContainerTree";
            this._PopupContainerTree.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._PopupContainerTree.Properties.PopupFormMinSize = new System.Drawing.Size(200, 200);
            this._PopupContainerTree.Size = new System.Drawing.Size(384, 20);
            this._PopupContainerTree.StyleController = this._LayoutControlProject;
            this._PopupContainerTree.TabIndex = 7;
            // 
            // _ComboBoxJiraIssueType
            // 
            this._ComboBoxJiraIssueType.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraIssueTypeSyncConfiguration, "JiraIssueTypeId", true));
            this._ComboBoxJiraIssueType.Location = new System.Drawing.Point(163, 147);
            this._ComboBoxJiraIssueType.Name = "_ComboBoxJiraIssueType";
            this._ComboBoxJiraIssueType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._ComboBoxJiraIssueType.Size = new System.Drawing.Size(151, 20);
            this._ComboBoxJiraIssueType.StyleController = this._LayoutControlProject;
            this._ComboBoxJiraIssueType.TabIndex = 6;
            // 
            // _ComboBoxAquaProject
            // 
            this._ComboBoxAquaProject.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceSyncModuleConfiguration, "ProjectId", true));
            this._ComboBoxAquaProject.Location = new System.Drawing.Point(163, 257);
            this._ComboBoxAquaProject.Name = "_ComboBoxAquaProject";
            this._ComboBoxAquaProject.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._ComboBoxAquaProject.Size = new System.Drawing.Size(384, 20);
            this._ComboBoxAquaProject.StyleController = this._LayoutControlProject;
            this._ComboBoxAquaProject.TabIndex = 5;
            // 
            // _ComboBoxEditJiraProject
            // 
            this._ComboBoxEditJiraProject.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraConfiguration, "JiraProjectKey", true));
            this._ComboBoxEditJiraProject.Location = new System.Drawing.Point(163, 122);
            this._ComboBoxEditJiraProject.Name = "_ComboBoxEditJiraProject";
            this._ComboBoxEditJiraProject.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._ComboBoxEditJiraProject.Size = new System.Drawing.Size(383, 20);
            this._ComboBoxEditJiraProject.StyleController = this._LayoutControlProject;
            this._ComboBoxEditJiraProject.TabIndex = 4;
            // 
            // _LayoutGroupMain
            // 
            this._LayoutGroupMain.AppearanceGroup.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LayoutGroupMain.AppearanceGroup.Options.UseFont = true;
            this._LayoutGroupMain.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LayoutGroupMain.AppearanceItemCaption.Options.UseFont = true;
            this._LayoutGroupMain.CustomizationFormText = "Root";
            this._LayoutGroupMain.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this._LayoutGroupMain.GroupBordersVisible = false;
            this._LayoutGroupMain.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutGroupAquaProject,
            this._LayoutGroupJiraProject,
            this.emptySpaceItem3,
            this.layoutControlItem5,
            this.emptySpaceItem5,
            this.layoutControlItem7,
            this.emptySpaceItem1,
            this.layoutControlItem6,
            this.emptySpaceItem7,
            this.layoutControlItem1,
            this._LayoutItemDuplicateInfo,
            this.emptySpaceItem6});
            this._LayoutGroupMain.Location = new System.Drawing.Point(0, 0);
            this._LayoutGroupMain.Name = "Root";
            this._LayoutGroupMain.Size = new System.Drawing.Size(756, 439);
            this._LayoutGroupMain.Text = "Root";
            this._LayoutGroupMain.TextVisible = false;
            // 
            // _LayoutGroupAquaProject
            // 
            this._LayoutGroupAquaProject.CustomizationFormText = "aqua Project";
            this._LayoutGroupAquaProject.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemAquaProject,
            this._LayoutItemAquaItemType,
            this.emptySpaceItem2,
            this._LayoutItemAquaPath,
            this._LayoutItemAquaCollisionInfoFolder,
            this._LayoutItemAquaCollisionInfoSubfolder,
            this._LayoutItemAquaCollisionInfo,
            this._LayoutItemAquaUser,
            this.emptySpaceItem11,
            this.emptySpaceItem12,
            this.emptySpaceItem13});
            this._LayoutGroupAquaProject.Location = new System.Drawing.Point(0, 206);
            this._LayoutGroupAquaProject.Name = "_LayoutGroupAquaProject";
            this._LayoutGroupAquaProject.Size = new System.Drawing.Size(736, 174);
            this._LayoutGroupAquaProject.Text = "aqua";
            // 
            // _LayoutItemAquaProject
            // 
            this._LayoutItemAquaProject.Control = this._ComboBoxAquaProject;
            this._LayoutItemAquaProject.CustomizationFormText = "Project";
            this._LayoutItemAquaProject.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemAquaProject.MaxSize = new System.Drawing.Size(527, 25);
            this._LayoutItemAquaProject.MinSize = new System.Drawing.Size(527, 25);
            this._LayoutItemAquaProject.Name = "_LayoutItemAquaProject";
            this._LayoutItemAquaProject.Size = new System.Drawing.Size(527, 25);
            this._LayoutItemAquaProject.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemAquaProject.Text = "Project";
            this._LayoutItemAquaProject.TextSize = new System.Drawing.Size(136, 21);
            // 
            // _LayoutItemAquaItemType
            // 
            this._LayoutItemAquaItemType.Control = this._ComboBoxItemType;
            this._LayoutItemAquaItemType.CustomizationFormText = "Item Type";
            this._LayoutItemAquaItemType.Location = new System.Drawing.Point(0, 50);
            this._LayoutItemAquaItemType.MaxSize = new System.Drawing.Size(240, 28);
            this._LayoutItemAquaItemType.MinSize = new System.Drawing.Size(240, 28);
            this._LayoutItemAquaItemType.Name = "_LayoutItemAquaItemType";
            this._LayoutItemAquaItemType.Size = new System.Drawing.Size(240, 28);
            this._LayoutItemAquaItemType.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemAquaItemType.Text = "Item Type";
            this._LayoutItemAquaItemType.TextSize = new System.Drawing.Size(136, 21);
            // 
            // emptySpaceItem2
            // 
            this.emptySpaceItem2.AllowHotTrack = false;
            this.emptySpaceItem2.CustomizationFormText = "emptySpaceItem2";
            this.emptySpaceItem2.Location = new System.Drawing.Point(527, 0);
            this.emptySpaceItem2.Name = "emptySpaceItem2";
            this.emptySpaceItem2.Size = new System.Drawing.Size(185, 50);
            this.emptySpaceItem2.Text = "emptySpaceItem2";
            this.emptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
            // 
            // _LayoutItemAquaPath
            // 
            this._LayoutItemAquaPath.Control = this._PopupContainerTree;
            this._LayoutItemAquaPath.CustomizationFormText = "Path";
            this._LayoutItemAquaPath.Location = new System.Drawing.Point(0, 25);
            this._LayoutItemAquaPath.MaxSize = new System.Drawing.Size(527, 25);
            this._LayoutItemAquaPath.MinSize = new System.Drawing.Size(527, 25);
            this._LayoutItemAquaPath.Name = "_LayoutItemAquaPath";
            this._LayoutItemAquaPath.Size = new System.Drawing.Size(527, 25);
            this._LayoutItemAquaPath.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemAquaPath.Text = "Path";
            this._LayoutItemAquaPath.TextSize = new System.Drawing.Size(136, 21);
            // 
            // _LayoutItemAquaCollisionInfoFolder
            // 
            this._LayoutItemAquaCollisionInfoFolder.Control = this.labelControl5;
            this._LayoutItemAquaCollisionInfoFolder.CustomizationFormText = "_LayoutItemAquaCollisionInfoFolder";
            this._LayoutItemAquaCollisionInfoFolder.Location = new System.Drawing.Point(256, 50);
            this._LayoutItemAquaCollisionInfoFolder.MaxSize = new System.Drawing.Size(456, 21);
            this._LayoutItemAquaCollisionInfoFolder.MinSize = new System.Drawing.Size(456, 21);
            this._LayoutItemAquaCollisionInfoFolder.Name = "_LayoutItemAquaCollisionInfoFolder";
            this._LayoutItemAquaCollisionInfoFolder.Size = new System.Drawing.Size(456, 21);
            this._LayoutItemAquaCollisionInfoFolder.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemAquaCollisionInfoFolder.Text = "_LayoutItemAquaCollisionInfoFolder";
            this._LayoutItemAquaCollisionInfoFolder.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemAquaCollisionInfoFolder.TextToControlDistance = 0;
            this._LayoutItemAquaCollisionInfoFolder.TextVisible = false;
            // 
            // _LayoutItemAquaCollisionInfoSubfolder
            // 
            this._LayoutItemAquaCollisionInfoSubfolder.Control = this.labelControl4;
            this._LayoutItemAquaCollisionInfoSubfolder.CustomizationFormText = "_LayoutItemAquaCollisionInfoSubfolder";
            this._LayoutItemAquaCollisionInfoSubfolder.Location = new System.Drawing.Point(256, 71);
            this._LayoutItemAquaCollisionInfoSubfolder.MaxSize = new System.Drawing.Size(456, 21);
            this._LayoutItemAquaCollisionInfoSubfolder.MinSize = new System.Drawing.Size(456, 21);
            this._LayoutItemAquaCollisionInfoSubfolder.Name = "_LayoutItemAquaCollisionInfoSubfolder";
            this._LayoutItemAquaCollisionInfoSubfolder.Size = new System.Drawing.Size(456, 21);
            this._LayoutItemAquaCollisionInfoSubfolder.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemAquaCollisionInfoSubfolder.Text = "_LayoutItemAquaCollisionInfoSubfolder";
            this._LayoutItemAquaCollisionInfoSubfolder.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemAquaCollisionInfoSubfolder.TextToControlDistance = 0;
            this._LayoutItemAquaCollisionInfoSubfolder.TextVisible = false;
            // 
            // _LayoutItemAquaCollisionInfo
            // 
            this._LayoutItemAquaCollisionInfo.Control = this.labelControl3;
            this._LayoutItemAquaCollisionInfo.CustomizationFormText = "_LayoutItemAquaCollisionInfo";
            this._LayoutItemAquaCollisionInfo.Location = new System.Drawing.Point(256, 92);
            this._LayoutItemAquaCollisionInfo.MaxSize = new System.Drawing.Size(456, 21);
            this._LayoutItemAquaCollisionInfo.MinSize = new System.Drawing.Size(456, 21);
            this._LayoutItemAquaCollisionInfo.Name = "_LayoutItemAquaCollisionInfo";
            this._LayoutItemAquaCollisionInfo.Size = new System.Drawing.Size(456, 21);
            this._LayoutItemAquaCollisionInfo.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemAquaCollisionInfo.Text = "_LayoutItemAquaCollisionInfo";
            this._LayoutItemAquaCollisionInfo.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemAquaCollisionInfo.TextToControlDistance = 0;
            this._LayoutItemAquaCollisionInfo.TextVisible = false;
            // 
            // _LayoutItemAquaUser
            // 
            this._LayoutItemAquaUser.Control = this._ComboBoxAquaUser;
            this._LayoutItemAquaUser.CustomizationFormText = "User";
            this._LayoutItemAquaUser.Location = new System.Drawing.Point(0, 78);
            this._LayoutItemAquaUser.MaxSize = new System.Drawing.Size(240, 25);
            this._LayoutItemAquaUser.MinSize = new System.Drawing.Size(240, 25);
            this._LayoutItemAquaUser.Name = "_LayoutItemAquaUser";
            this._LayoutItemAquaUser.Size = new System.Drawing.Size(240, 25);
            this._LayoutItemAquaUser.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemAquaUser.Text = "User";
            this._LayoutItemAquaUser.TextSize = new System.Drawing.Size(136, 21);
            // 
            // emptySpaceItem11
            // 
            this.emptySpaceItem11.AllowHotTrack = false;
            this.emptySpaceItem11.CustomizationFormText = "emptySpaceItem11";
            this.emptySpaceItem11.Location = new System.Drawing.Point(256, 113);
            this.emptySpaceItem11.Name = "emptySpaceItem11";
            this.emptySpaceItem11.Size = new System.Drawing.Size(456, 10);
            this.emptySpaceItem11.Text = "emptySpaceItem11";
            this.emptySpaceItem11.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem12
            // 
            this.emptySpaceItem12.AllowHotTrack = false;
            this.emptySpaceItem12.CustomizationFormText = "emptySpaceItem12";
            this.emptySpaceItem12.Location = new System.Drawing.Point(0, 103);
            this.emptySpaceItem12.Name = "emptySpaceItem12";
            this.emptySpaceItem12.Size = new System.Drawing.Size(240, 20);
            this.emptySpaceItem12.Text = "emptySpaceItem12";
            this.emptySpaceItem12.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem13
            // 
            this.emptySpaceItem13.AllowHotTrack = false;
            this.emptySpaceItem13.CustomizationFormText = "emptySpaceItem13";
            this.emptySpaceItem13.Location = new System.Drawing.Point(240, 50);
            this.emptySpaceItem13.Name = "emptySpaceItem13";
            this.emptySpaceItem13.Size = new System.Drawing.Size(16, 73);
            this.emptySpaceItem13.Text = "emptySpaceItem13";
            this.emptySpaceItem13.TextSize = new System.Drawing.Size(0, 0);
            // 
            // _LayoutGroupJiraProject
            // 
            this._LayoutGroupJiraProject.CustomizationFormText = "Jira Project";
            this._LayoutGroupJiraProject.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemJiraCollisionInfo,
            this._LayoutItemJiraIssueType,
            this.layoutControlItem4,
            this._LayoutItemJiraProject,
            this.emptySpaceItem4,
            this.emptySpaceItem8,
            this.emptySpaceItem9});
            this._LayoutGroupJiraProject.Location = new System.Drawing.Point(0, 71);
            this._LayoutGroupJiraProject.Name = "_LayoutGroupJiraProject";
            this._LayoutGroupJiraProject.Size = new System.Drawing.Size(736, 114);
            this._LayoutGroupJiraProject.Text = "Jira";
            // 
            // _LayoutItemJiraCollisionInfo
            // 
            this._LayoutItemJiraCollisionInfo.Control = this.labelControl2;
            this._LayoutItemJiraCollisionInfo.CustomizationFormText = "_LayoutItemJiraCollisionInfo";
            this._LayoutItemJiraCollisionInfo.Location = new System.Drawing.Point(386, 25);
            this._LayoutItemJiraCollisionInfo.MaxSize = new System.Drawing.Size(326, 38);
            this._LayoutItemJiraCollisionInfo.MinSize = new System.Drawing.Size(326, 38);
            this._LayoutItemJiraCollisionInfo.Name = "_LayoutItemJiraCollisionInfo";
            this._LayoutItemJiraCollisionInfo.Size = new System.Drawing.Size(326, 38);
            this._LayoutItemJiraCollisionInfo.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemJiraCollisionInfo.Text = "_LayoutItemJiraCollisionInfo";
            this._LayoutItemJiraCollisionInfo.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemJiraCollisionInfo.TextToControlDistance = 0;
            this._LayoutItemJiraCollisionInfo.TextVisible = false;
            // 
            // _LayoutItemJiraIssueType
            // 
            this._LayoutItemJiraIssueType.Control = this._ComboBoxJiraIssueType;
            this._LayoutItemJiraIssueType.CustomizationFormText = "Issue Type";
            this._LayoutItemJiraIssueType.Location = new System.Drawing.Point(0, 25);
            this._LayoutItemJiraIssueType.MaxSize = new System.Drawing.Size(294, 25);
            this._LayoutItemJiraIssueType.MinSize = new System.Drawing.Size(294, 25);
            this._LayoutItemJiraIssueType.Name = "_LayoutItemJiraIssueType";
            this._LayoutItemJiraIssueType.Size = new System.Drawing.Size(294, 25);
            this._LayoutItemJiraIssueType.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemJiraIssueType.Text = "Issue Type";
            this._LayoutItemJiraIssueType.TextSize = new System.Drawing.Size(136, 21);
            // 
            // layoutControlItem4
            // 
            this.layoutControlItem4.Control = this._CheckEditIsSubtask;
            this.layoutControlItem4.CustomizationFormText = "layoutControlItem4";
            this.layoutControlItem4.Location = new System.Drawing.Point(294, 25);
            this.layoutControlItem4.MaxSize = new System.Drawing.Size(76, 25);
            this.layoutControlItem4.MinSize = new System.Drawing.Size(76, 25);
            this.layoutControlItem4.Name = "layoutControlItem4";
            this.layoutControlItem4.Size = new System.Drawing.Size(76, 25);
            this.layoutControlItem4.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem4.Text = "layoutControlItem4";
            this.layoutControlItem4.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem4.TextToControlDistance = 0;
            this.layoutControlItem4.TextVisible = false;
            // 
            // _LayoutItemJiraProject
            // 
            this._LayoutItemJiraProject.Control = this._ComboBoxEditJiraProject;
            this._LayoutItemJiraProject.CustomizationFormText = "Project";
            this._LayoutItemJiraProject.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemJiraProject.MaxSize = new System.Drawing.Size(526, 25);
            this._LayoutItemJiraProject.MinSize = new System.Drawing.Size(526, 25);
            this._LayoutItemJiraProject.Name = "_LayoutItemJiraProject";
            this._LayoutItemJiraProject.Size = new System.Drawing.Size(526, 25);
            this._LayoutItemJiraProject.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemJiraProject.Text = "Project";
            this._LayoutItemJiraProject.TextSize = new System.Drawing.Size(136, 21);
            // 
            // emptySpaceItem4
            // 
            this.emptySpaceItem4.AllowHotTrack = false;
            this.emptySpaceItem4.CustomizationFormText = "emptySpaceItem4";
            this.emptySpaceItem4.Location = new System.Drawing.Point(526, 0);
            this.emptySpaceItem4.Name = "emptySpaceItem4";
            this.emptySpaceItem4.Size = new System.Drawing.Size(186, 25);
            this.emptySpaceItem4.Text = "emptySpaceItem4";
            this.emptySpaceItem4.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem8
            // 
            this.emptySpaceItem8.AllowHotTrack = false;
            this.emptySpaceItem8.CustomizationFormText = "emptySpaceItem8";
            this.emptySpaceItem8.Location = new System.Drawing.Point(0, 50);
            this.emptySpaceItem8.MaxSize = new System.Drawing.Size(370, 13);
            this.emptySpaceItem8.MinSize = new System.Drawing.Size(370, 13);
            this.emptySpaceItem8.Name = "emptySpaceItem8";
            this.emptySpaceItem8.Size = new System.Drawing.Size(370, 13);
            this.emptySpaceItem8.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItem8.Text = "emptySpaceItem8";
            this.emptySpaceItem8.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem9
            // 
            this.emptySpaceItem9.AllowHotTrack = false;
            this.emptySpaceItem9.CustomizationFormText = "emptySpaceItem9";
            this.emptySpaceItem9.Location = new System.Drawing.Point(370, 25);
            this.emptySpaceItem9.Name = "emptySpaceItem9";
            this.emptySpaceItem9.Size = new System.Drawing.Size(16, 38);
            this.emptySpaceItem9.Text = "emptySpaceItem9";
            this.emptySpaceItem9.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem3
            // 
            this.emptySpaceItem3.AllowHotTrack = false;
            this.emptySpaceItem3.CustomizationFormText = "emptySpaceItem3";
            this.emptySpaceItem3.Location = new System.Drawing.Point(0, 185);
            this.emptySpaceItem3.Name = "emptySpaceItem3";
            this.emptySpaceItem3.Size = new System.Drawing.Size(736, 21);
            this.emptySpaceItem3.Text = "emptySpaceItem3";
            this.emptySpaceItem3.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem5
            // 
            this.layoutControlItem5.Control = this._TextEditSyncName;
            this.layoutControlItem5.CustomizationFormText = "Sync Module Name";
            this.layoutControlItem5.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItem5.MaxSize = new System.Drawing.Size(538, 25);
            this.layoutControlItem5.MinSize = new System.Drawing.Size(538, 25);
            this.layoutControlItem5.Name = "layoutControlItem5";
            this.layoutControlItem5.Size = new System.Drawing.Size(538, 25);
            this.layoutControlItem5.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem5.Text = "Sync Module Name";
            this.layoutControlItem5.TextSize = new System.Drawing.Size(136, 21);
            // 
            // emptySpaceItem5
            // 
            this.emptySpaceItem5.AllowHotTrack = false;
            this.emptySpaceItem5.CustomizationFormText = "emptySpaceItem5";
            this.emptySpaceItem5.Location = new System.Drawing.Point(0, 380);
            this.emptySpaceItem5.Name = "emptySpaceItem5";
            this.emptySpaceItem5.Size = new System.Drawing.Size(736, 10);
            this.emptySpaceItem5.Text = "emptySpaceItem5";
            this.emptySpaceItem5.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem7
            // 
            this.layoutControlItem7.Control = this._CheckEditSyncActive;
            this.layoutControlItem7.CustomizationFormText = "layoutControlItem7";
            this.layoutControlItem7.Location = new System.Drawing.Point(559, 390);
            this.layoutControlItem7.Name = "layoutControlItem7";
            this.layoutControlItem7.Size = new System.Drawing.Size(177, 29);
            this.layoutControlItem7.Text = "layoutControlItem7";
            this.layoutControlItem7.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem7.TextToControlDistance = 0;
            this.layoutControlItem7.TextVisible = false;
            // 
            // emptySpaceItem1
            // 
            this.emptySpaceItem1.AllowHotTrack = false;
            this.emptySpaceItem1.CustomizationFormText = "emptySpaceItem1";
            this.emptySpaceItem1.Location = new System.Drawing.Point(538, 0);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(198, 71);
            this.emptySpaceItem1.Text = "emptySpaceItem1";
            this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem6
            // 
            this.layoutControlItem6.Control = this._SpinEditInteval;
            this.layoutControlItem6.CustomizationFormText = "Sync Interval";
            this.layoutControlItem6.Location = new System.Drawing.Point(0, 46);
            this.layoutControlItem6.MaxSize = new System.Drawing.Size(253, 25);
            this.layoutControlItem6.MinSize = new System.Drawing.Size(253, 25);
            this.layoutControlItem6.Name = "layoutControlItem6";
            this.layoutControlItem6.Size = new System.Drawing.Size(253, 25);
            this.layoutControlItem6.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem6.Text = "Sync Interval";
            this.layoutControlItem6.TextSize = new System.Drawing.Size(136, 21);
            // 
            // emptySpaceItem7
            // 
            this.emptySpaceItem7.AllowHotTrack = false;
            this.emptySpaceItem7.CustomizationFormText = "emptySpaceItem7";
            this.emptySpaceItem7.Location = new System.Drawing.Point(313, 46);
            this.emptySpaceItem7.Name = "emptySpaceItem7";
            this.emptySpaceItem7.Size = new System.Drawing.Size(225, 25);
            this.emptySpaceItem7.Text = "emptySpaceItem7";
            this.emptySpaceItem7.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem1
            // 
            this.layoutControlItem1.Control = this._LabelJiraProject;
            this.layoutControlItem1.CustomizationFormText = "layoutControlItem1";
            this.layoutControlItem1.Location = new System.Drawing.Point(253, 46);
            this.layoutControlItem1.Name = "layoutControlItem1";
            this.layoutControlItem1.Size = new System.Drawing.Size(60, 25);
            this.layoutControlItem1.Text = "layoutControlItem1";
            this.layoutControlItem1.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem1.TextToControlDistance = 0;
            this.layoutControlItem1.TextVisible = false;
            // 
            // _LayoutItemDuplicateInfo
            // 
            this._LayoutItemDuplicateInfo.Control = this.labelControl1;
            this._LayoutItemDuplicateInfo.CustomizationFormText = "_LayoutItemDuplicateInfo";
            this._LayoutItemDuplicateInfo.Location = new System.Drawing.Point(0, 25);
            this._LayoutItemDuplicateInfo.Name = "_LayoutItemDuplicateInfo";
            this._LayoutItemDuplicateInfo.Size = new System.Drawing.Size(538, 21);
            this._LayoutItemDuplicateInfo.Text = "_LayoutItemDuplicateInfo";
            this._LayoutItemDuplicateInfo.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemDuplicateInfo.TextToControlDistance = 0;
            this._LayoutItemDuplicateInfo.TextVisible = false;
            // 
            // emptySpaceItem6
            // 
            this.emptySpaceItem6.AllowHotTrack = false;
            this.emptySpaceItem6.CustomizationFormText = "emptySpaceItem6";
            this.emptySpaceItem6.Location = new System.Drawing.Point(0, 390);
            this.emptySpaceItem6.Name = "emptySpaceItem6";
            this.emptySpaceItem6.Size = new System.Drawing.Size(559, 29);
            this.emptySpaceItem6.Text = "emptySpaceItem6";
            this.emptySpaceItem6.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem2
            // 
            this.layoutControlItem2.Control = this._LabelJiraProject;
            this.layoutControlItem2.CustomizationFormText = "layoutControlItem1";
            this.layoutControlItem2.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItem2.Name = "layoutControlItem1";
            this.layoutControlItem2.Size = new System.Drawing.Size(704, 25);
            this.layoutControlItem2.Text = "layoutControlItem1";
            this.layoutControlItem2.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem2.TextToControlDistance = 0;
            this.layoutControlItem2.TextVisible = false;
            // 
            // CopyDialogContentJira
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.Controls.Add(this._LayoutControlProject);
            this.Name = "CopyDialogContentJira";
            this.Size = new System.Drawing.Size(756, 439);
            ((System.ComponentModel.ISupportInitialize)this._BindingSourceJiraConfiguration).EndInit();
            ((System.ComponentModel.ISupportInitialize)this._BindingSourceJiraIssueTypeSyncConfiguration).EndInit();
            ((System.ComponentModel.ISupportInitialize)this._BindingSourceSyncModuleConfiguration).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlProject)).EndInit();
            this._LayoutControlProject.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditSyncActive.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._SpinEditInteval.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditSyncName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditIsSubtask.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._ComboBoxAquaUser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._ComboBoxItemType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._PopupContainerTree.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._ComboBoxJiraIssueType.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._ComboBoxAquaProject.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._ComboBoxEditJiraProject.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupAquaProject)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaProject)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaItemType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaPath)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaCollisionInfoFolder)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaCollisionInfoSubfolder)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaCollisionInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaUser)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem13)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupJiraProject)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraCollisionInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraIssueType)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraProject)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemDuplicateInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Designer container that owns the binding sources and disposes them with the control.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private DevExpress.XtraLayout.LayoutControl _LayoutControlProject;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupMain;
        private DevExpress.XtraEditors.ImageComboBoxEdit _ComboBoxItemType;
        /// <summary>
        /// Bound to FolderId. Its popup hosts the project tree, which supplies the folder path
        /// text.
        /// </summary>
        private DevExpress.XtraEditors.PopupContainerEdit _PopupContainerTree;
        /// <summary>
        /// Bound to JiraIssueTypeId. Its items are filled in ascending id order.
        /// </summary>
        private DevExpress.XtraEditors.ImageComboBoxEdit _ComboBoxJiraIssueType;
        private DevExpress.XtraEditors.ImageComboBoxEdit _ComboBoxAquaProject;
        /// <summary>
        /// Bound to JiraProjectKey. Each item's value is a Jira project key.
        /// </summary>
        private DevExpress.XtraEditors.ImageComboBoxEdit _ComboBoxEditJiraProject;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupAquaProject;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemAquaProject;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemAquaPath;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemAquaItemType;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupJiraProject;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemJiraProject;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemJiraIssueType;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem3;
        /// <summary>
        /// Bound to the DoJiraConfiguration in Initialize.
        /// </summary>
        private System.Windows.Forms.BindingSource _BindingSourceJiraConfiguration;
        /// <summary>
        /// Bound to the DoSyncModuleConfiguration in Initialize. SaveClicked later reads the same
        /// object.
        /// </summary>
        private System.Windows.Forms.BindingSource _BindingSourceSyncModuleConfiguration;
        /// <summary>
        /// Bound to the issue type sync configuration held by the Jira configuration.
        /// </summary>
        private System.Windows.Forms.BindingSource _BindingSourceJiraIssueTypeSyncConfiguration;
        /// <summary>
        /// Shows the word "seconds" next to the interval spin box.
        /// </summary>
        private DevExpress.XtraEditors.LabelControl _LabelJiraProject;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private DevExpress.XtraEditors.ImageComboBoxEdit _ComboBoxAquaUser;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemAquaUser;
        /// <summary>
        /// Read-only. It shows only the subtask flag that the issue type handler copies in.
        /// </summary>
        private DevExpress.XtraEditors.CheckEdit _CheckEditIsSubtask;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
        /// <summary>
        /// Bound to Name. Input is limited to 127 characters.
        /// </summary>
        private DevExpress.XtraEditors.TextEdit _TextEditSyncName;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem5;
        /// <summary>
        /// Bound to SyncInterval, with values limited to the range 10 to 600.
        /// </summary>
        private DevExpress.XtraEditors.SpinEdit _SpinEditInteval;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem6;
        /// <summary>
        /// Duplicate-name message, shown and hidden through _LayoutItemDuplicateInfo.
        /// </summary>
        private DevExpress.XtraEditors.LabelControl labelControl1;
        /// <summary>
        /// Bound to Active. Its state decides whether collisions block saving.
        /// </summary>
        private DevExpress.XtraEditors.CheckEdit _CheckEditSyncActive;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem5;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem7;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemDuplicateInfo;
        /// <summary>
        /// Shared hint text for aqua collisions, shown through _LayoutItemAquaCollisionInfo.
        /// </summary>
        private DevExpress.XtraEditors.LabelControl labelControl3;
        /// <summary>
        /// Jira collision message, shown through _LayoutItemJiraCollisionInfo.
        /// </summary>
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemAquaCollisionInfo;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemJiraCollisionInfo;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem7;
        /// <summary>
        /// Collision message for the chosen folder, shown through
        /// _LayoutItemAquaCollisionInfoFolder.
        /// </summary>
        private DevExpress.XtraEditors.LabelControl labelControl5;
        /// <summary>
        /// Collision message for a subfolder, shown through _LayoutItemAquaCollisionInfoSubfolder.
        /// </summary>
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemAquaCollisionInfoSubfolder;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemAquaCollisionInfoFolder;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem6;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem2;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem11;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem12;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem13;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem4;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem8;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem9;

        #endregion
        #endregion
    }
}
