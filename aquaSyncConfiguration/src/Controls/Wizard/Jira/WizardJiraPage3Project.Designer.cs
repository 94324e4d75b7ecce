namespace aquaSyncConfiguration.Controls.Wizard.Jira
{
	partial class WizardJiraPage3Project
	{
		/// <summary> 
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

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

		#region Component Designer generated code

		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardJiraPage3Project));
			this._BindingSourceJiraConfiguration = new System.Windows.Forms.BindingSource(this.components);
			this._BindingSourceJiraIssueTypeSyncConfiguration = new System.Windows.Forms.BindingSource(this.components);
			this._BindingSourceSyncModuleConfiguration = new System.Windows.Forms.BindingSource(this.components);
			this._LayoutControlProject = new DevExpress.XtraLayout.LayoutControl();
			this._ImageComboBoxConditionValue = new DevExpress.XtraEditors.ImageComboBoxEdit();
			this._ImageComboBoxConditionField = new DevExpress.XtraEditors.ImageComboBoxEdit();
			this._CheckEditIsSubtask = new DevExpress.XtraEditors.CheckEdit();
			this._ComboBoxAquaUser = new DevExpress.XtraEditors.ImageComboBoxEdit();
			this._LabelAquaProject = new DevExpress.XtraEditors.LabelControl();
			this._LabelJiraProject = new DevExpress.XtraEditors.LabelControl();
			this._ComboBoxItemType = new DevExpress.XtraEditors.ImageComboBoxEdit();
			this._PopupContainerTree = new DevExpress.XtraEditors.PopupContainerEdit();
			this._ComboBoxJiraIssueType = new DevExpress.XtraEditors.ImageComboBoxEdit();
			this._ComboBoxAquaProject = new DevExpress.XtraEditors.ImageComboBoxEdit();
			this._ComboBoxEditJiraProject = new DevExpress.XtraEditors.ImageComboBoxEdit();
			this._LayoutGroupMain = new DevExpress.XtraLayout.LayoutControlGroup();
			this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
			this._LayoutGroupAquaProject = new DevExpress.XtraLayout.LayoutControlGroup();
			this._LayoutItemAquaProject = new DevExpress.XtraLayout.LayoutControlItem();
			this.emptySpaceItem2 = new DevExpress.XtraLayout.EmptySpaceItem();
			this._LayoutItemAquaPath = new DevExpress.XtraLayout.LayoutControlItem();
			this._LayoutItemAquaItemType = new DevExpress.XtraLayout.LayoutControlItem();
			this._LayoutItemAquaUser = new DevExpress.XtraLayout.LayoutControlItem();
			this.layoutControlItem5 = new DevExpress.XtraLayout.LayoutControlItem();
			this.layoutControlItem6 = new DevExpress.XtraLayout.LayoutControlItem();
			this._LayoutGroupJiraProject = new DevExpress.XtraLayout.LayoutControlGroup();
			this._LayoutItemJiraProject = new DevExpress.XtraLayout.LayoutControlItem();
			this.emptySpaceItem4 = new DevExpress.XtraLayout.EmptySpaceItem();
			this._LayoutItemJiraIssueType = new DevExpress.XtraLayout.LayoutControlItem();
			this.layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
			this.emptySpaceItem3 = new DevExpress.XtraLayout.EmptySpaceItem();
			this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
			this.layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
			this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
			((System.ComponentModel.ISupportInitialize)(this._BindingSourceJiraConfiguration)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._BindingSourceJiraIssueTypeSyncConfiguration)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._BindingSourceSyncModuleConfiguration)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutControlProject)).BeginInit();
			this._LayoutControlProject.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxConditionValue.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxConditionField.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._CheckEditIsSubtask.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._ComboBoxAquaUser.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._ComboBoxItemType.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._PopupContainerTree.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._ComboBoxJiraIssueType.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._ComboBoxAquaProject.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._ComboBoxEditJiraProject.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutGroupAquaProject)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaProject)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaPath)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaItemType)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaUser)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem6)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutGroupJiraProject)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraProject)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraIssueType)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
			this.SuspendLayout();
			// 
			// _LayoutControlProject
			// 
			this._LayoutControlProject.AllowCustomization = false;
			this._LayoutControlProject.Controls.Add(this._ImageComboBoxConditionValue);
			this._LayoutControlProject.Controls.Add(this._ImageComboBoxConditionField);
			this._LayoutControlProject.Controls.Add(this._CheckEditIsSubtask);
			this._LayoutControlProject.Controls.Add(this._ComboBoxAquaUser);
			this._LayoutControlProject.Controls.Add(this._LabelAquaProject);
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
			this._LayoutControlProject.Size = new System.Drawing.Size(724, 404);
			this._LayoutControlProject.TabIndex = 0;
			this._LayoutControlProject.Text = "layoutControl1";
			// 
			// _ImageComboBoxConditionValue
			// 
			this._ImageComboBoxConditionValue.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraIssueTypeSyncConfiguration, "ConditionValueInAquaEdit", true));
			this._ImageComboBoxConditionValue.Location = new System.Drawing.Point(147, 367);
			this._ImageComboBoxConditionValue.Name = "_ImageComboBoxConditionValue";
			this._ImageComboBoxConditionValue.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Delete)});
			this._ImageComboBoxConditionValue.Size = new System.Drawing.Size(397, 20);
			this._ImageComboBoxConditionValue.StyleController = this._LayoutControlProject;
			this._ImageComboBoxConditionValue.TabIndex = 14;
			// 
			// _ImageComboBoxConditionField
			// 
			this._ImageComboBoxConditionField.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraIssueTypeSyncConfiguration, "ConditionFieldInAquaEdit", true));
			this._ImageComboBoxConditionField.Location = new System.Drawing.Point(147, 342);
			this._ImageComboBoxConditionField.Name = "_ImageComboBoxConditionField";
			this._ImageComboBoxConditionField.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Delete)});
			this._ImageComboBoxConditionField.Size = new System.Drawing.Size(397, 20);
			this._ImageComboBoxConditionField.StyleController = this._LayoutControlProject;
			this._ImageComboBoxConditionField.TabIndex = 13;
			this._ImageComboBoxConditionField.SelectedIndexChanged += new System.EventHandler(this._ImageComboBoxConditionField_SelectedIndexChanged);
			this._ImageComboBoxConditionField.QueryPopUp += new System.ComponentModel.CancelEventHandler(this._ImageComboBoxConditionField_QueryPopUp);
			// 
			// _CheckEditIsSubtask
			// 
			this._CheckEditIsSubtask.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraIssueTypeSyncConfiguration, "JiraIssueTypeIsSubTask", true));
			this._CheckEditIsSubtask.Location = new System.Drawing.Point(550, 95);
			this._CheckEditIsSubtask.Name = "_CheckEditIsSubtask";
			this._CheckEditIsSubtask.Properties.Caption = "Is Subtask";
			this._CheckEditIsSubtask.Properties.ReadOnly = true;
			this._CheckEditIsSubtask.Size = new System.Drawing.Size(133, 20);
			this._CheckEditIsSubtask.StyleController = this._LayoutControlProject;
			this._CheckEditIsSubtask.TabIndex = 12;
			// 
			// _ComboBoxAquaUser
			// 
			this._ComboBoxAquaUser.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraConfiguration, "AquaUserLogin", true));
			this._ComboBoxAquaUser.Location = new System.Drawing.Point(147, 317);
			this._ComboBoxAquaUser.Name = "_ComboBoxAquaUser";
			this._ComboBoxAquaUser.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Delete)});
			this._ComboBoxAquaUser.Size = new System.Drawing.Size(397, 20);
			this._ComboBoxAquaUser.StyleController = this._LayoutControlProject;
			this._ComboBoxAquaUser.TabIndex = 11;
			this._ComboBoxAquaUser.SelectedIndexChanged += new System.EventHandler(this._ComboBox_SelectedIndexChanged);
			// 
			// _LabelAquaProject
			// 
			this._LabelAquaProject.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
			this._LabelAquaProject.Appearance.Options.UseFont = true;
			this._LabelAquaProject.Location = new System.Drawing.Point(12, 142);
			this._LabelAquaProject.Name = "_LabelAquaProject";
			this._LabelAquaProject.Size = new System.Drawing.Size(545, 63);
			this._LabelAquaProject.StyleController = this._LayoutControlProject;
			this._LabelAquaProject.TabIndex = 10;
			this._LabelAquaProject.Text = resources.GetString("_LabelAquaProject.Text");
			// 
			// _LabelJiraProject
			// 
			this._LabelJiraProject.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
			this._LabelJiraProject.Appearance.Options.UseFont = true;
			this._LabelJiraProject.Location = new System.Drawing.Point(12, 12);
			this._LabelJiraProject.Name = "_LabelJiraProject";
			this._LabelJiraProject.Size = new System.Drawing.Size(539, 21);
			this._LabelJiraProject.StyleController = this._LayoutControlProject;
			this._LabelJiraProject.TabIndex = 9;
			this._LabelJiraProject.Text = "Please select the project and issue type for the Jira side of the synchronization." +
    "";
			// 
			// _ComboBoxItemType
			// 
			this._ComboBoxItemType.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraIssueTypeSyncConfiguration, "aquaObjectType", true));
			this._ComboBoxItemType.Location = new System.Drawing.Point(147, 292);
			this._ComboBoxItemType.Name = "_ComboBoxItemType";
			this._ComboBoxItemType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Delete)});
			this._ComboBoxItemType.Size = new System.Drawing.Size(397, 20);
			this._ComboBoxItemType.StyleController = this._LayoutControlProject;
			this._ComboBoxItemType.TabIndex = 8;
			this._ComboBoxItemType.SelectedIndexChanged += new System.EventHandler(this._ComboBoxItemType_SelectedIndexChanged);
			// 
			// _PopupContainerTree
			// 
			this._PopupContainerTree.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceSyncModuleConfiguration, "FolderId", true));
			this._PopupContainerTree.Location = new System.Drawing.Point(147, 267);
			this._PopupContainerTree.Name = "_PopupContainerTree";
			this._PopupContainerTree.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Delete)});
			this._PopupContainerTree.Properties.PopupFormMinSize = new System.Drawing.Size(200, 200);
			this._PopupContainerTree.Size = new System.Drawing.Size(397, 20);
			this._PopupContainerTree.StyleController = this._LayoutControlProject;
			this._PopupContainerTree.TabIndex = 7;
			// 
			// _ComboBoxJiraIssueType
			// 
			this._ComboBoxJiraIssueType.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraIssueTypeSyncConfiguration, "JiraIssueTypeId", true));
			this._ComboBoxJiraIssueType.Location = new System.Drawing.Point(147, 95);
			this._ComboBoxJiraIssueType.Name = "_ComboBoxJiraIssueType";
			this._ComboBoxJiraIssueType.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Delete)});
			this._ComboBoxJiraIssueType.Size = new System.Drawing.Size(399, 20);
			this._ComboBoxJiraIssueType.StyleController = this._LayoutControlProject;
			this._ComboBoxJiraIssueType.TabIndex = 6;
			this._ComboBoxJiraIssueType.SelectedIndexChanged += new System.EventHandler(this._ComboBoxJiraIssueType_SelectedIndexChanged);
			// 
			// _ComboBoxAquaProject
			// 
			this._ComboBoxAquaProject.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceSyncModuleConfiguration, "ProjectId", true));
			this._ComboBoxAquaProject.Location = new System.Drawing.Point(147, 242);
			this._ComboBoxAquaProject.Name = "_ComboBoxAquaProject";
			this._ComboBoxAquaProject.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Delete)});
			this._ComboBoxAquaProject.Size = new System.Drawing.Size(397, 20);
			this._ComboBoxAquaProject.StyleController = this._LayoutControlProject;
			this._ComboBoxAquaProject.TabIndex = 5;
			this._ComboBoxAquaProject.SelectedIndexChanged += new System.EventHandler(this._ComboBoxAquaProject_SelectedIndexChanged);
			// 
			// _ComboBoxEditJiraProject
			// 
			this._ComboBoxEditJiraProject.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceJiraConfiguration, "JiraProjectKey", true));
			this._ComboBoxEditJiraProject.Location = new System.Drawing.Point(147, 70);
			this._ComboBoxEditJiraProject.Name = "_ComboBoxEditJiraProject";
			this._ComboBoxEditJiraProject.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Delete)});
			this._ComboBoxEditJiraProject.Size = new System.Drawing.Size(399, 20);
			this._ComboBoxEditJiraProject.StyleController = this._LayoutControlProject;
			this._ComboBoxEditJiraProject.TabIndex = 4;
			this._ComboBoxEditJiraProject.SelectedIndexChanged += new System.EventHandler(this._ComboBoxEditJiraProject_SelectedIndexChanged);
			this._ComboBoxEditJiraProject.DrawItem += new DevExpress.XtraEditors.ListBoxDrawItemEventHandler(this._ComboBoxEditJiraProject_DrawItem);
			// 
			// _LayoutGroupMain
			// 
			this._LayoutGroupMain.AppearanceGroup.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._LayoutGroupMain.AppearanceGroup.Options.UseFont = true;
			this._LayoutGroupMain.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._LayoutGroupMain.AppearanceItemCaption.Options.UseFont = true;
			this._LayoutGroupMain.CustomizationFormText = "Root";
			this._LayoutGroupMain.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.False;
			this._LayoutGroupMain.GroupBordersVisible = false;
			this._LayoutGroupMain.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.emptySpaceItem1,
            this._LayoutGroupAquaProject,
            this._LayoutGroupJiraProject,
            this.emptySpaceItem3,
            this.layoutControlItem1,
            this.layoutControlItem3});
			this._LayoutGroupMain.Name = "Root";
			this._LayoutGroupMain.Size = new System.Drawing.Size(707, 422);
			this._LayoutGroupMain.TextVisible = false;
			// 
			// emptySpaceItem1
			// 
			this.emptySpaceItem1.AllowHotTrack = false;
			this.emptySpaceItem1.CustomizationFormText = "emptySpaceItem1";
			this.emptySpaceItem1.Location = new System.Drawing.Point(0, 392);
			this.emptySpaceItem1.Name = "emptySpaceItem1";
			this.emptySpaceItem1.Size = new System.Drawing.Size(687, 10);
			this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
			// 
			// _LayoutGroupAquaProject
			// 
			this._LayoutGroupAquaProject.CustomizationFormText = "aqua Project";
			this._LayoutGroupAquaProject.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemAquaProject,
            this.emptySpaceItem2,
            this._LayoutItemAquaPath,
            this._LayoutItemAquaItemType,
            this._LayoutItemAquaUser,
            this.layoutControlItem5,
            this.layoutControlItem6});
			this._LayoutGroupAquaProject.Location = new System.Drawing.Point(0, 197);
			this._LayoutGroupAquaProject.Name = "_LayoutGroupAquaProject";
			this._LayoutGroupAquaProject.Size = new System.Drawing.Size(687, 195);
			this._LayoutGroupAquaProject.Text = "aqua";
			// 
			// _LayoutItemAquaProject
			// 
			this._LayoutItemAquaProject.Control = this._ComboBoxAquaProject;
			this._LayoutItemAquaProject.CustomizationFormText = "Project";
			this._LayoutItemAquaProject.Location = new System.Drawing.Point(0, 0);
			this._LayoutItemAquaProject.MaxSize = new System.Drawing.Size(524, 25);
			this._LayoutItemAquaProject.MinSize = new System.Drawing.Size(524, 25);
			this._LayoutItemAquaProject.Name = "_LayoutItemAquaProject";
			this._LayoutItemAquaProject.Size = new System.Drawing.Size(524, 25);
			this._LayoutItemAquaProject.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
			this._LayoutItemAquaProject.Text = "Project";
			this._LayoutItemAquaProject.TextSize = new System.Drawing.Size(111, 21);
			// 
			// emptySpaceItem2
			// 
			this.emptySpaceItem2.AllowHotTrack = false;
			this.emptySpaceItem2.CustomizationFormText = "emptySpaceItem2";
			this.emptySpaceItem2.Location = new System.Drawing.Point(524, 0);
			this.emptySpaceItem2.Name = "emptySpaceItem2";
			this.emptySpaceItem2.Size = new System.Drawing.Size(139, 150);
			this.emptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
			// 
			// _LayoutItemAquaPath
			// 
			this._LayoutItemAquaPath.Control = this._PopupContainerTree;
			this._LayoutItemAquaPath.CustomizationFormText = "Path";
			this._LayoutItemAquaPath.Location = new System.Drawing.Point(0, 25);
			this._LayoutItemAquaPath.MaxSize = new System.Drawing.Size(524, 25);
			this._LayoutItemAquaPath.MinSize = new System.Drawing.Size(524, 25);
			this._LayoutItemAquaPath.Name = "_LayoutItemAquaPath";
			this._LayoutItemAquaPath.Size = new System.Drawing.Size(524, 25);
			this._LayoutItemAquaPath.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
			this._LayoutItemAquaPath.Text = "Path";
			this._LayoutItemAquaPath.TextSize = new System.Drawing.Size(111, 21);
			// 
			// _LayoutItemAquaItemType
			// 
			this._LayoutItemAquaItemType.Control = this._ComboBoxItemType;
			this._LayoutItemAquaItemType.CustomizationFormText = "Item Type";
			this._LayoutItemAquaItemType.Location = new System.Drawing.Point(0, 50);
			this._LayoutItemAquaItemType.MaxSize = new System.Drawing.Size(524, 25);
			this._LayoutItemAquaItemType.MinSize = new System.Drawing.Size(524, 25);
			this._LayoutItemAquaItemType.Name = "_LayoutItemAquaItemType";
			this._LayoutItemAquaItemType.Size = new System.Drawing.Size(524, 25);
			this._LayoutItemAquaItemType.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
			this._LayoutItemAquaItemType.Text = "Item Type";
			this._LayoutItemAquaItemType.TextSize = new System.Drawing.Size(111, 21);
			// 
			// _LayoutItemAquaUser
			// 
			this._LayoutItemAquaUser.Control = this._ComboBoxAquaUser;
			this._LayoutItemAquaUser.CustomizationFormText = "User";
			this._LayoutItemAquaUser.Location = new System.Drawing.Point(0, 75);
			this._LayoutItemAquaUser.Name = "_LayoutItemAquaUser";
			this._LayoutItemAquaUser.Size = new System.Drawing.Size(524, 25);
			this._LayoutItemAquaUser.Text = "User";
			this._LayoutItemAquaUser.TextSize = new System.Drawing.Size(111, 21);
			// 
			// layoutControlItem5
			// 
			this.layoutControlItem5.Control = this._ImageComboBoxConditionField;
			this.layoutControlItem5.Location = new System.Drawing.Point(0, 100);
			this.layoutControlItem5.Name = "layoutControlItem5";
			this.layoutControlItem5.Size = new System.Drawing.Size(524, 25);
			this.layoutControlItem5.Text = "Condition Field";
			this.layoutControlItem5.TextSize = new System.Drawing.Size(111, 21);
			// 
			// layoutControlItem6
			// 
			this.layoutControlItem6.Control = this._ImageComboBoxConditionValue;
			this.layoutControlItem6.Location = new System.Drawing.Point(0, 125);
			this.layoutControlItem6.Name = "layoutControlItem6";
			this.layoutControlItem6.Size = new System.Drawing.Size(524, 25);
			this.layoutControlItem6.Text = "Condition Value";
			this.layoutControlItem6.TextSize = new System.Drawing.Size(111, 21);
			// 
			// _LayoutGroupJiraProject
			// 
			this._LayoutGroupJiraProject.CustomizationFormText = "Jira Project";
			this._LayoutGroupJiraProject.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemJiraProject,
            this.emptySpaceItem4,
            this._LayoutItemJiraIssueType,
            this.layoutControlItem4});
			this._LayoutGroupJiraProject.Location = new System.Drawing.Point(0, 25);
			this._LayoutGroupJiraProject.Name = "_LayoutGroupJiraProject";
			this._LayoutGroupJiraProject.Size = new System.Drawing.Size(687, 95);
			this._LayoutGroupJiraProject.Text = "Jira";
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
			this._LayoutItemJiraProject.TextSize = new System.Drawing.Size(111, 21);
			// 
			// emptySpaceItem4
			// 
			this.emptySpaceItem4.AllowHotTrack = false;
			this.emptySpaceItem4.CustomizationFormText = "emptySpaceItem4";
			this.emptySpaceItem4.Location = new System.Drawing.Point(526, 0);
			this.emptySpaceItem4.Name = "emptySpaceItem4";
			this.emptySpaceItem4.Size = new System.Drawing.Size(137, 25);
			this.emptySpaceItem4.TextSize = new System.Drawing.Size(0, 0);
			// 
			// _LayoutItemJiraIssueType
			// 
			this._LayoutItemJiraIssueType.Control = this._ComboBoxJiraIssueType;
			this._LayoutItemJiraIssueType.CustomizationFormText = "Issue Type";
			this._LayoutItemJiraIssueType.Location = new System.Drawing.Point(0, 25);
			this._LayoutItemJiraIssueType.MaxSize = new System.Drawing.Size(526, 25);
			this._LayoutItemJiraIssueType.MinSize = new System.Drawing.Size(526, 25);
			this._LayoutItemJiraIssueType.Name = "_LayoutItemJiraIssueType";
			this._LayoutItemJiraIssueType.Size = new System.Drawing.Size(526, 25);
			this._LayoutItemJiraIssueType.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
			this._LayoutItemJiraIssueType.Text = "Issue Type";
			this._LayoutItemJiraIssueType.TextSize = new System.Drawing.Size(111, 21);
			// 
			// layoutControlItem4
			// 
			this.layoutControlItem4.Control = this._CheckEditIsSubtask;
			this.layoutControlItem4.CustomizationFormText = "layoutControlItem4";
			this.layoutControlItem4.Location = new System.Drawing.Point(526, 25);
			this.layoutControlItem4.Name = "layoutControlItem4";
			this.layoutControlItem4.Size = new System.Drawing.Size(137, 25);
			this.layoutControlItem4.TextSize = new System.Drawing.Size(0, 0);
			this.layoutControlItem4.TextVisible = false;
			// 
			// emptySpaceItem3
			// 
			this.emptySpaceItem3.AllowHotTrack = false;
			this.emptySpaceItem3.CustomizationFormText = "emptySpaceItem3";
			this.emptySpaceItem3.Location = new System.Drawing.Point(0, 120);
			this.emptySpaceItem3.Name = "emptySpaceItem3";
			this.emptySpaceItem3.Size = new System.Drawing.Size(687, 10);
			this.emptySpaceItem3.TextSize = new System.Drawing.Size(0, 0);
			// 
			// layoutControlItem1
			// 
			this.layoutControlItem1.Control = this._LabelJiraProject;
			this.layoutControlItem1.CustomizationFormText = "layoutControlItem1";
			this.layoutControlItem1.Location = new System.Drawing.Point(0, 0);
			this.layoutControlItem1.Name = "layoutControlItem1";
			this.layoutControlItem1.Size = new System.Drawing.Size(687, 25);
			this.layoutControlItem1.TextSize = new System.Drawing.Size(0, 0);
			this.layoutControlItem1.TextVisible = false;
			// 
			// layoutControlItem3
			// 
			this.layoutControlItem3.Control = this._LabelAquaProject;
			this.layoutControlItem3.CustomizationFormText = "layoutControlItem3";
			this.layoutControlItem3.Location = new System.Drawing.Point(0, 130);
			this.layoutControlItem3.Name = "layoutControlItem3";
			this.layoutControlItem3.Size = new System.Drawing.Size(687, 67);
			this.layoutControlItem3.TextSize = new System.Drawing.Size(0, 0);
			this.layoutControlItem3.TextVisible = false;
			// 
			// layoutControlItem2
			// 
			this.layoutControlItem2.Control = this._LabelJiraProject;
			this.layoutControlItem2.CustomizationFormText = "layoutControlItem1";
			this.layoutControlItem2.Location = new System.Drawing.Point(0, 0);
			this.layoutControlItem2.Name = "layoutControlItem1";
			this.layoutControlItem2.Size = new System.Drawing.Size(704, 25);
			this.layoutControlItem2.TextSize = new System.Drawing.Size(0, 0);
			this.layoutControlItem2.TextVisible = false;
			// 
			// WizardJiraPage3Project
			// 
			this.Controls.Add(this._LayoutControlProject);
			this.Name = "WizardJiraPage3Project";
			this.PageText = "Configure Projects";
			this.Size = new System.Drawing.Size(724, 404);
			((System.ComponentModel.ISupportInitialize)(this._BindingSourceJiraConfiguration)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._BindingSourceJiraIssueTypeSyncConfiguration)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._BindingSourceSyncModuleConfiguration)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutControlProject)).EndInit();
			this._LayoutControlProject.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxConditionValue.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxConditionField.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._CheckEditIsSubtask.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._ComboBoxAquaUser.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._ComboBoxItemType.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._PopupContainerTree.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._ComboBoxJiraIssueType.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._ComboBoxAquaProject.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._ComboBoxEditJiraProject.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutGroupAquaProject)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaProject)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaPath)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaItemType)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaUser)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem6)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutGroupJiraProject)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraProject)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraIssueType)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
			this.ResumeLayout(false);

		}

		#endregion

		private DevExpress.XtraLayout.LayoutControl _LayoutControlProject;
		private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupMain;
		private DevExpress.XtraEditors.ImageComboBoxEdit _ComboBoxItemType;
		private DevExpress.XtraEditors.PopupContainerEdit _PopupContainerTree;
		private DevExpress.XtraEditors.ImageComboBoxEdit _ComboBoxJiraIssueType;
		private DevExpress.XtraEditors.ImageComboBoxEdit _ComboBoxAquaProject;
		private DevExpress.XtraEditors.ImageComboBoxEdit _ComboBoxEditJiraProject;
		private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
		private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupAquaProject;
		private DevExpress.XtraLayout.LayoutControlItem _LayoutItemAquaProject;
		private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem2;
		private DevExpress.XtraLayout.LayoutControlItem _LayoutItemAquaPath;
		private DevExpress.XtraLayout.LayoutControlItem _LayoutItemAquaItemType;
		private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupJiraProject;
		private DevExpress.XtraLayout.LayoutControlItem _LayoutItemJiraProject;
		private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem4;
		private DevExpress.XtraLayout.LayoutControlItem _LayoutItemJiraIssueType;
		private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem3;
		private System.Windows.Forms.BindingSource _BindingSourceJiraConfiguration;
		private System.Windows.Forms.BindingSource _BindingSourceSyncModuleConfiguration;
		private System.Windows.Forms.BindingSource _BindingSourceJiraIssueTypeSyncConfiguration;
		private DevExpress.XtraEditors.LabelControl _LabelAquaProject;
		private DevExpress.XtraEditors.LabelControl _LabelJiraProject;
		private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
		private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
		private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
		private DevExpress.XtraEditors.ImageComboBoxEdit _ComboBoxAquaUser;
		private DevExpress.XtraLayout.LayoutControlItem _LayoutItemAquaUser;
		private DevExpress.XtraEditors.CheckEdit _CheckEditIsSubtask;
		private DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
		private DevExpress.XtraEditors.ImageComboBoxEdit _ImageComboBoxConditionValue;
		private DevExpress.XtraEditors.ImageComboBoxEdit _ImageComboBoxConditionField;
		private DevExpress.XtraLayout.LayoutControlItem layoutControlItem5;
		private DevExpress.XtraLayout.LayoutControlItem layoutControlItem6;
	}
}
