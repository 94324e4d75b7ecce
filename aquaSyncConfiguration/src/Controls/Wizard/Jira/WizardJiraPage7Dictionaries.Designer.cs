namespace aquaSyncConfiguration.Controls.Wizard.Jira
{
    partial class WizardJiraPage7Dictionaries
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
            this._LayoutControlFieldMappings = new DevExpress.XtraLayout.LayoutControl();
            this._LabelHint = new DevExpress.XtraEditors.LabelControl();
            this._CheckEditCreateAquaValue = new DevExpress.XtraEditors.CheckEdit();
            this._CheckEditAutomapNewValue = new DevExpress.XtraEditors.CheckEdit();
            this._CheckEditDefineMapping = new DevExpress.XtraEditors.CheckEdit();
            this._CheckEditAutomaticMapping = new DevExpress.XtraEditors.CheckEdit();
            this._LabelImplicitVersionMappings = new DevExpress.XtraEditors.LabelControl();
            this._LabelInfo = new DevExpress.XtraEditors.LabelControl();
            this._LabelControlDuplicateItem = new DevExpress.XtraEditors.LabelControl();
            this._LabelUnusedAquaItems = new DevExpress.XtraEditors.LabelControl();
            this._ListBoxUnusedAquaItems = new DevExpress.XtraEditors.ListBoxControl();
            this._LabelControlWarning = new DevExpress.XtraEditors.LabelControl();
            this._LabelImplicitInfo = new DevExpress.XtraEditors.LabelControl();
            this._GridControlDictionaryMapping = new DevExpress.XtraGrid.GridControl();
            this._BindingSourceJiraDictionaryItemMapping = new System.Windows.Forms.BindingSource(this.components);
            this._GridViewDictionaryMapping = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.colJiraItemName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colAquaItemName = new DevExpress.XtraGrid.Columns.GridColumn();
            this._RepositoryImageComboBoxAquaDictItem = new DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox();
            this._GridControlDictionaries = new DevExpress.XtraGrid.GridControl();
            this._BindingSourceDictionaries = new System.Windows.Forms.BindingSource(this.components);
            this._GridViewDictionaries = new DevExpress.XtraGrid.Views.Grid.GridView();
            this._ColumnJiraFieldName = new DevExpress.XtraGrid.Columns.GridColumn();
            this._ColumnAquaFieldTitle = new DevExpress.XtraGrid.Columns.GridColumn();
            this._LayoutGroupMapping = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemDictionaries = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemDictionaryMapping = new DevExpress.XtraLayout.LayoutControlItem();
            this.splitterItem1 = new DevExpress.XtraLayout.SplitterItem();
            this._LayoutItemUnusedItems = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemLabelUnusedItems = new DevExpress.XtraLayout.LayoutControlItem();
            this.splitterItem2 = new DevExpress.XtraLayout.SplitterItem();
            this._LayoutItemImplicitInfo = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemLabelInfo = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemImplicitVersionLabel = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutGroupAutomaticMapping = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemCheckEditDefineMapping = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemCheckEditAutomaticMapping = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemCheckEditAutoNewMapping = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemCheckEditAutoNewCreation = new DevExpress.XtraLayout.LayoutControlItem();
            this._EmptySpaceAutomaticMapping = new DevExpress.XtraLayout.EmptySpaceItem();
            this._LayoutGroupWarnings = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemWarningUnmapped = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemDuplicate = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemLabelHint = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlFieldMappings)).BeginInit();
            this._LayoutControlFieldMappings.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditCreateAquaValue.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditAutomapNewValue.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditDefineMapping.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditAutomaticMapping.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._ListBoxUnusedAquaItems)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._GridControlDictionaryMapping)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._BindingSourceJiraDictionaryItemMapping)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._GridViewDictionaryMapping)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._RepositoryImageComboBoxAquaDictItem)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._GridControlDictionaries)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._BindingSourceDictionaries)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._GridViewDictionaries)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMapping)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemDictionaries)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemDictionaryMapping)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitterItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemUnusedItems)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemLabelUnusedItems)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitterItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemImplicitInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemLabelInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemImplicitVersionLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupAutomaticMapping)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemCheckEditDefineMapping)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemCheckEditAutomaticMapping)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemCheckEditAutoNewMapping)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemCheckEditAutoNewCreation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._EmptySpaceAutomaticMapping)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupWarnings)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemWarningUnmapped)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemDuplicate)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemLabelHint)).BeginInit();
            this.SuspendLayout();
            // 
            // _LayoutControlFieldMappings
            // 
            this._LayoutControlFieldMappings.AllowCustomization = false;
            this._LayoutControlFieldMappings.Controls.Add(this._LabelHint);
            this._LayoutControlFieldMappings.Controls.Add(this._CheckEditCreateAquaValue);
            this._LayoutControlFieldMappings.Controls.Add(this._CheckEditAutomapNewValue);
            this._LayoutControlFieldMappings.Controls.Add(this._CheckEditDefineMapping);
            this._LayoutControlFieldMappings.Controls.Add(this._CheckEditAutomaticMapping);
            this._LayoutControlFieldMappings.Controls.Add(this._LabelImplicitVersionMappings);
            this._LayoutControlFieldMappings.Controls.Add(this._LabelInfo);
            this._LayoutControlFieldMappings.Controls.Add(this._LabelControlDuplicateItem);
            this._LayoutControlFieldMappings.Controls.Add(this._LabelUnusedAquaItems);
            this._LayoutControlFieldMappings.Controls.Add(this._ListBoxUnusedAquaItems);
            this._LayoutControlFieldMappings.Controls.Add(this._LabelControlWarning);
            this._LayoutControlFieldMappings.Controls.Add(this._LabelImplicitInfo);
            this._LayoutControlFieldMappings.Controls.Add(this._GridControlDictionaryMapping);
            this._LayoutControlFieldMappings.Controls.Add(this._GridControlDictionaries);
            this._LayoutControlFieldMappings.Dock = System.Windows.Forms.DockStyle.Fill;
            this._LayoutControlFieldMappings.Location = new System.Drawing.Point(0, 0);
            this._LayoutControlFieldMappings.Name = "_LayoutControlFieldMappings";
            this._LayoutControlFieldMappings.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(900, 225, 517, 444);
            this._LayoutControlFieldMappings.Root = this._LayoutGroupMapping;
            this._LayoutControlFieldMappings.Size = new System.Drawing.Size(724, 457);
            this._LayoutControlFieldMappings.TabIndex = 16;
            this._LayoutControlFieldMappings.Text = "layoutControl1";
            // 
            // _LabelHint
            // 
            this._LabelHint.Appearance.Font = new System.Drawing.Font("Segoe UI", 10F);
            this._LabelHint.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this._LabelHint.Location = new System.Drawing.Point(12, 353);
            this._LabelHint.Name = "_LabelHint";
            this._LabelHint.Size = new System.Drawing.Size(700, 34);
            this._LabelHint.StyleController = this._LayoutControlFieldMappings;
            this._LabelHint.TabIndex = 22;
            this._LabelHint.Text = "In most cases, it is not necessary to map the aqua (null) value. Instead, a new dictionary value can be created in the aqua project template.";
            // 
            // _CheckEditCreateAquaValue
            // 
            this._CheckEditCreateAquaValue.Location = new System.Drawing.Point(265, 118);
            this._CheckEditCreateAquaValue.Name = "_CheckEditCreateAquaValue";
            this._CheckEditCreateAquaValue.Properties.Caption = "Automatically create new values from Jira in aqua";
            this._CheckEditCreateAquaValue.Size = new System.Drawing.Size(312, 19);
            this._CheckEditCreateAquaValue.StyleController = this._LayoutControlFieldMappings;
            this._CheckEditCreateAquaValue.TabIndex = 21;
            this._CheckEditCreateAquaValue.CheckedChanged += new System.EventHandler(this._CheckEditCreateAquaValue_CheckedChanged);
            // 
            // _CheckEditAutomapNewValue
            // 
            this._CheckEditAutomapNewValue.Location = new System.Drawing.Point(265, 95);
            this._CheckEditAutomapNewValue.Name = "_CheckEditAutomapNewValue";
            this._CheckEditAutomapNewValue.Properties.Caption = "Automatically map new values during runtime";
            this._CheckEditAutomapNewValue.Size = new System.Drawing.Size(312, 19);
            this._CheckEditAutomapNewValue.StyleController = this._LayoutControlFieldMappings;
            this._CheckEditAutomapNewValue.TabIndex = 20;
            this._CheckEditAutomapNewValue.CheckedChanged += new System.EventHandler(this._CheckEditAutomapNewValue_CheckedChanged);
            // 
            // _CheckEditDefineMapping
            // 
            this._CheckEditDefineMapping.Location = new System.Drawing.Point(265, 72);
            this._CheckEditDefineMapping.Name = "_CheckEditDefineMapping";
            this._CheckEditDefineMapping.Properties.Caption = "Define Mappings";
            this._CheckEditDefineMapping.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this._CheckEditDefineMapping.Properties.RadioGroupIndex = 0;
            this._CheckEditDefineMapping.Size = new System.Drawing.Size(312, 19);
            this._CheckEditDefineMapping.StyleController = this._LayoutControlFieldMappings;
            this._CheckEditDefineMapping.TabIndex = 19;
            this._CheckEditDefineMapping.TabStop = false;
            // 
            // _CheckEditAutomaticMapping
            // 
            this._CheckEditAutomaticMapping.Location = new System.Drawing.Point(265, 49);
            this._CheckEditAutomaticMapping.Name = "_CheckEditAutomaticMapping";
            this._CheckEditAutomaticMapping.Properties.Caption = "Automatic Runtime Mapping";
            this._CheckEditAutomaticMapping.Properties.CheckStyle = DevExpress.XtraEditors.Controls.CheckStyles.Radio;
            this._CheckEditAutomaticMapping.Properties.RadioGroupIndex = 0;
            this._CheckEditAutomaticMapping.Size = new System.Drawing.Size(312, 19);
            this._CheckEditAutomaticMapping.StyleController = this._LayoutControlFieldMappings;
            this._CheckEditAutomaticMapping.TabIndex = 18;
            this._CheckEditAutomaticMapping.TabStop = false;
            this._CheckEditAutomaticMapping.CheckedChanged += new System.EventHandler(this._CheckEditAutomaticMapping_CheckedChanged);
            // 
            // _LabelImplicitVersionMappings
            // 
            this._LabelImplicitVersionMappings.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this._LabelImplicitVersionMappings.Location = new System.Drawing.Point(253, 170);
            this._LabelImplicitVersionMappings.Name = "_LabelImplicitVersionMappings";
            this._LabelImplicitVersionMappings.Size = new System.Drawing.Size(336, 13);
            this._LabelImplicitVersionMappings.StyleController = this._LayoutControlFieldMappings;
            this._LabelImplicitVersionMappings.TabIndex = 16;
            this._LabelImplicitVersionMappings.Text = "Runtime Version Mappings Preview:";
            // 
            // _LabelInfo
            // 
            this._LabelInfo.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
            this._LabelInfo.Location = new System.Drawing.Point(12, 12);
            this._LabelInfo.Name = "_LabelInfo";
            this._LabelInfo.Size = new System.Drawing.Size(591, 21);
            this._LabelInfo.StyleController = this._LayoutControlFieldMappings;
            this._LabelInfo.TabIndex = 15;
            this._LabelInfo.Text = "Please check the auto configured dictionary mappings and adjust them to your needs.";
            // 
            // _LabelControlDuplicateItem
            // 
            this._LabelControlDuplicateItem.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this._LabelControlDuplicateItem.Location = new System.Drawing.Point(24, 420);
            this._LabelControlDuplicateItem.Name = "_LabelControlDuplicateItem";
            this._LabelControlDuplicateItem.Size = new System.Drawing.Size(676, 13);
            this._LabelControlDuplicateItem.StyleController = this._LayoutControlFieldMappings;
            this._LabelControlDuplicateItem.TabIndex = 14;
            this._LabelControlDuplicateItem.Text = "There are duplicate item mappings. This must be fixed to continue.";
            // 
            // _LabelUnusedAquaItems
            // 
            this._LabelUnusedAquaItems.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this._LabelUnusedAquaItems.Location = new System.Drawing.Point(598, 107);
            this._LabelUnusedAquaItems.Name = "_LabelUnusedAquaItems";
            this._LabelUnusedAquaItems.Size = new System.Drawing.Size(114, 13);
            this._LabelUnusedAquaItems.StyleController = this._LayoutControlFieldMappings;
            this._LabelUnusedAquaItems.TabIndex = 13;
            this._LabelUnusedAquaItems.Text = "Unused aqua items";
            // 
            // _ListBoxUnusedAquaItems
            // 
            this._ListBoxUnusedAquaItems.Location = new System.Drawing.Point(598, 124);
            this._ListBoxUnusedAquaItems.Name = "_ListBoxUnusedAquaItems";
            this._ListBoxUnusedAquaItems.Size = new System.Drawing.Size(114, 225);
            this._ListBoxUnusedAquaItems.StyleController = this._LayoutControlFieldMappings;
            this._ListBoxUnusedAquaItems.TabIndex = 12;
            // 
            // _LabelControlWarning
            // 
            this._LabelControlWarning.Location = new System.Drawing.Point(24, 403);
            this._LabelControlWarning.Name = "_LabelControlWarning";
            this._LabelControlWarning.Size = new System.Drawing.Size(508, 13);
            this._LabelControlWarning.StyleController = this._LayoutControlFieldMappings;
            this._LabelControlWarning.TabIndex = 11;
            this._LabelControlWarning.Text = "There are unmapped dictionary entries. If these entries are selected in an item, synching this item will fail.";
            // 
            // _LabelImplicitInfo
            // 
            this._LabelImplicitInfo.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this._LabelImplicitInfo.Location = new System.Drawing.Point(253, 153);
            this._LabelImplicitInfo.Name = "_LabelImplicitInfo";
            this._LabelImplicitInfo.Size = new System.Drawing.Size(336, 13);
            this._LabelImplicitInfo.StyleController = this._LayoutControlFieldMappings;
            this._LabelImplicitInfo.TabIndex = 10;
            this._LabelImplicitInfo.Text = "Runtime Mappings Preview:";
            // 
            // _GridControlDictionaryMapping
            // 
            this._GridControlDictionaryMapping.Cursor = System.Windows.Forms.Cursors.Default;
            this._GridControlDictionaryMapping.DataSource = this._BindingSourceJiraDictionaryItemMapping;
            this._GridControlDictionaryMapping.Location = new System.Drawing.Point(253, 187);
            this._GridControlDictionaryMapping.MainView = this._GridViewDictionaryMapping;
            this._GridControlDictionaryMapping.Name = "_GridControlDictionaryMapping";
            this._GridControlDictionaryMapping.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this._RepositoryImageComboBoxAquaDictItem});
            this._GridControlDictionaryMapping.Size = new System.Drawing.Size(336, 162);
            this._GridControlDictionaryMapping.TabIndex = 5;
            this._GridControlDictionaryMapping.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this._GridViewDictionaryMapping});
            // 
            // _BindingSourceJiraDictionaryItemMapping
            // 
            this._BindingSourceJiraDictionaryItemMapping.DataSource = typeof(aquaSyncConfiguration.Do.Jira.DoJiraDictionaryItemMapping);
            // 
            // _GridViewDictionaryMapping
            // 
            this._GridViewDictionaryMapping.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colJiraItemName,
            this.colAquaItemName});
            this._GridViewDictionaryMapping.GridControl = this._GridControlDictionaryMapping;
            this._GridViewDictionaryMapping.Name = "_GridViewDictionaryMapping";
            this._GridViewDictionaryMapping.OptionsView.ShowGroupPanel = false;
            this._GridViewDictionaryMapping.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this._GridViewDictionaryMapping_RowCellStyle);
            // 
            // colJiraItemName
            // 
            this.colJiraItemName.Caption = "Jira Field Value";
            this.colJiraItemName.FieldName = "JiraItemName";
            this.colJiraItemName.Name = "colJiraItemName";
            this.colJiraItemName.OptionsColumn.ReadOnly = true;
            this.colJiraItemName.Visible = true;
            this.colJiraItemName.VisibleIndex = 0;
            // 
            // colAquaItemName
            // 
            this.colAquaItemName.Caption = "aqua Field Value";
            this.colAquaItemName.ColumnEdit = this._RepositoryImageComboBoxAquaDictItem;
            this.colAquaItemName.FieldName = "AquaItem";
            this.colAquaItemName.Name = "colAquaItemName";
            this.colAquaItemName.Visible = true;
            this.colAquaItemName.VisibleIndex = 1;
            // 
            // _RepositoryImageComboBoxAquaDictItem
            // 
            this._RepositoryImageComboBoxAquaDictItem.AutoHeight = false;
            this._RepositoryImageComboBoxAquaDictItem.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._RepositoryImageComboBoxAquaDictItem.Name = "_RepositoryImageComboBoxAquaDictItem";
            this._RepositoryImageComboBoxAquaDictItem.EditValueChanged += new System.EventHandler(this._RepositoryImageComboBoxAquaDictItem_EditValueChanged);
            // 
            // _GridControlDictionaries
            // 
            this._GridControlDictionaries.Cursor = System.Windows.Forms.Cursors.Default;
            this._GridControlDictionaries.DataSource = this._BindingSourceDictionaries;
            this._GridControlDictionaries.Location = new System.Drawing.Point(12, 37);
            this._GridControlDictionaries.MainView = this._GridViewDictionaries;
            this._GridControlDictionaries.Name = "_GridControlDictionaries";
            this._GridControlDictionaries.Size = new System.Drawing.Size(232, 312);
            this._GridControlDictionaries.TabIndex = 4;
            this._GridControlDictionaries.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this._GridViewDictionaries});
            // 
            // _BindingSourceDictionaries
            // 
            this._BindingSourceDictionaries.DataSource = typeof(aquaSyncConfiguration.Do.Jira.DoJiraDictionaryEdit);
            // 
            // _GridViewDictionaries
            // 
            this._GridViewDictionaries.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this._ColumnJiraFieldName,
            this._ColumnAquaFieldTitle});
            this._GridViewDictionaries.GridControl = this._GridControlDictionaries;
            this._GridViewDictionaries.Name = "_GridViewDictionaries";
            this._GridViewDictionaries.OptionsDetail.EnableMasterViewMode = false;
            this._GridViewDictionaries.OptionsView.ShowGroupPanel = false;
            this._GridViewDictionaries.RowCellStyle += new DevExpress.XtraGrid.Views.Grid.RowCellStyleEventHandler(this._GridViewDictionaries_RowCellStyle);
            this._GridViewDictionaries.FocusedRowChanged += new DevExpress.XtraGrid.Views.Base.FocusedRowChangedEventHandler(this._GridViewDictionaries_FocusedRowChanged);
            // 
            // _ColumnJiraFieldName
            // 
            this._ColumnJiraFieldName.Caption = "Jira Field";
            this._ColumnJiraFieldName.FieldName = "JiraFieldName";
            this._ColumnJiraFieldName.Name = "_ColumnJiraFieldName";
            this._ColumnJiraFieldName.OptionsColumn.ReadOnly = true;
            this._ColumnJiraFieldName.Visible = true;
            this._ColumnJiraFieldName.VisibleIndex = 0;
            // 
            // _ColumnAquaFieldTitle
            // 
            this._ColumnAquaFieldTitle.Caption = "Aqua Field";
            this._ColumnAquaFieldTitle.FieldName = "AquaFieldTitle";
            this._ColumnAquaFieldTitle.Name = "_ColumnAquaFieldTitle";
            this._ColumnAquaFieldTitle.Visible = true;
            this._ColumnAquaFieldTitle.VisibleIndex = 1;
            // 
            // _LayoutGroupMapping
            // 
            this._LayoutGroupMapping.CustomizationFormText = "Root";
            this._LayoutGroupMapping.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this._LayoutGroupMapping.GroupBordersVisible = false;
            this._LayoutGroupMapping.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemDictionaries,
            this._LayoutItemDictionaryMapping,
            this.splitterItem1,
            this._LayoutItemUnusedItems,
            this._LayoutItemLabelUnusedItems,
            this.splitterItem2,
            this._LayoutItemImplicitInfo,
            this._LayoutItemLabelInfo,
            this._LayoutItemImplicitVersionLabel,
            this._LayoutGroupAutomaticMapping,
            this._EmptySpaceAutomaticMapping,
            this._LayoutGroupWarnings,
            this._LayoutItemLabelHint});
            this._LayoutGroupMapping.Location = new System.Drawing.Point(0, 0);
            this._LayoutGroupMapping.Name = "Root";
            this._LayoutGroupMapping.Size = new System.Drawing.Size(724, 457);
            this._LayoutGroupMapping.TextVisible = false;
            // 
            // _LayoutItemDictionaries
            // 
            this._LayoutItemDictionaries.Control = this._GridControlDictionaries;
            this._LayoutItemDictionaries.CustomizationFormText = "_LayoutItemDictionaries";
            this._LayoutItemDictionaries.Location = new System.Drawing.Point(0, 25);
            this._LayoutItemDictionaries.MinSize = new System.Drawing.Size(104, 24);
            this._LayoutItemDictionaries.Name = "_LayoutItemDictionaries";
            this._LayoutItemDictionaries.Size = new System.Drawing.Size(236, 316);
            this._LayoutItemDictionaries.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemDictionaries.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemDictionaries.TextVisible = false;
            // 
            // _LayoutItemDictionaryMapping
            // 
            this._LayoutItemDictionaryMapping.Control = this._GridControlDictionaryMapping;
            this._LayoutItemDictionaryMapping.CustomizationFormText = "_LayoutItemDictionaryMapping";
            this._LayoutItemDictionaryMapping.Location = new System.Drawing.Point(241, 175);
            this._LayoutItemDictionaryMapping.MinSize = new System.Drawing.Size(104, 24);
            this._LayoutItemDictionaryMapping.Name = "_LayoutItemDictionaryMapping";
            this._LayoutItemDictionaryMapping.Size = new System.Drawing.Size(340, 166);
            this._LayoutItemDictionaryMapping.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemDictionaryMapping.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemDictionaryMapping.TextVisible = false;
            // 
            // splitterItem1
            // 
            this.splitterItem1.AllowHotTrack = true;
            this.splitterItem1.CustomizationFormText = "splitterItem1";
            this.splitterItem1.Location = new System.Drawing.Point(236, 25);
            this.splitterItem1.Name = "splitterItem1";
            this.splitterItem1.Size = new System.Drawing.Size(5, 316);
            // 
            // _LayoutItemUnusedItems
            // 
            this._LayoutItemUnusedItems.Control = this._ListBoxUnusedAquaItems;
            this._LayoutItemUnusedItems.CustomizationFormText = "_LayoutItemUnusedItems";
            this._LayoutItemUnusedItems.Location = new System.Drawing.Point(586, 112);
            this._LayoutItemUnusedItems.MinSize = new System.Drawing.Size(54, 4);
            this._LayoutItemUnusedItems.Name = "_LayoutItemUnusedItems";
            this._LayoutItemUnusedItems.Size = new System.Drawing.Size(118, 229);
            this._LayoutItemUnusedItems.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemUnusedItems.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemUnusedItems.TextVisible = false;
            // 
            // _LayoutItemLabelUnusedItems
            // 
            this._LayoutItemLabelUnusedItems.Control = this._LabelUnusedAquaItems;
            this._LayoutItemLabelUnusedItems.CustomizationFormText = "_LayoutItemLabelUnusedItems";
            this._LayoutItemLabelUnusedItems.Location = new System.Drawing.Point(586, 95);
            this._LayoutItemLabelUnusedItems.Name = "_LayoutItemLabelUnusedItems";
            this._LayoutItemLabelUnusedItems.Size = new System.Drawing.Size(118, 17);
            this._LayoutItemLabelUnusedItems.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemLabelUnusedItems.TextVisible = false;
            // 
            // splitterItem2
            // 
            this.splitterItem2.AllowHotTrack = true;
            this.splitterItem2.CustomizationFormText = "splitterItem2";
            this.splitterItem2.Location = new System.Drawing.Point(581, 25);
            this.splitterItem2.Name = "splitterItem2";
            this.splitterItem2.Size = new System.Drawing.Size(5, 316);
            // 
            // _LayoutItemImplicitInfo
            // 
            this._LayoutItemImplicitInfo.Control = this._LabelImplicitInfo;
            this._LayoutItemImplicitInfo.CustomizationFormText = "_LayoutItemImplicitInfo";
            this._LayoutItemImplicitInfo.Location = new System.Drawing.Point(241, 141);
            this._LayoutItemImplicitInfo.Name = "_LayoutItemImplicitInfo";
            this._LayoutItemImplicitInfo.Size = new System.Drawing.Size(340, 17);
            this._LayoutItemImplicitInfo.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemImplicitInfo.TextVisible = false;
            // 
            // _LayoutItemLabelInfo
            // 
            this._LayoutItemLabelInfo.Control = this._LabelInfo;
            this._LayoutItemLabelInfo.CustomizationFormText = "_LayoutItemLabelInfo";
            this._LayoutItemLabelInfo.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemLabelInfo.Name = "_LayoutItemLabelInfo";
            this._LayoutItemLabelInfo.Size = new System.Drawing.Size(704, 25);
            this._LayoutItemLabelInfo.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemLabelInfo.TextVisible = false;
            // 
            // _LayoutItemImplicitVersionLabel
            // 
            this._LayoutItemImplicitVersionLabel.Control = this._LabelImplicitVersionMappings;
            this._LayoutItemImplicitVersionLabel.CustomizationFormText = "_LayoutItemImplicitVersionLabel";
            this._LayoutItemImplicitVersionLabel.Location = new System.Drawing.Point(241, 158);
            this._LayoutItemImplicitVersionLabel.Name = "_LayoutItemImplicitVersionLabel";
            this._LayoutItemImplicitVersionLabel.Size = new System.Drawing.Size(340, 17);
            this._LayoutItemImplicitVersionLabel.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemImplicitVersionLabel.TextVisible = false;
            // 
            // _LayoutGroupAutomaticMapping
            // 
            this._LayoutGroupAutomaticMapping.CustomizationFormText = "_LayoutGroupAutomaticMapping";
            this._LayoutGroupAutomaticMapping.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemCheckEditDefineMapping,
            this._LayoutItemCheckEditAutomaticMapping,
            this._LayoutItemCheckEditAutoNewMapping,
            this._LayoutItemCheckEditAutoNewCreation});
            this._LayoutGroupAutomaticMapping.Location = new System.Drawing.Point(241, 25);
            this._LayoutGroupAutomaticMapping.Name = "_LayoutGroupAutomaticMapping";
            this._LayoutGroupAutomaticMapping.Size = new System.Drawing.Size(340, 116);
            this._LayoutGroupAutomaticMapping.TextVisible = false;
            // 
            // _LayoutItemCheckEditDefineMapping
            // 
            this._LayoutItemCheckEditDefineMapping.Control = this._CheckEditDefineMapping;
            this._LayoutItemCheckEditDefineMapping.CustomizationFormText = "_LayoutItemCheckEditDefineMapping";
            this._LayoutItemCheckEditDefineMapping.Location = new System.Drawing.Point(0, 23);
            this._LayoutItemCheckEditDefineMapping.Name = "_LayoutItemCheckEditDefineMapping";
            this._LayoutItemCheckEditDefineMapping.Size = new System.Drawing.Size(316, 23);
            this._LayoutItemCheckEditDefineMapping.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemCheckEditDefineMapping.TextVisible = false;
            // 
            // _LayoutItemCheckEditAutomaticMapping
            // 
            this._LayoutItemCheckEditAutomaticMapping.Control = this._CheckEditAutomaticMapping;
            this._LayoutItemCheckEditAutomaticMapping.CustomizationFormText = "_LayoutItemCheckEditAutomaticMapping";
            this._LayoutItemCheckEditAutomaticMapping.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemCheckEditAutomaticMapping.Name = "_LayoutItemCheckEditAutomaticMapping";
            this._LayoutItemCheckEditAutomaticMapping.Size = new System.Drawing.Size(316, 23);
            this._LayoutItemCheckEditAutomaticMapping.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemCheckEditAutomaticMapping.TextVisible = false;
            // 
            // _LayoutItemCheckEditAutoNewMapping
            // 
            this._LayoutItemCheckEditAutoNewMapping.Control = this._CheckEditAutomapNewValue;
            this._LayoutItemCheckEditAutoNewMapping.CustomizationFormText = "_LayoutItemCheckEditAutoNewMapping";
            this._LayoutItemCheckEditAutoNewMapping.Location = new System.Drawing.Point(0, 46);
            this._LayoutItemCheckEditAutoNewMapping.Name = "_LayoutItemCheckEditAutoNewMapping";
            this._LayoutItemCheckEditAutoNewMapping.Size = new System.Drawing.Size(316, 23);
            this._LayoutItemCheckEditAutoNewMapping.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemCheckEditAutoNewMapping.TextVisible = false;
            // 
            // _LayoutItemCheckEditAutoNewCreation
            // 
            this._LayoutItemCheckEditAutoNewCreation.Control = this._CheckEditCreateAquaValue;
            this._LayoutItemCheckEditAutoNewCreation.CustomizationFormText = "_LayoutItemCheckEditAutoNewCreation";
            this._LayoutItemCheckEditAutoNewCreation.Location = new System.Drawing.Point(0, 69);
            this._LayoutItemCheckEditAutoNewCreation.Name = "_LayoutItemCheckEditAutoNewCreation";
            this._LayoutItemCheckEditAutoNewCreation.Size = new System.Drawing.Size(316, 23);
            this._LayoutItemCheckEditAutoNewCreation.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemCheckEditAutoNewCreation.TextVisible = false;
            // 
            // _EmptySpaceAutomaticMapping
            // 
            this._EmptySpaceAutomaticMapping.AllowHotTrack = false;
            this._EmptySpaceAutomaticMapping.CustomizationFormText = "_EmptySpaceAutomaticMapping";
            this._EmptySpaceAutomaticMapping.Location = new System.Drawing.Point(586, 25);
            this._EmptySpaceAutomaticMapping.MaxSize = new System.Drawing.Size(0, 70);
            this._EmptySpaceAutomaticMapping.MinSize = new System.Drawing.Size(10, 70);
            this._EmptySpaceAutomaticMapping.Name = "_EmptySpaceAutomaticMapping";
            this._EmptySpaceAutomaticMapping.Size = new System.Drawing.Size(118, 70);
            this._EmptySpaceAutomaticMapping.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._EmptySpaceAutomaticMapping.TextSize = new System.Drawing.Size(0, 0);
            // 
            // _LayoutGroupWarnings
            // 
            this._LayoutGroupWarnings.BackgroundImage = global::aquaSyncConfiguration.Properties.Resources.White;
            this._LayoutGroupWarnings.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Tile;
            this._LayoutGroupWarnings.BackgroundImageVisible = true;
            this._LayoutGroupWarnings.CustomizationFormText = "_LayoutGroupWarnings";
            this._LayoutGroupWarnings.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemWarningUnmapped,
            this._LayoutItemDuplicate});
            this._LayoutGroupWarnings.Location = new System.Drawing.Point(0, 379);
            this._LayoutGroupWarnings.Name = "_LayoutGroupWarnings";
            this._LayoutGroupWarnings.Size = new System.Drawing.Size(704, 58);
            this._LayoutGroupWarnings.TextVisible = false;
            // 
            // _LayoutItemWarningUnmapped
            // 
            this._LayoutItemWarningUnmapped.Control = this._LabelControlWarning;
            this._LayoutItemWarningUnmapped.CustomizationFormText = "_LayoutItemWarningUnmapped";
            this._LayoutItemWarningUnmapped.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemWarningUnmapped.Name = "_LayoutItemWarningUnmapped";
            this._LayoutItemWarningUnmapped.Size = new System.Drawing.Size(680, 17);
            this._LayoutItemWarningUnmapped.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemWarningUnmapped.TextVisible = false;
            // 
            // _LayoutItemDuplicate
            // 
            this._LayoutItemDuplicate.Control = this._LabelControlDuplicateItem;
            this._LayoutItemDuplicate.CustomizationFormText = "_LayoutItemDuplicate";
            this._LayoutItemDuplicate.Location = new System.Drawing.Point(0, 17);
            this._LayoutItemDuplicate.Name = "_LayoutItemDuplicate";
            this._LayoutItemDuplicate.Size = new System.Drawing.Size(680, 17);
            this._LayoutItemDuplicate.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemDuplicate.TextVisible = false;
            // 
            // _LayoutItemLabelHint
            // 
            this._LayoutItemLabelHint.Control = this._LabelHint;
            this._LayoutItemLabelHint.Location = new System.Drawing.Point(0, 341);
            this._LayoutItemLabelHint.Name = "_LayoutItemLabelHint";
            this._LayoutItemLabelHint.Size = new System.Drawing.Size(704, 38);
            this._LayoutItemLabelHint.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemLabelHint.TextVisible = false;
            // 
            // WizardJiraPage7Dictionaries
            // 
            this.Controls.Add(this._LayoutControlFieldMappings);
            this.Name = "WizardJiraPage7Dictionaries";
            this.PageText = "Field value mapping";
            this.Size = new System.Drawing.Size(724, 457);
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlFieldMappings)).EndInit();
            this._LayoutControlFieldMappings.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditCreateAquaValue.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditAutomapNewValue.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditDefineMapping.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditAutomaticMapping.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._ListBoxUnusedAquaItems)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._GridControlDictionaryMapping)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._BindingSourceJiraDictionaryItemMapping)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._GridViewDictionaryMapping)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._RepositoryImageComboBoxAquaDictItem)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._GridControlDictionaries)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._BindingSourceDictionaries)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._GridViewDictionaries)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMapping)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemDictionaries)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemDictionaryMapping)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitterItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemUnusedItems)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemLabelUnusedItems)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.splitterItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemImplicitInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemLabelInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemImplicitVersionLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupAutomaticMapping)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemCheckEditDefineMapping)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemCheckEditAutomaticMapping)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemCheckEditAutoNewMapping)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemCheckEditAutoNewCreation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._EmptySpaceAutomaticMapping)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupWarnings)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemWarningUnmapped)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemDuplicate)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemLabelHint)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraLayout.LayoutControl _LayoutControlFieldMappings;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupMapping;
        private DevExpress.XtraEditors.LabelControl _LabelControlWarning;
        private DevExpress.XtraEditors.LabelControl _LabelImplicitInfo;
        private DevExpress.XtraGrid.GridControl _GridControlDictionaryMapping;
        private DevExpress.XtraGrid.Views.Grid.GridView _GridViewDictionaryMapping;
        private DevExpress.XtraGrid.GridControl _GridControlDictionaries;
        private DevExpress.XtraGrid.Views.Grid.GridView _GridViewDictionaries;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemDictionaries;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemDictionaryMapping;
        private DevExpress.XtraLayout.SplitterItem splitterItem1;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemImplicitInfo;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemWarningUnmapped;
        private System.Windows.Forms.BindingSource _BindingSourceDictionaries;
        private DevExpress.XtraEditors.LabelControl _LabelUnusedAquaItems;
        private DevExpress.XtraEditors.ListBoxControl _ListBoxUnusedAquaItems;
        private DevExpress.XtraGrid.Columns.GridColumn _ColumnJiraFieldName;
        private DevExpress.XtraGrid.Columns.GridColumn _ColumnAquaFieldTitle;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemUnusedItems;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemLabelUnusedItems;
        private System.Windows.Forms.BindingSource _BindingSourceJiraDictionaryItemMapping;
        private DevExpress.XtraGrid.Columns.GridColumn colJiraItemName;
        private DevExpress.XtraGrid.Columns.GridColumn colAquaItemName;
        private DevExpress.XtraLayout.SplitterItem splitterItem2;
        private DevExpress.XtraEditors.Repository.RepositoryItemImageComboBox _RepositoryImageComboBoxAquaDictItem;
        private DevExpress.XtraEditors.LabelControl _LabelControlDuplicateItem;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemDuplicate;
        private DevExpress.XtraEditors.LabelControl _LabelInfo;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemLabelInfo;
        private DevExpress.XtraEditors.LabelControl _LabelImplicitVersionMappings;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemImplicitVersionLabel;
        private DevExpress.XtraEditors.CheckEdit _CheckEditDefineMapping;
        private DevExpress.XtraEditors.CheckEdit _CheckEditAutomaticMapping;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupAutomaticMapping;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemCheckEditDefineMapping;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemCheckEditAutomaticMapping;
        private DevExpress.XtraLayout.EmptySpaceItem _EmptySpaceAutomaticMapping;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupWarnings;
        private DevExpress.XtraEditors.CheckEdit _CheckEditCreateAquaValue;
        private DevExpress.XtraEditors.CheckEdit _CheckEditAutomapNewValue;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemCheckEditAutoNewMapping;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemCheckEditAutoNewCreation;
        private DevExpress.XtraEditors.LabelControl _LabelHint;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemLabelHint;
    }
}
