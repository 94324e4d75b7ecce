/*
 * A wizard page in which the user pairs each Jira field row with an aqua field and a sync
 * direction, in a DevExpress grid. Initialize runs once and sets up the direction choices and the
 * legend styling. InitializeOnSwitch runs on each switch: when the controller asks for it, it
 * fills the rows from the saved configuration (REST or SOAP matching) or by automapping and
 * rebuilds the aqua field combo. On every switch it then rebuilds
 * _AquaPropertiesUsedForProjectInfo, validates and binds the rows. The editor handlers post each
 * change and call ValidateConfiguration, which sets per-row Correct* flags, the warning labels and
 * AllowNext. RowCellStyle, DrawItem and the custom sort read those flags, the shared holder
 * instances in MappingAquaFieldsByProperty and the project-info set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using aqua.ClientUtils.Graphic;
using aqua.SyncJira.Configuration;
using aquaSyncConfiguration.Common.Jira;
using aquaSyncConfiguration.Common.WizardControllers;
using aquaSyncConfiguration.Data;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.Do.Jira;

namespace aquaSyncConfiguration.Controls.Wizard.Jira
{
  /// <summary>
  /// Wizard page that maps Jira fields to aqua fields with a sync direction per row. Every rule
  /// check lives in ValidateConfiguration, and only that method sets AllowNext.
  /// </summary>
  public class WizardJiraPage6FieldMappings : WizardPageContent
  {
    /// <summary>
    /// Jira-specific part of the module configuration; the saved JiraFieldMappings and the ID,
    /// parent, link and condition settings are read from its DoJiraIssueTypeSyncConfiguration.
    /// </summary>
    DoJiraConfiguration _DoJiraConfiguration;
    /// <summary>
    /// Same object as _WizardController, kept with the Jira type so MappingsForEdit,
    /// MappingAquaFieldsByProperty, IsRest/IsSoap and the initialization flags are reachable
    /// without casting again.
    /// </summary>
    JiraWizardController _JiraWizardController;
    /// <summary>
    /// Aqua properties already taken by the Jira ID, parent, link or condition settings. Mapping
    /// any row onto one of these marks that row as a collision. The set is rebuilt on every page
    /// switch.
    /// </summary>
    HashSet<string> _AquaPropertiesUsedForProjectInfo;
    /// <summary>
    /// Designer container that owns the image collection, binding source and behaviours; Dispose
    /// releases it.
    /// </summary>
    IContainer components;
    DevExpress.XtraLayout.LayoutControl _LayoutControlFieldMappings;
    DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupMapping;
    DevExpress.XtraGrid.GridControl _GridMapping;
    DevExpress.XtraGrid.Views.Grid.GridView _GridViewMapping;
    DevExpress.XtraLayout.LayoutControlItem _LayoutControlMappingGrid;
    /// <summary>
    /// Typed to DoJiraFieldMappingEdit in the designer; InitializeOnSwitch sets its DataSource to
    /// the controller's MappingsForEdit list.
    /// </summary>
    BindingSource _BindingSourceJiraFieldMapping;
    /// <summary>
    /// The three visible columns bind to JiraFieldNameId, FieldSyncDirection and AquaItemField;
    /// RowCellStyle and the custom sort tell them apart by reference.
    /// </summary>
    GridColumn _ColumnJiraFieldNameId;
    GridColumn _ColumnAquaField;
    GridColumn _ColumnDirection;
    /// <summary>
    /// Items of the aqua combo carry MappingAquaFieldHolder instances as values, so a committed
    /// cell holds the same holder reference that is stored in MappingAquaFieldsByProperty.
    /// </summary>
    RepositoryItemImageComboBox _RepositoryItemAquaField;
    RepositoryItemImageComboBox _RepositoryItemDirection;
    /// <summary>
    /// General warning, shown together with emptySpaceItem3 whenever any of the three specific
    /// warnings is shown.
    /// </summary>
    LabelControl _LabelWarning;
    LabelControl _LabelWarnDirection;
    LabelControl _LabelWarnMandatory;
    LabelControl _LabelWarnCollision;
    DevExpress.XtraLayout.LayoutControlItem _LayoutItemWarnCollision;
    DevExpress.XtraLayout.LayoutControlItem _LayoutItemWarnDirection;
    DevExpress.XtraLayout.LayoutControlItem _LayoutItemWarnMandatory;
    DevExpress.XtraLayout.LayoutControlItem _LayoutItemLabelWarn;
    /// <summary>
    /// Shared image list; the legend labels and the aqua combo items pick entries from it by
    /// ImageIndex.
    /// </summary>
    DevExpress.Utils.ImageCollection _SmallImages;
    LabelControl _LabelReadOnly;
    DevExpress.XtraLayout.LayoutControlItem _LayoutItemReadOnly;
    LabelControl _LabelInfo;
    DevExpress.XtraLayout.LayoutControlItem _LayoutItemInfo;
    LabelControl _LabelAuto;
    DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem3;
    DevExpress.XtraLayout.LayoutControlItem _LayoutItemAutoMap;
    DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupLegend;
    LabelControl _LabelCustomField;
    DevExpress.XtraLayout.LayoutControlItem _LayoutItemMapped;
    DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
    LabelControl _LabelDuplicateLegend;
    LabelControl _LabelTypeMismatch;
    DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
    DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
    /// <summary>
    /// Bound to VisibleOnAnyScreen; the view's ActiveFilterString keeps only rows where it is true,
    /// so hidden rows are still validated but not shown.
    /// </summary>
    GridColumn colVisibleOnAnyScreen;
    LabelControl labelControl1;
    SimpleButton _ButtonClear;
    DevExpress.XtraLayout.SimpleLabelItem simpleLabelItem1;
    DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem2;
    DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
    DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
    /// <summary>
    /// Attaches the disabled-cell behaviour to the grid view; disabledCellEvents1 raises
    /// ProcessingCell for each cell so the page can decide which cells are disabled.
    /// </summary>
    DevExpress.Utils.Behaviors.BehaviorManager behaviorManager1;
    DevExpress.Utils.Behaviors.Common.DisabledCellEvents disabledCellEvents1;
    LabelControl _LabelHandledBySync;
    DevExpress.XtraLayout.LayoutControlItem layoutControlItem5;

    public WizardJiraPage6FieldMappings()
    {
      // Only builds the controls; nothing is bound or validated until Initialize and
      // InitializeOnSwitch run.
      InitializeComponent();
    }

    /// <summary>
    /// Runs once per page instance. Row data is filled later, in InitializeOnSwitch.
    /// </summary>
    public override void Initialize(DoSyncModuleConfiguration _doSyncModuleConfiguration, IWizardController _wizardController)
    {
      _WizardController = _wizardController;
      // The cast throws InvalidCastException if the wizard passes a controller that is not a
      // JiraWizardController.
      _JiraWizardController = (JiraWizardController)_wizardController;
      _DoSyncModuleConfiguration = _doSyncModuleConfiguration;
      // Same cast rule for the specific configuration, which must be a DoJiraConfiguration.
      _DoJiraConfiguration = (DoJiraConfiguration)_doSyncModuleConfiguration.SpecificConfiguration;

      // Stays false until ValidateConfiguration has checked the rows.
      AllowNext = false;

      // The list is rebuilt from empty, so it ends with two entries for SOAP and three for REST.
      _RepositoryItemDirection.Items.Clear();
      // Bidirectional is added first, so it is the top entry in the drop-down.
      _RepositoryItemDirection.Items.Add(new ImageComboBoxItem() { Value = JiraFieldSyncDirection.Bidirectional, Description = "←→" });

      // The Jira-to-aqua direction is offered only for REST. SOAP rows can pick only bidirectional
      // or aqua-to-Jira.
      if (_JiraWizardController.IsRest)
        _RepositoryItemDirection.Items.Add(new ImageComboBoxItem() { Value = JiraFieldSyncDirection.ToAquaOnly, Description = "To aqua →" });

      _RepositoryItemDirection.Items.Add(new ImageComboBoxItem() { Value = JiraFieldSyncDirection.ToJiraOnly, Description = "← To Jira" });

      // Both icons are appended to the image list; the ImageIndex values set below refer to
      // entries of that list.
      _SmallImages.AddImage(IconHelper.GetInstance().GetIcon(IconHelper.IconType.CircleExclamation, System.Drawing.Color.Black, 8, 16));
      _SmallImages.AddImage(IconHelper.GetInstance().GetIcon(IconHelper.IconType.Lock, System.Drawing.Color.Black, 8, 16));
      // The three specific warning labels use index 1.
      _LabelWarnCollision.Appearance.ImageIndex = 1;
      _LabelWarnMandatory.Appearance.ImageIndex = 1;
      _LabelWarnDirection.Appearance.ImageIndex = 1;
      // Read-only aqua fields in the combo use the same image index (0) as this legend label.
      _LabelReadOnly.Appearance.ImageIndex = 0;
      // These colours match RowCellStyle: light blue for auto-mapped rows, light yellow for
      // custom-string Jira fields, and LightPink for collisions. The gray text matches the gray
      // that DrawItem uses for rejected fields.
      _LabelAuto.Appearance.BackColor = Color.FromArgb(240, 244, 255);
      _LabelCustomField.Appearance.BackColor = Color.FromArgb(255, 239, 191);
      _LabelTypeMismatch.Appearance.ForeColor = Color.Gray;
      _LabelDuplicateLegend.Appearance.BackColor = Color.LightPink;
      // Legend entry for mandatory Jira rows, whose cells disabledCellEvents1_ProcessingCell
      // disables.
      _LabelHandledBySync.Appearance.BackColor = Color.FromArgb(235, 236, 239);
      _LabelHandledBySync.Appearance.ForeColor = Color.FromArgb(154, 154, 178);
    }

    /// <summary>
    /// Fills the rows only while EnabledMappingInitialization is set, then clears it. Later
    /// switches therefore keep the user's edits and only revalidate.
    /// </summary>
    public override void InitializeOnSwitch() 
    {
      // When the flag is false, the existing rows and combo items are kept, and only the
      // project-info set and the validation below are refreshed.
      if (_JiraWizardController.EnabledMappingInitialization)
      {
        // Keyed by title, not property, so the SOAP first pass can match a saved property value
        // against field titles. Holders with a null title are left out. Add throws if two holders
        // share a title.
        var aquaItemFieldsByProperty = new Dictionary<string, MappingAquaFieldHolder>();
        foreach (MappingAquaFieldHolder _fieldHolder in _JiraWizardController.MappingAquaFieldsByProperty.Values)
        {
          // UNMAPPED and CREATENEW are placeholder holders, not real aqua fields, so a saved title
          // can never resolve to them in the SOAP first pass.
          if (_fieldHolder.AquaFieldTitle != null && _fieldHolder.AquaFieldProperty != "UNMAPPED" && _fieldHolder.AquaFieldProperty != "CREATENEW")
          {
            aquaItemFieldsByProperty.Add(_fieldHolder.AquaFieldTitle, _fieldHolder);
          }
        }
        // The indexer throws if no UNMAPPED holder exists. CREATENEW is optional.
        MappingAquaFieldHolder unmappedFieldHolder = _JiraWizardController.MappingAquaFieldsByProperty["UNMAPPED"];
        // Stays null when the map has no CREATENEW key; the combo then gets no final entry.
        MappingAquaFieldHolder createNewFieldHolder = null;
        if(_JiraWizardController.MappingAquaFieldsByProperty.ContainsKey("CREATENEW"))
          createNewFieldHolder = _JiraWizardController.MappingAquaFieldsByProperty["CREATENEW"];

        // Initialize mappings
        foreach (var _doJiraFieldMapping in _JiraWizardController.MappingsForEdit)
        {
          // The loops below fill only rows whose field is still in the Unmapped category.
          // Resetting every row first means a saved mapping never lands on a row that already
          // holds one.
          _doJiraFieldMapping.AquaItemField = unmappedFieldHolder;
        }


        // Either restore the saved mappings or automap; the two paths never both run on one
        // switch.
        if (_JiraWizardController.EnabledInitializationFromConfig)
        {
          if (_JiraWizardController.IsRest)
          {
            // Each saved mapping is matched against the rows, so the work grows with saved
            // mappings × rows.
            foreach(JiraFieldMapping _fieldMapping in _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraFieldMappings)
            {
              foreach (var _doJiraFieldMapping in _JiraWizardController.MappingsForEdit)
              {
                if (_doJiraFieldMapping.AquaItemField.FieldCategory == JiraFieldCategory.Unmapped)
                {
                  // JiraItemFieldId may hold either the Jira field id or its name, so both are
                  // compared.
                  if (_doJiraFieldMapping.JiraFieldId.Equals(_fieldMapping.JiraItemFieldId) || _doJiraFieldMapping.JiraFieldName.Equals(_fieldMapping.JiraItemFieldId))
                  {
                    // Looked up by property key; a saved property that is not in the map leaves
                    // the row on UNMAPPED, so that mapping is dropped from the page.
                    if (_JiraWizardController.MappingAquaFieldsByProperty.TryGetValue(_fieldMapping.AquaItemFieldProperty, out MappingAquaFieldHolder _fieldHolder))
                    {
                      // Accepted pairs are: both sides writable with any direction; Jira read-only
                      // with aqua writable and JiraToAqua; aqua read-only with Jira writable and
                      // AquaToJira. A pair where both sides are read-only is never restored.
                      if (
                        !_doJiraFieldMapping.JiraFieldReadOnly && !_fieldHolder.ReadOnly ||
                        (_doJiraFieldMapping.JiraFieldReadOnly && !_fieldHolder.ReadOnly && _fieldMapping.FieldSyncDirection == JiraFieldSyncDirection.ToAquaOnly || !_doJiraFieldMapping.JiraFieldReadOnly && _fieldHolder.ReadOnly && _fieldMapping.FieldSyncDirection == JiraFieldSyncDirection.ToJiraOnly))
                      {
                        // Example: a read-only Jira field, a writable aqua field and a saved
                        // Bidirectional direction. The first clause fails because Jira is
                        // read-only, the second needs ToAquaOnly and the third needs Jira
                        // writable, so the row is not filled.
                        _doJiraFieldMapping.AquaItemField = _fieldHolder;
                        // The direction is copied from the saved mapping as is; it is not passed
                        // through ValidMappingDirection.
                        _doJiraFieldMapping.FieldSyncDirection = _fieldMapping.FieldSyncDirection;
                        // Each saved mapping fills at most one row. Because filled rows leave the
                        // Unmapped category, the first saved mapping that matches a row wins.
                        break;
                      }
                    }
                  }
                }
              }
            }
          }
          else if(_JiraWizardController.IsSoap)
          {
            // Each saved mapping is tried first against aqua field titles. Only if no row took it
            // is it tried against property keys. The second pass reaches only rows the first pass
            // left unmapped.
            foreach (JiraFieldMapping _fieldMapping in _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraFieldMappings)
            {
              // first initialize from mapping aqua field by title
              foreach (var _doJiraFieldMapping in _JiraWizardController.MappingsForEdit)
              {
                // Same Unmapped guard as in the REST path, so the row reset above is what makes
                // rows eligible.
                if (_doJiraFieldMapping.AquaItemField.FieldCategory == JiraFieldCategory.Unmapped)
                {
                  if (_doJiraFieldMapping.JiraFieldId.Equals(_fieldMapping.JiraItemFieldId) || _doJiraFieldMapping.JiraFieldName.Equals(_fieldMapping.JiraItemFieldId))
                  {
                    // The saved AquaItemFieldProperty is looked up in the title-keyed dictionary,
                    // so this pass matches only when the stored value equals a field title.
                    if (aquaItemFieldsByProperty.TryGetValue(_fieldMapping.AquaItemFieldProperty, out MappingAquaFieldHolder _fieldHolder))
                    {
                      if (
                        !_doJiraFieldMapping.JiraFieldReadOnly && !_fieldHolder.ReadOnly ||
                        (_doJiraFieldMapping.JiraFieldReadOnly && !_fieldHolder.ReadOnly && _fieldMapping.FieldSyncDirection == JiraFieldSyncDirection.ToAquaOnly || !_doJiraFieldMapping.JiraFieldReadOnly && _fieldHolder.ReadOnly && _fieldMapping.FieldSyncDirection == JiraFieldSyncDirection.ToJiraOnly))
                      {
                        // Same acceptance rule and direction copy as in the REST path.
                        _doJiraFieldMapping.AquaItemField = _fieldHolder;
                        _doJiraFieldMapping.FieldSyncDirection = _fieldMapping.FieldSyncDirection;
                        break;
                      }
                    }
                  }
                }
              }

              // second Initialize from mapping aqua field by property
              foreach (var _doJiraFieldMapping in _JiraWizardController.MappingsForEdit)
              {
                // Rows filled by the title pass are no longer Unmapped, so this pass cannot
                // overwrite them.
                if (_doJiraFieldMapping.AquaItemField.FieldCategory == JiraFieldCategory.Unmapped)
                {
                  if (_doJiraFieldMapping.JiraFieldId.Equals(_fieldMapping.JiraItemFieldId) || _doJiraFieldMapping.JiraFieldName.Equals(_fieldMapping.JiraItemFieldId))
                  {
                    // This map also holds the UNMAPPED and CREATENEW keys, so a saved property
                    // equal to one of them resolves to that holder here.
                    if (_JiraWizardController.MappingAquaFieldsByProperty.TryGetValue(_fieldMapping.AquaItemFieldProperty, out MappingAquaFieldHolder _fieldHolder))
                    {
                      if (
                        !_doJiraFieldMapping.JiraFieldReadOnly && !_fieldHolder.ReadOnly ||
                        (_doJiraFieldMapping.JiraFieldReadOnly && !_fieldHolder.ReadOnly && _fieldMapping.FieldSyncDirection == JiraFieldSyncDirection.ToAquaOnly || !_doJiraFieldMapping.JiraFieldReadOnly && _fieldHolder.ReadOnly && _fieldMapping.FieldSyncDirection == JiraFieldSyncDirection.ToJiraOnly))
                      {
                        _doJiraFieldMapping.AquaItemField = _fieldHolder;
                        _doJiraFieldMapping.FieldSyncDirection = _fieldMapping.FieldSyncDirection;
                        break;
                      }
                    }
                  }
                }
              }
            }
          }
        }
        else
        {
          // With no saved mappings to restore, the rows are suggested automatically. Fields
          // blocked in the configuration are passed along to that step.
          JiraConfigurationHelper.Automap(_JiraWizardController.MappingsForEdit, _JiraWizardController.MappingAquaFieldsByProperty, _JiraWizardController.BlockedAquaFieldTitlesInConf);
        }

        // Initializing repository
        _RepositoryItemAquaField.Items.Clear();
        // Combo order is: UNMAPPED first, then real fields sorted by title, then CREATENEW last if
        // it exists.
        _RepositoryItemAquaField.Items.Add(new ImageComboBoxItem() { Value = unmappedFieldHolder, Description = unmappedFieldHolder.AquaFieldTitle, ImageIndex = -1 });
        // OrderBy uses the default string comparer, so a holder with a null title sorts before the
        // titled ones.
        foreach (MappingAquaFieldHolder _fieldHolder in _JiraWizardController.MappingAquaFieldsByProperty.Values.OrderBy(a => a.AquaFieldTitle))
        {
          if (_fieldHolder.AquaFieldProperty != "CREATENEW" && _fieldHolder.AquaFieldProperty != "UNMAPPED")
          {
            // Read-only holders show image 0, the same index as the read-only legend label.
            _RepositoryItemAquaField.Items.Add(new ImageComboBoxItem() { Value = _fieldHolder, Description = _fieldHolder.AquaFieldTitle, ImageIndex = _fieldHolder.ReadOnly ? 0 : -1 });
          }
        }
        if (createNewFieldHolder != null)
          _RepositoryItemAquaField.Items.Add(new ImageComboBoxItem() { Value = createNewFieldHolder, Description = createNewFieldHolder.AquaFieldTitle, ImageIndex = -1 });

        // Cleared so that later switches keep the user's edits and skip straight to revalidation.
        _JiraWizardController.EnabledMappingInitialization = false;
      }

      DoJiraIssueTypeSyncConfiguration _doJiraIssueTypeSyncConfiguration = _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration;

      // Earlier pages can change these fields, so the set is recomputed before validating.
      _AquaPropertiesUsedForProjectInfo = new HashSet<string>();

      // A null ID field, or one left on an Unmapped holder, reserves no property.
      if (_doJiraIssueTypeSyncConfiguration.JiraIdFieldInAquaEdit != null && _doJiraIssueTypeSyncConfiguration.JiraIdFieldInAquaEdit.FieldCategory != JiraFieldCategory.Unmapped)
      {
        // HashSet.Add ignores a property that is already present, so two settings using the same
        // property reserve it once.
        _AquaPropertiesUsedForProjectInfo.Add(_doJiraIssueTypeSyncConfiguration.JiraIdFieldInAquaEdit.AquaFieldProperty);
      }
      // The parent field counts only for sub-task issue types.
      if (_doJiraIssueTypeSyncConfiguration.JiraIssueTypeIsSubTask && _doJiraIssueTypeSyncConfiguration.ParentIssueFieldInAquaEdit != null && _doJiraIssueTypeSyncConfiguration.ParentIssueFieldInAquaEdit.FieldCategory != JiraFieldCategory.Unmapped)
      {
        _AquaPropertiesUsedForProjectInfo.Add(_doJiraIssueTypeSyncConfiguration.ParentIssueFieldInAquaEdit.AquaFieldProperty);
      }
      // The link field follows the same null-or-Unmapped rule as the ID field.
      if (_doJiraIssueTypeSyncConfiguration.JiraLinkFieldEdit != null && _doJiraIssueTypeSyncConfiguration.JiraLinkFieldEdit.FieldCategory != JiraFieldCategory.Unmapped)
      {
        _AquaPropertiesUsedForProjectInfo.Add(_doJiraIssueTypeSyncConfiguration.JiraLinkFieldEdit.AquaFieldProperty);
      }

      // Stored as a property name, so it is added without a category check.
      if (_doJiraIssueTypeSyncConfiguration.ConditionFieldInAquaEdit != null)
      {
        _AquaPropertiesUsedForProjectInfo.Add(_doJiraIssueTypeSyncConfiguration.ConditionFieldInAquaEdit);
      }

      // Must run before binding, because RowCellStyle reads the Correct* flags that this call
      // sets.
      ValidateConfiguration();

      // Bound after validation, so the first paint already sees the current flags.
      _BindingSourceJiraFieldMapping.DataSource = _JiraWizardController.MappingsForEdit;
      
      // Set on every switch; nothing on this page reads it.
      _JiraWizardController.EnabledDictionaryMappingInitialization = true;
    }

    /// <summary>
    /// Colours the aqua field drop-down for the focused row. Gray marks fields that _MappingAllowed
    /// rejects. Pink marks fields taken by the project settings, or fields already chosen on
    /// another row with a different JiraFieldId.
    /// </summary>
    private void _RepositoryItemAquaField_DrawItem(object sender, ListBoxDrawItemEventArgs e)
    {
      // GetFocusedRow returns null when no row is focused; every item is then drawn gray.
      DoJiraFieldMappingEdit fieldMapping = (_GridViewMapping.GetFocusedRow() as DoJiraFieldMappingEdit);
      // The pattern match skips any item whose value is not a holder.
      if(((ImageComboBoxItem)e.Item).Value is MappingAquaFieldHolder _aquaFieldHolder)
      {
        if (fieldMapping == null || _aquaFieldHolder == null || !_MappingAllowed(fieldMapping, _aquaFieldHolder))
        {
          e.Appearance.ForeColor = Color.Gray;
        }

        // A property reserved by the project settings is pinked whether or not any row has chosen
        // it.
        if (_AquaPropertiesUsedForProjectInfo.Contains(_aquaFieldHolder.AquaFieldProperty))
        {
          e.Graphics.FillRectangle(new SolidBrush(Color.LightPink), e.Bounds);
        }
        else if (_aquaFieldHolder.FieldCategory != JiraFieldCategory.Unmapped)
        {
          // Each drawn item scans all rows, so drawing the list costs items × rows.
          foreach (DoJiraFieldMappingEdit _doJiraField in _JiraWizardController.MappingsForEdit)
          {
            // Compared by reference, because all rows share the holder instances from
            // MappingAquaFieldsByProperty.
            if (object.ReferenceEquals(_doJiraField.AquaItemField, _aquaFieldHolder) && _doJiraField.JiraFieldId != fieldMapping.JiraFieldId)
            {
              e.Graphics.FillRectangle(new SolidBrush(Color.LightPink), e.Bounds);
              break;
            }
          }
        }
      }

    }

    /// <summary>
    /// Cancels the change when the new value is not a holder, or when the focused row cannot take
    /// it. Disallowed drop-down entries therefore cannot be committed.
    /// </summary>
    private void _RepositoryItemAquaField_EditValueChanging(object sender, ChangingEventArgs e)
    {
      // A null focused row or a value that is not a holder cancels the change.
      DoJiraFieldMappingEdit fieldValue = (_GridViewMapping.GetFocusedRow() as DoJiraFieldMappingEdit);
      MappingAquaFieldHolder newValue = (e.NewValue as MappingAquaFieldHolder);
      
      // Example: on a read-only Jira row, a read-only aqua field of the same category fails
      // _MappingAllowed, so the cell keeps its previous holder.
      if (fieldValue == null || newValue == null || !_MappingAllowed(fieldValue, newValue))
      {
        e.Cancel = true;
      }

    }

    private void _RepositoryItemAquaField_EditValueChanged(object sender, EventArgs e)
    {
      // Pushes the editor value into the row first. Without it, AquaItemField would still hold the
      // previous field.
      _GridViewMapping.PostEditor();

      // ValidMappingDirection gets the row and its new holder, and its result replaces whatever
      // direction the row had.
      DoJiraFieldMappingEdit mapping = (_GridViewMapping.GetFocusedRow() as DoJiraFieldMappingEdit);
      // Changing the field may make the current direction invalid, so the direction is replaced by
      // a valid one for the new pair.
      mapping.FieldSyncDirection = JiraConfigurationHelper.ValidMappingDirection(mapping, mapping.AquaItemField);
      // Revalidates so the flags, warnings and AllowNext reflect the new field.
      ValidateConfiguration();

      // Forces a repaint so the recomputed flags recolour the cells.
      _GridViewMapping.LayoutChanged();
    }

    /// <summary>
    /// An unmapped target is always allowed. A target of the same category is allowed unless both
    /// sides are read-only. A target of a different category is allowed only for rows with
    /// AquaToJira and the default category, and only when the aqua field is DateTime, Decimal, User
    /// or the "Id" property.
    /// </summary>
    private bool _MappingAllowed(DoJiraFieldMappingEdit _mapping, MappingAquaFieldHolder _aquaField)
    {
      // Checked first, so a row can always go back to unmapped, whatever its direction or
      // read-only flags.
      if (_aquaField.FieldCategory == JiraFieldCategory.Unmapped)
        return true;

      // Example: a read-only Jira text field with a writable aqua text field is allowed; if both
      // sides are read-only it is rejected.
      if (_mapping.FieldCategory == _aquaField.FieldCategory)
      {
        if (_mapping.JiraFieldReadOnly && _aquaField.ReadOnly)
          return false;

        return true;
      }
      else if (_mapping.FieldSyncDirection == JiraFieldSyncDirection.ToJiraOnly && _mapping.FieldCategory == default(JiraFieldCategory))
      {
        if (_aquaField.FieldCategory == JiraFieldCategory.DateTime || _aquaField.FieldCategory == JiraFieldCategory.Decimal ||
          _aquaField.FieldCategory == JiraFieldCategory.User || (_aquaField.AquaFieldProperty == "Id"))
        {
          return true;
        }
      }
      // Every other cross-category pair, including any pair on a row that is not ToJiraOnly.
      return false;
    }

    private void _RepositoryItemDirection_EditValueChanged(object sender, EventArgs e)
    {
      // Commits the chosen direction into the row before the rules read FieldSyncDirection.
      _GridViewMapping.PostEditor();
      ValidateConfiguration();

      // Repaints so RowCellStyle recolours the cells from the recomputed flags.
      _GridViewMapping.LayoutChanged();
    }

    /// <summary>
    /// Auto-mapped rows get the same light blue as the legend. Pink is assigned afterwards, so on
    /// the checked column it overrides the blue.
    /// </summary>
    private void _GridViewMapping_RowCellStyle(object sender, RowCellStyleEventArgs e)
    {
      // GetRow returns null for handles that have no data row, and such cells keep the default
      // style.
      DoJiraFieldMappingEdit _mapping = (_GridViewMapping.GetRow(e.RowHandle) as DoJiraFieldMappingEdit);
      if (_mapping != null)
      {
        // The blue applies to every column of an auto-mapped row; the column branches below may
        // paint over it.
        if (_mapping.AutoMapped)
        {
          e.Appearance.BackColor = Color.FromArgb(240, 244, 255);
        }

        if (e.Column == _ColumnAquaField)
        {
          if (!_mapping.CorrectAquaField)
          {
            e.Appearance.BackColor = Color.LightPink;
          }
        }
        else if (e.Column == _ColumnJiraFieldNameId)
        {
          if (!_mapping.CorrectJiraField)
          {
            e.Appearance.BackColor = Color.LightPink;
          }
          else if (_mapping.JiraFieldCustomString)
          {
            e.Appearance.BackColor = Color.FromArgb(255, 239, 191);
          }
        }
        else if (e.Column == _ColumnDirection)
        {
          // White text hides the direction on rows that are not mapped.
          if ("UNMAPPED".Equals(_mapping.AquaItemField.AquaFieldProperty))
          {
            e.Appearance.ForeColor = Color.White;
          }
          else if (!_mapping.CorrectMappingDirection)
          {
            e.Appearance.BackColor = Color.LightPink;
          }
        }
      }
    }

    /// <summary>
    /// Recomputes every row's flags from scratch, updates the warning labels, and sets AllowNext.
    /// </summary>
    private void ValidateConfiguration()
    {
      // The three accumulators start true and are ANDed with each row, so one bad row turns its
      // accumulator false. An empty MappingsForEdit leaves all three true and allows Next.
      bool _correctAquaField = true;
      bool _correctJiraField = true;
      bool _correctDirection = true;
      // Holds the first row seen for each aqua property, to detect later rows on the same
      // property.
      var _dictAquaField = new Dictionary<string, DoJiraFieldMappingEdit>();
      foreach (DoJiraFieldMappingEdit _mapping in _JiraWizardController.MappingsForEdit)
      {
        // Resets every flag first, so flags left from an earlier run cannot linger after the user
        // fixes a row.
        _mapping.CorrectAquaField = true;
        _mapping.CorrectJiraField = true;
        _mapping.CorrectMappingDirection = true;
        // The collision flag is also used when a row maps onto a property that the project
        // settings already use.
        if (_AquaPropertiesUsedForProjectInfo.Contains(_mapping.AquaItemField.AquaFieldProperty))
        {
          _mapping.CorrectAquaField = false;
        }
        // Unmapped rows skip the duplicate check and the type check, so any number of rows may
        // stay unmapped.
        if (_mapping.AquaItemField != null && _mapping.AquaItemField.FieldCategory != JiraFieldCategory.Unmapped)
        {
          // Duplicates are found by aqua property. With three rows on the same property, the first
          // stays in the dictionary, and the second and third mark both themselves and the first.
          if (_dictAquaField.TryGetValue(_mapping.AquaItemField.AquaFieldProperty, out DoJiraFieldMappingEdit _mappingDuplicate))
          {
            _mappingDuplicate.CorrectAquaField = false;
            _mapping.CorrectAquaField = false;
          }
          else
          {
            _dictAquaField.Add(_mapping.AquaItemField.AquaFieldProperty, _mapping);
          }

          // A type mismatch sets the direction flag, not the aqua-field flag, so it surfaces
          // through the direction warning and the Direction column.
          if (!_MappingAllowed(_mapping, _mapping.AquaItemField))
          {
            _mapping.CorrectMappingDirection = false;
          }
        }
        // Mandatory Jira fields are filled by the sync itself, so any mapping on them is flagged.
        if (_mapping.JiraFieldMandatory && !"UNMAPPED".Equals(_mapping.AquaItemField.AquaFieldProperty))
        {
          _mapping.CorrectJiraField = false;
        }
        // On a mapped row, Bidirectional needs both sides writable. JiraToAqua needs the aqua
        // side writable. AquaToJira needs the Jira side writable.
        if (_mapping.AquaItemField.FieldCategory != JiraFieldCategory.Unmapped && (
          _mapping.FieldSyncDirection == JiraFieldSyncDirection.Bidirectional && (_mapping.JiraFieldReadOnly || _mapping.AquaItemField.ReadOnly) ||
          _mapping.FieldSyncDirection == JiraFieldSyncDirection.ToAquaOnly && _mapping.AquaItemField.ReadOnly ||
          _mapping.FieldSyncDirection == JiraFieldSyncDirection.ToJiraOnly && _mapping.JiraFieldReadOnly))
        {
          // Example: a writable Jira field with a read-only aqua field set to Bidirectional is
          // flagged; switching the row to ToJiraOnly clears the flag.
          _mapping.CorrectMappingDirection = false;
        }

        // Non-short-circuit &= keeps each accumulator false once any row has failed.
        _correctAquaField &= _mapping.CorrectAquaField;
        _correctJiraField &= _mapping.CorrectJiraField;
        _correctDirection &= _mapping.CorrectMappingDirection;
      }

      // Never hides the item and frees its layout space; Always shows it.
      if (_correctAquaField)
      {
        _LayoutItemWarnCollision.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
      }
      else
      {
        _LayoutItemWarnCollision.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
      }
      if (_correctJiraField)
      {
        _LayoutItemWarnMandatory.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
      }
      else
      {
        _LayoutItemWarnMandatory.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
      }
      if (_correctDirection)
      {
        _LayoutItemWarnDirection.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
      }
      else
      {
        _LayoutItemWarnDirection.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
      }


      // The general warning and its spacer are shown together whenever any specific warning is
      // shown.
      if(_correctAquaField && _correctJiraField && _correctDirection)
      {
        _LayoutItemLabelWarn.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
        emptySpaceItem3.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
      }
      else
      {
        _LayoutItemLabelWarn.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
        emptySpaceItem3.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
      }

      // AllowNext is true only when no row failed any of the three checks.
      AllowNext = _correctAquaField & _correctJiraField & _correctDirection;
    }

    /// <summary>
    /// Custom sort for the direction column only. The other columns keep the default sort because
    /// Handled is left unset there.
    /// </summary>
    private void _GridViewMapping_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
    {
      if (e.Column != _ColumnDirection)
        return;

      var row1 = (DoJiraFieldMappingEdit)e.RowObject1;
      var row2 = (DoJiraFieldMappingEdit)e.RowObject2;

      // The direction's underlying enum value is used as the sort key.
      int _direction1Id = (int)row1.FieldSyncDirection;
      // Unmapped rows get the largest key, so they sort after every direction when sorting
      // ascending. Two unmapped rows compare as equal.
      if ("UNMAPPED".Equals(row1.AquaItemField.AquaFieldProperty))
        _direction1Id = Int32.MaxValue;
      int _direction2Id = (int)row2.FieldSyncDirection;
      if ("UNMAPPED".Equals(row2.AquaItemField.AquaFieldProperty))
        _direction2Id = Int32.MaxValue;

      // Example: a Bidirectional row against an unmapped row compares its enum value with
      // Int32.MaxValue and sorts first when ascending.
      e.Result = _direction1Id.CompareTo(_direction2Id);
      // Handled tells the grid to use this Result instead of its own comparison.
      e.Handled = true;
    }

    /// <summary>
    /// Resets every row to UNMAPPED except summary→Name and reporter→Owner. Directions are not
    /// touched.
    /// </summary>
    private void _ButtonClear_Click(object sender, EventArgs e)
    {
      // The indexer throws KeyNotFoundException if the map has no UNMAPPED entry.
      MappingAquaFieldHolder unmappedFieldHolder = _JiraWizardController.MappingAquaFieldsByProperty["UNMAPPED"];

      foreach (var _doJiraFieldMapping in _JiraWizardController.MappingsForEdit)
      {
        // Both parts must match to keep a row. Example: summary mapped to Name stays, but summary
        // mapped to any other property is cleared.
        if (!(_doJiraFieldMapping.JiraFieldId == "summary" && _doJiraFieldMapping.AquaItemField.AquaFieldProperty == "Name"))
        {
          if (!(_doJiraFieldMapping.JiraFieldId == "reporter" && _doJiraFieldMapping.AquaItemField.AquaFieldProperty == "Owner"))
          {
            // Only the field is reset; AutoMapped and FieldSyncDirection keep their values.
            _doJiraFieldMapping.AquaItemField = unmappedFieldHolder;
          }
        }
      }

      // Refreshes the flags, warnings and AllowNext after the reset.
      ValidateConfiguration();
    }


    /// <summary>
    /// Disables the cells of mandatory Jira rows and draws them with the italic appearance set in
    /// InitializeComponent, so users cannot map these fields.
    /// </summary>
    private void disabledCellEvents1_ProcessingCell(object sender, DevExpress.Utils.Behaviors.Common.ProcessCellEventArgs e)
    {
      // Translates the behaviour's record id to a row handle, then to the bound row; the row is
      // null if the handle has no data row.
      DoJiraFieldMappingEdit _mapping = (_GridViewMapping.GetRow(_GridViewMapping.GetRowHandle(e.RecordId)) as DoJiraFieldMappingEdit);
      if (_mapping != null && _mapping.JiraFieldMandatory)
      {
        // A disabled cell cannot be edited and is drawn with the italic appearance, but
        // ValidateConfiguration still checks these rows.
        e.Disabled = true;
      }
    }

    #region Generated by Designer

    /// <summary>
    /// Disposing the container releases the components registered with it; base.Dispose handles the
    /// child controls.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Creates and places the controls and wires the handlers above: DrawItem, EditValueChanging
    /// and EditValueChanged on the aqua combo, EditValueChanged on the direction combo,
    /// RowCellStyle and CustomColumnSort on the view, the Clear button's Click, and ProcessingCell.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardJiraPage6FieldMappings));
      DevExpress.Utils.AppearanceObject appearanceObject3 = new DevExpress.Utils.AppearanceObject();
      this._LayoutControlFieldMappings = new DevExpress.XtraLayout.LayoutControl();
      this._LabelHandledBySync = new DevExpress.XtraEditors.LabelControl();
      this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
      this._LabelDuplicateLegend = new DevExpress.XtraEditors.LabelControl();
      this._SmallImages = new DevExpress.Utils.ImageCollection(this.components);
      this._LabelTypeMismatch = new DevExpress.XtraEditors.LabelControl();
      this._LabelCustomField = new DevExpress.XtraEditors.LabelControl();
      this._LabelAuto = new DevExpress.XtraEditors.LabelControl();
      this._LabelInfo = new DevExpress.XtraEditors.LabelControl();
      this._LabelReadOnly = new DevExpress.XtraEditors.LabelControl();
      this._LabelWarning = new DevExpress.XtraEditors.LabelControl();
      this._LabelWarnDirection = new DevExpress.XtraEditors.LabelControl();
      this._LabelWarnMandatory = new DevExpress.XtraEditors.LabelControl();
      this._LabelWarnCollision = new DevExpress.XtraEditors.LabelControl();
      this._GridMapping = new DevExpress.XtraGrid.GridControl();
      this._BindingSourceJiraFieldMapping = new System.Windows.Forms.BindingSource(this.components);
      this._GridViewMapping = new DevExpress.XtraGrid.Views.Grid.GridView();
      this._ColumnJiraFieldNameId = new DevExpress.XtraGrid.Columns.GridColumn();
      this._ColumnDirection = new DevExpress.XtraGrid.Columns.GridColumn();
      this._RepositoryItemDirection = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
      this._ColumnAquaField = new DevExpress.XtraGrid.Columns.GridColumn();
      this._RepositoryItemAquaField = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
      this.colVisibleOnAnyScreen = new DevExpress.XtraGrid.Columns.GridColumn();
      this._ButtonClear = new DevExpress.XtraEditors.SimpleButton();
      this._LayoutGroupMapping = new DevExpress.XtraLayout.LayoutControlGroup();
      this._LayoutControlMappingGrid = new DevExpress.XtraLayout.LayoutControlItem();
      this._LayoutItemWarnCollision = new DevExpress.XtraLayout.LayoutControlItem();
      this._LayoutItemLabelWarn = new DevExpress.XtraLayout.LayoutControlItem();
      this.emptySpaceItem3 = new DevExpress.XtraLayout.EmptySpaceItem();
      this._LayoutItemWarnMandatory = new DevExpress.XtraLayout.LayoutControlItem();
      this._LayoutItemWarnDirection = new DevExpress.XtraLayout.LayoutControlItem();
      this._LayoutItemInfo = new DevExpress.XtraLayout.LayoutControlItem();
      this._LayoutGroupLegend = new DevExpress.XtraLayout.LayoutControlGroup();
      this._LayoutItemReadOnly = new DevExpress.XtraLayout.LayoutControlItem();
      this._LayoutItemAutoMap = new DevExpress.XtraLayout.LayoutControlItem();
      this._LayoutItemMapped = new DevExpress.XtraLayout.LayoutControlItem();
      this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
      this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
      this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
      this.simpleLabelItem1 = new DevExpress.XtraLayout.SimpleLabelItem();
      this.emptySpaceItem2 = new DevExpress.XtraLayout.EmptySpaceItem();
      this.layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
      this.layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
      this.behaviorManager1 = new DevExpress.Utils.Behaviors.BehaviorManager(this.components);
      this.disabledCellEvents1 = new DevExpress.Utils.Behaviors.Common.DisabledCellEvents(this.components);
      this.layoutControlItem5 = new DevExpress.XtraLayout.LayoutControlItem();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutControlFieldMappings)).BeginInit();
      this._LayoutControlFieldMappings.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this._SmallImages)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._GridMapping)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._BindingSourceJiraFieldMapping)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._GridViewMapping)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._RepositoryItemDirection)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._RepositoryItemAquaField)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMapping)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutControlMappingGrid)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemWarnCollision)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemLabelWarn)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemWarnMandatory)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemWarnDirection)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemInfo)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupLegend)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemReadOnly)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAutoMap)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemMapped)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItem1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.behaviorManager1)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).BeginInit();
      this.SuspendLayout();
      // 
      // _LayoutControlFieldMappings
      // 
      this._LayoutControlFieldMappings.AllowCustomization = false;
      this._LayoutControlFieldMappings.Controls.Add(this._LabelHandledBySync);
      this._LayoutControlFieldMappings.Controls.Add(this.labelControl1);
      this._LayoutControlFieldMappings.Controls.Add(this._LabelDuplicateLegend);
      this._LayoutControlFieldMappings.Controls.Add(this._LabelTypeMismatch);
      this._LayoutControlFieldMappings.Controls.Add(this._LabelCustomField);
      this._LayoutControlFieldMappings.Controls.Add(this._LabelAuto);
      this._LayoutControlFieldMappings.Controls.Add(this._LabelInfo);
      this._LayoutControlFieldMappings.Controls.Add(this._LabelReadOnly);
      this._LayoutControlFieldMappings.Controls.Add(this._LabelWarning);
      this._LayoutControlFieldMappings.Controls.Add(this._LabelWarnDirection);
      this._LayoutControlFieldMappings.Controls.Add(this._LabelWarnMandatory);
      this._LayoutControlFieldMappings.Controls.Add(this._LabelWarnCollision);
      this._LayoutControlFieldMappings.Controls.Add(this._GridMapping);
      this._LayoutControlFieldMappings.Controls.Add(this._ButtonClear);
      this._LayoutControlFieldMappings.Dock = System.Windows.Forms.DockStyle.Fill;
      this._LayoutControlFieldMappings.Location = new System.Drawing.Point(0, 0);
      this._LayoutControlFieldMappings.Name = "_LayoutControlFieldMappings";
      this._LayoutControlFieldMappings.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(1030, 208, 615, 426);
      this._LayoutControlFieldMappings.Root = this._LayoutGroupMapping;
      this._LayoutControlFieldMappings.Size = new System.Drawing.Size(724, 404);
      this._LayoutControlFieldMappings.TabIndex = 16;
      this._LayoutControlFieldMappings.Text = "layoutControl1";
      // 
      // labelControl1
      // 
      this.labelControl1.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
      this.labelControl1.Appearance.Options.UseFont = true;
      this.labelControl1.Location = new System.Drawing.Point(528, 370);
      this.labelControl1.Name = "labelControl1";
      this.labelControl1.Size = new System.Drawing.Size(132, 21);
      this.labelControl1.StyleController = this._LayoutControlFieldMappings;
      this.labelControl1.TabIndex = 19;
      this.labelControl1.Text = "Clear all mappings:";
      // 
      // _LabelDuplicateLegend
      // 
      this._LabelDuplicateLegend.Appearance.ImageList = this._SmallImages;
      this._LabelDuplicateLegend.Appearance.Options.UseImageList = true;
      this._LabelDuplicateLegend.Appearance.Options.UseTextOptions = true;
      this._LabelDuplicateLegend.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
      this._LabelDuplicateLegend.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.RightCenter;
      this._LabelDuplicateLegend.Location = new System.Drawing.Point(588, 129);
      this._LabelDuplicateLegend.Name = "_LabelDuplicateLegend";
      this._LabelDuplicateLegend.Size = new System.Drawing.Size(77, 13);
      this._LabelDuplicateLegend.StyleController = this._LayoutControlFieldMappings;
      this._LabelDuplicateLegend.TabIndex = 17;
      this._LabelDuplicateLegend.Text = "already mapped";
      // 
      // _SmallImages
      // 
      this._SmallImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("_SmallImages.ImageStream")));
      // 
      // _LabelTypeMismatch
      // 
      this._LabelTypeMismatch.Appearance.ImageList = this._SmallImages;
      this._LabelTypeMismatch.Appearance.Options.UseImageList = true;
      this._LabelTypeMismatch.Appearance.Options.UseTextOptions = true;
      this._LabelTypeMismatch.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
      this._LabelTypeMismatch.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.RightCenter;
      this._LabelTypeMismatch.Location = new System.Drawing.Point(588, 112);
      this._LabelTypeMismatch.Name = "_LabelTypeMismatch";
      this._LabelTypeMismatch.Size = new System.Drawing.Size(69, 13);
      this._LabelTypeMismatch.StyleController = this._LayoutControlFieldMappings;
      this._LabelTypeMismatch.TabIndex = 13;
      this._LabelTypeMismatch.Text = "type mismatch";
      // 
      // _LabelCustomField
      // 
      this._LabelCustomField.Appearance.ImageList = this._SmallImages;
      this._LabelCustomField.Appearance.Options.UseImageList = true;
      this._LabelCustomField.Appearance.Options.UseTextOptions = true;
      this._LabelCustomField.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
      this._LabelCustomField.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.RightCenter;
      this._LabelCustomField.Location = new System.Drawing.Point(588, 95);
      this._LabelCustomField.Name = "_LabelCustomField";
      this._LabelCustomField.Size = new System.Drawing.Size(90, 13);
      this._LabelCustomField.StyleController = this._LayoutControlFieldMappings;
      this._LabelCustomField.TabIndex = 12;
      this._LabelCustomField.Text = "custom addon field";
      // 
      // _LabelAuto
      // 
      this._LabelAuto.Appearance.ImageList = this._SmallImages;
      this._LabelAuto.Appearance.Options.UseImageList = true;
      this._LabelAuto.Appearance.Options.UseTextOptions = true;
      this._LabelAuto.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
      this._LabelAuto.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.RightCenter;
      this._LabelAuto.Location = new System.Drawing.Point(588, 78);
      this._LabelAuto.Name = "_LabelAuto";
      this._LabelAuto.Size = new System.Drawing.Size(117, 13);
      this._LabelAuto.StyleController = this._LayoutControlFieldMappings;
      this._LabelAuto.TabIndex = 11;
      this._LabelAuto.Text = "automatically configured";
      // 
      // _LabelInfo
      // 
      this._LabelInfo.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
      this._LabelInfo.Appearance.Options.UseFont = true;
      this._LabelInfo.Location = new System.Drawing.Point(12, 29);
      this._LabelInfo.Name = "_LabelInfo";
      this._LabelInfo.Size = new System.Drawing.Size(565, 21);
      this._LabelInfo.StyleController = this._LayoutControlFieldMappings;
      this._LabelInfo.TabIndex = 10;
      this._LabelInfo.Text = "Please check and adjust the auto configured mappings to sync the fields you wish." +
    "";
      // 
      // _LabelReadOnly
      // 
      this._LabelReadOnly.Appearance.ImageList = this._SmallImages;
      this._LabelReadOnly.Appearance.Options.UseImageList = true;
      this._LabelReadOnly.Appearance.Options.UseTextOptions = true;
      this._LabelReadOnly.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
      this._LabelReadOnly.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.RightCenter;
      this._LabelReadOnly.Location = new System.Drawing.Point(588, 61);
      this._LabelReadOnly.Name = "_LabelReadOnly";
      this._LabelReadOnly.Size = new System.Drawing.Size(45, 13);
      this._LabelReadOnly.StyleController = this._LayoutControlFieldMappings;
      this._LabelReadOnly.TabIndex = 9;
      this._LabelReadOnly.Text = "read only";
      // 
      // _LabelWarning
      // 
      this._LabelWarning.Appearance.Options.UseTextOptions = true;
      this._LabelWarning.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
      this._LabelWarning.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
      this._LabelWarning.Location = new System.Drawing.Point(12, 353);
      this._LabelWarning.Name = "_LabelWarning";
      this._LabelWarning.Size = new System.Drawing.Size(700, 13);
      this._LabelWarning.StyleController = this._LayoutControlFieldMappings;
      this._LabelWarning.TabIndex = 8;
      this._LabelWarning.Text = "There are issues with the mapping configuration, please fix them to continue.";
      // 
      // _LabelWarnDirection
      // 
      this._LabelWarnDirection.Appearance.ImageList = this._SmallImages;
      this._LabelWarnDirection.Appearance.Options.UseImageList = true;
      this._LabelWarnDirection.Appearance.Options.UseTextOptions = true;
      this._LabelWarnDirection.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
      this._LabelWarnDirection.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
      this._LabelWarnDirection.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.RightCenter;
      this._LabelWarnDirection.Location = new System.Drawing.Point(12, 323);
      this._LabelWarnDirection.Name = "_LabelWarnDirection";
      this._LabelWarnDirection.Size = new System.Drawing.Size(512, 26);
      this._LabelWarnDirection.StyleController = this._LayoutControlFieldMappings;
      this._LabelWarnDirection.TabIndex = 7;
      this._LabelWarnDirection.Text = "The current sync direction is not supported and must be changed. Either the field" +
    " is readonly or the combination of field types and sync direction is not support" +
    "ed.";
      // 
      // _LabelWarnMandatory
      // 
      this._LabelWarnMandatory.Appearance.ImageList = this._SmallImages;
      this._LabelWarnMandatory.Appearance.Options.UseImageList = true;
      this._LabelWarnMandatory.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.RightCenter;
      this._LabelWarnMandatory.Location = new System.Drawing.Point(12, 306);
      this._LabelWarnMandatory.Name = "_LabelWarnMandatory";
      this._LabelWarnMandatory.Size = new System.Drawing.Size(245, 13);
      this._LabelWarnMandatory.StyleController = this._LayoutControlFieldMappings;
      this._LabelWarnMandatory.TabIndex = 6;
      this._LabelWarnMandatory.Text = "There are mappings for Jira fields handled by sync.";
      // 
      // _LabelWarnCollision
      // 
      this._LabelWarnCollision.Appearance.ImageList = this._SmallImages;
      this._LabelWarnCollision.Appearance.Options.UseImageList = true;
      this._LabelWarnCollision.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.RightCenter;
      this._LabelWarnCollision.Location = new System.Drawing.Point(12, 289);
      this._LabelWarnCollision.Name = "_LabelWarnCollision";
      this._LabelWarnCollision.Size = new System.Drawing.Size(512, 13);
      this._LabelWarnCollision.StyleController = this._LayoutControlFieldMappings;
      this._LabelWarnCollision.TabIndex = 5;
      this._LabelWarnCollision.Text = "There are multiple mappings to the same aqua field. The other mapping might also" +
    " be on the pages before.";
      // 
      // _GridMapping
      // 
      this._GridMapping.Cursor = System.Windows.Forms.Cursors.Default;
      this._GridMapping.DataSource = this._BindingSourceJiraFieldMapping;
      this._GridMapping.Location = new System.Drawing.Point(12, 54);
      this._GridMapping.MainView = this._GridViewMapping;
      this._GridMapping.Name = "_GridMapping";
      this._GridMapping.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this._RepositoryItemAquaField,
            this._RepositoryItemDirection});
      this._GridMapping.Size = new System.Drawing.Size(565, 231);
      this._GridMapping.TabIndex = 4;
      this._GridMapping.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this._GridViewMapping});
      // 
      // _BindingSourceJiraFieldMapping
      // 
      this._BindingSourceJiraFieldMapping.DataSource = typeof(aquaSyncConfiguration.Do.Jira.DoJiraFieldMappingEdit);
      // 
      // _GridViewMapping
      // 
      this._GridViewMapping.ActiveFilterString = "[VisibleOnAnyScreen] = True";
      appearanceObject3.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Italic);
      appearanceObject3.Options.UseFont = true;
      this.behaviorManager1.SetBehaviors(this._GridViewMapping, new DevExpress.Utils.Behaviors.Behavior[] {
            DevExpress.Utils.Behaviors.Common.DisabledCellBehavior.Create(typeof(DevExpress.XtraGrid.Extensions.GridViewDisabledCellSource), "", appearanceObject3, this.disabledCellEvents1)});
      this._GridViewMapping.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this._ColumnJiraFieldNameId,
            this._ColumnDirection,
            this._ColumnAquaField,
            this.colVisibleOnAnyScreen});
      this._GridViewMapping.GridControl = this._GridMapping;
      this._GridViewMapping.Name = "_GridViewMapping";
      this._GridViewMapping.OptionsView.ShowGroupPanel = false;
      this._GridViewMapping.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this._GridViewMapping_RowCellStyle);
      this._GridViewMapping.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this._GridViewMapping_CustomColumnSort);
      // 
      // _ColumnJiraFieldNameId
      // 
      this._ColumnJiraFieldNameId.Caption = "Jira Field";
      this._ColumnJiraFieldNameId.FieldName = "JiraFieldNameId";
      this._ColumnJiraFieldNameId.Name = "_ColumnJiraFieldNameId";
      this._ColumnJiraFieldNameId.OptionsColumn.ReadOnly = true;
      this._ColumnJiraFieldNameId.OptionsFilter.AllowFilter = false;
      this._ColumnJiraFieldNameId.UnboundType = DevExpress.Data.UnboundColumnType.String;
      this._ColumnJiraFieldNameId.Visible = true;
      this._ColumnJiraFieldNameId.VisibleIndex = 0;
      this._ColumnJiraFieldNameId.Width = 413;
      // 
      // _ColumnDirection
      // 
      this._ColumnDirection.Caption = "Direction";
      this._ColumnDirection.ColumnEdit = this._RepositoryItemDirection;
      this._ColumnDirection.FieldName = "FieldSyncDirection";
      this._ColumnDirection.Name = "_ColumnDirection";
      this._ColumnDirection.OptionsColumn.AllowSize = false;
      this._ColumnDirection.OptionsColumn.FixedWidth = true;
      this._ColumnDirection.OptionsFilter.AllowFilter = false;
      this._ColumnDirection.SortMode = DevExpress.XtraGrid.ColumnSortMode.Custom;
      this._ColumnDirection.Visible = true;
      this._ColumnDirection.VisibleIndex = 1;
      this._ColumnDirection.Width = 56;
      // 
      // _RepositoryItemDirection
      // 
      this._RepositoryItemDirection.AutoHeight = false;
      this._RepositoryItemDirection.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this._RepositoryItemDirection.Name = "_RepositoryItemDirection";
      this._RepositoryItemDirection.EditValueChanged += new System.EventHandler(this._RepositoryItemDirection_EditValueChanged);
      // 
      // _ColumnAquaField
      // 
      this._ColumnAquaField.Caption = "Aqua Field";
      this._ColumnAquaField.ColumnEdit = this._RepositoryItemAquaField;
      this._ColumnAquaField.FieldName = "AquaItemField";
      this._ColumnAquaField.Name = "_ColumnAquaField";
      this._ColumnAquaField.OptionsFilter.AllowFilter = false;
      this._ColumnAquaField.Visible = true;
      this._ColumnAquaField.VisibleIndex = 2;
      this._ColumnAquaField.Width = 770;
      // 
      // _RepositoryItemAquaField
      // 
      this._RepositoryItemAquaField.AutoHeight = false;
      this._RepositoryItemAquaField.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
      this._RepositoryItemAquaField.Name = "_RepositoryItemAquaField";
      this._RepositoryItemAquaField.SmallImages = this._SmallImages;
      this._RepositoryItemAquaField.DrawItem += new DevExpress.XtraEditors.ListBoxDrawItemEventHandler(this._RepositoryItemAquaField_DrawItem);
      this._RepositoryItemAquaField.EditValueChanged += new System.EventHandler(this._RepositoryItemAquaField_EditValueChanged);
      this._RepositoryItemAquaField.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this._RepositoryItemAquaField_EditValueChanging);
      // 
      // colVisibleOnAnyScreen
      // 
      this.colVisibleOnAnyScreen.FieldName = "VisibleOnAnyScreen";
      this.colVisibleOnAnyScreen.Name = "colVisibleOnAnyScreen";
      this.colVisibleOnAnyScreen.OptionsColumn.ReadOnly = true;
      this.colVisibleOnAnyScreen.Visible = true;
      this.colVisibleOnAnyScreen.VisibleIndex = 3;
      // 
      // _ButtonClear
      // 
      this._ButtonClear.Location = new System.Drawing.Point(664, 370);
      this._ButtonClear.Name = "_ButtonClear";
      this._ButtonClear.Size = new System.Drawing.Size(48, 22);
      this._ButtonClear.StyleController = this._LayoutControlFieldMappings;
      this._ButtonClear.TabIndex = 18;
      this._ButtonClear.Text = "Clear";
      this._ButtonClear.Click += new System.EventHandler(this._ButtonClear_Click);
      // 
      // _LayoutGroupMapping
      // 
      this._LayoutGroupMapping.CustomizationFormText = "_LayoutGroupMapping";
      this._LayoutGroupMapping.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.False;
      this._LayoutGroupMapping.GroupBordersVisible = false;
      this._LayoutGroupMapping.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutControlMappingGrid,
            this._LayoutItemWarnCollision,
            this._LayoutItemLabelWarn,
            this.emptySpaceItem3,
            this._LayoutItemWarnMandatory,
            this._LayoutItemWarnDirection,
            this._LayoutItemInfo,
            this._LayoutGroupLegend,
            this.emptySpaceItem1,
            this.simpleLabelItem1,
            this.emptySpaceItem2,
            this.layoutControlItem3,
            this.layoutControlItem4});
      this._LayoutGroupMapping.Name = "Root";
      this._LayoutGroupMapping.Size = new System.Drawing.Size(724, 404);
      this._LayoutGroupMapping.TextVisible = false;
      // 
      // _LayoutControlMappingGrid
      // 
      this._LayoutControlMappingGrid.Control = this._GridMapping;
      this._LayoutControlMappingGrid.CustomizationFormText = "_LayoutControlMappingGrid";
      this._LayoutControlMappingGrid.Location = new System.Drawing.Point(0, 42);
      this._LayoutControlMappingGrid.Name = "_LayoutControlMappingGrid";
      this._LayoutControlMappingGrid.Size = new System.Drawing.Size(569, 235);
      this._LayoutControlMappingGrid.TextSize = new System.Drawing.Size(0, 0);
      this._LayoutControlMappingGrid.TextVisible = false;
      // 
      // _LayoutItemWarnCollision
      // 
      this._LayoutItemWarnCollision.Control = this._LabelWarnCollision;
      this._LayoutItemWarnCollision.CustomizationFormText = "_LayoutItemWarnCollision";
      this._LayoutItemWarnCollision.Location = new System.Drawing.Point(0, 277);
      this._LayoutItemWarnCollision.Name = "_LayoutItemWarnCollision";
      this._LayoutItemWarnCollision.Size = new System.Drawing.Size(516, 17);
      this._LayoutItemWarnCollision.TextSize = new System.Drawing.Size(0, 0);
      this._LayoutItemWarnCollision.TextVisible = false;
      // 
      // _LayoutItemLabelWarn
      // 
      this._LayoutItemLabelWarn.Control = this._LabelWarning;
      this._LayoutItemLabelWarn.CustomizationFormText = "_LayoutItemLabelWarn";
      this._LayoutItemLabelWarn.Location = new System.Drawing.Point(0, 341);
      this._LayoutItemLabelWarn.Name = "_LayoutItemLabelWarn";
      this._LayoutItemLabelWarn.Size = new System.Drawing.Size(704, 17);
      this._LayoutItemLabelWarn.TextSize = new System.Drawing.Size(0, 0);
      this._LayoutItemLabelWarn.TextVisible = false;
      // 
      // emptySpaceItem3
      // 
      this.emptySpaceItem3.AllowHotTrack = false;
      this.emptySpaceItem3.CustomizationFormText = "emptySpaceItem3";
      this.emptySpaceItem3.Location = new System.Drawing.Point(516, 277);
      this.emptySpaceItem3.Name = "emptySpaceItem3";
      this.emptySpaceItem3.Size = new System.Drawing.Size(188, 64);
      this.emptySpaceItem3.TextSize = new System.Drawing.Size(0, 0);
      // 
      // _LayoutItemWarnMandatory
      // 
      this._LayoutItemWarnMandatory.Control = this._LabelWarnMandatory;
      this._LayoutItemWarnMandatory.CustomizationFormText = "_LayoutItemWarnMandatory";
      this._LayoutItemWarnMandatory.Location = new System.Drawing.Point(0, 294);
      this._LayoutItemWarnMandatory.Name = "_LayoutItemWarnMandatory";
      this._LayoutItemWarnMandatory.Size = new System.Drawing.Size(516, 17);
      this._LayoutItemWarnMandatory.TextSize = new System.Drawing.Size(0, 0);
      this._LayoutItemWarnMandatory.TextVisible = false;
      // 
      // _LayoutItemWarnDirection
      // 
      this._LayoutItemWarnDirection.Control = this._LabelWarnDirection;
      this._LayoutItemWarnDirection.CustomizationFormText = "_LayoutItemWarnDirection";
      this._LayoutItemWarnDirection.Location = new System.Drawing.Point(0, 311);
      this._LayoutItemWarnDirection.Name = "_LayoutItemWarnDirection";
      this._LayoutItemWarnDirection.Size = new System.Drawing.Size(516, 30);
      this._LayoutItemWarnDirection.TextSize = new System.Drawing.Size(0, 0);
      this._LayoutItemWarnDirection.TextVisible = false;
      // 
      // _LayoutItemInfo
      // 
      this._LayoutItemInfo.Control = this._LabelInfo;
      this._LayoutItemInfo.CustomizationFormText = "_LayoutItemInfo";
      this._LayoutItemInfo.Location = new System.Drawing.Point(0, 17);
      this._LayoutItemInfo.Name = "_LayoutItemInfo";
      this._LayoutItemInfo.Size = new System.Drawing.Size(704, 25);
      this._LayoutItemInfo.TextSize = new System.Drawing.Size(0, 0);
      this._LayoutItemInfo.TextVisible = false;
      // 
      // _LayoutGroupLegend
      // 
      this._LayoutGroupLegend.BackgroundImageOptions.Image = global::aquaSyncConfiguration.Properties.Resources.White;
      this._LayoutGroupLegend.BackgroundImageOptions.Layout = System.Windows.Forms.ImageLayout.Tile;
      this._LayoutGroupLegend.BackgroundImageOptions.Visible = true;
      this._LayoutGroupLegend.CustomizationFormText = "_LayoutGroupLegend";
      this._LayoutGroupLegend.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemReadOnly,
            this._LayoutItemAutoMap,
            this._LayoutItemMapped,
            this.layoutControlItem1,
            this.layoutControlItem2,
            this.layoutControlItem5});
      this._LayoutGroupLegend.Location = new System.Drawing.Point(569, 42);
      this._LayoutGroupLegend.Name = "_LayoutGroupLegend";
      this._LayoutGroupLegend.Padding = new DevExpress.XtraLayout.Utils.Padding(4, 4, 4, 4);
      this._LayoutGroupLegend.Size = new System.Drawing.Size(135, 116);
      this._LayoutGroupLegend.TextVisible = false;
      // 
      // _LayoutItemReadOnly
      // 
      this._LayoutItemReadOnly.Control = this._LabelReadOnly;
      this._LayoutItemReadOnly.CustomizationFormText = "_LayoutItemReadOnly";
      this._LayoutItemReadOnly.Location = new System.Drawing.Point(0, 0);
      this._LayoutItemReadOnly.Name = "_LayoutItemReadOnly";
      this._LayoutItemReadOnly.Size = new System.Drawing.Size(121, 17);
      this._LayoutItemReadOnly.TextSize = new System.Drawing.Size(0, 0);
      this._LayoutItemReadOnly.TextVisible = false;
      // 
      // _LayoutItemAutoMap
      // 
      this._LayoutItemAutoMap.Control = this._LabelAuto;
      this._LayoutItemAutoMap.CustomizationFormText = "_LayoutItemAutoMap";
      this._LayoutItemAutoMap.Location = new System.Drawing.Point(0, 17);
      this._LayoutItemAutoMap.Name = "_LayoutItemAutoMap";
      this._LayoutItemAutoMap.Size = new System.Drawing.Size(121, 17);
      this._LayoutItemAutoMap.TextSize = new System.Drawing.Size(0, 0);
      this._LayoutItemAutoMap.TextVisible = false;
      // 
      // _LayoutItemMapped
      // 
      this._LayoutItemMapped.Control = this._LabelCustomField;
      this._LayoutItemMapped.CustomizationFormText = "_LayoutItemMapped";
      this._LayoutItemMapped.Location = new System.Drawing.Point(0, 34);
      this._LayoutItemMapped.Name = "_LayoutItemMapped";
      this._LayoutItemMapped.Size = new System.Drawing.Size(121, 17);
      this._LayoutItemMapped.TextSize = new System.Drawing.Size(0, 0);
      this._LayoutItemMapped.TextVisible = false;
      // 
      // layoutControlItem1
      // 
      this.layoutControlItem1.Control = this._LabelTypeMismatch;
      this.layoutControlItem1.CustomizationFormText = "layoutControlItem1";
      this.layoutControlItem1.Location = new System.Drawing.Point(0, 51);
      this.layoutControlItem1.Name = "layoutControlItem1";
      this.layoutControlItem1.Size = new System.Drawing.Size(121, 17);
      this.layoutControlItem1.TextSize = new System.Drawing.Size(0, 0);
      this.layoutControlItem1.TextVisible = false;
      // 
      // layoutControlItem2
      // 
      this.layoutControlItem2.Control = this._LabelDuplicateLegend;
      this.layoutControlItem2.CustomizationFormText = "layoutControlItem2";
      this.layoutControlItem2.Location = new System.Drawing.Point(0, 68);
      this.layoutControlItem2.Name = "layoutControlItem2";
      this.layoutControlItem2.Size = new System.Drawing.Size(121, 17);
      this.layoutControlItem2.TextSize = new System.Drawing.Size(0, 0);
      this.layoutControlItem2.TextVisible = false;
      // 
      // emptySpaceItem1
      // 
      this.emptySpaceItem1.AllowHotTrack = false;
      this.emptySpaceItem1.CustomizationFormText = "emptySpaceItem1";
      this.emptySpaceItem1.Location = new System.Drawing.Point(569, 158);
      this.emptySpaceItem1.Name = "emptySpaceItem1";
      this.emptySpaceItem1.Size = new System.Drawing.Size(135, 119);
      this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
      // 
      // simpleLabelItem1
      // 
      this.simpleLabelItem1.AllowHotTrack = false;
      this.simpleLabelItem1.Location = new System.Drawing.Point(0, 0);
      this.simpleLabelItem1.Name = "simpleLabelItem1";
      this.simpleLabelItem1.Size = new System.Drawing.Size(704, 17);
      this.simpleLabelItem1.TextSize = new System.Drawing.Size(104, 13);
      // 
      // emptySpaceItem2
      // 
      this.emptySpaceItem2.AllowHotTrack = false;
      this.emptySpaceItem2.Location = new System.Drawing.Point(0, 358);
      this.emptySpaceItem2.Name = "emptySpaceItem2";
      this.emptySpaceItem2.Size = new System.Drawing.Size(516, 26);
      this.emptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
      // 
      // layoutControlItem3
      // 
      this.layoutControlItem3.Control = this._ButtonClear;
      this.layoutControlItem3.Location = new System.Drawing.Point(652, 358);
      this.layoutControlItem3.MaxSize = new System.Drawing.Size(52, 26);
      this.layoutControlItem3.MinSize = new System.Drawing.Size(52, 26);
      this.layoutControlItem3.Name = "layoutControlItem3";
      this.layoutControlItem3.Size = new System.Drawing.Size(52, 26);
      this.layoutControlItem3.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
      this.layoutControlItem3.TextSize = new System.Drawing.Size(0, 0);
      this.layoutControlItem3.TextVisible = false;
      // 
      // layoutControlItem4
      // 
      this.layoutControlItem4.Control = this.labelControl1;
      this.layoutControlItem4.Location = new System.Drawing.Point(516, 358);
      this.layoutControlItem4.Name = "layoutControlItem4";
      this.layoutControlItem4.Size = new System.Drawing.Size(136, 26);
      this.layoutControlItem4.TextSize = new System.Drawing.Size(0, 0);
      this.layoutControlItem4.TextVisible = false;
      // 
      // disabledCellEvents1
      // 
      this.disabledCellEvents1.ProcessingCell += new System.EventHandler<DevExpress.Utils.Behaviors.Common.ProcessCellEventArgs>(this.disabledCellEvents1_ProcessingCell);
      // 
      // _LabelHandledBySync
      // 
      this._LabelHandledBySync.Appearance.ImageList = this._SmallImages;
      this._LabelHandledBySync.Appearance.Options.UseImageList = true;
      this._LabelHandledBySync.Appearance.Options.UseTextOptions = true;
      this._LabelHandledBySync.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
      this._LabelHandledBySync.ImageAlignToText = DevExpress.XtraEditors.ImageAlignToText.RightCenter;
      this._LabelHandledBySync.Location = new System.Drawing.Point(588, 146);
      this._LabelHandledBySync.Name = "_LabelHandledBySync";
      this._LabelHandledBySync.Size = new System.Drawing.Size(78, 13);
      this._LabelHandledBySync.StyleController = this._LayoutControlFieldMappings;
      this._LabelHandledBySync.TabIndex = 20;
      this._LabelHandledBySync.Text = "handled by sync";
      // 
      // layoutControlItem5
      // 
      this.layoutControlItem5.Control = this._LabelHandledBySync;
      this.layoutControlItem5.Location = new System.Drawing.Point(0, 85);
      this.layoutControlItem5.Name = "layoutControlItem5";
      this.layoutControlItem5.Size = new System.Drawing.Size(121, 17);
      this.layoutControlItem5.TextSize = new System.Drawing.Size(0, 0);
      this.layoutControlItem5.TextVisible = false;
      // 
      // WizardJiraPage6FieldMappings
      // 
      this.Controls.Add(this._LayoutControlFieldMappings);
      this.Name = "WizardJiraPage6FieldMappings";
      this.PageText = "Field Mapping";
      this.Size = new System.Drawing.Size(724, 404);
      ((System.ComponentModel.ISupportInitialize)(this._LayoutControlFieldMappings)).EndInit();
      this._LayoutControlFieldMappings.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this._SmallImages)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._GridMapping)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._BindingSourceJiraFieldMapping)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._GridViewMapping)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._RepositoryItemDirection)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._RepositoryItemAquaField)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMapping)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutControlMappingGrid)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemWarnCollision)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemLabelWarn)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemWarnMandatory)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemWarnDirection)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemInfo)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupLegend)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemReadOnly)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAutoMap)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._LayoutItemMapped)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.simpleLabelItem1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.behaviorManager1)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).EndInit();
      this.ResumeLayout(false);

    }
    #endregion
  }
}
