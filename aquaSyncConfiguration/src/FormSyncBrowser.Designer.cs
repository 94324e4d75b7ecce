namespace aquaSyncConfiguration
{
    partial class FormSyncBrowser
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSyncBrowser));
            this._LayoutControlMain = new DevExpress.XtraLayout.LayoutControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this._ButtonPanelSyncBrowser = new DevExpress.XtraBars.Docking2010.WindowsUIButtonPanel();
            this._GridControlSyncs = new DevExpress.XtraGrid.GridControl();
            this._BindingSourceSyncModuleConfiguration = new System.Windows.Forms.BindingSource(this.components);
            this._GridViewSyncs = new DevExpress.XtraGrid.Views.Grid.GridView();
            this._ColumnActive = new DevExpress.XtraGrid.Columns.GridColumn();
            this._RepositoryItemImageComboBoxActive = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this._activeImages = new DevExpress.Utils.ImageCollection(this.components);
            this._ColumnLocalPath = new DevExpress.XtraGrid.Columns.GridColumn();
            this._ColumnRemoteServer = new DevExpress.XtraGrid.Columns.GridColumn();
            this._ColumnName = new DevExpress.XtraGrid.Columns.GridColumn();
            this._ColumnRemotePath = new DevExpress.XtraGrid.Columns.GridColumn();
            this._ColumnSyncModuleType = new DevExpress.XtraGrid.Columns.GridColumn();
            this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutGroupMain = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlMain)).BeginInit();
            this._LayoutControlMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._GridControlSyncs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._BindingSourceSyncModuleConfiguration)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._GridViewSyncs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._RepositoryItemImageComboBoxActive)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._activeImages)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
            this.SuspendLayout();
            this._LayoutControlMain.AllowCustomization = false;
            this._LayoutControlMain.Controls.Add(this.labelControl1);
            this._LayoutControlMain.Controls.Add(this._ButtonPanelSyncBrowser);
            this._LayoutControlMain.Controls.Add(this._GridControlSyncs);
            this._LayoutControlMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this._LayoutControlMain.HiddenItems.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem1});
            this._LayoutControlMain.Location = new System.Drawing.Point(0, 0);
            this._LayoutControlMain.Name = "_LayoutControlMain";
            this._LayoutControlMain.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(688, 326, 250, 350);
            this._LayoutControlMain.Root = this._LayoutGroupMain;
            this._LayoutControlMain.Size = new System.Drawing.Size(884, 562);
            this._LayoutControlMain.TabIndex = 0;
            this._LayoutControlMain.Text = "layoutControl1";
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Segoe UI Light", 24F);
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.Location = new System.Drawing.Point(2, 2);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(280, 45);
            this.labelControl1.StyleController = this._LayoutControlMain;
            this.labelControl1.TabIndex = 9;
            this.labelControl1.Text = "Server Sync Modules";
            this._ButtonPanelSyncBrowser.Buttons.AddRange(new DevExpress.XtraEditors.ButtonPanel.IBaseButton[] {
            new DevExpress.XtraBars.Docking2010.WindowsUIButton()});
            this._ButtonPanelSyncBrowser.ContentAlignment = System.Drawing.ContentAlignment.TopRight;
            this._ButtonPanelSyncBrowser.Location = new System.Drawing.Point(386, 2);
            this._ButtonPanelSyncBrowser.Name = "_ButtonPanelSyncBrowser";
            this._ButtonPanelSyncBrowser.Padding = new System.Windows.Forms.Padding(10);
            this._ButtonPanelSyncBrowser.Size = new System.Drawing.Size(496, 67);
            this._ButtonPanelSyncBrowser.TabIndex = 6;
            this._ButtonPanelSyncBrowser.Text = "windowsUIButtonPanel1";
            this._ButtonPanelSyncBrowser.ButtonClick += new DevExpress.XtraBars.Docking2010.ButtonEventHandler(this._ButtonPanelSyncBrowser_ButtonClick);
            this._GridControlSyncs.Cursor = System.Windows.Forms.Cursors.Default;
            this._GridControlSyncs.DataSource = this._BindingSourceSyncModuleConfiguration;
            this._GridControlSyncs.Location = new System.Drawing.Point(2, 73);
            this._GridControlSyncs.MainView = this._GridViewSyncs;
            this._GridControlSyncs.Name = "_GridControlSyncs";
            this._GridControlSyncs.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this._RepositoryItemImageComboBoxActive});
            this._GridControlSyncs.Size = new System.Drawing.Size(880, 487);
            this._GridControlSyncs.TabIndex = 8;
            this._GridControlSyncs.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this._GridViewSyncs});
            this._BindingSourceSyncModuleConfiguration.DataSource = typeof(aquaSyncConfiguration.Do.DoSyncModuleConfiguration);
            this._GridViewSyncs.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this._ColumnActive,
            this._ColumnLocalPath,
            this._ColumnRemoteServer,
            this._ColumnName,
            this._ColumnRemotePath,
            this._ColumnSyncModuleType});
            this._GridViewSyncs.FocusRectStyle = DevExpress.XtraGrid.Views.Grid.DrawFocusRectStyle.None;
            this._GridViewSyncs.GridControl = this._GridControlSyncs;
            this._GridViewSyncs.GroupCount = 1;
            this._GridViewSyncs.Name = "_GridViewSyncs";
            this._GridViewSyncs.OptionsBehavior.Editable = false;
            this._GridViewSyncs.OptionsBehavior.ReadOnly = true;
            this._GridViewSyncs.OptionsView.ShowGroupPanel = false;
            this._GridViewSyncs.SortInfo.AddRange(new DevExpress.XtraGrid.Columns.GridColumnSortInfo[] {
            new DevExpress.XtraGrid.Columns.GridColumnSortInfo(this._ColumnSyncModuleType, DevExpress.Data.ColumnSortOrder.Descending)});
            this._GridViewSyncs.RowCellClick += new DevExpress.XtraGrid.Views.Grid.RowCellClickEventHandler(this._GridViewSyncs_RowCellClick);
            this._GridViewSyncs.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this._GridViewSyncs_RowCellStyle);
            this._GridViewSyncs.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this._GridViewSyncs_FocusedRowChanged);
            this._GridViewSyncs.CustomUnboundColumnData += new DevExpress.XtraGrid.Views.Base.CustomColumnDataEventHandler(this._GridViewSyncs_CustomUnboundColumnData);
            // 
            // _ColumnActive
            // 
            this._ColumnActive.ColumnEdit = this._RepositoryItemImageComboBoxActive;
            this._ColumnActive.FieldName = "Active";
            this._ColumnActive.Name = "_ColumnActive";
            this._ColumnActive.Visible = true;
            this._ColumnActive.VisibleIndex = 0;
            // 
            // _RepositoryItemImageComboBoxActive
            // 
            this._RepositoryItemImageComboBoxActive.AutoHeight = false;
            this._RepositoryItemImageComboBoxActive.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._RepositoryItemImageComboBoxActive.Name = "_RepositoryItemImageComboBoxActive";
            this._RepositoryItemImageComboBoxActive.SmallImages = this._activeImages;
            // 
            // _activeImages
            // 
            this._activeImages.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("_activeImages.ImageStream")));
            // 
            // _ColumnLocalPath
            // 
            this._ColumnLocalPath.Caption = "Local Path";
            this._ColumnLocalPath.FieldName = "_ColumnLocalPath";
            this._ColumnLocalPath.Name = "_ColumnLocalPath";
            this._ColumnLocalPath.UnboundType = DevExpress.Data.UnboundColumnType.String;
            this._ColumnLocalPath.Visible = true;
            this._ColumnLocalPath.VisibleIndex = 2;
            // 
            // _ColumnRemoteServer
            // 
            this._ColumnRemoteServer.Caption = "Remote Server";
            this._ColumnRemoteServer.FieldName = "_ColumnRemoteServer";
            this._ColumnRemoteServer.Name = "_ColumnRemoteServer";
            this._ColumnRemoteServer.UnboundType = DevExpress.Data.UnboundColumnType.String;
            this._ColumnRemoteServer.Visible = true;
            this._ColumnRemoteServer.VisibleIndex = 3;
            // 
            // _ColumnName
            // 
            this._ColumnName.Caption = "Name";
            this._ColumnName.FieldName = "Name";
            this._ColumnName.Name = "_ColumnName";
            this._ColumnName.Visible = true;
            this._ColumnName.VisibleIndex = 1;
            // 
            // _ColumnRemotePath
            // 
            this._ColumnRemotePath.Caption = "Remote Path";
            this._ColumnRemotePath.FieldName = "_ColumnRemotePath";
            this._ColumnRemotePath.Name = "_ColumnRemotePath";
            this._ColumnRemotePath.UnboundType = DevExpress.Data.UnboundColumnType.String;
            this._ColumnRemotePath.Visible = true;
            this._ColumnRemotePath.VisibleIndex = 4;
            // 
            // _ColumnSyncModuleType
            // 
            this._ColumnSyncModuleType.Caption = "Sync Type";
            this._ColumnSyncModuleType.FieldName = "SyncModuleType.Name";
            this._ColumnSyncModuleType.Name = "_ColumnSyncModuleType";
            this._ColumnSyncModuleType.Visible = true;
            this._ColumnSyncModuleType.VisibleIndex = 4;
            // 
            // layoutControlItem1
            // 
            this.layoutControlItem1.CustomizationFormText = "layoutControlItem1";
            this.layoutControlItem1.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItem1.Name = "layoutControlItem1";
            this.layoutControlItem1.Size = new System.Drawing.Size(341, 505);
            this.layoutControlItem1.TextSize = new System.Drawing.Size(50, 20);
            this._LayoutGroupMain.CustomizationFormText = "Root";
            this._LayoutGroupMain.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.False;
            this._LayoutGroupMain.GroupBordersVisible = false;
            this._LayoutGroupMain.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem2,
            this.emptySpaceItem1,
            this.layoutControlItem3,
            this.layoutControlItem4});
            this._LayoutGroupMain.Name = "Root";
            this._LayoutGroupMain.Padding = new DevExpress.XtraLayout.Utils.Padding(0, 0, 0, 0);
            this._LayoutGroupMain.Size = new System.Drawing.Size(884, 562);
            this._LayoutGroupMain.TextVisible = false;
            // 
            // layoutControlItem2
            // 
            this.layoutControlItem2.Control = this._GridControlSyncs;
            this.layoutControlItem2.CustomizationFormText = "layoutControlItem2";
            this.layoutControlItem2.Location = new System.Drawing.Point(0, 71);
            this.layoutControlItem2.MinSize = new System.Drawing.Size(104, 24);
            this.layoutControlItem2.Name = "layoutControlItem2";
            this.layoutControlItem2.Size = new System.Drawing.Size(884, 491);
            this.layoutControlItem2.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.layoutControlItem2.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem2.TextVisible = false;
            // 
            // emptySpaceItem1
            // 
            this.emptySpaceItem1.AllowHotTrack = false;
            this.emptySpaceItem1.CustomizationFormText = "emptySpaceItem1";
            this.emptySpaceItem1.Location = new System.Drawing.Point(284, 0);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(100, 71);
            this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem3
            // 
            this.layoutControlItem3.Control = this._ButtonPanelSyncBrowser;
            this.layoutControlItem3.CustomizationFormText = "layoutControlItem3";
            this.layoutControlItem3.Location = new System.Drawing.Point(384, 0);
            this.layoutControlItem3.MaxSize = new System.Drawing.Size(0, 71);
            this.layoutControlItem3.MinSize = new System.Drawing.Size(450, 71);
            this.layoutControlItem3.Name = "layoutControlItem3";
            this.layoutControlItem3.Size = new System.Drawing.Size(500, 71);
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
            this.layoutControlItem4.Size = new System.Drawing.Size(284, 71);
            this.layoutControlItem4.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem4.TextVisible = false;
            // 
            // FormSyncBrowser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(884, 562);
            this.Controls.Add(this._LayoutControlMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(800, 300);
            this.Name = "FormSyncBrowser";
            this.Text = "SyncBrowser";
            this.Shown += new System.EventHandler(this.FormSyncBrowser_Shown);
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlMain)).EndInit();
            this._LayoutControlMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._GridControlSyncs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._BindingSourceSyncModuleConfiguration)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._GridViewSyncs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._RepositoryItemImageComboBoxActive)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._activeImages)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private DevExpress.XtraLayout.LayoutControl _LayoutControlMain;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupMain;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        private DevExpress.XtraBars.Docking2010.WindowsUIButtonPanel _ButtonPanelSyncBrowser;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
        private System.Windows.Forms.BindingSource _BindingSourceSyncModuleConfiguration;
        private DevExpress.XtraGrid.GridControl _GridControlSyncs;
        private DevExpress.XtraGrid.Views.Grid.GridView _GridViewSyncs;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private DevExpress.XtraGrid.Columns.GridColumn _ColumnLocalPath;
        private DevExpress.XtraGrid.Columns.GridColumn _ColumnRemoteServer;
        private DevExpress.XtraGrid.Columns.GridColumn _ColumnSyncModuleType;
        private DevExpress.XtraGrid.Columns.GridColumn _ColumnName;
        private DevExpress.XtraGrid.Columns.GridColumn _ColumnRemotePath;
        private DevExpress.XtraGrid.Columns.GridColumn _ColumnActive;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox _RepositoryItemImageComboBoxActive;
        private DevExpress.Utils.ImageCollection _activeImages;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
    }
}
