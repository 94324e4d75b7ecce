namespace aquaSyncConfiguration.Controls.Wizard.Generic
{
    partial class WizardGenericPage1Credentials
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
            this._LayoutControl = new DevExpress.XtraLayout.LayoutControl();
            this._TextEditRemotePassword = new DevExpress.XtraEditors.TextEdit();
            this._TextEditRemoteUserName = new DevExpress.XtraEditors.TextEdit();
            this._TextEditRemoteUrl = new DevExpress.XtraEditors.TextEdit();
            this._ImageComboBoxEditAquaProject = new DevExpress.XtraEditors.ImageComboBoxEdit();
            this._BindingSourceSyncConfig = new System.Windows.Forms.BindingSource(this.components);
            this._LayoutGroupRoot = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutGroupRemoteConnection = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemRemotePassword = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemRemoteUserName = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemRemoteUrl = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutGroupLocalProject = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemAquaProject = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControl)).BeginInit();
            this._LayoutControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditRemotePassword.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditRemoteUserName.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditRemoteUrl.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxEditAquaProject.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._BindingSourceSyncConfig)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupRoot)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupRemoteConnection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemRemotePassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemRemoteUserName)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemRemoteUrl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupLocalProject)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaProject)).BeginInit();
            this.SuspendLayout();
            // 
            // _LayoutControl
            // 
            this._LayoutControl.Controls.Add(this._TextEditRemotePassword);
            this._LayoutControl.Controls.Add(this._TextEditRemoteUserName);
            this._LayoutControl.Controls.Add(this._TextEditRemoteUrl);
            this._LayoutControl.Controls.Add(this._ImageComboBoxEditAquaProject);
            this._LayoutControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._LayoutControl.Location = new System.Drawing.Point(0, 0);
            this._LayoutControl.Name = "_LayoutControl";
            this._LayoutControl.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(550, 162, 530, 523);
            this._LayoutControl.Root = this._LayoutGroupRoot;
            this._LayoutControl.Size = new System.Drawing.Size(573, 391);
            this._LayoutControl.TabIndex = 0;
            this._LayoutControl.Text = "layoutControl1";
            // 
            // _TextEditRemotePassword
            // 
            this._TextEditRemotePassword.Location = new System.Drawing.Point(118, 90);
            this._TextEditRemotePassword.Name = "_TextEditRemotePassword";
            this._TextEditRemotePassword.Size = new System.Drawing.Size(431, 20);
            this._TextEditRemotePassword.StyleController = this._LayoutControl;
            this._TextEditRemotePassword.TabIndex = 7;
            // 
            // _TextEditRemoteUserName
            // 
            this._TextEditRemoteUserName.Location = new System.Drawing.Point(118, 66);
            this._TextEditRemoteUserName.Name = "_TextEditRemoteUserName";
            this._TextEditRemoteUserName.Size = new System.Drawing.Size(431, 20);
            this._TextEditRemoteUserName.StyleController = this._LayoutControl;
            this._TextEditRemoteUserName.TabIndex = 6;
            // 
            // _TextEditRemoteUrl
            // 
            this._TextEditRemoteUrl.Location = new System.Drawing.Point(118, 42);
            this._TextEditRemoteUrl.Name = "_TextEditRemoteUrl";
            this._TextEditRemoteUrl.Size = new System.Drawing.Size(431, 20);
            this._TextEditRemoteUrl.StyleController = this._LayoutControl;
            this._TextEditRemoteUrl.TabIndex = 5;
            // 
            // _ImageComboBoxEditAquaProject
            // 
            this._ImageComboBoxEditAquaProject.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._BindingSourceSyncConfig, "ProjectId", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._ImageComboBoxEditAquaProject.Location = new System.Drawing.Point(118, 156);
            this._ImageComboBoxEditAquaProject.Name = "_ImageComboBoxEditAquaProject";
            this._ImageComboBoxEditAquaProject.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this._ImageComboBoxEditAquaProject.Size = new System.Drawing.Size(431, 20);
            this._ImageComboBoxEditAquaProject.StyleController = this._LayoutControl;
            this._ImageComboBoxEditAquaProject.TabIndex = 4;
            // 
            // _BindingSourceSyncConfig
            // 
            this._BindingSourceSyncConfig.DataSource = typeof(aquaSyncConfiguration.Do.DoSyncModuleConfiguration);
            // 
            // _LayoutGroupRoot
            // 
            this._LayoutGroupRoot.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.False;
            this._LayoutGroupRoot.GroupBordersVisible = false;
            this._LayoutGroupRoot.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutGroupRemoteConnection,
            this._LayoutGroupLocalProject});
            this._LayoutGroupRoot.Location = new System.Drawing.Point(0, 0);
            this._LayoutGroupRoot.Name = "Root";
            this._LayoutGroupRoot.Size = new System.Drawing.Size(573, 391);
            this._LayoutGroupRoot.TextVisible = false;
            // 
            // _LayoutGroupRemoteConnection
            // 
            this._LayoutGroupRemoteConnection.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemRemotePassword,
            this._LayoutItemRemoteUserName,
            this._LayoutItemRemoteUrl});
            this._LayoutGroupRemoteConnection.Location = new System.Drawing.Point(0, 0);
            this._LayoutGroupRemoteConnection.Name = "_LayoutGroupRemoteConnection";
            this._LayoutGroupRemoteConnection.Size = new System.Drawing.Size(553, 114);
            this._LayoutGroupRemoteConnection.Text = "Remote connection";
            // 
            // _LayoutItemRemotePassword
            // 
            this._LayoutItemRemotePassword.Control = this._TextEditRemotePassword;
            this._LayoutItemRemotePassword.Location = new System.Drawing.Point(0, 48);
            this._LayoutItemRemotePassword.Name = "_LayoutItemRemotePassword";
            this._LayoutItemRemotePassword.Size = new System.Drawing.Size(529, 24);
            this._LayoutItemRemotePassword.Text = "Remote password:";
            this._LayoutItemRemotePassword.TextSize = new System.Drawing.Size(91, 13);
            // 
            // _LayoutItemRemoteUserName
            // 
            this._LayoutItemRemoteUserName.Control = this._TextEditRemoteUserName;
            this._LayoutItemRemoteUserName.Location = new System.Drawing.Point(0, 24);
            this._LayoutItemRemoteUserName.Name = "_LayoutItemRemoteUserName";
            this._LayoutItemRemoteUserName.Size = new System.Drawing.Size(529, 24);
            this._LayoutItemRemoteUserName.Text = "Remote username:";
            this._LayoutItemRemoteUserName.TextSize = new System.Drawing.Size(91, 13);
            // 
            // _LayoutItemRemoteUrl
            // 
            this._LayoutItemRemoteUrl.Control = this._TextEditRemoteUrl;
            this._LayoutItemRemoteUrl.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemRemoteUrl.Name = "_LayoutItemRemoteUrl";
            this._LayoutItemRemoteUrl.Size = new System.Drawing.Size(529, 24);
            this._LayoutItemRemoteUrl.Text = "Remote url:";
            this._LayoutItemRemoteUrl.TextSize = new System.Drawing.Size(91, 13);
            // 
            // _LayoutGroupLocalProject
            // 
            this._LayoutGroupLocalProject.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemAquaProject});
            this._LayoutGroupLocalProject.Location = new System.Drawing.Point(0, 114);
            this._LayoutGroupLocalProject.Name = "_LayoutGroupLocalProject";
            this._LayoutGroupLocalProject.Size = new System.Drawing.Size(553, 257);
            this._LayoutGroupLocalProject.Text = "aqua Project";
            // 
            // _LayoutItemAquaProject
            // 
            this._LayoutItemAquaProject.Control = this._ImageComboBoxEditAquaProject;
            this._LayoutItemAquaProject.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemAquaProject.Name = "_LayoutItemAquaProject";
            this._LayoutItemAquaProject.Size = new System.Drawing.Size(529, 215);
            this._LayoutItemAquaProject.Text = "aqua Project:";
            this._LayoutItemAquaProject.TextSize = new System.Drawing.Size(91, 13);
            // 
            // WizardGenericPage1Credentials
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._LayoutControl);
            this.Name = "WizardGenericPage1Credentials";
            this.PageText = "Configure aqua Project";
            this.Size = new System.Drawing.Size(573, 391);
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControl)).EndInit();
            this._LayoutControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._TextEditRemotePassword.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditRemoteUserName.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditRemoteUrl.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._ImageComboBoxEditAquaProject.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._BindingSourceSyncConfig)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupRoot)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupRemoteConnection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemRemotePassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemRemoteUserName)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemRemoteUrl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupLocalProject)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemAquaProject)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private DevExpress.XtraLayout.LayoutControl _LayoutControl;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupRoot;
        private DevExpress.XtraEditors.ImageComboBoxEdit _ImageComboBoxEditAquaProject;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemAquaProject;
        private System.Windows.Forms.BindingSource _BindingSourceSyncConfig;
        private DevExpress.XtraEditors.TextEdit _TextEditRemotePassword;
        private DevExpress.XtraEditors.TextEdit _TextEditRemoteUserName;
        private DevExpress.XtraEditors.TextEdit _TextEditRemoteUrl;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupRemoteConnection;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemRemotePassword;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemRemoteUserName;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemRemoteUrl;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupLocalProject;
    }
}
