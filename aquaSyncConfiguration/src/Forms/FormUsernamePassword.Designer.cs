namespace aquaSyncConfiguration.Forms
{
    partial class FormUsernamePassword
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUsernamePassword));
            this._LayoutControl = new DevExpress.XtraLayout.LayoutControl();
            this._SimpleButtonOK = new DevExpress.XtraEditors.SimpleButton();
            this._SimpleButtonCancel = new DevExpress.XtraEditors.SimpleButton();
            this._TextEditPassword = new DevExpress.XtraEditors.TextEdit();
            this._TextEditUser = new DevExpress.XtraEditors.TextEdit();
            this._LayoutControlGroupMain = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutControlItemButtonOk = new DevExpress.XtraLayout.LayoutControlItem();
            this._EmptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControl)).BeginInit();
            this._LayoutControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditPassword.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditUser.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlGroupMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlItemButtonOk)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._EmptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
            this.SuspendLayout();
            // 
            // _LayoutControl
            // 
            this._LayoutControl.AllowCustomization = false;
            this._LayoutControl.Controls.Add(this._SimpleButtonOK);
            this._LayoutControl.Controls.Add(this._SimpleButtonCancel);
            this._LayoutControl.Controls.Add(this._TextEditPassword);
            this._LayoutControl.Controls.Add(this._TextEditUser);
            resources.ApplyResources(this._LayoutControl, "_LayoutControl");
            this._LayoutControl.Name = "_LayoutControl";
            this._LayoutControl.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(795, 37, 250, 350);
            this._LayoutControl.Root = this._LayoutControlGroupMain;
            // 
            // _SimpleButtonOK
            // 
            resources.ApplyResources(this._SimpleButtonOK, "_SimpleButtonOK");
            this._SimpleButtonOK.Name = "_SimpleButtonOK";
            this._SimpleButtonOK.StyleController = this._LayoutControl;
            this._SimpleButtonOK.Click += new System.EventHandler(this._SimpleButtonForceMerge_Click);
            // 
            // _SimpleButtonCancel
            // 
            resources.ApplyResources(this._SimpleButtonCancel, "_SimpleButtonCancel");
            this._SimpleButtonCancel.Name = "_SimpleButtonCancel";
            this._SimpleButtonCancel.StyleController = this._LayoutControl;
            this._SimpleButtonCancel.Click += new System.EventHandler(this._SimpleButtonCancel_Click);
            // 
            // _TextEditPassword
            // 
            resources.ApplyResources(this._TextEditPassword, "_TextEditPassword");
            this._TextEditPassword.Name = "_TextEditPassword";
            this._TextEditPassword.Properties.UseSystemPasswordChar = true;
            this._TextEditPassword.StyleController = this._LayoutControl;
            // 
            // _TextEditUser
            // 
            resources.ApplyResources(this._TextEditUser, "_TextEditUser");
            this._TextEditUser.Name = "_TextEditUser";
            this._TextEditUser.StyleController = this._LayoutControl;
            // 
            // _LayoutControlGroupMain
            // 
            this._LayoutControlGroupMain.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this._LayoutControlGroupMain.GroupBordersVisible = false;
            this._LayoutControlGroupMain.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutControlItemButtonOk,
            this._EmptySpaceItem1,
            this.layoutControlItem1,
            this.layoutControlItem2,
            this.layoutControlItem3});
            resources.ApplyResources(this._LayoutControlGroupMain, "_LayoutControlGroupMain");
            this._LayoutControlGroupMain.Name = "_LayoutControlGroupMain";
            this._LayoutControlGroupMain.Size = new System.Drawing.Size(307, 95);
            this._LayoutControlGroupMain.TextVisible = false;
            // 
            // _LayoutControlItemButtonOk
            // 
            this._LayoutControlItemButtonOk.Control = this._SimpleButtonCancel;
            resources.ApplyResources(this._LayoutControlItemButtonOk, "_LayoutControlItemButtonOk");
            this._LayoutControlItemButtonOk.Location = new System.Drawing.Point(227, 48);
            this._LayoutControlItemButtonOk.Name = "_LayoutControlItemButtonOk";
            this._LayoutControlItemButtonOk.Size = new System.Drawing.Size(60, 27);
            this._LayoutControlItemButtonOk.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutControlItemButtonOk.TextVisible = false;
            // 
            // _EmptySpaceItem1
            // 
            this._EmptySpaceItem1.AllowHotTrack = false;
            this._EmptySpaceItem1.Location = new System.Drawing.Point(0, 48);
            this._EmptySpaceItem1.Name = "_EmptySpaceItem1";
            this._EmptySpaceItem1.Size = new System.Drawing.Size(173, 27);
            this._EmptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem1
            // 
            this.layoutControlItem1.Control = this._SimpleButtonOK;
            this.layoutControlItem1.Location = new System.Drawing.Point(173, 48);
            this.layoutControlItem1.Name = "layoutControlItem1";
            this.layoutControlItem1.Size = new System.Drawing.Size(54, 27);
            this.layoutControlItem1.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem1.TextVisible = false;
            // 
            // layoutControlItem2
            // 
            this.layoutControlItem2.Control = this._TextEditPassword;
            this.layoutControlItem2.Location = new System.Drawing.Point(0, 24);
            this.layoutControlItem2.Name = "layoutControlItem2";
            this.layoutControlItem2.Size = new System.Drawing.Size(287, 24);
            resources.ApplyResources(this.layoutControlItem2, "layoutControlItem2");
            this.layoutControlItem2.TextSize = new System.Drawing.Size(48, 13);
            // 
            // layoutControlItem3
            // 
            this.layoutControlItem3.Control = this._TextEditUser;
            this.layoutControlItem3.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItem3.Name = "layoutControlItem3";
            this.layoutControlItem3.Size = new System.Drawing.Size(287, 24);
            resources.ApplyResources(this.layoutControlItem3, "layoutControlItem3");
            this.layoutControlItem3.TextSize = new System.Drawing.Size(48, 13);
            // 
            // FormUsernamePassword
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._LayoutControl);
            this.FormBorderEffect = DevExpress.XtraEditors.FormBorderEffect.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUsernamePassword";
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControl)).EndInit();
            this._LayoutControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._TextEditPassword.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditUser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlGroupMain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlItemButtonOk)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._EmptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraLayout.LayoutControl _LayoutControl;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutControlGroupMain;
        private DevExpress.XtraEditors.SimpleButton _SimpleButtonCancel;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutControlItemButtonOk;
        private DevExpress.XtraLayout.EmptySpaceItem _EmptySpaceItem1;
        private DevExpress.XtraEditors.SimpleButton _SimpleButtonOK;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        private DevExpress.XtraEditors.TextEdit _TextEditPassword;
        private DevExpress.XtraEditors.TextEdit _TextEditUser;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
    }
}
