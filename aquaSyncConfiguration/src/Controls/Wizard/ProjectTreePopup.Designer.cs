namespace aquaSyncConfiguration.Controls.Wizard
{
    partial class ProjectTreePopup
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.BindingSource _TreeListFolderBindingSource;
        private DevExpress.XtraTreeList.TreeList _TreeListProjects;
        private DevExpress.XtraTreeList.Columns.TreeListColumn colName;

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
            this._TreeListFolderBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this._TreeListProjects = new DevExpress.XtraTreeList.TreeList();
            this.colName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            ((System.ComponentModel.ISupportInitialize)(this._TreeListFolderBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TreeListProjects)).BeginInit();
            this.SuspendLayout();
            // 
            // _TreeListFolderBindingSource
            // 
            this._TreeListFolderBindingSource.DataSource = typeof(aquaSyncConfiguration.Data.ProjectTree.TreeFolder);
            // 
            // _TreeListProjects
            // 
            this._TreeListProjects.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.colName});
            this._TreeListProjects.DataSource = this._TreeListFolderBindingSource;
            this._TreeListProjects.Dock = System.Windows.Forms.DockStyle.Fill;
            this._TreeListProjects.KeyFieldName = "TreeListId";
            this._TreeListProjects.Location = new System.Drawing.Point(0, 0);
            this._TreeListProjects.Name = "_TreeListProjects";
            this._TreeListProjects.ParentFieldName = "ParentTreeListId";
            this._TreeListProjects.Size = new System.Drawing.Size(196, 339);
            this._TreeListProjects.TabIndex = 5;
            this._TreeListProjects.RowClick += new DevExpress.XtraTreeList.RowClickEventHandler(this._TreeListProjects_RowClick);
            this._TreeListProjects.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this._TreeListProjects_FocusedNodeChanged);
            // 
            // colName
            // 
            this.colName.FieldName = "Name";
            this.colName.Name = "colName";
            this.colName.OptionsColumn.AllowEdit = false;
            this.colName.OptionsColumn.AllowSort = false;
            this.colName.OptionsColumn.ReadOnly = true;
            this.colName.OptionsFilter.AllowFilter = false;
            this.colName.Visible = true;
            this.colName.VisibleIndex = 0;
            this.colName.Width = 28;
            // 
            // ProjectTreePopup
            // 
            this.Controls.Add(this._TreeListProjects);
            this.Name = "ProjectTreePopup";
            this.Size = new System.Drawing.Size(196, 339);
            ((System.ComponentModel.ISupportInitialize)(this._TreeListFolderBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TreeListProjects)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
