using aqua.Fields;
using aquaSyncConfiguration.Common.WizardControllers;
using aquaSyncConfiguration.Data;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.Do.Jira;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using System;

namespace aquaSyncConfiguration.Controls.Wizard.Jira
{
    /// <summary>
    /// Wizard page control to configure dictionary mapping between aqua and jira.<br />
    /// The dictionaries are read from jira and matching aqua dictionaries are initialized.
    /// </summary>
    public partial class WizardJiraPage7Dictionaries : WizardPageContent
    {
        DoJiraConfiguration _DoJiraConfiguration;
        JiraWizardController _JiraWizardController;


        /// <summary>
        /// Summaries over all dictionaries, rebuilt by _AggregateDictionaryValidities and read by
        /// _FitLayout.
        /// </summary>
        bool AnyDuplicates;
        bool AnyUnmapped;


        #region Constructor

        /// <summary>
        /// Creates a new <see cref="WizardJiraPage7Dictionaries"/>.
        /// </summary>
        public WizardJiraPage7Dictionaries()
        {
            InitializeComponent();
        }

        #endregion

        #region Content Interface Implementation

        /// <summary>
        /// Stores the configuration and controller and shows the mapping options that match the Jira interface (REST or SOAP).<br />
        /// </summary>
        /// <param name="_doSyncModuleConfiguration">Set into <see cref="WizardPageContent._DoSyncModuleConfiguration"/>; its specific configuration is kept as Jira configuration.</param>
        /// <param name="_wizardController">Set into <see cref="WizardPageContent._WizardController"/> and kept as Jira wizard controller.</param>
        public override void Initialize(DoSyncModuleConfiguration _doSyncModuleConfiguration, IWizardController _wizardController)
        {
            _WizardController = _wizardController;
            // The casts throw InvalidCastException if this page receives a non-Jira controller or
            // configuration.
            _JiraWizardController = (JiraWizardController)(_wizardController);

            _DoSyncModuleConfiguration = _doSyncModuleConfiguration;
            _DoJiraConfiguration = (DoJiraConfiguration)(_doSyncModuleConfiguration.SpecificConfiguration);

            // Next stays disabled until _FitLayout has evaluated the duplicates.
            AllowNext = false;

            _LabelControlDuplicateItem.Appearance.BackColor = System.Drawing.Color.LightPink;
            _LabelControlWarning.Appearance.BackColor = System.Drawing.Color.LightYellow;

            // REST offers the option to map new values automatically. SOAP offers the automatic /
            // define radio pair instead.
            if (_JiraWizardController.IsRest)
            {
                _LayoutItemCheckEditAutomaticMapping.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                _LayoutItemCheckEditDefineMapping.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                _LayoutItemCheckEditAutoNewMapping.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            }
            else
            {
                _LayoutItemCheckEditAutomaticMapping.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                _LayoutItemCheckEditDefineMapping.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                _LayoutItemCheckEditAutoNewMapping.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            }

            if (_JiraWizardController.IsRest && _JiraWizardController.AllowSyncAquaTemplateEdit)
                _LayoutItemCheckEditAutoNewCreation.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            else
                _LayoutItemCheckEditAutoNewCreation.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
        }

        /// <summary>
        /// Initializes the dictionary mappings if enabled, binds them to the dictionary grid and refreshes the focused dictionary.
        /// </summary>
        public override void InitializeOnSwitch()
        {
            // Initialize the mappings only once. The flag is cleared so that switching back to
            // this page keeps the current mappings instead of building them again.
            if (_JiraWizardController.EnabledDictionaryMappingInitialization)
            {
                _JiraWizardController.InitializeDictionaryMappings(_JiraWizardController.EnabledInitializationFromConfig);
                _JiraWizardController.EnabledDictionaryMappingInitialization = false;
            }

            _BindingSourceDictionaries.DataSource = _JiraWizardController.JiraDictionaryMappings;

            // The right-hand panel is filled only here. Call it directly so it reflects the newly
            // bound list even if no focus event is raised.
            _FocusedRowChanged();
        }

        #endregion

        #region Events

        private void _GridViewDictionaries_FocusedRowChanged(object sender, DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventArgs e)
        {
            _FocusedRowChanged();
        }

        #endregion

        private void _FocusedRowChanged()
        {
            // When the grid has no rows there is no focused row, and the panel is left unchanged.
            DoJiraDictionaryEdit _doJiraDictionaryEdit = (DoJiraDictionaryEdit)(_GridViewDictionaries.GetFocusedRow());
            if (_doJiraDictionaryEdit != null)
            {
                // Revalidate before filling the panel so the flags that _FitLayout and the row
                // styling read are current.
                _ValidateConfiguration();

                _BindingSourceJiraDictionaryItemMapping.DataSource = _doJiraDictionaryEdit.Mappings;

                // The repository combo box is shared by every row of the mapping grid. It is
                // rebuilt for each focused dictionary so it offers only that dictionary's aqua
                // values.
                _RepositoryImageComboBoxAquaDictItem.Items.Clear();
                _ListBoxUnusedAquaItems.Items.Clear();

                foreach (MappingAquaDictionaryItem m in _doJiraDictionaryEdit.AquaFieldValues)
                {
                    // The item value is the MappingAquaDictionaryItem itself, so the AquaItem
                    // column receives the object, not its name.
                    _RepositoryImageComboBoxAquaDictItem.Items.Add(new DevExpress.XtraEditors.Controls.ImageComboBoxItem(m.AquaItemValueName, m));
                    // Items with id -1 or -2 are offered in the combo box but are never listed as
                    // unused.
                    if (!m.InUse && m.AquaItemValueId != -2 && m.AquaItemValueId != -1)
                        _ListBoxUnusedAquaItems.Items.Add(m.AquaItemValueName);
                }

                if (_JiraWizardController.IsSoap)
                {
                    // Detach the handler while loading the focused dictionary's state. Otherwise
                    // setting Checked would call MapDictionaryImplicit and overwrite the mapping
                    // just because the row changed.
                    _CheckEditAutomaticMapping.CheckedChanged -= _CheckEditAutomaticMapping_CheckedChanged;
                    _CheckEditAutomaticMapping.Checked = _doJiraDictionaryEdit.ImplicitMapping;
                    // This radio shares group 0 with the automatic one and has no handler of its
                    // own. Only the automatic box writes ImplicitMapping back to the model.
                    _CheckEditDefineMapping.Checked = !_doJiraDictionaryEdit.ImplicitMapping;
                    _CheckEditAutomaticMapping.CheckedChanged += _CheckEditAutomaticMapping_CheckedChanged;
                }
                else
                {
                    // Both handlers are detached so loading Automap and Autocreate does not write
                    // back into the model or revalidate.
                    _CheckEditAutomapNewValue.CheckedChanged -= _CheckEditAutomapNewValue_CheckedChanged;
                    _CheckEditCreateAquaValue.CheckedChanged -= _CheckEditCreateAquaValue_CheckedChanged;
                    _CheckEditAutomapNewValue.Checked = _doJiraDictionaryEdit.Automap;

                    // Components like sprint can not create new values in aqua
                    if ("Status".Equals(_doJiraDictionaryEdit.AquaFieldProperty) || "Sprint".Equals(_doJiraDictionaryEdit.AquaFieldProperty))
                    {
                        // The model is changed as well as the box. Status and Sprint never keep
                        // Autocreate set, and no handler runs for this change.
                        _doJiraDictionaryEdit.Autocreate = false;
                        _CheckEditCreateAquaValue.Checked = false;
                        _CheckEditCreateAquaValue.ReadOnly = true;
                        _CheckEditCreateAquaValue.ForeColor = System.Drawing.Color.DarkGray;
                        _LayoutItemCheckEditAutoNewCreation.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                    }
                    else
                    {
                        _LayoutItemCheckEditAutoNewCreation.Visibility = _JiraWizardController.AllowSyncAquaTemplateEdit
                            ? DevExpress.XtraLayout.Utils.LayoutVisibility.Always
                            : DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                        _CheckEditCreateAquaValue.Checked = _doJiraDictionaryEdit.Autocreate;
                    }
                    _CheckEditAutomapNewValue.CheckedChanged += _CheckEditAutomapNewValue_CheckedChanged;
                    _CheckEditCreateAquaValue.CheckedChanged += _CheckEditCreateAquaValue_CheckedChanged;
                }

                // For a SOAP Version dictionary, this is the only place the combo box is made
                // read-only. _FitLayout sets it again in every other case.
                _RepositoryImageComboBoxAquaDictItem.ReadOnly = (_JiraWizardController.IsSoap && (_doJiraDictionaryEdit.ImplicitMapping
                                                                                            || _doJiraDictionaryEdit.JiraDictionary.DictionaryType == DoJiraDictionary.DictionaryTypeEnum.Version));
                
                // Update CheckEdit Create Aqua Value
                _UpdateCheckEditCreateAquaValue();

                _FitLayout(_doJiraDictionaryEdit);
            }
        }

        /// <summary>
        /// Validates all dictionaries by invoking <see cref="JiraWizardController.ValidateDictionary"/> to find any duplicates and unmapped entries.
        /// </summary>
        private void _ValidateConfiguration()
        {
            foreach (DoJiraDictionaryEdit _doJiraDictionaryEdit in _JiraWizardController.JiraDictionaryMappings)
            {
                _JiraWizardController.ValidateDictionary(_doJiraDictionaryEdit);
            }

            _AggregateDictionaryValidities();
        }

        /// <summary>
        /// Aggregates the validity flags from all dictionaries and puts the results into the <see cref="AnyDuplicates"/> and <see cref="AnyUnmapped"/> fields.
        /// </summary>
        private void _AggregateDictionaryValidities()
        {
            AnyDuplicates = false;
            AnyUnmapped = false;

            foreach (DoJiraDictionaryEdit _doJiraDictionaryEdit in _JiraWizardController.JiraDictionaryMappings)
            {
                // One flagged dictionary is enough. A single duplicate anywhere disables Next for
                // the whole page.
                AnyUnmapped |= _doJiraDictionaryEdit.UnmappedAquaItem;
                AnyDuplicates |= _doJiraDictionaryEdit.DuplicateItemMapping;
            }
        }

        /// <summary>
        /// In the dictionary grid: If the current dictionary entry as any issues:<br />
        /// - Duplicate Mapping => Color cell red
        /// - Unmapped Aqua Item => Color aqua item cell yellow<br />
        /// - Unmapped Jira Item => Color jira item cell yellow
        /// </summary>
        private void _GridViewDictionaries_RowCellStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowCellStyleEventArgs e)
        {
            DoJiraDictionaryEdit _doJiraDictionaryEdit = _GridViewDictionaries.GetRow(e.RowHandle) as DoJiraDictionaryEdit;
            if (_doJiraDictionaryEdit != null)
            {
                // A duplicate mapping colors every cell of the row and takes precedence. Unmapped
                // flags color only their own column.
                if (_doJiraDictionaryEdit.DuplicateItemMapping)
                {
                    e.Appearance.BackColor = System.Drawing.Color.LightPink;
                }
                else if (e.Column == _ColumnAquaFieldTitle && _doJiraDictionaryEdit.UnmappedAquaItem)
                {
                    e.Appearance.BackColor = System.Drawing.Color.LightYellow;
                }
                else if (e.Column == _ColumnJiraFieldName && _doJiraDictionaryEdit.UnmappedJiraItem)
                {
                    e.Appearance.BackColor = System.Drawing.Color.LightYellow;
                }
            }
        }

        /// <summary>
        /// In the item mapping grid: If the item has duplicate usage, color the cell red.
        /// </summary>
        private void _GridViewDictionaryMapping_RowCellStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowCellStyleEventArgs e)
        {
            DoJiraDictionaryItemMapping _doJiraDictionaryItemMapping = _GridViewDictionaryMapping.GetRow(e.RowHandle) as DoJiraDictionaryItemMapping;
            if (_doJiraDictionaryItemMapping != null)
            {
                // DuplicateUsage is read from the AquaItem, so every row mapped to the same aqua
                // value is highlighted.
                if (e.Column == colAquaItemName && _doJiraDictionaryItemMapping.AquaItem.DuplicateUsage)
                {
                    e.Appearance.BackColor = System.Drawing.Color.LightPink;
                }
            }
        }

        /// <summary>
        /// Set the current dictionary entry to implicit or explicit mapping.
        /// </summary>
        private void _CheckEditAutomaticMapping_CheckedChanged(object sender, EventArgs e)
        {
            // Handlers assume a focused dictionary row. They are wired only while a row's state is
            // not being loaded.
            DoJiraDictionaryEdit _doJiraDictionaryEdit = (DoJiraDictionaryEdit)(_GridViewDictionaries.GetFocusedRow());
            _doJiraDictionaryEdit.ImplicitMapping = _CheckEditAutomaticMapping.Checked;

            // Let the controller rebuild the item mappings for the new mode before revalidating.
            _JiraWizardController.MapDictionaryImplicit(_doJiraDictionaryEdit);

            _ValidateConfiguration();
            _FitLayout(_doJiraDictionaryEdit);
        }

        /// <summary>
        /// Set the current dictionary entry to enable or disable automatic mapping of new values in aqua.
        /// </summary>
        private void _CheckEditAutomapNewValue_CheckedChanged(object sender, EventArgs e)
        {
            DoJiraDictionaryEdit _doJiraDictionaryEdit = (DoJiraDictionaryEdit)(_GridViewDictionaries.GetFocusedRow());
            _doJiraDictionaryEdit.Automap = _CheckEditAutomapNewValue.Checked;

            _UpdateCheckEditCreateAquaValue();

            _ValidateConfiguration();
            _FitLayout(_doJiraDictionaryEdit);
        }

        /// <summary>
        /// Update the state of check box "CreateAquaValue" to be checked / disabled, dependent on the check mark state of "AutomapNewValue".
        /// </summary>
        private void _UpdateCheckEditCreateAquaValue()
        {
            DoJiraDictionaryEdit _doJiraDictionaryEdit = (DoJiraDictionaryEdit)(_GridViewDictionaries.GetFocusedRow());
            // Creating new values depends on automatic mapping. Turning Automap off clears
            // Autocreate in the model, not just in the box.
            if (_doJiraDictionaryEdit.Automap == false)
            {
                _doJiraDictionaryEdit.Autocreate = false;
                _CheckEditCreateAquaValue.Checked = false;
                _CheckEditCreateAquaValue.ReadOnly = true;
                _CheckEditCreateAquaValue.ForeColor = System.Drawing.Color.DarkGray;
            }
            else
            {
                _CheckEditCreateAquaValue.ReadOnly = false;
                _CheckEditCreateAquaValue.ForeColor = System.Drawing.Color.Black;
            }
        }

        /// <summary>
        /// Set the current dictionary entry to enable or disable automatic creation of new values in aqua.
        /// </summary>
        private void _CheckEditCreateAquaValue_CheckedChanged(object sender, EventArgs e)
        {
            DoJiraDictionaryEdit _doJiraDictionaryEdit = (DoJiraDictionaryEdit)(_GridViewDictionaries.GetFocusedRow());
            _doJiraDictionaryEdit.Autocreate = _CheckEditCreateAquaValue.Checked;

            _ValidateConfiguration();
            _FitLayout(_doJiraDictionaryEdit);
        }

        /// <summary>
        /// Depending on the mapping dictionary and configuration collapse or expand groups, show or hide certain controls, enable or disable editing.<br />
        /// Also change the state of the next button according of whether there are any duplicates.
        /// </summary>
        /// <param name="_dictionaryEdit">The configuration to take the layout setting to.</param>
        private void _FitLayout(DoJiraDictionaryEdit _dictionaryEdit)
        {
            // Configure mapping mode according to the mapping we are looking at
            if (_dictionaryEdit != null)
            {
                // Soap
                if (_JiraWizardController.IsSoap)
                {
                    // Version has only one implicit mapping, as there are no dictionary values.
                    if (_dictionaryEdit.JiraDictionary.DictionaryType == DoJiraDictionary.DictionaryTypeEnum.Version)
                    {
                        // A SOAP Version dictionary cannot switch its mapping mode, and the
                        // version preview label replaces the general one.
                        _LayoutGroupAutomaticMapping.Enabled = false;

                        _LayoutItemImplicitInfo.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                        _LayoutItemImplicitVersionLabel.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                    }
                    else
                    {
                        // Under SOAP the mapping mode of the Status property is fixed.
                        if (_dictionaryEdit.AquaFieldProperty == ReferenceFieldSet.BaseObjectPropertyStatus)
                            _LayoutGroupAutomaticMapping.Enabled = false;
                        else
                            _LayoutGroupAutomaticMapping.Enabled = true;

                        // Implicit mappings are shown as a read-only preview. Only explicit
                        // mappings can be edited.
                        if (_dictionaryEdit.ImplicitMapping)
                        {
                            _LayoutItemImplicitInfo.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

                            _GridViewDictionaryMapping.OptionsBehavior.ReadOnly = true;
                            _RepositoryImageComboBoxAquaDictItem.ReadOnly = true;
                        }
                        else
                        {
                            _LayoutItemImplicitInfo.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;

                            _GridViewDictionaryMapping.OptionsBehavior.ReadOnly = false;
                            _RepositoryImageComboBoxAquaDictItem.ReadOnly = false;
                        }

                        _LayoutItemImplicitVersionLabel.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                    }
                }
                // Rest
                else
                {
                    _LayoutGroupAutomaticMapping.Enabled = true;
                    _LayoutItemImplicitInfo.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;

                    _GridViewDictionaryMapping.OptionsBehavior.ReadOnly = false;
                    _RepositoryImageComboBoxAquaDictItem.ReadOnly = false;

                    _LayoutItemImplicitVersionLabel.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                }
            }

            // Configure warnings.
            if (AnyDuplicates || AnyUnmapped)
            {
                _LayoutGroupWarnings.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                // Duplicates block Next. Unmapped entries only show a warning and leave Next
                // enabled.
                if (AnyDuplicates)
                {
                    _LayoutItemDuplicate.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                    AllowNext = false;
                }
                else
                {
                    _LayoutItemDuplicate.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                    AllowNext = true;
                }

                if (AnyUnmapped)
                {
                    _LayoutItemWarningUnmapped.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                }
                else
                {
                    _LayoutItemWarningUnmapped.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                }
            }
            else
            {
                _LayoutGroupWarnings.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;

                AllowNext = true;
            }
        }

        private void _RepositoryImageComboBoxAquaDictItem_EditValueChanged(object sender, EventArgs e)
        {
            // Commit the combo box value to the bound row first. Without this, ValidateDictionary
            // would still see the previous AquaItem.
            _GridViewDictionaryMapping.PostEditor();

            DoJiraDictionaryEdit _doJiraDictionaryEdit = (DoJiraDictionaryEdit)(_GridViewDictionaries.GetFocusedRow());

            // Only the focused dictionary's mappings changed, so only it is revalidated. The
            // aggregate is still rebuilt over all dictionaries.
            _JiraWizardController.ValidateDictionary(_doJiraDictionaryEdit);

            _AggregateDictionaryValidities();

            _FitLayout(_doJiraDictionaryEdit);
        }
    }

}
