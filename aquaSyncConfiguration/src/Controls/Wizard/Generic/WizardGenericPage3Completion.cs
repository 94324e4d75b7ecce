/*
 * Shows the final wizard page, where the sync's name, interval and active state are reviewed and
 * edited. The three editors are bound through a BindingSource to the module configuration, and
 * each property change is written straight back. Edits therefore reach the object directly, with
 * no commit step. Initialize stores the configuration and controller and allows Finish.
 * InitializeOnSwitch must follow it: it attaches the binding and prepares an empty helpers
 * drop-down menu, which the Helpers button opens on click.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using DevExpress.Utils.Menu;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraLayout;

using log4net;

using aquaSyncConfiguration.Common.WizardControllers;
using aquaSyncConfiguration.Do;

namespace aquaSyncConfiguration.Controls.Wizard.Generic
{
    /// <summary>
    /// Page for configuring sync details like name, interval and state.
    /// </summary>
    public class WizardGenericPage3Completion : WizardPageContent
    {
        #region CTor
        public WizardGenericPage3Completion()
        {
            InitializeComponent();
        }
        #endregion

        #region Public methods
        public override void Initialize(DoSyncModuleConfiguration _doSyncModuleConfiguration, IWizardController _wizardController)
        {
            this._WizardController = _wizardController;
            this._DoSyncModuleConfiguration = _doSyncModuleConfiguration;

            // Finish is allowed from the start; this page never clears it.
            AllowFinish = true;
        }

        public override void InitializeOnSwitch()
        {
            // Assigning the instance replaces the design-time type set in InitializeComponent, so
            // the editors show and write the live configuration.
            _BindingSourceSyncConfig.DataSource = _DoSyncModuleConfiguration;

            // The menu is created only on the first switch and then reused; its items are cleared
            // on every switch, so each visit starts with an empty menu.
            if (_DropDownButtonHelpers.DropDownControl == null)
            {
                _DropDownButtonHelpers.DropDownControl = new DXPopupMenu();
            }

            ((DXPopupMenu)_DropDownButtonHelpers.DropDownControl).Items.Clear();
        }
        #endregion

        #region Events
        private void _DropDownButtonHelpers_Click(object sender, EventArgs e)
        {
            // Opens the menu prepared in InitializeOnSwitch, which is left empty there.
            _DropDownButtonHelpers.ShowDropDown();
        }
        #endregion
        #region Private variables
        private static ILog _Log = LogManager.GetLogger(typeof(WizardGenericPage3Completion));
        #endregion
        #region Construction and Destruction
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Designer generated code

        /// <summary>
        /// Builds a header label and a General Information group holding the name, interval, active
        /// check box and Helpers button, with empty space below. Each editor's EditValue is bound
        /// to a configuration property and updates it on every property change.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._LayoutControl = new DevExpress.XtraLayout.LayoutControl();
            this._DropDownButtonHelpers = new DevExpress.XtraEditors.DropDownButton();
            this._LabelHeader = new DevExpress.XtraEditors.LabelControl();
            this._CheckEditSyncActive = new DevExpress.XtraEditors.CheckEdit();
            this._SpinEditSyncInterval = new DevExpress.XtraEditors.SpinEdit();
            this._TextEditSyncName = new DevExpress.XtraEditors.TextEdit();
            this.layoutControlGroup1 = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemHeader = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutGroupGeneralInfo = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemSyncName = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemSyncInterval = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemSyncActive = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this._BindingSourceSyncConfig = new System.Windows.Forms.BindingSource(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControl)).BeginInit();
            this._LayoutControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditSyncActive.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._SpinEditSyncInterval.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditSyncName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemHeader)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupGeneralInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemSyncName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemSyncInterval)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemSyncActive)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._BindingSourceSyncConfig)).BeginInit();
            this.SuspendLayout();
            // 
            // _LayoutControl
            // 
            this._LayoutControl.Controls.Add(this._DropDownButtonHelpers);
            this._LayoutControl.Controls.Add(this._LabelHeader);
            this._LayoutControl.Controls.Add(this._CheckEditSyncActive);
            this._LayoutControl.Controls.Add(this._SpinEditSyncInterval);
            this._LayoutControl.Controls.Add(this._TextEditSyncName);
            this._LayoutControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._LayoutControl.Location = new System.Drawing.Point(0, 0);
            this._LayoutControl.Name = "_LayoutControl";
            this._LayoutControl.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(819, 151, 387, 628);
            this._LayoutControl.Root = this.layoutControlGroup1;
            this._LayoutControl.Size = new System.Drawing.Size(499, 397);
            this._LayoutControl.TabIndex = 0;
            this._LayoutControl.Text = "_LayoutControl";
            // 
            // _DropDownButtonHelpers
            // 
            this._DropDownButtonHelpers.Location = new System.Drawing.Point(363, 130);
            this._DropDownButtonHelpers.Name = "_DropDownButtonHelpers";
            this._DropDownButtonHelpers.Size = new System.Drawing.Size(112, 22);
            this._DropDownButtonHelpers.StyleController = this._LayoutControl;
            this._DropDownButtonHelpers.TabIndex = 8;
            this._DropDownButtonHelpers.Text = "Helpers";
            this._DropDownButtonHelpers.Click += new System.EventHandler(this._DropDownButtonHelpers_Click);
            // 
            // _LabelHeader
            // 
            this._LabelHeader.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
            this._LabelHeader.Appearance.Options.UseFont = true;
            this._LabelHeader.Appearance.Options.UseTextOptions = true;
            this._LabelHeader.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Top;
            this._LabelHeader.Location = new System.Drawing.Point(12, 12);
            this._LabelHeader.Name = "_LabelHeader";
            this._LabelHeader.Size = new System.Drawing.Size(379, 36);
            this._LabelHeader.StyleController = this._LayoutControl;
            this._LabelHeader.TabIndex = 7;
            this._LabelHeader.Text = "Please review the name, interval and status of the sync.";
            // 
            // _CheckEditSyncActive
            // 
            this._CheckEditSyncActive.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceSyncConfig, "Active", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._CheckEditSyncActive.Location = new System.Drawing.Point(24, 130);
            this._CheckEditSyncActive.Name = "_CheckEditSyncActive";
            this._CheckEditSyncActive.Properties.Caption = "Start Sync";
            this._CheckEditSyncActive.Size = new System.Drawing.Size(335, 19);
            this._CheckEditSyncActive.StyleController = this._LayoutControl;
            this._CheckEditSyncActive.TabIndex = 6;
            // 
            // _SpinEditSyncInterval
            // 
            this._SpinEditSyncInterval.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceSyncConfig, "SyncInterval", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged, null, "N0"));
            this._SpinEditSyncInterval.EditValue = new decimal(new int[] {
            0,
            0,
            0,
            0});
            this._SpinEditSyncInterval.Location = new System.Drawing.Point(95, 106);
            this._SpinEditSyncInterval.Name = "_SpinEditSyncInterval";
            this._SpinEditSyncInterval.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._SpinEditSyncInterval.Size = new System.Drawing.Size(380, 20);
            this._SpinEditSyncInterval.StyleController = this._LayoutControl;
            this._SpinEditSyncInterval.TabIndex = 5;
            // 
            // _TextEditSyncName
            // 
            this._TextEditSyncName.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceSyncConfig, "Name", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._TextEditSyncName.Location = new System.Drawing.Point(95, 82);
            this._TextEditSyncName.Name = "_TextEditSyncName";
            this._TextEditSyncName.Size = new System.Drawing.Size(380, 20);
            this._TextEditSyncName.StyleController = this._LayoutControl;
            this._TextEditSyncName.TabIndex = 4;
            // 
            // layoutControlGroup1
            // 
            this.layoutControlGroup1.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this.layoutControlGroup1.GroupBordersVisible = false;
            this.layoutControlGroup1.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemHeader,
            this._LayoutGroupGeneralInfo,
            this.emptySpaceItem1});
            this.layoutControlGroup1.Location = new System.Drawing.Point(0, 0);
            this.layoutControlGroup1.Name = "Root";
            this.layoutControlGroup1.Size = new System.Drawing.Size(499, 397);
            this.layoutControlGroup1.TextVisible = false;
            // 
            // _LayoutItemHeader
            // 
            this._LayoutItemHeader.Control = this._LabelHeader;
            this._LayoutItemHeader.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemHeader.MaxSize = new System.Drawing.Size(383, 40);
            this._LayoutItemHeader.MinSize = new System.Drawing.Size(383, 40);
            this._LayoutItemHeader.Name = "_LayoutItemHeader";
            this._LayoutItemHeader.Size = new System.Drawing.Size(479, 40);
            this._LayoutItemHeader.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemHeader.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemHeader.TextVisible = false;
            // 
            // _LayoutGroupGeneralInfo
            // 
            this._LayoutGroupGeneralInfo.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemSyncName,
            this._LayoutItemSyncInterval,
            this._LayoutItemSyncActive,
            this.layoutControlItem1});
            this._LayoutGroupGeneralInfo.Location = new System.Drawing.Point(0, 40);
            this._LayoutGroupGeneralInfo.Name = "_LayoutGroupGeneralInfo";
            this._LayoutGroupGeneralInfo.Size = new System.Drawing.Size(479, 116);
            this._LayoutGroupGeneralInfo.Text = "General Information";
            // 
            // _LayoutItemSyncName
            // 
            this._LayoutItemSyncName.Control = this._TextEditSyncName;
            this._LayoutItemSyncName.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemSyncName.Name = "_LayoutItemSyncName";
            this._LayoutItemSyncName.Size = new System.Drawing.Size(455, 24);
            this._LayoutItemSyncName.Text = "Sync Name:";
            this._LayoutItemSyncName.TextSize = new System.Drawing.Size(68, 13);
            // 
            // _LayoutItemSyncInterval
            // 
            this._LayoutItemSyncInterval.Control = this._SpinEditSyncInterval;
            this._LayoutItemSyncInterval.Location = new System.Drawing.Point(0, 24);
            this._LayoutItemSyncInterval.Name = "_LayoutItemSyncInterval";
            this._LayoutItemSyncInterval.Size = new System.Drawing.Size(455, 24);
            this._LayoutItemSyncInterval.Text = "Sync Interval:";
            this._LayoutItemSyncInterval.TextSize = new System.Drawing.Size(68, 13);
            // 
            // _LayoutItemSyncActive
            // 
            this._LayoutItemSyncActive.Control = this._CheckEditSyncActive;
            this._LayoutItemSyncActive.Location = new System.Drawing.Point(0, 48);
            this._LayoutItemSyncActive.Name = "_LayoutItemSyncActive";
            this._LayoutItemSyncActive.Size = new System.Drawing.Size(339, 26);
            this._LayoutItemSyncActive.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemSyncActive.TextVisible = false;
            // 
            // layoutControlItem1
            // 
            this.layoutControlItem1.Control = this._DropDownButtonHelpers;
            this.layoutControlItem1.Location = new System.Drawing.Point(339, 48);
            this.layoutControlItem1.Name = "layoutControlItem1";
            this.layoutControlItem1.Size = new System.Drawing.Size(116, 26);
            this.layoutControlItem1.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem1.TextVisible = false;
            // 
            // emptySpaceItem1
            // 
            this.emptySpaceItem1.AllowHotTrack = false;
            this.emptySpaceItem1.Location = new System.Drawing.Point(0, 156);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(479, 221);
            this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // _BindingSourceSyncConfig
            // 
            this._BindingSourceSyncConfig.DataSource = typeof(aquaSyncConfiguration.Do.DoSyncModuleConfiguration);
            // 
            // WizardGenericPage3Completion
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._LayoutControl);
            this.Name = "WizardGenericPage3Completion";
            this.PageText = "Finishing Configuration";
            this.Size = new System.Drawing.Size(499, 397);
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControl)).EndInit();
            this._LayoutControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditSyncActive.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._SpinEditSyncInterval.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditSyncName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlGroup1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemHeader)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupGeneralInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemSyncName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemSyncInterval)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemSyncActive)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._BindingSourceSyncConfig)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion

        private DevExpress.XtraLayout.LayoutControl _LayoutControl;
        private DevExpress.XtraLayout.LayoutControlGroup layoutControlGroup1;
        private DevExpress.XtraEditors.TextEdit _TextEditSyncName;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemSyncName;
        private DevExpress.XtraEditors.CheckEdit _CheckEditSyncActive;
        /// <summary>
        /// Bound to SyncInterval with format N0, so the value shows as a whole number with group
        /// separators (3600 shows as 3,600 in an English culture). The designer seeds it with
        /// decimal zero.
        /// </summary>
        private DevExpress.XtraEditors.SpinEdit _SpinEditSyncInterval;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemSyncInterval;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemSyncActive;
        private DevExpress.XtraEditors.LabelControl _LabelHeader;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemHeader;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupGeneralInfo;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        /// <summary>
        /// Carries the configuration to the three bound editors. Its DataSource is only a type
        /// until InitializeOnSwitch assigns the instance.
        /// </summary>
        private System.Windows.Forms.BindingSource _BindingSourceSyncConfig;
        private DevExpress.XtraEditors.DropDownButton _DropDownButtonHelpers;
        private LayoutControlItem layoutControlItem1;
        #endregion
    }
}
