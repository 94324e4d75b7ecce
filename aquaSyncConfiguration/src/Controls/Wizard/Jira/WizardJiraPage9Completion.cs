/*
 * Final page of the Jira sync wizard: it shows the sync name, interval, active flag and which
 * items to sync, and decides whether Finish is enabled. Initialize must run first, because it
 * stores the controller and configuration objects that every other method reads, and it fills the
 * sync-type list. InitializeOnSwitch loads the server's existing sync names, binds the editors to
 * the two configuration objects and validates. Each name edit posts a revalidation, and
 * _ValidateConfiguration sets the error labels and AllowFinish from the current name and legacy
 * flag. While an aqua condition field is set, the two combo handlers grey out and reject every
 * sync type except OnlyAqua.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using aqua;
using aqua.Dto.Sync;
using aqua.SyncJira.Configuration;
using aquaSyncConfiguration.Common.WizardControllers;
using aquaSyncConfiguration.Connectivity.Remote;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.Do.Jira;
using aquaSyncConfiguration.ManagerClasses;
using aquaSyncConfiguration.Properties;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors;
using DevExpress.Utils;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;

namespace aquaSyncConfiguration.Controls.Wizard.Jira
{
	/// <summary>
	/// _WizardController, _DoSyncModuleConfiguration and AllowFinish are inherited from
	/// WizardPageContent and assigned here.
	/// </summary>
	public class WizardJiraPage9Completion : WizardPageContent
	{
		private DoJiraConfiguration _DoJiraConfiguration;

		private JiraWizardController _JiraWizardController;

		/// <summary>
		/// Maps each sync module name from the server to its Id. It is filled in InitializeOnSwitch
		/// and read by _ValidateConfiguration.
		/// </summary>
		private Dictionary<string, int> _SyncIdsByName;

		private IContainer components;

		private LayoutControl _LayoutControlFinish;

		private LayoutControlGroup _LayoutGroupFinish;

		private EmptySpaceItem emptySpaceItem1;

		private LabelControl _LabelInfo;

		private LayoutControlItem _LayoutItemInfoLabel;

		private CheckEdit _CheckEditActive;

		private LabelControl _LabelSeconds;

		private SpinEdit _SpinEditInterval;

		private TextEdit _TextEditSyncName;

		private LabelControl _LabelInfo2;

		private EmptySpaceItem emptySpaceItem2;

		private EmptySpaceItem emptySpaceItem3;

		private LayoutControlGroup _LayoutGroupGeneral;

		private LayoutControlItem _LayoutItemSyncName;

		private LayoutControlItem _LayoutItemSyncInterval;

		private EmptySpaceItem emptySpaceItem4;

		private LayoutControlItem _LayoutItemSecondsLabel;

		private LayoutControlItem _LayoutItemIntervalSpinEdit;

		private LayoutControlItem _LayoutItemInfo2Label;

		private BindingSource _BindingSourceGeneralInfo;

		private LabelControl _LabelError;

		private LayoutControlItem _LayoutItemInfoLabelError;

		private LabelControl _LabelDuplicate;

		private LayoutControlItem _LayoutItemDuplicateName;

		private BackgroundWorker _BackgroundWorker;

		private ImageComboBoxEdit _ComboBoxSyncItems;

		private BindingSource _BindingSourceJiraConfiguration;

		private LayoutControlItem _LayoutItemSyncItems;

		private LabelControl _LabelSoapDeprecated;

		private LayoutControlItem _LayoutItemSoapDeprecated;

		public WizardJiraPage9Completion()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The casts require a JiraWizardController and a DoJiraConfiguration; any other type
		/// throws InvalidCastException here.
		/// </summary>
		public override void Initialize(DoSyncModuleConfiguration _doSyncModuleConfiguration, IWizardController _wizardController)
		{
			_WizardController = _wizardController;
			_JiraWizardController = (JiraWizardController)_wizardController;
			_DoSyncModuleConfiguration = _doSyncModuleConfiguration;
			_DoJiraConfiguration = (DoJiraConfiguration)_doSyncModuleConfiguration.SpecificConfiguration;

			// Stays false until _ValidateConfiguration runs in InitializeOnSwitch.
			AllowFinish = false;

			// Clearing first keeps a repeated Initialize from adding the same entries twice.
			_ComboBoxSyncItems.Properties.Items.Clear();
			_ComboBoxSyncItems.Properties.Items.Add(new ImageComboBoxItem
			{
				Description = SyncConfGlobalStrings.SyncItemsOnlyAqua,
				Value = JiraSyncType.OnlyCreatedInAqua
			});
			// OnlyJira is offered only for REST setups.
			if (_JiraWizardController.IsRest)
			{
				_ComboBoxSyncItems.Properties.Items.Add(new ImageComboBoxItem
				{
					Description = SyncConfGlobalStrings.SyncItemsOnlyJira,
					Value = JiraSyncType.OnlyCreatedInJira
				});
			}

			_ComboBoxSyncItems.Properties.Items.Add(new ImageComboBoxItem
			{
				Description = SyncConfGlobalStrings.SyncItemsBoth,
				Value = JiraSyncType.Full
			});

			if (!string.IsNullOrWhiteSpace(_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionFieldInAquaEdit))
			{
				// Count - 2 is the item added just before Both: OnlyJira when IsRest added it,
				// otherwise OnlyAqua.
				_ComboBoxSyncItems.SelectedIndex = _ComboBoxSyncItems.Properties.Items.Count - 2; // Both not allowed if there is a condition
			}
			else
			{
				// The last item is always Both.
				_ComboBoxSyncItems.SelectedIndex = _ComboBoxSyncItems.Properties.Items.Count - 1;
			}
		}

		/// <summary>
		/// Must follow Initialize, which assigns _JiraWizardController, _DoJiraConfiguration and
		/// the base configuration used here.
		/// </summary>
		public override void InitializeOnSwitch()
		{
			// Clearing the flag keeps later switches back to this page from running the
			// initialization again.
			if (_JiraWizardController.EnabledGeneralInfoInitialization)
			{
				_JiraWizardController.InitializeGeneralInfo();
				_JiraWizardController.EnabledGeneralInfoInitialization = false;
			}

			// Rebuilt on every switch to this page so the uniqueness check sees current server
			// names. Add throws if two modules share a name.
			_SyncIdsByName = new Dictionary<string, int>();
			// Every module the server reports becomes one name-to-Id entry.
			foreach (var syncModule in RemoteCall.Execute(() => InterfaceManager.SyncConfigurationManager.GetSyncModuleNameIds()))
			{
				_SyncIdsByName.Add(syncModule.Name, syncModule.Id);
			}

			// Bound after InitializeGeneralInfo so the controls show the initialized values.
			_BindingSourceGeneralInfo.DataSource = _DoSyncModuleConfiguration;
			_BindingSourceJiraConfiguration.DataSource = _DoJiraConfiguration;

			if (!string.IsNullOrWhiteSpace(_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionFieldInAquaEdit))
			{
				// Applies the same rule as _ComboBoxSyncItems_EditValueChanging and replaces any
				// sync type chosen earlier while an aqua condition field is set.
				_DoJiraConfiguration.JiraSyncType = JiraSyncType.OnlyCreatedInAqua;
			}

			_ValidateConfiguration();
		}

		private void _TextEditSyncName_EditValueChanged(object sender, EventArgs e)
		{
			// Workaround: Binding does send the Changed-Events 2x
			// 1. After character was entered -> Here we get the actual value
			// 2. After the Focus leaves the control -> Here we get here the value before entered but the errorText will be overwritten
			BeginInvoke(new MethodInvoker(_ValidateTestEditSyncName));
		}

		/// <summary>
		/// Runs after the posted BeginInvoke; DoValidate and EndEdit must come first so Name holds
		/// the typed text before the checks read it.
		/// </summary>
		private void _ValidateTestEditSyncName()
		{
			_TextEditSyncName.DoValidate();
			_BindingSourceGeneralInfo.EndEdit();

			_ValidateConfiguration();
		}

		private void _ValidateConfiguration()
		{
			// Only an empty name fails here, so a name of spaces passes. The editor's MaxLength
			// caps it at 127 characters.
			bool isNameValid = _DoSyncModuleConfiguration.Name.Length > 0;
			// A name held by another sync fails; a match on this configuration's own Id passes, so
			// an existing sync keeps its name. Dictionary keys compare case-sensitively, so "Sync"
			// and "sync" are different names.
			bool isNameUnique = !_SyncIdsByName.ContainsKey(_DoSyncModuleConfiguration.Name) || _SyncIdsByName[_DoSyncModuleConfiguration.Name] == _DoSyncModuleConfiguration.Id;
			// A configuration in legacy mode shows the SOAP deprecation label and can never be
			// finished from this page.
			bool isNotLegacy = !_DoSyncModuleConfiguration.SyncModuleType.LegacyMode;

			_LayoutItemInfoLabelError.Visibility = isNameValid ? LayoutVisibility.Never : LayoutVisibility.Always;
			_LayoutItemDuplicateName.Visibility = isNameUnique ? LayoutVisibility.Never : LayoutVisibility.Always;
			_LayoutItemSoapDeprecated.Visibility = isNotLegacy ? LayoutVisibility.Never : LayoutVisibility.Always;

			bool isValid = isNameValid && isNameUnique && isNotLegacy;
			// The 'Finish' hint shows only when all three checks pass.
			_LayoutItemInfo2Label.Visibility = isValid ? LayoutVisibility.Always : LayoutVisibility.Never;
			// Finish follows the same combined result, so fixing the name re-enables it on the
			// next validation.
			AllowFinish = isValid;
		}

		/// <summary>
		/// Cancelling here keeps the edit value from changing, so the bound JiraSyncType keeps its
		/// previous value.
		/// </summary>
		private void _ComboBoxSyncItems_EditValueChanging(object sender, ChangingEventArgs e)
		{
			if (!string.IsNullOrWhiteSpace(_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionFieldInAquaEdit) && (JiraSyncType)e.NewValue != JiraSyncType.OnlyCreatedInAqua)
			{
				// Rejects every sync type except OnlyAqua while an aqua condition field is set.
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Runs for each dropdown entry as it is painted. Without a condition field, every entry
		/// keeps its default colour.
		/// </summary>
		private void _ComboBoxSyncItems_DrawItem(object sender, ListBoxDrawItemEventArgs e)
		{
			if (!string.IsNullOrWhiteSpace(_DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.ConditionFieldInAquaEdit))
			{
				if ((JiraSyncType)((ImageComboBoxItem)e.Item).Value != JiraSyncType.OnlyCreatedInAqua)
				{
					// Only greys the item; _ComboBoxSyncItems_EditValueChanging is what blocks
					// selecting it.
					e.Appearance.ForeColor = Color.Gray;
				}
			}
		}

		/// <summary>
		/// The components container owns both BindingSources, which were created with it in
		/// InitializeComponent.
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
		/// Builds the layout and the data bindings. The sync-type combo binds to JiraSyncType, the
		/// check box to Active, and the spin edit to SyncInterval as whole seconds from 10 to 900.
		/// The name field binds to Name with OnPropertyChanged, so each keystroke writes Name. The
		/// binding sources start with only the types as data source, and InitializeOnSwitch assigns
		/// the real objects. Only the empty-name label starts hidden; the duplicate and SOAP labels
		/// stay visible until the first validation.
		/// </summary>
		private void InitializeComponent()
		{
			components = new Container();
			_BackgroundWorker = new BackgroundWorker();
			_LayoutControlFinish = new LayoutControl();
			_LabelSoapDeprecated = new LabelControl();
			_ComboBoxSyncItems = new ImageComboBoxEdit();
			_BindingSourceJiraConfiguration = new BindingSource(components);
			_LabelDuplicate = new LabelControl();
			_LabelError = new LabelControl();
			_CheckEditActive = new CheckEdit();
			_BindingSourceGeneralInfo = new BindingSource(components);
			_LabelSeconds = new LabelControl();
			_SpinEditInterval = new SpinEdit();
			_TextEditSyncName = new TextEdit();
			_LabelInfo2 = new LabelControl();
			_LabelInfo = new LabelControl();
			_LayoutGroupFinish = new LayoutControlGroup();
			emptySpaceItem1 = new EmptySpaceItem();
			_LayoutItemInfoLabel = new LayoutControlItem();
			emptySpaceItem2 = new EmptySpaceItem();
			_LayoutGroupGeneral = new LayoutControlGroup();
			_LayoutItemSyncName = new LayoutControlItem();
			_LayoutItemSyncInterval = new LayoutControlItem();
			emptySpaceItem4 = new EmptySpaceItem();
			_LayoutItemSecondsLabel = new LayoutControlItem();
			_LayoutItemIntervalSpinEdit = new LayoutControlItem();
			_LayoutItemSyncItems = new LayoutControlItem();
			_LayoutItemInfo2Label = new LayoutControlItem();
			_LayoutItemInfoLabelError = new LayoutControlItem();
			_LayoutItemDuplicateName = new LayoutControlItem();
			_LayoutItemSoapDeprecated = new LayoutControlItem();
			emptySpaceItem3 = new EmptySpaceItem();
			((ISupportInitialize)_LayoutControlFinish).BeginInit();
			_LayoutControlFinish.SuspendLayout();
			((ISupportInitialize)_ComboBoxSyncItems.Properties).BeginInit();
			((ISupportInitialize)_BindingSourceJiraConfiguration).BeginInit();
			((ISupportInitialize)_CheckEditActive.Properties).BeginInit();
			((ISupportInitialize)_BindingSourceGeneralInfo).BeginInit();
			((ISupportInitialize)_SpinEditInterval.Properties).BeginInit();
			((ISupportInitialize)_TextEditSyncName.Properties).BeginInit();
			((ISupportInitialize)_LayoutGroupFinish).BeginInit();
			((ISupportInitialize)emptySpaceItem1).BeginInit();
			((ISupportInitialize)_LayoutItemInfoLabel).BeginInit();
			((ISupportInitialize)emptySpaceItem2).BeginInit();
			((ISupportInitialize)_LayoutGroupGeneral).BeginInit();
			((ISupportInitialize)_LayoutItemSyncName).BeginInit();
			((ISupportInitialize)_LayoutItemSyncInterval).BeginInit();
			((ISupportInitialize)emptySpaceItem4).BeginInit();
			((ISupportInitialize)_LayoutItemSecondsLabel).BeginInit();
			((ISupportInitialize)_LayoutItemIntervalSpinEdit).BeginInit();
			((ISupportInitialize)_LayoutItemSyncItems).BeginInit();
			((ISupportInitialize)_LayoutItemInfo2Label).BeginInit();
			((ISupportInitialize)_LayoutItemInfoLabelError).BeginInit();
			((ISupportInitialize)_LayoutItemDuplicateName).BeginInit();
			((ISupportInitialize)_LayoutItemSoapDeprecated).BeginInit();
			((ISupportInitialize)emptySpaceItem3).BeginInit();
			SuspendLayout();
			// 
			// _LayoutControlFinish
			// 
			_LayoutControlFinish.AllowCustomization = false;
			_LayoutControlFinish.Controls.Add(_LabelSoapDeprecated);
			_LayoutControlFinish.Controls.Add(_ComboBoxSyncItems);
			_LayoutControlFinish.Controls.Add(_LabelDuplicate);
			_LayoutControlFinish.Controls.Add(_LabelError);
			_LayoutControlFinish.Controls.Add(_CheckEditActive);
			_LayoutControlFinish.Controls.Add(_LabelSeconds);
			_LayoutControlFinish.Controls.Add(_SpinEditInterval);
			_LayoutControlFinish.Controls.Add(_TextEditSyncName);
			_LayoutControlFinish.Controls.Add(_LabelInfo2);
			_LayoutControlFinish.Controls.Add(_LabelInfo);
			_LayoutControlFinish.Dock = DockStyle.Fill;
			_LayoutControlFinish.Location = new Point(0, 0);
			_LayoutControlFinish.Name = "_LayoutControlFinish";
			_LayoutControlFinish.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new Rectangle(917, 253, 250, 350);
			_LayoutControlFinish.Root = _LayoutGroupFinish;
			_LayoutControlFinish.Size = new Size(724, 404);
			_LayoutControlFinish.TabIndex = 16;
			_LayoutControlFinish.Text = "layoutControl1";
			// 
			// _LabelSoapDeprecated
			// 
			_LabelSoapDeprecated.Appearance.Font = new Font("Segoe UI", 12F);
			_LabelSoapDeprecated.Appearance.Options.UseFont = true;
			_LabelSoapDeprecated.Appearance.Options.UseTextOptions = true;
			_LabelSoapDeprecated.Appearance.TextOptions.WordWrap = WordWrap.Wrap;
			_LabelSoapDeprecated.AutoSizeMode = LabelAutoSizeMode.Vertical;
			_LabelSoapDeprecated.Location = new Point(12, 317);
			_LabelSoapDeprecated.Name = "_LabelSoapDeprecated";
			_LabelSoapDeprecated.Size = new Size(700, 42);
			_LabelSoapDeprecated.StyleController = _LayoutControlFinish;
			_LabelSoapDeprecated.TabIndex = 17;
			_LabelSoapDeprecated.Text = "The Jira SOAP sync is deprecated. You can no longer modify SOAP syncs. Please contact the support for assistance.";
			// 
			// _ComboBoxSyncItems
			// 
			_ComboBoxSyncItems.DataBindings.Add(new Binding("EditValue", _BindingSourceJiraConfiguration, "JiraSyncType", true));
			_ComboBoxSyncItems.Location = new Point(128, 110);
			_ComboBoxSyncItems.Name = "_ComboBoxSyncItems";
			_ComboBoxSyncItems.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
			_ComboBoxSyncItems.Size = new Size(300, 20);
			_ComboBoxSyncItems.StyleController = _LayoutControlFinish;
			_ComboBoxSyncItems.TabIndex = 15;
			_ComboBoxSyncItems.DrawItem += new ListBoxDrawItemEventHandler(_ComboBoxSyncItems_DrawItem);
			_ComboBoxSyncItems.EditValueChanging += new ChangingEventHandler(_ComboBoxSyncItems_EditValueChanging);
			// 
			// _BindingSourceJiraConfiguration
			// 
			_BindingSourceJiraConfiguration.DataSource = typeof(DoJiraConfiguration);
			// 
			// _LabelDuplicate
			// 
			_LabelDuplicate.Appearance.Font = new Font("Segoe UI", 12F);
			_LabelDuplicate.Appearance.Options.UseFont = true;
			_LabelDuplicate.Location = new Point(12, 292);
			_LabelDuplicate.Name = "_LabelDuplicate";
			_LabelDuplicate.Size = new Size(463, 21);
			_LabelDuplicate.StyleController = _LayoutControlFinish;
			_LabelDuplicate.TabIndex = 14;
			_LabelDuplicate.Text = "There is already a sync by that name. Please enter a different name.";
			// 
			// _LabelError
			// 
			_LabelError.Appearance.Font = new Font("Segoe UI", 12F);
			_LabelError.Appearance.Options.UseFont = true;
			_LabelError.Location = new Point(12, 267);
			_LabelError.Name = "_LabelError";
			_LabelError.Size = new Size(287, 21);
			_LabelError.StyleController = _LayoutControlFinish;
			_LabelError.TabIndex = 13;
			_LabelError.Text = "The sync module name can not be empty.";
			// 
			// _CheckEditActive
			// 
			_CheckEditActive.DataBindings.Add(new Binding("EditValue", _BindingSourceGeneralInfo, "Active", true));
			_CheckEditActive.Location = new Point(24, 160);
			_CheckEditActive.Name = "_CheckEditActive";
			_CheckEditActive.Properties.Appearance.Font = new Font("Segoe UI", 12F);
			_CheckEditActive.Properties.Appearance.Options.UseFont = true;
			_CheckEditActive.Properties.Caption = "Start Sync";
			_CheckEditActive.Size = new Size(676, 25);
			_CheckEditActive.StyleController = _LayoutControlFinish;
			_CheckEditActive.TabIndex = 12;
			// 
			// _BindingSourceGeneralInfo
			// 
			_BindingSourceGeneralInfo.DataSource = typeof(DoSyncModuleConfiguration);
			// 
			// _LabelSeconds
			// 
			_LabelSeconds.Appearance.Font = new Font("Segoe UI", 12F);
			_LabelSeconds.Appearance.Options.UseFont = true;
			_LabelSeconds.Location = new Point(372, 135);
			_LabelSeconds.Name = "_LabelSeconds";
			_LabelSeconds.Size = new Size(56, 21);
			_LabelSeconds.StyleController = _LayoutControlFinish;
			_LabelSeconds.TabIndex = 11;
			_LabelSeconds.Text = "seconds";
			// 
			// _SpinEditInterval
			// 
			_SpinEditInterval.DataBindings.Add(new Binding("EditValue", _BindingSourceGeneralInfo, "SyncInterval", true));
			_SpinEditInterval.EditValue = new decimal(new int[] { 10, 0, 0, 0 });
			_SpinEditInterval.Location = new Point(128, 135);
			_SpinEditInterval.Name = "_SpinEditInterval";
			_SpinEditInterval.Properties.AllowNullInput = DefaultBoolean.False;
			_SpinEditInterval.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
			_SpinEditInterval.Properties.IsFloatValue = false;
			_SpinEditInterval.Properties.Mask.EditMask = "N00";
			_SpinEditInterval.Properties.MaxValue = new decimal(new int[] { 900, 0, 0, 0 });
			_SpinEditInterval.Properties.MinValue = new decimal(new int[] { 10, 0, 0, 0 });
			_SpinEditInterval.Size = new Size(240, 20);
			_SpinEditInterval.StyleController = _LayoutControlFinish;
			_SpinEditInterval.TabIndex = 10;
			// 
			// _TextEditSyncName
			// 
			_TextEditSyncName.DataBindings.Add(new Binding("EditValue", _BindingSourceGeneralInfo, "Name", true, DataSourceUpdateMode.OnPropertyChanged));
			_TextEditSyncName.Location = new Point(128, 85);
			_TextEditSyncName.Name = "_TextEditSyncName";
			_TextEditSyncName.Properties.AllowNullInput = DefaultBoolean.False;
			_TextEditSyncName.Properties.MaxLength = 127;
			_TextEditSyncName.Size = new Size(300, 20);
			_TextEditSyncName.StyleController = _LayoutControlFinish;
			_TextEditSyncName.TabIndex = 9;
			_TextEditSyncName.EditValueChanged += new EventHandler(_TextEditSyncName_EditValueChanged);
			// 
			// _LabelInfo2
			// 
			_LabelInfo2.Appearance.Font = new Font("Segoe UI", 12F);
			_LabelInfo2.Appearance.Options.UseFont = true;
			_LabelInfo2.Location = new Point(12, 242);
			_LabelInfo2.Name = "_LabelInfo2";
			_LabelInfo2.Size = new Size(207, 21);
			_LabelInfo2.StyleController = _LayoutControlFinish;
			_LabelInfo2.TabIndex = 8;
			_LabelInfo2.Text = "Press 'Finish' to save the sync.";
			// 
			// _LabelInfo
			// 
			_LabelInfo.Appearance.Font = new Font("Segoe UI", 12F);
			_LabelInfo.Appearance.Options.UseFont = true;
			_LabelInfo.Location = new Point(12, 12);
			_LabelInfo.Name = "_LabelInfo";
			_LabelInfo.Size = new Size(379, 21);
			_LabelInfo.StyleController = _LayoutControlFinish;
			_LabelInfo.TabIndex = 4;
			_LabelInfo.Text = "Please review the name, interval and status of the sync.";
			// 
			// _LayoutGroupFinish
			// 
			_LayoutGroupFinish.AppearanceGroup.Font = new Font("Segoe UI", 12F);
			_LayoutGroupFinish.AppearanceGroup.Options.UseFont = true;
			_LayoutGroupFinish.AppearanceItemCaption.Font = new Font("Segoe UI", 12F);
			_LayoutGroupFinish.AppearanceItemCaption.Options.UseFont = true;
			_LayoutGroupFinish.CustomizationFormText = "_LayoutGroupFinish";
			_LayoutGroupFinish.EnableIndentsWithoutBorders = DefaultBoolean.True;
			_LayoutGroupFinish.GroupBordersVisible = false;
			_LayoutGroupFinish.Items.AddRange(new BaseLayoutItem[] {
				emptySpaceItem1,
				_LayoutItemInfoLabel,
				emptySpaceItem2,
				_LayoutGroupGeneral,
				_LayoutItemInfo2Label,
				_LayoutItemInfoLabelError,
				_LayoutItemDuplicateName,
				_LayoutItemSoapDeprecated,
				emptySpaceItem3});
			_LayoutGroupFinish.Name = "Root";
			_LayoutGroupFinish.Size = new Size(724, 404);
			_LayoutGroupFinish.TextVisible = false;
			// 
			// emptySpaceItem1
			// 
			emptySpaceItem1.AllowHotTrack = false;
			emptySpaceItem1.CustomizationFormText = "emptySpaceItem1";
			emptySpaceItem1.Location = new Point(0, 25);
			emptySpaceItem1.Name = "emptySpaceItem1";
			emptySpaceItem1.Size = new Size(704, 15);
			emptySpaceItem1.TextSize = new Size(0, 0);
			// 
			// _LayoutItemInfoLabel
			// 
			_LayoutItemInfoLabel.Control = _LabelInfo;
			_LayoutItemInfoLabel.CustomizationFormText = "_LayoutItemInfoLabel";
			_LayoutItemInfoLabel.Location = new Point(0, 0);
			_LayoutItemInfoLabel.Name = "_LayoutItemInfoLabel";
			_LayoutItemInfoLabel.Size = new Size(704, 25);
			_LayoutItemInfoLabel.TextSize = new Size(0, 0);
			_LayoutItemInfoLabel.TextVisible = false;
			// 
			// emptySpaceItem2
			// 
			emptySpaceItem2.AllowHotTrack = false;
			emptySpaceItem2.CustomizationFormText = "emptySpaceItem2";
			emptySpaceItem2.Location = new Point(0, 189);
			emptySpaceItem2.Name = "emptySpaceItem2";
			emptySpaceItem2.Size = new Size(704, 41);
			emptySpaceItem2.TextSize = new Size(0, 0);
			// 
			// _LayoutGroupGeneral
			// 
			_LayoutGroupGeneral.CustomizationFormText = "General Information";
			_LayoutGroupGeneral.Items.AddRange(new BaseLayoutItem[] {
				_LayoutItemSyncInterval,
				emptySpaceItem4,
				_LayoutItemIntervalSpinEdit,
				_LayoutItemSecondsLabel,
				_LayoutItemSyncItems,
				_LayoutItemSyncName});
			_LayoutGroupGeneral.Location = new Point(0, 40);
			_LayoutGroupGeneral.Name = "_LayoutGroupGeneral";
			_LayoutGroupGeneral.Size = new Size(704, 149);
			_LayoutGroupGeneral.Text = "General Information";
			// 
			// _LayoutItemSyncName
			// 
			_LayoutItemSyncName.Control = _TextEditSyncName;
			_LayoutItemSyncName.CustomizationFormText = "Sync Name:";
			_LayoutItemSyncName.Location = new Point(0, 0);
			_LayoutItemSyncName.Name = "_LayoutItemSyncName";
			_LayoutItemSyncName.Size = new Size(408, 25);
			_LayoutItemSyncName.Text = "Sync Name:";
			_LayoutItemSyncName.TextSize = new Size(92, 21);
			// 
			// _LayoutItemSyncInterval
			// 
			_LayoutItemSyncInterval.Control = _SpinEditInterval;
			_LayoutItemSyncInterval.CustomizationFormText = "Sync Interval:";
			_LayoutItemSyncInterval.Location = new Point(0, 50);
			_LayoutItemSyncInterval.Name = "_LayoutItemSyncInterval";
			_LayoutItemSyncInterval.Size = new Size(348, 25);
			_LayoutItemSyncInterval.Text = "Sync Interval:";
			_LayoutItemSyncInterval.TextSize = new Size(92, 21);
			// 
			// emptySpaceItem4
			// 
			emptySpaceItem4.AllowHotTrack = false;
			emptySpaceItem4.CustomizationFormText = "emptySpaceItem4";
			emptySpaceItem4.Location = new Point(408, 0);
			emptySpaceItem4.Name = "emptySpaceItem4";
			emptySpaceItem4.Size = new Size(272, 75);
			emptySpaceItem4.TextSize = new Size(0, 0);
			// 
			// _LayoutItemSecondsLabel
			// 
			_LayoutItemSecondsLabel.Control = _LabelSeconds;
			_LayoutItemSecondsLabel.CustomizationFormText = "_LayoutItemSecondsLabel";
			_LayoutItemSecondsLabel.Location = new Point(348, 50);
			_LayoutItemSecondsLabel.Name = "_LayoutItemSecondsLabel";
			_LayoutItemSecondsLabel.Size = new Size(60, 25);
			_LayoutItemSecondsLabel.TextSize = new Size(0, 0);
			_LayoutItemSecondsLabel.TextVisible = false;
			// 
			// _LayoutItemIntervalSpinEdit
			// 
			_LayoutItemIntervalSpinEdit.Control = _CheckEditActive;
			_LayoutItemIntervalSpinEdit.CustomizationFormText = "_LayoutItemIntervalSpinEdit";
			_LayoutItemIntervalSpinEdit.Location = new Point(0, 75);
			_LayoutItemIntervalSpinEdit.Name = "_LayoutItemIntervalSpinEdit";
			_LayoutItemIntervalSpinEdit.Size = new Size(680, 29);
			_LayoutItemIntervalSpinEdit.TextSize = new Size(0, 0);
			_LayoutItemIntervalSpinEdit.TextVisible = false;
			// 
			// _LayoutItemSyncItems
			// 
			_LayoutItemSyncItems.Control = _ComboBoxSyncItems;
			_LayoutItemSyncItems.CustomizationFormText = "Sync Items:";
			_LayoutItemSyncItems.Location = new Point(0, 25);
			_LayoutItemSyncItems.Name = "_LayoutItemSyncItems";
			_LayoutItemSyncItems.Size = new Size(408, 25);
			_LayoutItemSyncItems.Text = "Sync Items:";
			_LayoutItemSyncItems.TextSize = new Size(92, 21);
			// 
			// _LayoutItemInfo2Label
			// 
			_LayoutItemInfo2Label.Control = _LabelInfo2;
			_LayoutItemInfo2Label.CustomizationFormText = "_LayoutItemInfo2Label";
			_LayoutItemInfo2Label.Location = new Point(0, 230);
			_LayoutItemInfo2Label.Name = "_LayoutItemInfo2Label";
			_LayoutItemInfo2Label.Size = new Size(704, 25);
			_LayoutItemInfo2Label.TextSize = new Size(0, 0);
			_LayoutItemInfo2Label.TextVisible = false;
			// 
			// _LayoutItemInfoLabelError
			// 
			_LayoutItemInfoLabelError.Control = _LabelError;
			_LayoutItemInfoLabelError.CustomizationFormText = "_LayoutItemInfoLabelError";
			_LayoutItemInfoLabelError.Location = new Point(0, 255);
			_LayoutItemInfoLabelError.Name = "_LayoutItemInfoLabelError";
			_LayoutItemInfoLabelError.Size = new Size(704, 25);
			_LayoutItemInfoLabelError.TextSize = new Size(0, 0);
			_LayoutItemInfoLabelError.TextVisible = false;
			_LayoutItemInfoLabelError.Visibility = LayoutVisibility.Never;
			// 
			// _LayoutItemDuplicateName
			// 
			_LayoutItemDuplicateName.Control = _LabelDuplicate;
			_LayoutItemDuplicateName.CustomizationFormText = "_LayoutItemDuplicateName";
			_LayoutItemDuplicateName.Location = new Point(0, 280);
			_LayoutItemDuplicateName.Name = "_LayoutItemDuplicateName";
			_LayoutItemDuplicateName.Size = new Size(704, 25);
			_LayoutItemDuplicateName.TextSize = new Size(0, 0);
			_LayoutItemDuplicateName.TextVisible = false;
			// 
			// _LayoutItemSoapDeprecated
			// 
			_LayoutItemSoapDeprecated.Control = _LabelSoapDeprecated;
			_LayoutItemSoapDeprecated.Location = new Point(0, 305);
			_LayoutItemSoapDeprecated.Name = "_LayoutItemSoapDeprecated";
			_LayoutItemSoapDeprecated.Size = new Size(704, 46);
			_LayoutItemSoapDeprecated.TextSize = new Size(0, 0);
			_LayoutItemSoapDeprecated.TextVisible = false;
			// 
			// emptySpaceItem3
			// 
			emptySpaceItem3.AllowHotTrack = false;
			emptySpaceItem3.CustomizationFormText = "emptySpaceItem3";
			emptySpaceItem3.Location = new Point(0, 351);
			emptySpaceItem3.Name = "emptySpaceItem3";
			emptySpaceItem3.Size = new Size(704, 33);
			emptySpaceItem3.TextSize = new Size(0, 0);
			// 
			// WizardJiraPage9Completion
			// 
			Controls.Add(_LayoutControlFinish);
			Name = "WizardJiraPage9Completion";
			PageText = "Finishing Configuration";
			Size = new Size(724, 404);
			((ISupportInitialize)_LayoutControlFinish).EndInit();
			_LayoutControlFinish.ResumeLayout(false);
			((ISupportInitialize)_ComboBoxSyncItems.Properties).EndInit();
			((ISupportInitialize)_BindingSourceJiraConfiguration).EndInit();
			((ISupportInitialize)_CheckEditActive.Properties).EndInit();
			((ISupportInitialize)_BindingSourceGeneralInfo).EndInit();
			((ISupportInitialize)_SpinEditInterval.Properties).EndInit();
			((ISupportInitialize)_TextEditSyncName.Properties).EndInit();
			((ISupportInitialize)_LayoutGroupFinish).EndInit();
			((ISupportInitialize)emptySpaceItem1).EndInit();
			((ISupportInitialize)_LayoutItemInfoLabel).EndInit();
			((ISupportInitialize)emptySpaceItem2).EndInit();
			((ISupportInitialize)_LayoutGroupGeneral).EndInit();
			((ISupportInitialize)_LayoutItemSyncName).EndInit();
			((ISupportInitialize)_LayoutItemSyncInterval).EndInit();
			((ISupportInitialize)emptySpaceItem4).EndInit();
			((ISupportInitialize)_LayoutItemSecondsLabel).EndInit();
			((ISupportInitialize)_LayoutItemIntervalSpinEdit).EndInit();
			((ISupportInitialize)_LayoutItemSyncItems).EndInit();
			((ISupportInitialize)_LayoutItemInfo2Label).EndInit();
			((ISupportInitialize)_LayoutItemInfoLabelError).EndInit();
			((ISupportInitialize)_LayoutItemDuplicateName).EndInit();
			((ISupportInitialize)_LayoutItemSoapDeprecated).EndInit();
			((ISupportInitialize)emptySpaceItem3).EndInit();
			ResumeLayout(false);
		}
	}
}
