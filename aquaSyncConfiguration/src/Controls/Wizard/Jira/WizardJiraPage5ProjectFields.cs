/*
 * A wizard page where the user picks which aqua fields hold the Jira sync data: the Jira ID,
 * version, parent (for sub-tasks only), link and sync time. Initialize stores the controller and
 * the configuration and must run first, because InitializeOnSwitch reads both. InitializeOnSwitch
 * rebuilds the page only while the controller's EnabledProjectSyncFieldInitialization flag is set.
 * It fills the combos from the controller's field holders, restores saved mappings or auto-maps
 * them by title, then binds the combos to DoJiraIssueTypeSyncConfiguration. ValidateConfiguration
 * runs after every switch and on every combo change. It colours clashes and gaps, shows warnings,
 * sets AllowNext and rebuilds the controller's blocked-title list.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using aqua.ClientUtils.Graphic;
using aquaSyncConfiguration.Common;
using aquaSyncConfiguration.Common.Jira;
using aquaSyncConfiguration.Common.WizardControllers;
using aquaSyncConfiguration.Data;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.Do.Jira;
using aquaSyncConfiguration.Properties;
using aqua.Utils;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;

namespace aquaSyncConfiguration.Controls.Wizard.Jira
{
    /// <summary>
    /// Page 5 for JIRA
    /// Configures the connection between a Jira Project and an aqua Project
    /// </summary>
    public class WizardJiraPage5ProjectFields : WizardPageContent
    {
        /// <summary>
        /// Jira-specific configuration taken from the module configuration in Initialize. Its
        /// DoJiraIssueTypeSyncConfiguration is both the binding data object and the place where
        /// restored or auto-mapped holders are written.
        /// </summary>
        private DoJiraConfiguration _DoJiraConfiguration;

        /// <summary>
        /// Typed view of the same controller object as _WizardController. It supplies the REST/SOAP
        /// flags, the initialization flags, the field holders and the blocked-title list that
        /// ValidateConfiguration fills.
        /// </summary>
        private JiraWizardController _JiraWizardController;

        /// <summary>
        /// Container created in InitializeComponent that owns the binding source. Dispose releases
        /// it.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Docked layout control that hosts every label and combo on the page. Its root group is
        /// _LayoutGroupMapping.
        /// </summary>
        private DevExpress.XtraLayout.LayoutControl _LayoutControlFieldMappings;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupMapping;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        /// <summary>
        /// Sync-time combo, filled only with date-time or unmapped holders and bound to
        /// SyncTimeFieldInAquaEdit.
        /// </summary>
        private DevExpress.XtraEditors.ImageComboBoxEdit _ImageComboBoxSyncTime;
        private DevExpress.XtraEditors.ImageComboBoxEdit _ImageComboBoxJiraLink;
        private DevExpress.XtraEditors.ImageComboBoxEdit _ImageComboBoxJiraVersion;
        /// <summary>
        /// Jira ID combo, bound to JiraIdFieldInAquaEdit. Its items are shared with the version,
        /// parent and link combos.
        /// </summary>
        private DevExpress.XtraEditors.ImageComboBoxEdit _ImageComboBoxJiraId;
        private DevExpress.XtraEditors.LabelControl _LabelSyncTime;
        private DevExpress.XtraEditors.LabelControl _LabelLink;
        private DevExpress.XtraEditors.LabelControl _LabelJiraVersion;
        private DevExpress.XtraEditors.LabelControl _LabelJiraId;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemInfo;
        /// <summary>
        /// Group holding the ID, version and parent rows. InitializeOnSwitch replaces its title
        /// according to REST or SOAP.
        /// </summary>
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupMandatory;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemJiraIdLabel;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemJiraIdCombo;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemJiraVersionLabel;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemJiraVersionCombo;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem2;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem3;
        /// <summary>
        /// Group holding the link and sync-time rows.
        /// </summary>
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupOptional;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemJiraLinkLabel;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemJiraLinkCombo;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemSyncTimeLabel;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemSyncTimeCombo;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem4;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem5;
        /// <summary>
        /// Binding source whose DataSource starts as the DoJiraIssueTypeSyncConfiguration type.
        /// InitializeOnSwitch later replaces it with the actual object, and only then do the combo
        /// bindings carry values.
        /// </summary>
        private System.Windows.Forms.BindingSource _BindingSourceJiraIssueTypeSyncConfiguration;
        private DevExpress.XtraEditors.LabelControl _LabelWarningDuplicate;
        /// <summary>
        /// Layout item for the duplicate warning. ValidateConfiguration shows or hides the warning
        /// through this item's Visibility.
        /// </summary>
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemLabelWarningDuplicate;
        private DevExpress.XtraEditors.LabelControl _LabelWarningUnmapped;
        /// <summary>
        /// Layout item for the missing-mandatory-field warning, toggled by ValidateConfiguration in
        /// the same way.
        /// </summary>
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemLabelWarningUnmapped;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem6;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private DevExpress.XtraEditors.ImageComboBoxEdit _ImageComboBoxParent;
        private DevExpress.XtraEditors.LabelControl _LabelJiraParent;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem7;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemParentLabel;
        /// <summary>
        /// Parent combo row, shown only when the issue type is a sub-task.
        /// </summary>
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemParentCombo;
        private DevExpress.XtraEditors.LabelControl _LabelMoreInfo;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutControlItemMoreInfo;

        /// <summary>
        /// Constructor
        /// </summary>
        public WizardJiraPage5ProjectFields()
        {
            // Builds the controls, the bindings and the EditValueChanged wiring. No configuration
            // object exists yet, so the combos have no items and no bound data until
            // InitializeOnSwitch runs.
            InitializeComponent();
        }

        /// <summary>
        /// Called when page is created.
        /// </summary>
        public override void Initialize(DoSyncModuleConfiguration _doSyncModuleConfiguration, IWizardController _wizardController)
        {
            // Set references
            _WizardController = _wizardController;
            // Both casts throw InvalidCastException unless the page gets a JiraWizardController
            // and a configuration whose SpecificConfiguration is a DoJiraConfiguration.
            _JiraWizardController = (JiraWizardController)_wizardController;
            // The untyped configuration is kept next to the Jira-specific view cast on the next
            // line.
            _DoSyncModuleConfiguration = _doSyncModuleConfiguration;
            _DoJiraConfiguration = (DoJiraConfiguration)_doSyncModuleConfiguration.SpecificConfiguration;

            // add warning icon
            _LabelWarningDuplicate.Appearance.Image = IconHelper.GetInstance().GetIcon(IconHelper.IconType.GLYPH_EXCLAMATION, Color.Black, 8);
            // Both warning labels get the same glyph once here. Afterwards only their layout
            // items' Visibility changes, so the labels themselves stay untouched.
            _LabelWarningUnmapped.Appearance.Image = IconHelper.GetInstance().GetIcon(IconHelper.IconType.GLYPH_EXCLAMATION, Color.Black, 8);

            // by default don't allow next, as there will always be validation required
            AllowNext = false;
        }

        /// <summary>
        /// Called every time wizard switces to the page, incl. when scrolling back and forward.
        /// Initialization should NOT be done here, but confirmation whether the page should be displayed,
        /// either by displaying or by skipping the page in the switch.
        /// </summary>
        public override void InitializeOnSwitch()
        {
            // Nothing to be done if it's been taken care of already
            if (_JiraWizardController.EnabledProjectSyncFieldInitialization)
            {
                // Initialize the filter options if not already done so
                _JiraWizardController.InitializeAquaFields();
                // The flag is cleared before the rebuild, so later switches back to this page skip
                // it and keep the user's current selections. Only validation runs again.
                _JiraWizardController.EnabledProjectSyncFieldInitialization = false;

                // deal with subtask
                if (_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeIsSubTask)
                {
                    // The parent row is shown only for sub-task issue types, matching the parent
                    // validation.
                    _LayoutItemParentCombo.Visibility = LayoutVisibility.Always;
                    // Both the label item and the combo item are switched together, so the whole
                    // parent row appears or disappears.
                    _LayoutItemParentLabel.Visibility = LayoutVisibility.Always;
                }
                else
                {
                    // For other issue types the row is hidden. ValidateConfiguration skips the
                    // parent check in that case as well.
                    _LayoutItemParentCombo.Visibility = LayoutVisibility.Never;
                    _LayoutItemParentLabel.Visibility = LayoutVisibility.Never;
                }

                // deal with optional fields
                if (_JiraWizardController.IsRest)
                {
                    // Under REST the first group is retitled as optional, and the version and sync
                    // time rows are hidden. Their values are forced to unmapped further down.
                    _LayoutGroupMandatory.Text = SyncConfGlobalStrings.ProjectFieldsOptionalGroupTitle;
                    // Hiding a row keeps its binding. The values written into the configuration
                    // further down still reach the hidden combos.
                    _LayoutItemSyncTimeLabel.Visibility = LayoutVisibility.Never;
                    _LayoutItemSyncTimeCombo.Visibility = LayoutVisibility.Never;
                    _LayoutItemJiraVersionLabel.Visibility = LayoutVisibility.Never;
                    _LayoutItemJiraVersionCombo.Visibility = LayoutVisibility.Never;
                }

                // If neither IsRest nor IsSoap holds, the group keeps its current title.
                if (_JiraWizardController.IsSoap)
                {
                    // This title is set after the REST branch. If both flags were true, the
                    // mandatory title would be the one that remains.
                    _LayoutGroupMandatory.Text = SyncConfGlobalStrings.ProjectFieldsMandatoryGroupTitle;
                }


                // Clear previous items
                _ImageComboBoxJiraId.Properties.Items.Clear();
                // Items are cleared before refilling, so a repeated initialization does not list a
                // field twice.
                _ImageComboBoxJiraVersion.Properties.Items.Clear();
                // The parent combo is cleared for every issue type. When it is not refilled below,
                // it stays empty and its selection stays null, which the duplicate checks rely on.
                _ImageComboBoxParent.Properties.Items.Clear();
                _ImageComboBoxJiraLink.Properties.Items.Clear();
                _ImageComboBoxSyncTime.Properties.Items.Clear();

                // Fill lists - again clear as a check
                var _LongTextMappingsAquaFieldTitle = new System.Collections.Generic.Dictionary<string, MappingAquaFieldHolder>();
                // Two title-keyed lookups are built for AutoMap. The long-text one feeds ID,
                // version, link and parent; the date-time one feeds sync time. Both map a title
                // back to its holder.
                var _DateTimeMappingsAquaFieldTitle = new System.Collections.Generic.Dictionary<string, MappingAquaFieldHolder>();
                // Holders are ordered by title, so every combo lists fields alphabetically and
                // AutoMap receives the titles in that order.
                foreach (var _MappingAquaFieldHolder in _JiraWizardController.MappingAquaFieldsByProperty.Values.OrderBy(a => a.AquaFieldTitle))
                {
                    // only mapped fields
                    if (!_MappingAquaFieldHolder.ReadOnly)
                    {
                        // for sync time / jira version, required a datetime or unmapped field
                        if (_MappingAquaFieldHolder.FieldCategory == JiraFieldCategory.DateTime ||
                            _MappingAquaFieldHolder.FieldCategory == JiraFieldCategory.Unmapped)
                        {
                            // The sync time combo gets its own item instances, so its selection
                            // never compares equal to the other combos. It stays outside the
                            // duplicate check, even for a holder that appears in both lists.
                            var _ImageComboBoxItem = new ImageComboBoxItem
                            {
                                Value = _MappingAquaFieldHolder,
                                Description = _MappingAquaFieldHolder.AquaFieldTitle
                            };
                            // Example: a holder titled "Updated" with category DateTime lands only
                            // in this combo and the date-time lookup. A read-only holder of any
                            // category appears in no combo.
                            _ImageComboBoxSyncTime.Properties.Items.Add(_ImageComboBoxItem);

                            // Dictionary.Add throws on a repeated key, so the titles of
                            // non-readonly date-time and unmapped holders must be distinct. An
                            // unmapped holder lands in both dictionaries.
                            _DateTimeMappingsAquaFieldTitle.Add(_MappingAquaFieldHolder.AquaFieldTitle, _MappingAquaFieldHolder);
                        }

                        // for unique ID / parent / jira link, require a text or unmapped field
                        if (_MappingAquaFieldHolder.FieldCategory == JiraFieldCategory.Text ||
                            _MappingAquaFieldHolder.FieldCategory == JiraFieldCategory.Unmapped)
                        {
                            // One item instance is added to the ID, version, parent and link
                            // combos, so ValidateConfiguration can detect a field chosen twice by
                            // comparing SelectedItem references. Building a separate item per
                            // combo would silently disable the duplicate check.
                            var _ImageComboBoxItem = new ImageComboBoxItem
                            {
                                Value = _MappingAquaFieldHolder,
                                Description = _MappingAquaFieldHolder.AquaFieldTitle
                            };
                            // Example: a holder titled "Jira Key" with category Text is added as
                            // one item to the ID, version and link combos, and to parent for
                            // sub-tasks. An unmapped holder passes both category tests and appears
                            // in all five combos.
                            _ImageComboBoxJiraId.Properties.Items.Add(_ImageComboBoxItem);
                            _ImageComboBoxJiraVersion.Properties.Items.Add(_ImageComboBoxItem);
                            if (_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeIsSubTask)
                            {
                                // The parent combo is filled only for sub-tasks, so for other
                                // issue types it stays empty after the Clear above.
                                _ImageComboBoxParent.Properties.Items.Add(_ImageComboBoxItem);
                            }
                            _ImageComboBoxJiraLink.Properties.Items.Add(_ImageComboBoxItem);

                            // The same rule applies to long-text and unmapped titles: two holders
                            // with one title make Add throw.
                            _LongTextMappingsAquaFieldTitle.Add(_MappingAquaFieldHolder.AquaFieldTitle, _MappingAquaFieldHolder);
                        }
                    }
                }

                // Initialize any configured mappings - if this is possible
                if (_JiraWizardController.EnabledInitializationFromConfig)
                {
                    // Each configured mapping is resolved against the items just filled, so this
                    // must run after the fill loop.
                    _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIdFieldInAquaEdit = _JiraWizardController.FindMappingInItems(_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIdFieldInAquaEdit, _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIdFieldInAqua, _ImageComboBoxJiraId.Properties.Items);
                    // Each call receives the current Edit value, the saved value and the matching
                    // combo's items. Its return value replaces the Edit property that the combo is
                    // bound to.
                    _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraVersionFieldInAquaEdit = _JiraWizardController.FindMappingInItems(_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraVersionFieldInAquaEdit, _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraVersionFieldInAqua, _ImageComboBoxJiraVersion.Properties.Items);
                    _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraLinkFieldEdit = _JiraWizardController.FindMappingInItems(_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraLinkFieldEdit, _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraLinkField, _ImageComboBoxJiraLink.Properties.Items);
                    if (_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeIsSubTask)
                    {
                        // The parent combo only has items for sub-tasks, so the parent mapping is
                        // resolved only then.
                        _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ParentIssueFieldInAquaEdit = _JiraWizardController.FindMappingInItems(_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ParentIssueFieldInAquaEdit, _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ParentIssueFieldInAqua, _ImageComboBoxParent.Properties.Items);
                    }
                    // Sync time is resolved against the sync-time combo's own items, which are
                    // separate instances from the shared ones.
                    _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.SyncTimeFieldInAquaEdit = _JiraWizardController.FindMappingInItems(_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.SyncTimeFieldInAquaEdit, _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.SyncTimeFieldInAqua, _ImageComboBoxSyncTime.Properties.Items);
                }
                else
                {
                    // autoconfiguration
                    var _LeftStrings = new System.Collections.Generic.List<string> { "JiraId", "JiraVersion", "JiraLink" };
                    // The parent field is auto-mapped only for sub-tasks, the only case where its
                    // combo has items.
                    if (_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeIsSubTask)
                    {
                        // The parent name is appended last, so AutoMap always gets ID, version and
                        // link first.
                        _LeftStrings.Add("JiraParent");
                    }
                    // The right-hand list holds the long-text and unmapped titles in the
                    // alphabetical order of the fill loop.
                    var _AutoMappings = MappingHelper.AutoMap(_LeftStrings,
                        _LongTextMappingsAquaFieldTitle.Keys.ToList());
                    // Example: a result with Left "JiraId", Right "Jira ID", Mapped true and Score
                    // 300000 sets JiraIdFieldInAquaEdit to the holder titled "Jira ID". The same
                    // result with Score 200000 changes nothing.
                    foreach (var _AutoMapping in _AutoMappings)
                    {
                        // Only matches scoring above 250000 are applied. Weaker or unmatched
                        // results leave the property as it was, so the user has to choose it.
                        if (_AutoMapping.Mapped && _AutoMapping.Score > 250000)
                        {
                            // Only the four names passed in are handled. Any other Left value
                            // falls through the switch and is ignored.
                            switch (_AutoMapping.Left)
                            {
                                case "JiraId":
                                    // AutoMapping.Right is used as a key into the same dictionary
                                    // whose keys were passed to AutoMap. A title not in it would
                                    // throw KeyNotFoundException.
                                    _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIdFieldInAquaEdit = _LongTextMappingsAquaFieldTitle[_AutoMapping.Right];
                                    break;
                                case "JiraVersion":
                                    _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraVersionFieldInAquaEdit = _LongTextMappingsAquaFieldTitle[_AutoMapping.Right];
                                    break;
                                case "JiraLink":
                                    _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraLinkFieldEdit = _LongTextMappingsAquaFieldTitle[_AutoMapping.Right];
                                    break;
                                case "JiraParent":
                                    _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ParentIssueFieldInAquaEdit = _LongTextMappingsAquaFieldTitle[_AutoMapping.Right];
                                    break;
                            }
                        }
                    }

                    // Sync time is matched separately and only against date-time or unmapped
                    // titles, so it cannot take a long-text field.
                    var _AutoMappingsSyncTime = MappingHelper.AutoMap(new System.Collections.Generic.List<string> { "SyncDate" }, _DateTimeMappingsAquaFieldTitle.Keys.ToList());
                    // A single left name, "SyncDate", is matched against the date-time and
                    // unmapped titles only.
                    foreach (var _AutoMapping in _AutoMappingsSyncTime)
                    {
                        if (_AutoMapping.Mapped && _AutoMapping.Score > 250000)
                        {
                            switch (_AutoMapping.Left)
                            {
                                case "SyncDate":
                                    // The holder comes from the date-time lookup, so it is one the
                                    // sync-time combo lists.
                                    _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.SyncTimeFieldInAquaEdit = _DateTimeMappingsAquaFieldTitle[_AutoMapping.Right];
                                    break;
                            }
                        }
                    }
                }



                // hard set SOAP specific fields
                if (_JiraWizardController.IsRest)
                {
                    // This runs after the config and auto mapping, so under REST it always
                    // overrides sync time and version with the unmapped holder. Those rows are
                    // hidden under REST, so the user cannot change this. It needs an "UNMAPPED"
                    // key in MappingAquaFieldsByProperty, or the indexer throws.
                    _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.SyncTimeFieldInAquaEdit = _JiraWizardController.MappingAquaFieldsByProperty["UNMAPPED"];
                    // Both properties receive the same holder object. This replaces whatever the
                    // restore or auto-mapping above had chosen for them.
                    _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraVersionFieldInAquaEdit = _JiraWizardController.MappingAquaFieldsByProperty["UNMAPPED"];
                }

                // Set binding
                _BindingSourceJiraIssueTypeSyncConfiguration.DataSource = _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration;
                // By this point the binding source holds the configuration object, so the combos
                // show the Edit values settled above.
                _JiraWizardController.EnabledProjectSyncFieldInitialization = false;
            }

            // Revalidate and display results
            ValidateConfiguration();
        }

        /// <summary>
        /// Determines which warnings, if any, need to be displayed and if the next button is allowed
        /// This is called whenever something in the configuration changes.
        /// </summary>
        private void ValidateConfiguration()
        {
            // clear / init
            _JiraWizardController.BlockedAquaFieldTitlesInConf.Clear();
            // BlockedAquaFieldTitlesInConf is rebuilt on every pass. It receives only the titles
            // of selections that are set, not unmapped and not duplicated.
            var _ValidationFailed = false;
            // Duplicates and missing mandatory fields are tracked separately, because each drives
            // its own warning label. Either one alone blocks Next.
            var _DuplicateAssignment = false;

            // check mandatory fields
            // - Jira ID
            if (_ImageComboBoxJiraId.SelectedItem != null &&
                ((MappingAquaFieldHolder)((ImageComboBoxItem)_ImageComboBoxJiraId.SelectedItem).Value).AquaFieldProperty != "UNMAPPED")
            {
                // This compares shared item references. A null selection in another combo never
                // matches, because this branch requires a non-null selection here. For
                // non-sub-task types the parent combo is empty, so its selection stays null.
                if (_ImageComboBoxJiraId.SelectedItem == _ImageComboBoxJiraVersion.SelectedItem ||
                    _ImageComboBoxJiraId.SelectedItem == _ImageComboBoxParent.SelectedItem ||
                    _ImageComboBoxJiraId.SelectedItem == _ImageComboBoxJiraLink.SelectedItem)
                {
                    // Example: if ID and link both select "Jira Key", this sets the duplicate flag
                    // and colours the ID combo. The link check later colours the link combo too,
                    // and neither title is added to the blocked list.
                    _DuplicateAssignment = true;
                    _ImageComboBoxJiraId.Properties.Appearance.BackColor = Color.LightPink;
                }
                else
                {
                    // Resetting to white here clears any pink left over from an earlier pass.
                    _ImageComboBoxJiraId.Properties.Appearance.BackColor = Color.White;
                    // Only a distinct, real selection records its title in the blocked list.
                    _JiraWizardController.BlockedAquaFieldTitlesInConf.Add(((MappingAquaFieldHolder)((ImageComboBoxItem)_ImageComboBoxJiraId.SelectedItem).Value).AquaFieldTitle);
                }
            }
            else if (_JiraWizardController.IsSoap)
            {
                // invalid if SOAP
                _ValidationFailed = true;
                // Under SOAP an empty or unmapped ID blocks Next. Under REST it is allowed and the
                // combo stays white.
                _ImageComboBoxJiraId.Properties.Appearance.BackColor = Color.LightPink;
            }
            else
            {
                // Under REST an empty or unmapped ID is accepted, so the colour is reset without
                // failing validation.
                _ImageComboBoxJiraId.Properties.Appearance.BackColor = Color.White;
            }

            // - Jira Version
            if (_ImageComboBoxJiraVersion.SelectedItem != null &&
                ((MappingAquaFieldHolder)((ImageComboBoxItem)_ImageComboBoxJiraVersion.SelectedItem).Value).AquaFieldProperty != "UNMAPPED")
            {
                // This mirrors the ID check: version is compared against ID, parent and link by
                // item reference.
                if (_ImageComboBoxJiraVersion.SelectedItem == _ImageComboBoxJiraId.SelectedItem ||
                    _ImageComboBoxJiraVersion.SelectedItem == _ImageComboBoxParent.SelectedItem ||
                    _ImageComboBoxJiraVersion.SelectedItem == _ImageComboBoxJiraLink.SelectedItem)
                {
                    _DuplicateAssignment = true;
                    _ImageComboBoxJiraVersion.Properties.Appearance.BackColor = Color.LightPink;
                }
                else
                {
                    _ImageComboBoxJiraVersion.Properties.Appearance.BackColor = Color.White;
                    // The version title is recorded only when no other combo shares its item.
                    _JiraWizardController.BlockedAquaFieldTitlesInConf.Add(((MappingAquaFieldHolder)((ImageComboBoxItem)_ImageComboBoxJiraVersion.SelectedItem).Value).AquaFieldTitle);
                }
            }
            else if (_JiraWizardController.IsSoap)
            {
                // invalid if SOAP
                _ValidationFailed = true;
                // The same SOAP-only rule applies to the version field.
                _ImageComboBoxJiraVersion.Properties.Appearance.BackColor = Color.LightPink;
            }
            else
            {
                // Under REST the version is forced to the unmapped holder earlier, so this branch
                // normally applies there.
                _ImageComboBoxJiraVersion.Properties.Appearance.BackColor = Color.White;
            }

            // - Jira Parent
            if (_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeIsSubTask)
            {
                // This runs only for sub-tasks. Then the combo has items and an empty choice
                // counts as missing.
                if (_ImageComboBoxParent.SelectedItem != null &&
                    ((MappingAquaFieldHolder)((ImageComboBoxItem)_ImageComboBoxParent.SelectedItem).Value).AquaFieldProperty != "UNMAPPED")
                {
                    // The parent is compared against ID, version and link by item reference.
                    if (_ImageComboBoxParent.SelectedItem == _ImageComboBoxJiraId.SelectedItem ||
                        _ImageComboBoxParent.SelectedItem == _ImageComboBoxJiraVersion.SelectedItem ||
                        _ImageComboBoxParent.SelectedItem == _ImageComboBoxJiraLink.SelectedItem)
                    {
                        _DuplicateAssignment = true;
                        _ImageComboBoxParent.Properties.Appearance.BackColor = Color.LightPink;
                    }
                    else
                    {
                        _ImageComboBoxParent.Properties.Appearance.BackColor = Color.White;
                        // The parent title is recorded only when no other combo shares its item.
                        _JiraWizardController.BlockedAquaFieldTitlesInConf.Add(((MappingAquaFieldHolder)((ImageComboBoxItem)_ImageComboBoxParent.SelectedItem).Value).AquaFieldTitle);
                    }
                }
                else
                {
                    // parent is always mandatory for sub-tasks
                    _ValidationFailed = true;
                    // Parent is mandatory for sub-tasks under both REST and SOAP. An empty or
                    // unmapped parent blocks Next.
                    _ImageComboBoxParent.Properties.Appearance.BackColor = Color.LightPink;
                }
            }

            // check optional fields
            // - Jira Link
            if (_ImageComboBoxJiraLink.SelectedItem != null &&
                ((MappingAquaFieldHolder)((ImageComboBoxItem)_ImageComboBoxJiraLink.SelectedItem).Value).AquaFieldProperty != "UNMAPPED")
            {
                if (_ImageComboBoxJiraLink.SelectedItem == _ImageComboBoxJiraId.SelectedItem ||
                    _ImageComboBoxJiraLink.SelectedItem == _ImageComboBoxJiraVersion.SelectedItem ||
                    _ImageComboBoxJiraLink.SelectedItem == _ImageComboBoxParent.SelectedItem)
                {
                    // A clash with ID, version or parent is already flagged by that field's own
                    // check, which sets _DuplicateAssignment. This branch only colours the link
                    // combo.
                    _ImageComboBoxJiraLink.Properties.Appearance.BackColor = Color.LightPink;
                }
                else
                {
                    // A non-clashing link title is recorded, so with all four fields set and
                    // distinct the blocked list holds up to five titles, sync time included.
                    _JiraWizardController.BlockedAquaFieldTitlesInConf.Add(((MappingAquaFieldHolder)((ImageComboBoxItem)_ImageComboBoxJiraLink.SelectedItem).Value).AquaFieldTitle);
                    _ImageComboBoxJiraLink.Properties.Appearance.BackColor = Color.White;
                }
            }
            else
            {
                // An empty or unmapped link is acceptable under both REST and SOAP.
                _ImageComboBoxJiraLink.Properties.Appearance.BackColor = Color.White;
            }

            // - Sync Time
            if (_ImageComboBoxSyncTime.SelectedItem != null &&
                ((MappingAquaFieldHolder)((ImageComboBoxItem)_ImageComboBoxSyncTime.SelectedItem).Value).AquaFieldProperty != "UNMAPPED")
            {
                // Sync time is only recorded as blocked. It has no duplicate check and its colour
                // is never changed.
                _JiraWizardController.BlockedAquaFieldTitlesInConf.Add(((MappingAquaFieldHolder)((ImageComboBoxItem)_ImageComboBoxSyncTime.SelectedItem).Value).AquaFieldTitle);
            }

            #region Set visibilities and enable / disable next

            // Warnings are shown through the layout items, so the layout reflows instead of
            // leaving a gap.
            _LayoutItemLabelWarningDuplicate.Visibility = _DuplicateAssignment ? LayoutVisibility.Always : LayoutVisibility.Never;
            // This warning covers an empty or unmapped ID or version under SOAP, and an empty or
            // unmapped parent for sub-tasks.
            _LayoutItemLabelWarningUnmapped.Visibility = _ValidationFailed ? LayoutVisibility.Always : LayoutVisibility.Never;

            // Next is allowed only when this pass found no duplicate and no missing mandatory
            // field. This replaces the false set in Initialize.
            AllowNext = !_DuplicateAssignment && !_ValidationFailed;

            #endregion
        }

        /// <summary>
        /// Event fires whenever a selection is changed in mapping
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void _ImageComboBox_EditValueChanged(object sender, EventArgs e)
        {
            // Every mapping combo uses this handler, so any selection change revalidates the whole
            // page.
            ValidateConfiguration();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components holds the binding source created in InitializeComponent. It can be null
            // only if InitializeComponent did not run.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base dispose also disposes the child controls, including the layout control and
            // the combos it hosts.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the page. Each combo's EditValue is bound to an Edit property of
        /// DoJiraIssueTypeSyncConfiguration through the binding source, whose data object is
        /// assigned in InitializeOnSwitch.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._LayoutControlFieldMappings = new DevExpress.XtraLayout.LayoutControl();
            this._LabelMoreInfo = new DevExpress.XtraEditors.LabelControl();
            this._ImageComboBoxParent = new DevExpress.XtraEditors.ImageComboBoxEdit();
            this._BindingSourceJiraIssueTypeSyncConfiguration = new System.Windows.Forms.BindingSource(this.components);
            this._LabelJiraParent = new DevExpress.XtraEditors.LabelControl();
            this._LabelWarningUnmapped = new DevExpress.XtraEditors.LabelControl();
            this._LabelWarningDuplicate = new DevExpress.XtraEditors.LabelControl();
            this._ImageComboBoxSyncTime = new DevExpress.XtraEditors.ImageComboBoxEdit();
            this._ImageComboBoxJiraLink = new DevExpress.XtraEditors.ImageComboBoxEdit();
            this._ImageComboBoxJiraVersion = new DevExpress.XtraEditors.ImageComboBoxEdit();
            this._ImageComboBoxJiraId = new DevExpress.XtraEditors.ImageComboBoxEdit();
            this._LabelSyncTime = new DevExpress.XtraEditors.LabelControl();
            this._LabelLink = new DevExpress.XtraEditors.LabelControl();
            this._LabelJiraVersion = new DevExpress.XtraEditors.LabelControl();
            this._LabelJiraId = new DevExpress.XtraEditors.LabelControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this._LayoutGroupMapping = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemInfo = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutGroupMandatory = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemJiraIdLabel = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemJiraIdCombo = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemJiraVersionLabel = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemJiraVersionCombo = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem2 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem3 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem7 = new DevExpress.XtraLayout.EmptySpaceItem();
            this._LayoutItemParentLabel = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemParentCombo = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutGroupOptional = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemJiraLinkLabel = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemJiraLinkCombo = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemSyncTimeLabel = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemSyncTimeCombo = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem4 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem5 = new DevExpress.XtraLayout.EmptySpaceItem();
            this._LayoutItemLabelWarningDuplicate = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem6 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this._LayoutItemLabelWarningUnmapped = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutControlItemMoreInfo = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlFieldMappings)).BeginInit();
            this._LayoutControlFieldMappings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxParent.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._BindingSourceJiraIssueTypeSyncConfiguration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxSyncTime.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxJiraLink.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxJiraVersion.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxJiraId.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMapping)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMandatory)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraIdLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraIdCombo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraVersionLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraVersionCombo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemParentLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemParentCombo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupOptional)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraLinkLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraLinkCombo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemSyncTimeLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemSyncTimeCombo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemLabelWarningDuplicate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemLabelWarningUnmapped)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlItemMoreInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
            this.SuspendLayout();
            // 
            // _LayoutControlFieldMappings
            // 
            this._LayoutControlFieldMappings.AllowCustomization = false;
            this._LayoutControlFieldMappings.Controls.Add(this._LabelMoreInfo);
            this._LayoutControlFieldMappings.Controls.Add(this._ImageComboBoxParent);
            this._LayoutControlFieldMappings.Controls.Add(this._LabelJiraParent);
            this._LayoutControlFieldMappings.Controls.Add(this._LabelWarningUnmapped);
            this._LayoutControlFieldMappings.Controls.Add(this._LabelWarningDuplicate);
            this._LayoutControlFieldMappings.Controls.Add(this._ImageComboBoxSyncTime);
            this._LayoutControlFieldMappings.Controls.Add(this._ImageComboBoxJiraLink);
            this._LayoutControlFieldMappings.Controls.Add(this._ImageComboBoxJiraVersion);
            this._LayoutControlFieldMappings.Controls.Add(this._ImageComboBoxJiraId);
            this._LayoutControlFieldMappings.Controls.Add(this._LabelSyncTime);
            this._LayoutControlFieldMappings.Controls.Add(this._LabelLink);
            this._LayoutControlFieldMappings.Controls.Add(this._LabelJiraVersion);
            this._LayoutControlFieldMappings.Controls.Add(this._LabelJiraId);
            this._LayoutControlFieldMappings.Controls.Add(this.labelControl1);
            this._LayoutControlFieldMappings.Dock = System.Windows.Forms.DockStyle.Fill;
            this._LayoutControlFieldMappings.Location = new System.Drawing.Point(0, 0);
            this._LayoutControlFieldMappings.Name = "_LayoutControlFieldMappings";
            this._LayoutControlFieldMappings.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(1223, 433, 250, 350);
            this._LayoutControlFieldMappings.Root = this._LayoutGroupMapping;
            this._LayoutControlFieldMappings.Size = new System.Drawing.Size(724, 465);
            this._LayoutControlFieldMappings.TabIndex = 16;
            this._LayoutControlFieldMappings.Text = "layoutControl1";
            // 
            // _LabelMoreInfo
            // 
            this._LabelMoreInfo.Appearance.Font = new System.Drawing.Font("Segoe UI", 10F);
            this._LabelMoreInfo.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this._LabelMoreInfo.Location = new System.Drawing.Point(12, 37);
            this._LabelMoreInfo.Name = "_LabelMoreInfo";
            this._LabelMoreInfo.Size = new System.Drawing.Size(700, 51);
            this._LabelMoreInfo.StyleController = this._LayoutControlFieldMappings;
            this._LabelMoreInfo.TabIndex = 17;
            this._LabelMoreInfo.Text = "The chosen aqua fields do not need to be visible in the layout.\r\nThe chosen aqua fields should not be edited by the user. It is recommended to mark these fields as readonly in the aqua workflow.";
            // 
            // _ImageComboBoxParent
            // 
            this._ImageComboBoxParent.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraIssueTypeSyncConfiguration, "ParentIssueFieldInAquaEdit", true));
            this._ImageComboBoxParent.Location = new System.Drawing.Point(164, 242);
            this._ImageComboBoxParent.Name = "_ImageComboBoxParent";
            this._ImageComboBoxParent.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._ImageComboBoxParent.Size = new System.Drawing.Size(355, 20);
            this._ImageComboBoxParent.StyleController = this._LayoutControlFieldMappings;
            this._ImageComboBoxParent.TabIndex = 16;
            this._ImageComboBoxParent.EditValueChanged += new System.EventHandler(this._ImageComboBox_EditValueChanged);
            // 
            // _BindingSourceJiraIssueTypeSyncConfiguration
            // 
            this._BindingSourceJiraIssueTypeSyncConfiguration.DataSource = typeof(aquaSyncConfiguration.Do.Jira.DoJiraIssueTypeSyncConfiguration);
            // 
            // _LabelJiraParent
            // 
            this._LabelJiraParent.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
            this._LabelJiraParent.Location = new System.Drawing.Point(13, 217);
            this._LabelJiraParent.Name = "_LabelJiraParent";
            this._LabelJiraParent.Size = new System.Drawing.Size(436, 21);
            this._LabelJiraParent.StyleController = this._LayoutControlFieldMappings;
            this._LabelJiraParent.TabIndex = 15;
            this._LabelJiraParent.Text = "This field is used to select the corresponding Jira issue's parent.";
            // 
            // _LabelWarningUnmapped
            // 
            this._LabelWarningUnmapped.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
            this._LabelWarningUnmapped.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.LeftCenter;
            this._LabelWarningUnmapped.Location = new System.Drawing.Point(12, 432);
            this._LabelWarningUnmapped.Name = "_LabelWarningUnmapped";
            this._LabelWarningUnmapped.Size = new System.Drawing.Size(432, 21);
            this._LabelWarningUnmapped.StyleController = this._LayoutControlFieldMappings;
            this._LabelWarningUnmapped.TabIndex = 14;
            this._LabelWarningUnmapped.Text = "A mandatory field is unmapped, this must be fixed to continue.";
            // 
            // _LabelWarningDuplicate
            // 
            this._LabelWarningDuplicate.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
            this._LabelWarningDuplicate.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.LeftCenter;
            this._LabelWarningDuplicate.Location = new System.Drawing.Point(12, 407);
            this._LabelWarningDuplicate.Name = "_LabelWarningDuplicate";
            this._LabelWarningDuplicate.Size = new System.Drawing.Size(369, 21);
            this._LabelWarningDuplicate.StyleController = this._LayoutControlFieldMappings;
            this._LabelWarningDuplicate.TabIndex = 13;
            this._LabelWarningDuplicate.Text = "Duplicate assignment of a field, please fix to continue.";
            // 
            // _ImageComboBoxSyncTime
            // 
            this._ImageComboBoxSyncTime.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraIssueTypeSyncConfiguration, "SyncTimeFieldInAquaEdit", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._ImageComboBoxSyncTime.Location = new System.Drawing.Point(164, 382);
            this._ImageComboBoxSyncTime.Name = "_ImageComboBoxSyncTime";
            this._ImageComboBoxSyncTime.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._ImageComboBoxSyncTime.Size = new System.Drawing.Size(352, 20);
            this._ImageComboBoxSyncTime.StyleController = this._LayoutControlFieldMappings;
            this._ImageComboBoxSyncTime.TabIndex = 12;
            this._ImageComboBoxSyncTime.EditValueChanged += new System.EventHandler(this._ImageComboBox_EditValueChanged);
            // 
            // _ImageComboBoxJiraLink
            // 
            this._ImageComboBoxJiraLink.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraIssueTypeSyncConfiguration, "JiraLinkFieldEdit", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._ImageComboBoxJiraLink.Location = new System.Drawing.Point(164, 333);
            this._ImageComboBoxJiraLink.Name = "_ImageComboBoxJiraLink";
            this._ImageComboBoxJiraLink.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._ImageComboBoxJiraLink.Size = new System.Drawing.Size(353, 20);
            this._ImageComboBoxJiraLink.StyleController = this._LayoutControlFieldMappings;
            this._ImageComboBoxJiraLink.TabIndex = 11;
            this._ImageComboBoxJiraLink.EditValueChanged += new System.EventHandler(this._ImageComboBox_EditValueChanged);
            // 
            // _ImageComboBoxJiraVersion
            // 
            this._ImageComboBoxJiraVersion.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraIssueTypeSyncConfiguration, "JiraVersionFieldInAquaEdit", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._ImageComboBoxJiraVersion.Location = new System.Drawing.Point(164, 193);
            this._ImageComboBoxJiraVersion.Name = "_ImageComboBoxJiraVersion";
            this._ImageComboBoxJiraVersion.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._ImageComboBoxJiraVersion.Size = new System.Drawing.Size(354, 20);
            this._ImageComboBoxJiraVersion.StyleController = this._LayoutControlFieldMappings;
            this._ImageComboBoxJiraVersion.TabIndex = 10;
            this._ImageComboBoxJiraVersion.EditValueChanged += new System.EventHandler(this._ImageComboBox_EditValueChanged);
            // 
            // _ImageComboBoxJiraId
            // 
            this._ImageComboBoxJiraId.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraIssueTypeSyncConfiguration, "JiraIdFieldInAquaEdit", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._ImageComboBoxJiraId.Location = new System.Drawing.Point(164, 144);
            this._ImageComboBoxJiraId.Name = "_ImageComboBoxJiraId";
            this._ImageComboBoxJiraId.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._ImageComboBoxJiraId.Size = new System.Drawing.Size(355, 20);
            this._ImageComboBoxJiraId.StyleController = this._LayoutControlFieldMappings;
            this._ImageComboBoxJiraId.TabIndex = 9;
            this._ImageComboBoxJiraId.EditValueChanged += new System.EventHandler(this._ImageComboBox_EditValueChanged);
            // 
            // _LabelSyncTime
            // 
            this._LabelSyncTime.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
            this._LabelSyncTime.Location = new System.Drawing.Point(13, 357);
            this._LabelSyncTime.Name = "_LabelSyncTime";
            this._LabelSyncTime.Size = new System.Drawing.Size(465, 21);
            this._LabelSyncTime.StyleController = this._LayoutControlFieldMappings;
            this._LabelSyncTime.TabIndex = 8;
            this._LabelSyncTime.Text = "This field will store the last point in time it was updated by the sync.";
            // 
            // _LabelLink
            // 
            this._LabelLink.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
            this._LabelLink.Location = new System.Drawing.Point(13, 308);
            this._LabelLink.Name = "_LabelLink";
            this._LabelLink.Size = new System.Drawing.Size(610, 21);
            this._LabelLink.StyleController = this._LayoutControlFieldMappings;
            this._LabelLink.TabIndex = 7;
            this._LabelLink.Text = "This field can be used to hold a link that opens the corresponding Jira issue in a browser.";
            // 
            // _LabelJiraVersion
            // 
            this._LabelJiraVersion.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
            this._LabelJiraVersion.Location = new System.Drawing.Point(13, 168);
            this._LabelJiraVersion.Name = "_LabelJiraVersion";
            this._LabelJiraVersion.Size = new System.Drawing.Size(478, 21);
            this._LabelJiraVersion.StyleController = this._LayoutControlFieldMappings;
            this._LabelJiraVersion.TabIndex = 6;
            this._LabelJiraVersion.Text = "This field is used to check for changes in the corresponding Jira issue.";
            // 
            // _LabelJiraId
            // 
            this._LabelJiraId.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
            this._LabelJiraId.Location = new System.Drawing.Point(13, 119);
            this._LabelJiraId.Name = "_LabelJiraId";
            this._LabelJiraId.Size = new System.Drawing.Size(384, 21);
            this._LabelJiraId.StyleController = this._LayoutControlFieldMappings;
            this._LabelJiraId.TabIndex = 5;
            this._LabelJiraId.Text = "This field is used to connect a Jira issue to an aqua item.";
            // 
            // labelControl1
            // 
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
            this.labelControl1.Location = new System.Drawing.Point(12, 12);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(403, 21);
            this.labelControl1.StyleController = this._LayoutControlFieldMappings;
            this.labelControl1.TabIndex = 4;
            this.labelControl1.Text = "Configure aqua fields to hold information for the Jira sync.";
            // 
            // _LayoutGroupMapping
            // 
            this._LayoutGroupMapping.AppearanceGroup.Font = new System.Drawing.Font("Segoe UI", 12F);
            this._LayoutGroupMapping.AppearanceGroup.Options.UseFont = true;
            this._LayoutGroupMapping.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 12F);
            this._LayoutGroupMapping.AppearanceItemCaption.Options.UseFont = true;
            this._LayoutGroupMapping.CustomizationFormText = "Root";
            this._LayoutGroupMapping.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this._LayoutGroupMapping.GroupBordersVisible = false;
            this._LayoutGroupMapping.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemInfo,
            this._LayoutGroupMandatory,
            this._LayoutGroupOptional,
            this._LayoutItemLabelWarningDuplicate,
            this.emptySpaceItem6,
            this.emptySpaceItem1,
            this._LayoutItemLabelWarningUnmapped,
            this._LayoutControlItemMoreInfo});
            this._LayoutGroupMapping.Location = new System.Drawing.Point(0, 0);
            this._LayoutGroupMapping.Name = "Root";
            this._LayoutGroupMapping.Size = new System.Drawing.Size(724, 465);
            this._LayoutGroupMapping.TextVisible = false;
            // 
            // _LayoutItemInfo
            // 
            this._LayoutItemInfo.Control = this.labelControl1;
            this._LayoutItemInfo.CustomizationFormText = "_LayoutItemInfo";
            this._LayoutItemInfo.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemInfo.Name = "_LayoutItemInfo";
            this._LayoutItemInfo.Size = new System.Drawing.Size(704, 25);
            this._LayoutItemInfo.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemInfo.TextVisible = false;
            // 
            // _LayoutGroupMandatory
            // 
            this._LayoutGroupMandatory.CustomizationFormText = "Mandatory Fields for Jira Sync";
            this._LayoutGroupMandatory.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemJiraIdLabel,
            this._LayoutItemJiraIdCombo,
            this._LayoutItemJiraVersionLabel,
            this._LayoutItemJiraVersionCombo,
            this.emptySpaceItem2,
            this.emptySpaceItem3,
            this.emptySpaceItem7,
            this._LayoutItemParentLabel,
            this._LayoutItemParentCombo});
            this._LayoutGroupMandatory.Location = new System.Drawing.Point(0, 80);
            this._LayoutGroupMandatory.Name = "_LayoutGroupMandatory";
            this._LayoutGroupMandatory.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this._LayoutGroupMandatory.Size = new System.Drawing.Size(704, 176);
            this._LayoutGroupMandatory.Spacing = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this._LayoutGroupMandatory.Text = "Mandatory Fields for Jira Sync";
            // 
            // _LayoutItemJiraIdLabel
            // 
            this._LayoutItemJiraIdLabel.Control = this._LabelJiraId;
            this._LayoutItemJiraIdLabel.CustomizationFormText = "_LayoutItemJiraIdLabel";
            this._LayoutItemJiraIdLabel.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemJiraIdLabel.Name = "_LayoutItemJiraIdLabel";
            this._LayoutItemJiraIdLabel.Size = new System.Drawing.Size(702, 25);
            this._LayoutItemJiraIdLabel.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemJiraIdLabel.TextVisible = false;
            // 
            // _LayoutItemJiraIdCombo
            // 
            this._LayoutItemJiraIdCombo.Control = this._ImageComboBoxJiraId;
            this._LayoutItemJiraIdCombo.CustomizationFormText = "Field for Jira ID:";
            this._LayoutItemJiraIdCombo.Location = new System.Drawing.Point(0, 25);
            this._LayoutItemJiraIdCombo.MaxSize = new System.Drawing.Size(510, 24);
            this._LayoutItemJiraIdCombo.MinSize = new System.Drawing.Size(510, 24);
            this._LayoutItemJiraIdCombo.Name = "_LayoutItemJiraIdCombo";
            this._LayoutItemJiraIdCombo.Size = new System.Drawing.Size(510, 24);
            this._LayoutItemJiraIdCombo.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemJiraIdCombo.Text = "Field for Jira ID:";
            this._LayoutItemJiraIdCombo.TextSize = new System.Drawing.Size(148, 21);
            // 
            // _LayoutItemJiraVersionLabel
            // 
            this._LayoutItemJiraVersionLabel.Control = this._LabelJiraVersion;
            this._LayoutItemJiraVersionLabel.CustomizationFormText = "_LayoutItemJiraVersionLabel";
            this._LayoutItemJiraVersionLabel.Location = new System.Drawing.Point(0, 49);
            this._LayoutItemJiraVersionLabel.Name = "_LayoutItemJiraVersionLabel";
            this._LayoutItemJiraVersionLabel.Size = new System.Drawing.Size(702, 25);
            this._LayoutItemJiraVersionLabel.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemJiraVersionLabel.TextVisible = false;
            // 
            // _LayoutItemJiraVersionCombo
            // 
            this._LayoutItemJiraVersionCombo.Control = this._ImageComboBoxJiraVersion;
            this._LayoutItemJiraVersionCombo.CustomizationFormText = "Field for Jira version:";
            this._LayoutItemJiraVersionCombo.Location = new System.Drawing.Point(0, 74);
            this._LayoutItemJiraVersionCombo.MaxSize = new System.Drawing.Size(509, 24);
            this._LayoutItemJiraVersionCombo.MinSize = new System.Drawing.Size(509, 24);
            this._LayoutItemJiraVersionCombo.Name = "_LayoutItemJiraVersionCombo";
            this._LayoutItemJiraVersionCombo.Size = new System.Drawing.Size(509, 24);
            this._LayoutItemJiraVersionCombo.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemJiraVersionCombo.Text = "Field for Jira version:";
            this._LayoutItemJiraVersionCombo.TextSize = new System.Drawing.Size(148, 21);
            // 
            // emptySpaceItem2
            // 
            this.emptySpaceItem2.AllowHotTrack = false;
            this.emptySpaceItem2.CustomizationFormText = "emptySpaceItem2";
            this.emptySpaceItem2.Location = new System.Drawing.Point(509, 74);
            this.emptySpaceItem2.Name = "emptySpaceItem2";
            this.emptySpaceItem2.Size = new System.Drawing.Size(193, 24);
            this.emptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem3
            // 
            this.emptySpaceItem3.AllowHotTrack = false;
            this.emptySpaceItem3.CustomizationFormText = "emptySpaceItem3";
            this.emptySpaceItem3.Location = new System.Drawing.Point(510, 25);
            this.emptySpaceItem3.Name = "emptySpaceItem3";
            this.emptySpaceItem3.Size = new System.Drawing.Size(192, 24);
            this.emptySpaceItem3.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem7
            // 
            this.emptySpaceItem7.AllowHotTrack = false;
            this.emptySpaceItem7.CustomizationFormText = "emptySpaceItem7";
            this.emptySpaceItem7.Location = new System.Drawing.Point(510, 123);
            this.emptySpaceItem7.Name = "emptySpaceItem7";
            this.emptySpaceItem7.Size = new System.Drawing.Size(192, 25);
            this.emptySpaceItem7.TextSize = new System.Drawing.Size(0, 0);
            // 
            // _LayoutItemParentLabel
            // 
            this._LayoutItemParentLabel.Control = this._LabelJiraParent;
            this._LayoutItemParentLabel.CustomizationFormText = "_LayoutItemParentLabel";
            this._LayoutItemParentLabel.Location = new System.Drawing.Point(0, 98);
            this._LayoutItemParentLabel.Name = "_LayoutItemParentLabel";
            this._LayoutItemParentLabel.Size = new System.Drawing.Size(702, 25);
            this._LayoutItemParentLabel.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemParentLabel.TextVisible = false;
            // 
            // _LayoutItemParentCombo
            // 
            this._LayoutItemParentCombo.Control = this._ImageComboBoxParent;
            this._LayoutItemParentCombo.CustomizationFormText = "Jira ID of Parent Item:";
            this._LayoutItemParentCombo.Location = new System.Drawing.Point(0, 123);
            this._LayoutItemParentCombo.MaxSize = new System.Drawing.Size(510, 25);
            this._LayoutItemParentCombo.MinSize = new System.Drawing.Size(510, 25);
            this._LayoutItemParentCombo.Name = "_LayoutItemParentCombo";
            this._LayoutItemParentCombo.Size = new System.Drawing.Size(510, 25);
            this._LayoutItemParentCombo.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemParentCombo.Text = "Jira ID of Parent Item:";
            this._LayoutItemParentCombo.TextSize = new System.Drawing.Size(148, 21);
            // 
            // _LayoutGroupOptional
            // 
            this._LayoutGroupOptional.CustomizationFormText = "Optional Fields for Sync Info";
            this._LayoutGroupOptional.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemJiraLinkLabel,
            this._LayoutItemJiraLinkCombo,
            this._LayoutItemSyncTimeLabel,
            this._LayoutItemSyncTimeCombo,
            this.emptySpaceItem4,
            this.emptySpaceItem5});
            this._LayoutGroupOptional.Location = new System.Drawing.Point(0, 269);
            this._LayoutGroupOptional.Name = "_LayoutGroupOptional";
            this._LayoutGroupOptional.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this._LayoutGroupOptional.Size = new System.Drawing.Size(704, 126);
            this._LayoutGroupOptional.Spacing = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this._LayoutGroupOptional.Text = "Optional Fields for Sync Info";
            // 
            // _LayoutItemJiraLinkLabel
            // 
            this._LayoutItemJiraLinkLabel.Control = this._LabelLink;
            this._LayoutItemJiraLinkLabel.CustomizationFormText = "_LayoutItemJiraLinkLabel";
            this._LayoutItemJiraLinkLabel.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemJiraLinkLabel.Name = "_LayoutItemJiraLinkLabel";
            this._LayoutItemJiraLinkLabel.Size = new System.Drawing.Size(702, 25);
            this._LayoutItemJiraLinkLabel.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemJiraLinkLabel.TextVisible = false;
            // 
            // _LayoutItemJiraLinkCombo
            // 
            this._LayoutItemJiraLinkCombo.Control = this._ImageComboBoxJiraLink;
            this._LayoutItemJiraLinkCombo.CustomizationFormText = "Field for Jira link:";
            this._LayoutItemJiraLinkCombo.Location = new System.Drawing.Point(0, 25);
            this._LayoutItemJiraLinkCombo.MaxSize = new System.Drawing.Size(508, 24);
            this._LayoutItemJiraLinkCombo.MinSize = new System.Drawing.Size(508, 24);
            this._LayoutItemJiraLinkCombo.Name = "_LayoutItemJiraLinkCombo";
            this._LayoutItemJiraLinkCombo.Size = new System.Drawing.Size(508, 24);
            this._LayoutItemJiraLinkCombo.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemJiraLinkCombo.Text = "Field for Jira link:";
            this._LayoutItemJiraLinkCombo.TextSize = new System.Drawing.Size(148, 21);
            // 
            // _LayoutItemSyncTimeLabel
            // 
            this._LayoutItemSyncTimeLabel.Control = this._LabelSyncTime;
            this._LayoutItemSyncTimeLabel.CustomizationFormText = "_LayoutItemSyncTimeLabel";
            this._LayoutItemSyncTimeLabel.Location = new System.Drawing.Point(0, 49);
            this._LayoutItemSyncTimeLabel.Name = "_LayoutItemSyncTimeLabel";
            this._LayoutItemSyncTimeLabel.Size = new System.Drawing.Size(702, 25);
            this._LayoutItemSyncTimeLabel.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemSyncTimeLabel.TextVisible = false;
            // 
            // _LayoutItemSyncTimeCombo
            // 
            this._LayoutItemSyncTimeCombo.Control = this._ImageComboBoxSyncTime;
            this._LayoutItemSyncTimeCombo.CustomizationFormText = "Field for Sync Time:";
            this._LayoutItemSyncTimeCombo.Location = new System.Drawing.Point(0, 74);
            this._LayoutItemSyncTimeCombo.MaxSize = new System.Drawing.Size(507, 24);
            this._LayoutItemSyncTimeCombo.MinSize = new System.Drawing.Size(507, 24);
            this._LayoutItemSyncTimeCombo.Name = "_LayoutItemSyncTimeCombo";
            this._LayoutItemSyncTimeCombo.Size = new System.Drawing.Size(507, 24);
            this._LayoutItemSyncTimeCombo.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemSyncTimeCombo.Text = "Field for Sync Time:";
            this._LayoutItemSyncTimeCombo.TextSize = new System.Drawing.Size(148, 21);
            // 
            // emptySpaceItem4
            // 
            this.emptySpaceItem4.AllowHotTrack = false;
            this.emptySpaceItem4.CustomizationFormText = "emptySpaceItem4";
            this.emptySpaceItem4.Location = new System.Drawing.Point(508, 25);
            this.emptySpaceItem4.Name = "emptySpaceItem4";
            this.emptySpaceItem4.Size = new System.Drawing.Size(194, 24);
            this.emptySpaceItem4.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem5
            // 
            this.emptySpaceItem5.AllowHotTrack = false;
            this.emptySpaceItem5.CustomizationFormText = "emptySpaceItem5";
            this.emptySpaceItem5.Location = new System.Drawing.Point(507, 74);
            this.emptySpaceItem5.Name = "emptySpaceItem5";
            this.emptySpaceItem5.Size = new System.Drawing.Size(195, 24);
            this.emptySpaceItem5.TextSize = new System.Drawing.Size(0, 0);
            // 
            // _LayoutItemLabelWarningDuplicate
            // 
            this._LayoutItemLabelWarningDuplicate.Control = this._LabelWarningDuplicate;
            this._LayoutItemLabelWarningDuplicate.CustomizationFormText = "_LayoutItemLabelWarningDuplicate";
            this._LayoutItemLabelWarningDuplicate.Location = new System.Drawing.Point(0, 395);
            this._LayoutItemLabelWarningDuplicate.Name = "_LayoutItemLabelWarningDuplicate";
            this._LayoutItemLabelWarningDuplicate.Size = new System.Drawing.Size(436, 25);
            this._LayoutItemLabelWarningDuplicate.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemLabelWarningDuplicate.TextVisible = false;
            // 
            // emptySpaceItem6
            // 
            this.emptySpaceItem6.AllowHotTrack = false;
            this.emptySpaceItem6.CustomizationFormText = "emptySpaceItem6";
            this.emptySpaceItem6.Location = new System.Drawing.Point(0, 256);
            this.emptySpaceItem6.Name = "emptySpaceItem6";
            this.emptySpaceItem6.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this.emptySpaceItem6.Size = new System.Drawing.Size(704, 13);
            this.emptySpaceItem6.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem1
            // 
            this.emptySpaceItem1.AllowHotTrack = false;
            this.emptySpaceItem1.CustomizationFormText = "emptySpaceItem1";
            this.emptySpaceItem1.Location = new System.Drawing.Point(436, 395);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(268, 50);
            this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // _LayoutItemLabelWarningUnmapped
            // 
            this._LayoutItemLabelWarningUnmapped.Control = this._LabelWarningUnmapped;
            this._LayoutItemLabelWarningUnmapped.CustomizationFormText = "_LayoutItemLabelWarningUnmapped";
            this._LayoutItemLabelWarningUnmapped.Location = new System.Drawing.Point(0, 420);
            this._LayoutItemLabelWarningUnmapped.Name = "_LayoutItemLabelWarningUnmapped";
            this._LayoutItemLabelWarningUnmapped.Size = new System.Drawing.Size(436, 25);
            this._LayoutItemLabelWarningUnmapped.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemLabelWarningUnmapped.TextVisible = false;
            // 
            // _LayoutControlItemMoreInfo
            // 
            this._LayoutControlItemMoreInfo.Control = this._LabelMoreInfo;
            this._LayoutControlItemMoreInfo.Location = new System.Drawing.Point(0, 25);
            this._LayoutControlItemMoreInfo.Name = "_LayoutControlItemMoreInfo";
            this._LayoutControlItemMoreInfo.Size = new System.Drawing.Size(704, 55);
            this._LayoutControlItemMoreInfo.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutControlItemMoreInfo.TextVisible = false;
            // 
            // layoutControlItem2
            // 
            this.layoutControlItem2.Control = this._ImageComboBoxJiraVersion;
            this.layoutControlItem2.CustomizationFormText = "Field for Jira version:";
            this.layoutControlItem2.Location = new System.Drawing.Point(0, 74);
            this.layoutControlItem2.MaxSize = new System.Drawing.Size(509, 24);
            this.layoutControlItem2.MinSize = new System.Drawing.Size(509, 24);
            this.layoutControlItem2.Name = "_LayoutItemJiraVersionCombo";
            this.layoutControlItem2.Size = new System.Drawing.Size(509, 24);
            this.layoutControlItem2.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem2.Text = "Field for Jira version:";
            this.layoutControlItem2.TextSize = new System.Drawing.Size(143, 21);
            // 
            // WizardJiraPage5ProjectFields
            // 
            this.Controls.Add(this._LayoutControlFieldMappings);
            this.Name = "WizardJiraPage5ProjectFields";
            this.PageText = "Configure Jira Connection";
            this.Size = new System.Drawing.Size(724, 465);
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlFieldMappings)).EndInit();
            this._LayoutControlFieldMappings.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxParent.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._BindingSourceJiraIssueTypeSyncConfiguration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxSyncTime.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxJiraLink.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxJiraVersion.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxJiraId.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMapping)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMandatory)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraIdLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraIdCombo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraVersionLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraVersionCombo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemParentLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemParentCombo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupOptional)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraLinkLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraLinkCombo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemSyncTimeLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemSyncTimeCombo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemLabelWarningDuplicate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemLabelWarningUnmapped)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlItemMoreInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
