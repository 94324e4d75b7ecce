namespace aquaSyncConfiguration.Forms;

partial class FormSyncErrorsLegacy
{
	/// <summary>   Required designer variable. </summary>
	private System.ComponentModel.IContainer components = null;

	/// <summary>   Clean up any resources being used. </summary>
	/// <param name="disposing">   true if managed resources should be disposed; otherwise, false. </param>
	protected override void Dispose(bool disposing)
	{
		if (disposing && (components != null))
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>   Required method for Designer support. </summary>
	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSyncErrorsLegacy));
		this._LayoutControlMain = new DevExpress.XtraLayout.LayoutControl();
		this._SyncNameLabelControl = new DevExpress.XtraEditors.LabelControl();
		this._MaxEntriesSpinEdit = new DevExpress.XtraEditors.SpinEdit();
		this._GridControlFailedSynchronizationItems = new DevExpress.XtraGrid.GridControl();
		this._FailedSynchronizationItemBindingSource = new System.Windows.Forms.BindingSource(this.components);
		this._GridViewFailedSynchronizationItems = new DevExpress.XtraGrid.Views.Grid.GridView();
		this.colId = new DevExpress.XtraGrid.Columns.GridColumn();
		this.colSynchronizationModuleName = new DevExpress.XtraGrid.Columns.GridColumn();
		this.colObjectId = new DevExpress.XtraGrid.Columns.GridColumn();
		this.colDirection = new DevExpress.XtraGrid.Columns.GridColumn();
		this.colRetry = new DevExpress.XtraGrid.Columns.GridColumn();
		this._YesNoTextEdit = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
		this.colForceMerge = new DevExpress.XtraGrid.Columns.GridColumn();
		this.colSynchronizationMarker = new DevExpress.XtraGrid.Columns.GridColumn();
		this._DateTimeDateEdit = new DevExpress.XtraEditors.Repository.RepositoryItemDateEdit();
		this.colLastFailedSyncTime = new DevExpress.XtraGrid.Columns.GridColumn();
		this.colLastErrorMessage = new DevExpress.XtraGrid.Columns.GridColumn();
		this._ErrorMessageMemoExEdit = new DevExpress.XtraEditors.Repository.RepositoryItemMemoExEdit();
		this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
		this._ButtonPanelSyncErrors = new DevExpress.XtraBars.Docking2010.WindowsUIButtonPanel();
		this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
		this._LayoutGroupMain = new DevExpress.XtraLayout.LayoutControlGroup();
		this.layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
		this.layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
		this._LayoutItemFailedSynchronizationItems = new DevExpress.XtraLayout.LayoutControlItem();
		this.layoutControlItem5 = new DevExpress.XtraLayout.LayoutControlItem();
		this.emptySpaceItem2 = new DevExpress.XtraLayout.EmptySpaceItem();
		this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
		this._MaxEntriesLayoutControlItem = new DevExpress.XtraLayout.LayoutControlItem();
		this.emptySpaceItem3 = new DevExpress.XtraLayout.EmptySpaceItem();
		((System.ComponentModel.ISupportInitialize)(this._LayoutControlMain)).BeginInit();
		this._LayoutControlMain.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this._MaxEntriesSpinEdit.Properties)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this._GridControlFailedSynchronizationItems)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this._FailedSynchronizationItemBindingSource)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this._GridViewFailedSynchronizationItems)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this._YesNoTextEdit)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this._DateTimeDateEdit)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this._DateTimeDateEdit.CalendarTimeProperties)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this._ErrorMessageMemoExEdit)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMain)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this._LayoutItemFailedSynchronizationItems)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this._MaxEntriesLayoutControlItem)).BeginInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).BeginInit();
		this.SuspendLayout();
		// 
		// _LayoutControlMain
		// 
		this._LayoutControlMain.AllowCustomization = false;
		this._LayoutControlMain.Controls.Add(this._SyncNameLabelControl);
		this._LayoutControlMain.Controls.Add(this._MaxEntriesSpinEdit);
		this._LayoutControlMain.Controls.Add(this._GridControlFailedSynchronizationItems);
		this._LayoutControlMain.Controls.Add(this.labelControl1);
		this._LayoutControlMain.Controls.Add(this._ButtonPanelSyncErrors);
		this._LayoutControlMain.Dock = System.Windows.Forms.DockStyle.Fill;
		this._LayoutControlMain.HiddenItems.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
		this.layoutControlItem1});
		this._LayoutControlMain.Location = new System.Drawing.Point(0, 0);
		this._LayoutControlMain.Name = "_LayoutControlMain";
		this._LayoutControlMain.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(836, 356, 603, 350);
		this._LayoutControlMain.Root = this._LayoutGroupMain;
		this._LayoutControlMain.Size = new System.Drawing.Size(1084, 562);
		this._LayoutControlMain.TabIndex = 0;
		this._LayoutControlMain.Text = "layoutControl1";
		// 
		// _SyncNameLabelControl
		// 
		this._SyncNameLabelControl.Location = new System.Drawing.Point(2, 51);
		this._SyncNameLabelControl.Name = "_SyncNameLabelControl";
		this._SyncNameLabelControl.Size = new System.Drawing.Size(63, 13);
		this._SyncNameLabelControl.StyleController = this._LayoutControlMain;
		this._SyncNameLabelControl.TabIndex = 12;
		this._SyncNameLabelControl.Text = "labelControl2";
		// 
		// _MaxEntriesSpinEdit
		// 
		this._MaxEntriesSpinEdit.EditValue = new decimal(new int[] {
		250,
		0,
		0,
		0});
		this._MaxEntriesSpinEdit.Location = new System.Drawing.Point(296, 49);
		this._MaxEntriesSpinEdit.MaximumSize = new System.Drawing.Size(70, 0);
		this._MaxEntriesSpinEdit.MinimumSize = new System.Drawing.Size(70, 0);
		this._MaxEntriesSpinEdit.Name = "_MaxEntriesSpinEdit";
		this._MaxEntriesSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
		new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
		this._MaxEntriesSpinEdit.Properties.IsFloatValue = false;
		this._MaxEntriesSpinEdit.Properties.Mask.EditMask = "N00";
		this._MaxEntriesSpinEdit.Size = new System.Drawing.Size(70, 20);
		this._MaxEntriesSpinEdit.StyleController = this._LayoutControlMain;
		this._MaxEntriesSpinEdit.TabIndex = 11;
		// 
		// _GridControlFailedSynchronizationItems
		// 
		this._GridControlFailedSynchronizationItems.DataSource = this._FailedSynchronizationItemBindingSource;
		this._GridControlFailedSynchronizationItems.Location = new System.Drawing.Point(2, 73);
		this._GridControlFailedSynchronizationItems.MainView = this._GridViewFailedSynchronizationItems;
		this._GridControlFailedSynchronizationItems.Name = "_GridControlFailedSynchronizationItems";
		this._GridControlFailedSynchronizationItems.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
		this._ErrorMessageMemoExEdit,
		this._DateTimeDateEdit,
		this._YesNoTextEdit});
		this._GridControlFailedSynchronizationItems.Size = new System.Drawing.Size(1080, 487);
		this._GridControlFailedSynchronizationItems.TabIndex = 10;
		this._GridControlFailedSynchronizationItems.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
		this._GridViewFailedSynchronizationItems});
		// 
		// _FailedSynchronizationItemBindingSource
		// 
		this._FailedSynchronizationItemBindingSource.DataSource = typeof(aqua.Dto.DataSynchronization.FailedSynchronizationItem);
		// 
		// _GridViewFailedSynchronizationItems
		// 
		this._GridViewFailedSynchronizationItems.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
		this.colId,
		this.colSynchronizationModuleName,
		this.colObjectId,
		this.colDirection,
		this.colRetry,
		this.colForceMerge,
		this.colSynchronizationMarker,
		this.colLastFailedSyncTime,
		this.colLastErrorMessage});
		this._GridViewFailedSynchronizationItems.GridControl = this._GridControlFailedSynchronizationItems;
		this._GridViewFailedSynchronizationItems.Name = "_GridViewFailedSynchronizationItems";
		this._GridViewFailedSynchronizationItems.OptionsCustomization.AllowColumnMoving = false;
		this._GridViewFailedSynchronizationItems.OptionsCustomization.AllowGroup = false;
		this._GridViewFailedSynchronizationItems.OptionsSelection.CheckBoxSelectorColumnWidth = 25;
		this._GridViewFailedSynchronizationItems.OptionsSelection.MultiSelect = true;
		this._GridViewFailedSynchronizationItems.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CheckBoxRowSelect;
		this._GridViewFailedSynchronizationItems.OptionsView.ColumnAutoWidth = false;
		this._GridViewFailedSynchronizationItems.OptionsView.ShowGroupPanel = false;
		this._GridViewFailedSynchronizationItems.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
		new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this.colId, DevExpress.Data.ColumnSortOrder.Descending)});
		// 
		// colId
		// 
		this.colId.FieldName = "Id";
		this.colId.Name = "colId";
		this.colId.OptionsColumn.ReadOnly = true;
		this.colId.Visible = true;
		this.colId.VisibleIndex = 1;
		// 
		// colSynchronizationModuleName
		// 
		this.colSynchronizationModuleName.FieldName = "SynchronizationModuleName";
		this.colSynchronizationModuleName.Name = "colSynchronizationModuleName";
		this.colSynchronizationModuleName.OptionsColumn.ReadOnly = true;
		this.colSynchronizationModuleName.Visible = true;
		this.colSynchronizationModuleName.VisibleIndex = 2;
		// 
		// colObjectId
		// 
		this.colObjectId.FieldName = "ObjectId";
		this.colObjectId.Name = "colObjectId";
		this.colObjectId.OptionsColumn.ReadOnly = true;
		this.colObjectId.Visible = true;
		this.colObjectId.VisibleIndex = 4;
		// 
		// colDirection
		// 
		this.colDirection.FieldName = "Direction";
		this.colDirection.Name = "colDirection";
		this.colDirection.OptionsColumn.ReadOnly = true;
		this.colDirection.Visible = true;
		this.colDirection.VisibleIndex = 3;
		// 
		// colRetry
		// 
		this.colRetry.ColumnEdit = this._YesNoTextEdit;
		this.colRetry.FieldName = "Retry";
		this.colRetry.Name = "colRetry";
		this.colRetry.OptionsColumn.AllowEdit = false;
		this.colRetry.OptionsColumn.ReadOnly = true;
		this.colRetry.Visible = true;
		this.colRetry.VisibleIndex = 5;
		// 
		// _YesNoTextEdit
		// 
		this._YesNoTextEdit.AutoHeight = false;
		this._YesNoTextEdit.Name = "_YesNoTextEdit";
		this._YesNoTextEdit.CustomDisplayText += new DevExpress.XtraEditors.Controls.CustomDisplayTextEventHandler(this._YesNoTextEdit_CustomDisplayText);
		// 
		// colForceMerge
		// 
		this.colForceMerge.ColumnEdit = this._YesNoTextEdit;
		this.colForceMerge.FieldName = "ForceMerge";
		this.colForceMerge.Name = "colForceMerge";
		this.colForceMerge.OptionsColumn.AllowEdit = false;
		this.colForceMerge.OptionsColumn.ReadOnly = true;
		this.colForceMerge.Visible = true;
		this.colForceMerge.VisibleIndex = 6;
		// 
		// colSynchronizationMarker
		// 
		this.colSynchronizationMarker.ColumnEdit = this._DateTimeDateEdit;
		this.colSynchronizationMarker.DisplayFormat.FormatString = "yyyy-MM-dd HH:mm:ss";
		this.colSynchronizationMarker.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
		this.colSynchronizationMarker.FieldName = "SynchronizationMarker";
		this.colSynchronizationMarker.Name = "colSynchronizationMarker";
		this.colSynchronizationMarker.OptionsColumn.ReadOnly = true;
		this.colSynchronizationMarker.Visible = true;
		this.colSynchronizationMarker.VisibleIndex = 7;
		// 
		// _DateTimeDateEdit
		// 
		this._DateTimeDateEdit.AutoHeight = false;
		this._DateTimeDateEdit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
		new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
		this._DateTimeDateEdit.CalendarTimeProperties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
		new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
		this._DateTimeDateEdit.DisplayFormat.FormatString = "";
		this._DateTimeDateEdit.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
		this._DateTimeDateEdit.EditFormat.FormatString = "yyyy-MM-dd HH:mm:ss";
		this._DateTimeDateEdit.EditFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
		this._DateTimeDateEdit.Mask.EditMask = "yyyy-MM-dd HH:mm:ss";
		this._DateTimeDateEdit.Name = "_DateTimeDateEdit";
		// 
		// colLastFailedSyncTime
		// 
		this.colLastFailedSyncTime.ColumnEdit = this._DateTimeDateEdit;
		this.colLastFailedSyncTime.DisplayFormat.FormatString = "yyyy-MM-dd HH:mm:ss";
		this.colLastFailedSyncTime.DisplayFormat.FormatType = DevExpress.Utils.FormatType.DateTime;
		this.colLastFailedSyncTime.FieldName = "LastFailedSyncTime";
		this.colLastFailedSyncTime.Name = "colLastFailedSyncTime";
		this.colLastFailedSyncTime.OptionsColumn.ReadOnly = true;
		this.colLastFailedSyncTime.Visible = true;
		this.colLastFailedSyncTime.VisibleIndex = 8;
		// 
		// colLastErrorMessage
		// 
		this.colLastErrorMessage.ColumnEdit = this._ErrorMessageMemoExEdit;
		this.colLastErrorMessage.FieldName = "LastErrorMessage";
		this.colLastErrorMessage.MinWidth = 300;
		this.colLastErrorMessage.Name = "colLastErrorMessage";
		this.colLastErrorMessage.OptionsColumn.ReadOnly = true;
		this.colLastErrorMessage.Visible = true;
		this.colLastErrorMessage.VisibleIndex = 9;
		this.colLastErrorMessage.Width = 300;
		// 
		// _ErrorMessageMemoExEdit
		// 
		this._ErrorMessageMemoExEdit.AutoHeight = false;
		this._ErrorMessageMemoExEdit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
		new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
		this._ErrorMessageMemoExEdit.Name = "_ErrorMessageMemoExEdit";
		this._ErrorMessageMemoExEdit.PopupFormMinSize = new System.Drawing.Size(300, 300);
		this._ErrorMessageMemoExEdit.ReadOnly = true;
		this._ErrorMessageMemoExEdit.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
		this._ErrorMessageMemoExEdit.ShowIcon = false;
		// 
		// labelControl1
		// 
		this.labelControl1.Appearance.Font = new System.Drawing.Font("Segoe UI Light", 24F);
		this.labelControl1.Location = new System.Drawing.Point(2, 2);
		this.labelControl1.Name = "labelControl1";
		this.labelControl1.Size = new System.Drawing.Size(150, 45);
		this.labelControl1.StyleController = this._LayoutControlMain;
		this.labelControl1.TabIndex = 9;
		this.labelControl1.Text = "Sync Errors";
		// 
		// _ButtonPanelSyncErrors
		// 
		this._ButtonPanelSyncErrors.Buttons.AddRange(new DevExpress.XtraEditors.ButtonPanel.IBaseButton[] {
		new DevExpress.XtraBars.Docking2010.WindowsUIButton()});
		this._ButtonPanelSyncErrors.ContentAlignment = System.Drawing.ContentAlignment.TopRight;
		this._ButtonPanelSyncErrors.Location = new System.Drawing.Point(381, 2);
		this._ButtonPanelSyncErrors.Name = "_ButtonPanelSyncErrors";
		this._ButtonPanelSyncErrors.Padding = new System.Windows.Forms.Padding(10);
		this._ButtonPanelSyncErrors.Size = new System.Drawing.Size(701, 67);
		this._ButtonPanelSyncErrors.TabIndex = 6;
		this._ButtonPanelSyncErrors.Text = "windowsUIButtonPanel1";
		this._ButtonPanelSyncErrors.ButtonClick += new DevExpress.XtraBars.Docking2010.ButtonEventHandler(this._ButtonPanelSyncErrors_ButtonClick);
		// 
		// layoutControlItem1
		// 
		this.layoutControlItem1.CustomizationFormText = "layoutControlItem1";
		this.layoutControlItem1.Location = new System.Drawing.Point(0, 0);
		this.layoutControlItem1.Name = "layoutControlItem1";
		this.layoutControlItem1.Size = new System.Drawing.Size(341, 505);
		this.layoutControlItem1.TextSize = new System.Drawing.Size(50, 20);
		// 
		// _LayoutGroupMain
		// 
		this._LayoutGroupMain.CustomizationFormText = "Root";
		this._LayoutGroupMain.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
		this._LayoutGroupMain.GroupBordersVisible = false;
		this._LayoutGroupMain.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
		this.layoutControlItem3,
		this.layoutControlItem4,
		this._LayoutItemFailedSynchronizationItems,
		this.layoutControlItem5,
		this.emptySpaceItem2,
		this.emptySpaceItem1,
		this._MaxEntriesLayoutControlItem,
		this.emptySpaceItem3});
		this._LayoutGroupMain.Location = new System.Drawing.Point(0, 0);
		this._LayoutGroupMain.Name = "Root";
		this._LayoutGroupMain.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
		this._LayoutGroupMain.Size = new System.Drawing.Size(1084, 562);
		this._LayoutGroupMain.TextVisible = false;
		// 
		// layoutControlItem3
		// 
		this.layoutControlItem3.Control = this._ButtonPanelSyncErrors;
		this.layoutControlItem3.CustomizationFormText = "layoutControlItem3";
		this.layoutControlItem3.Location = new System.Drawing.Point(379, 0);
		this.layoutControlItem3.MaxSize = new System.Drawing.Size(0, 71);
		this.layoutControlItem3.MinSize = new System.Drawing.Size(100, 71);
		this.layoutControlItem3.Name = "layoutControlItem3";
		this.layoutControlItem3.Size = new System.Drawing.Size(705, 71);
		this.layoutControlItem3.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
		this.layoutControlItem3.TextSize = new System.Drawing.Size(0, 0);
		this.layoutControlItem3.TextVisible = false;
		// 
		// layoutControlItem4
		// 
		this.layoutControlItem4.Control = this.labelControl1;
		this.layoutControlItem4.CustomizationFormText = "layoutControlItem4";
		this.layoutControlItem4.Location = new System.Drawing.Point(0, 0);
		this.layoutControlItem4.Name = "layoutControlItem4";
		this.layoutControlItem4.Size = new System.Drawing.Size(154, 49);
		this.layoutControlItem4.TextSize = new System.Drawing.Size(0, 0);
		this.layoutControlItem4.TextVisible = false;
		// 
		// _LayoutItemFailedSynchronizationItems
		// 
		this._LayoutItemFailedSynchronizationItems.Control = this._GridControlFailedSynchronizationItems;
		this._LayoutItemFailedSynchronizationItems.Location = new System.Drawing.Point(0, 71);
		this._LayoutItemFailedSynchronizationItems.Name = "_LayoutItemFailedSynchronizationItems";
		this._LayoutItemFailedSynchronizationItems.Size = new System.Drawing.Size(1084, 491);
		this._LayoutItemFailedSynchronizationItems.TextSize = new System.Drawing.Size(0, 0);
		this._LayoutItemFailedSynchronizationItems.TextVisible = false;
		// 
		// layoutControlItem5
		// 
		this.layoutControlItem5.Control = this._SyncNameLabelControl;
		this.layoutControlItem5.Location = new System.Drawing.Point(0, 49);
		this.layoutControlItem5.Name = "layoutControlItem5";
		this.layoutControlItem5.Size = new System.Drawing.Size(154, 22);
		this.layoutControlItem5.TextSize = new System.Drawing.Size(0, 0);
		this.layoutControlItem5.TextVisible = false;
		// 
		// emptySpaceItem2
		// 
		this.emptySpaceItem2.AllowHotTrack = false;
		this.emptySpaceItem2.Location = new System.Drawing.Point(368, 0);
		this.emptySpaceItem2.Name = "emptySpaceItem2";
		this.emptySpaceItem2.Size = new System.Drawing.Size(11, 71);
		this.emptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
		// 
		// emptySpaceItem1
		// 
		this.emptySpaceItem1.AllowHotTrack = false;
		this.emptySpaceItem1.CustomizationFormText = "emptySpaceItem1";
		this.emptySpaceItem1.Location = new System.Drawing.Point(201, 0);
		this.emptySpaceItem1.Name = "emptySpaceItem1";
		this.emptySpaceItem1.Size = new System.Drawing.Size(167, 47);
		this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
		// 
		// _MaxEntriesLayoutControlItem
		// 
		this._MaxEntriesLayoutControlItem.Control = this._MaxEntriesSpinEdit;
		this._MaxEntriesLayoutControlItem.Location = new System.Drawing.Point(201, 47);
		this._MaxEntriesLayoutControlItem.Name = "_MaxEntriesLayoutControlItem";
		this._MaxEntriesLayoutControlItem.Size = new System.Drawing.Size(167, 24);
		this._MaxEntriesLayoutControlItem.Text = "Number of entries:";
		this._MaxEntriesLayoutControlItem.TextSize = new System.Drawing.Size(90, 13);
		// 
		// emptySpaceItem3
		// 
		this.emptySpaceItem3.AllowHotTrack = false;
		this.emptySpaceItem3.Location = new System.Drawing.Point(154, 0);
		this.emptySpaceItem3.Name = "emptySpaceItem3";
		this.emptySpaceItem3.Size = new System.Drawing.Size(47, 71);
		this.emptySpaceItem3.TextSize = new System.Drawing.Size(0, 0);
		// 
		// FormSyncErrorsLegacy
		// 
		this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		this.ClientSize = new System.Drawing.Size(1084, 562);
		this.Controls.Add(this._LayoutControlMain);
		this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
		this.MinimumSize = new System.Drawing.Size(600, 300);
		this.Name = "FormSyncErrorsLegacy";
		this.Text = "Sync Errors";
		this.Shown += new System.EventHandler(this.FormSyncBrowser_Shown);
		((System.ComponentModel.ISupportInitialize)(this._LayoutControlMain)).EndInit();
		this._LayoutControlMain.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this._MaxEntriesSpinEdit.Properties)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this._GridControlFailedSynchronizationItems)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this._FailedSynchronizationItemBindingSource)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this._GridViewFailedSynchronizationItems)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this._YesNoTextEdit)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this._DateTimeDateEdit.CalendarTimeProperties)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this._DateTimeDateEdit)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this._ErrorMessageMemoExEdit)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMain)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this._LayoutItemFailedSynchronizationItems)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.layoutControlItem5)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this._MaxEntriesLayoutControlItem)).EndInit();
		((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).EndInit();
		this.ResumeLayout(false);
	}

	private DevExpress.XtraLayout.LayoutControl _LayoutControlMain;
	private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupMain;
	private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
	private DevExpress.XtraBars.Docking2010.WindowsUIButtonPanel _ButtonPanelSyncErrors;
	private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
	private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
	private DevExpress.XtraEditors.LabelControl labelControl1;
	private DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
	private DevExpress.XtraGrid.GridControl _GridControlFailedSynchronizationItems;
	private DevExpress.XtraGrid.Views.Grid.GridView _GridViewFailedSynchronizationItems;
	private DevExpress.XtraLayout.LayoutControlItem _LayoutItemFailedSynchronizationItems;
	private System.Windows.Forms.BindingSource _FailedSynchronizationItemBindingSource;
	private DevExpress.XtraGrid.Columns.GridColumn colId;
	private DevExpress.XtraGrid.Columns.GridColumn colSynchronizationModuleName;
	private DevExpress.XtraGrid.Columns.GridColumn colObjectId;
	private DevExpress.XtraGrid.Columns.GridColumn colDirection;
	private DevExpress.XtraGrid.Columns.GridColumn colSynchronizationMarker;
	private DevExpress.XtraGrid.Columns.GridColumn colLastFailedSyncTime;
	private DevExpress.XtraGrid.Columns.GridColumn colLastErrorMessage;
	private DevExpress.XtraEditors.Repository.RepositoryItemMemoExEdit _ErrorMessageMemoExEdit;
	private DevExpress.XtraEditors.Repository.RepositoryItemDateEdit _DateTimeDateEdit;
	private DevExpress.XtraEditors.SpinEdit _MaxEntriesSpinEdit;
	private DevExpress.XtraLayout.LayoutControlItem _MaxEntriesLayoutControlItem;
	private DevExpress.XtraEditors.LabelControl _SyncNameLabelControl;
	private DevExpress.XtraLayout.LayoutControlItem layoutControlItem5;
	private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem2;
	private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem3;
	private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit _YesNoTextEdit;
	private DevExpress.XtraGrid.Columns.GridColumn colRetry;
	private DevExpress.XtraGrid.Columns.GridColumn colForceMerge;
}
