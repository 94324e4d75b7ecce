namespace aquaSyncConfiguration.Controls.Wizard.Jira
{
    partial class WizardJiraPage4VerifyProject
    {
        private System.ComponentModel.IContainer components = null;

        private DevExpress.XtraLayout.LayoutControl _LayoutControl;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupMain;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        private DevExpress.XtraLayout.SimpleLabelItem _LabelJiraProjectResult;
        private DevExpress.XtraLayout.SimpleLabelItem _LabelJiraProject;
        private DevExpress.XtraLayout.SimpleLabelItem _LabelItemStatus;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem2;
        private System.ComponentModel.BackgroundWorker _BackgroundWorker;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem3;
        private DevExpress.XtraEditors.LabelControl _LabelInfo;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemInfo;
        private DevExpress.XtraLayout.SimpleLabelItem _LabelAquaProject;
        private DevExpress.XtraLayout.SimpleLabelItem _LabelAquaProjectResult;
        private DevExpress.XtraLayout.SimpleLabelItem _LabelJiraWorkflowResult;
        private DevExpress.XtraLayout.SimpleLabelItem _LabelJiraWorkflow;
        private DevExpress.XtraLayout.SimpleLabelItem _LabelJiraScreens;
        private DevExpress.XtraLayout.SimpleLabelItem _LabelJiraScreensResult;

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
            this._LayoutControl = new DevExpress.XtraLayout.LayoutControl();
            this._LabelInfo = new DevExpress.XtraEditors.LabelControl();
            this._LayoutGroupMain = new DevExpress.XtraLayout.LayoutControlGroup();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this._LabelJiraProjectResult = new DevExpress.XtraLayout.SimpleLabelItem();
            this._LabelJiraProject = new DevExpress.XtraLayout.SimpleLabelItem();
            this._LabelAquaProject = new DevExpress.XtraLayout.SimpleLabelItem();
            this._LabelAquaProjectResult = new DevExpress.XtraLayout.SimpleLabelItem();
            this._LabelItemStatus = new DevExpress.XtraLayout.SimpleLabelItem();
            this.emptySpaceItem2 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem3 = new DevExpress.XtraLayout.EmptySpaceItem();
            this._LayoutItemInfo = new DevExpress.XtraLayout.LayoutControlItem();
            this._LabelJiraScreens = new DevExpress.XtraLayout.SimpleLabelItem();
            this._LabelJiraScreensResult = new DevExpress.XtraLayout.SimpleLabelItem();
            this._BackgroundWorker = new System.ComponentModel.BackgroundWorker();
            this._LabelJiraWorkflowResult = new DevExpress.XtraLayout.SimpleLabelItem();
            this._LabelJiraWorkflow = new DevExpress.XtraLayout.SimpleLabelItem();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControl)).BeginInit();
            this._LayoutControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelJiraProjectResult)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelJiraProject)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelAquaProject)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelAquaProjectResult)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelItemStatus)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelJiraScreens)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelJiraScreensResult)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelJiraWorkflowResult)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelJiraWorkflow)).BeginInit();
            this.SuspendLayout();
            // 
            // _LayoutControl
            // 
            this._LayoutControl.AllowCustomization = false;
            this._LayoutControl.Controls.Add(this._LabelInfo);
            this._LayoutControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this._LayoutControl.Location = new System.Drawing.Point(0, 0);
            this._LayoutControl.Name = "_LayoutControl";
            this._LayoutControl.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(917, 253, 250, 350);
            this._LayoutControl.Root = this._LayoutGroupMain;
            this._LayoutControl.Size = new System.Drawing.Size(724, 404);
            this._LayoutControl.TabIndex = 16;
            this._LayoutControl.Text = "layoutControl1";
            // 
            // _LabelInfo
            // 
            this._LabelInfo.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LabelInfo.Location = new System.Drawing.Point(12, 12);
            this._LabelInfo.Name = "_LabelInfo";
            this._LabelInfo.Size = new System.Drawing.Size(631, 21);
            this._LabelInfo.StyleController = this._LayoutControl;
            this._LabelInfo.TabIndex = 4;
            this._LabelInfo.Text = "Please wait while the jira project configuration and the aqua project configurat" +
    "ion is loaded.";
            // 
            // _LayoutGroupMain
            // 
            this._LayoutGroupMain.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LayoutGroupMain.AppearanceItemCaption.Options.UseFont = true;
            this._LayoutGroupMain.CustomizationFormText = "Root";
            this._LayoutGroupMain.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.False;
            this._LayoutGroupMain.GroupBordersVisible = false;
            this._LayoutGroupMain.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.emptySpaceItem1,
            this._LabelJiraProjectResult,
            this._LabelJiraProject,
            this._LabelAquaProject,
            this._LabelAquaProjectResult,
            this._LabelItemStatus,
            this.emptySpaceItem2,
            this.emptySpaceItem3,
            this._LayoutItemInfo,
            this._LabelJiraScreens,
            this._LabelJiraScreensResult});
            this._LayoutGroupMain.Location = new System.Drawing.Point(0, 0);
            this._LayoutGroupMain.Name = "Root";
            this._LayoutGroupMain.Size = new System.Drawing.Size(724, 404);
            this._LayoutGroupMain.Text = "Root";
            this._LayoutGroupMain.TextVisible = false;
            // 
            // emptySpaceItem1
            // 
            this.emptySpaceItem1.AllowHotTrack = false;
            this.emptySpaceItem1.CustomizationFormText = "emptySpaceItem1";
            this.emptySpaceItem1.Location = new System.Drawing.Point(0, 136);
            this.emptySpaceItem1.MaxSize = new System.Drawing.Size(0, 25);
            this.emptySpaceItem1.MinSize = new System.Drawing.Size(10, 25);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(704, 25);
            this.emptySpaceItem1.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItem1.Text = "emptySpaceItem1";
            this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // _LabelJiraProjectResult
            // 
            this._LabelJiraProjectResult.AllowHotTrack = false;
            this._LabelJiraProjectResult.CustomizationFormText = "Done";
            this._LabelJiraProjectResult.Location = new System.Drawing.Point(352, 61);
            this._LabelJiraProjectResult.Name = "_LabelJiraProjectResult";
            this._LabelJiraProjectResult.Size = new System.Drawing.Size(352, 25);
            this._LabelJiraProjectResult.Text = "Done";
            this._LabelJiraProjectResult.TextSize = new System.Drawing.Size(250, 21);
            // 
            // _LabelJiraProject
            // 
            this._LabelJiraProject.AllowHotTrack = false;
            this._LabelJiraProject.CustomizationFormText = "Getting Jira projects...";
            this._LabelJiraProject.Location = new System.Drawing.Point(0, 61);
            this._LabelJiraProject.Name = "_LabelJiraProject";
            this._LabelJiraProject.Size = new System.Drawing.Size(352, 25);
            this._LabelJiraProject.Text = "Getting Jira project configuration...";
            this._LabelJiraProject.TextSize = new System.Drawing.Size(250, 21);
            // 
            // _LabelAquaProject
            // 
            this._LabelAquaProject.AllowHotTrack = false;
            this._LabelAquaProject.CustomizationFormText = "Getting Issue Configuration...";
            this._LabelAquaProject.Location = new System.Drawing.Point(0, 111);
            this._LabelAquaProject.Name = "_LabelAquaProject";
            this._LabelAquaProject.Size = new System.Drawing.Size(352, 25);
            this._LabelAquaProject.Text = "Getting aqua project Configuration...";
            this._LabelAquaProject.TextSize = new System.Drawing.Size(250, 21);
            // 
            // _LabelAquaProjectResult
            // 
            this._LabelAquaProjectResult.AllowHotTrack = false;
            this._LabelAquaProjectResult.CustomizationFormText = "Done";
            this._LabelAquaProjectResult.Location = new System.Drawing.Point(352, 111);
            this._LabelAquaProjectResult.Name = "_LabelAquaProjectResult";
            this._LabelAquaProjectResult.Size = new System.Drawing.Size(352, 25);
            this._LabelAquaProjectResult.Text = "Done";
            this._LabelAquaProjectResult.TextSize = new System.Drawing.Size(250, 21);
            // 
            // _LabelItemStatus
            // 
            this._LabelItemStatus.AllowHotTrack = false;
            this._LabelItemStatus.CustomizationFormText = "_LabelItemStatus";
            this._LabelItemStatus.Location = new System.Drawing.Point(0, 161);
            this._LabelItemStatus.Name = "_LabelItemStatus";
            this._LabelItemStatus.Size = new System.Drawing.Size(704, 25);
            this._LabelItemStatus.Text = "_LabelItemStatus";
            this._LabelItemStatus.TextSize = new System.Drawing.Size(250, 21);
            // 
            // emptySpaceItem2
            // 
            this.emptySpaceItem2.AllowHotTrack = false;
            this.emptySpaceItem2.CustomizationFormText = "emptySpaceItem2";
            this.emptySpaceItem2.Location = new System.Drawing.Point(0, 25);
            this.emptySpaceItem2.MaxSize = new System.Drawing.Size(0, 36);
            this.emptySpaceItem2.MinSize = new System.Drawing.Size(10, 36);
            this.emptySpaceItem2.Name = "emptySpaceItem2";
            this.emptySpaceItem2.Size = new System.Drawing.Size(704, 36);
            this.emptySpaceItem2.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItem2.Text = "emptySpaceItem2";
            this.emptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem3
            // 
            this.emptySpaceItem3.AllowHotTrack = false;
            this.emptySpaceItem3.CustomizationFormText = "emptySpaceItem3";
            this.emptySpaceItem3.Location = new System.Drawing.Point(0, 186);
            this.emptySpaceItem3.Name = "emptySpaceItem3";
            this.emptySpaceItem3.Size = new System.Drawing.Size(704, 198);
            this.emptySpaceItem3.Text = "emptySpaceItem3";
            this.emptySpaceItem3.TextSize = new System.Drawing.Size(0, 0);
            // 
            // _LayoutItemInfo
            // 
            this._LayoutItemInfo.Control = this._LabelInfo;
            this._LayoutItemInfo.CustomizationFormText = "_LayoutItemInfo";
            this._LayoutItemInfo.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemInfo.Name = "_LayoutItemInfo";
            this._LayoutItemInfo.Size = new System.Drawing.Size(704, 25);
            this._LayoutItemInfo.Text = "_LayoutItemInfo";
            this._LayoutItemInfo.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemInfo.TextToControlDistance = 0;
            this._LayoutItemInfo.TextVisible = false;
            // 
            // _LabelJiraScreens
            // 
            this._LabelJiraScreens.AllowHotTrack = false;
            this._LabelJiraScreens.CustomizationFormText = "Getting Jira issue screen fields...";
            this._LabelJiraScreens.Location = new System.Drawing.Point(0, 86);
            this._LabelJiraScreens.Name = "_LabelJiraScreens";
            this._LabelJiraScreens.Size = new System.Drawing.Size(352, 25);
            this._LabelJiraScreens.Text = "Getting Jira issue screen fields...";
            this._LabelJiraScreens.TextSize = new System.Drawing.Size(250, 21);
            // 
            // _LabelJiraScreensResult
            // 
            this._LabelJiraScreensResult.AllowHotTrack = false;
            this._LabelJiraScreensResult.CustomizationFormText = "Done";
            this._LabelJiraScreensResult.Location = new System.Drawing.Point(352, 86);
            this._LabelJiraScreensResult.Name = "_LabelJiraScreensResult";
            this._LabelJiraScreensResult.Size = new System.Drawing.Size(352, 25);
            this._LabelJiraScreensResult.Text = "Done";
            this._LabelJiraScreensResult.TextSize = new System.Drawing.Size(250, 21);
            // 
            // _BackgroundWorker
            // 
            this._BackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this._BackgroundWorker_DoWork);
            // 
            // _LabelJiraWorkflowResult
            // 
            this._LabelJiraWorkflowResult.AllowHotTrack = false;
            this._LabelJiraWorkflowResult.CustomizationFormText = "Done";
            this._LabelJiraWorkflowResult.Location = new System.Drawing.Point(352, 61);
            this._LabelJiraWorkflowResult.Name = "_LabelJiraProjectResult";
            this._LabelJiraWorkflowResult.Size = new System.Drawing.Size(352, 17);
            this._LabelJiraWorkflowResult.Text = "Done";
            this._LabelJiraWorkflowResult.TextSize = new System.Drawing.Size(250, 21);
            // 
            // _LabelJiraWorkflow
            // 
            this._LabelJiraWorkflow.AllowHotTrack = false;
            this._LabelJiraWorkflow.CustomizationFormText = "Getting Jira projects...";
            this._LabelJiraWorkflow.Location = new System.Drawing.Point(0, 61);
            this._LabelJiraWorkflow.Name = "_LabelJiraProject";
            this._LabelJiraWorkflow.Size = new System.Drawing.Size(352, 17);
            this._LabelJiraWorkflow.Text = "Getting Jira Workflow Configuration...";
            this._LabelJiraWorkflow.TextSize = new System.Drawing.Size(250, 21);
            // 
            // WizardJiraPage4VerifyProject
            // 
            this.Controls.Add(this._LayoutControl);
            this.Name = "WizardJiraPage4VerifyProject";
            this.PageText = "Configure Jira Project";
            this.Size = new System.Drawing.Size(724, 404);
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControl)).EndInit();
            this._LayoutControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelJiraProjectResult)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelJiraProject)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelAquaProject)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelAquaProjectResult)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelItemStatus)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelJiraScreens)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelJiraScreensResult)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelJiraWorkflowResult)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LabelJiraWorkflow)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }
}
