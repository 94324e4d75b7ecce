using aquaSyncConfiguration.Common.WizardControllers;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.Do.Jira;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using log4net;
using System.ComponentModel;
using System.Windows.Forms;

namespace aquaSyncConfiguration.Controls.Wizard.Jira;

partial class WizardJiraPage8Transitions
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
        _LayoutControl = new LayoutControl();
        _LabelInfo = new LabelControl();
        _LayoutGroupMain = new LayoutControlGroup();
        emptySpaceItem1 = new EmptySpaceItem();
        _LabelJiraWorkflowResult = new SimpleLabelItem();
        _LabelJiraWorkflow = new SimpleLabelItem();
        _LabelItemStatus = new SimpleLabelItem();
        emptySpaceItem2 = new EmptySpaceItem();
        emptySpaceItem3 = new EmptySpaceItem();
        _LayoutItemInfo = new LayoutControlItem();
        _BackgroundWorker = new BackgroundWorker();
        ((ISupportInitialize)_LayoutControl).BeginInit();
        _LayoutControl.SuspendLayout();
        ((ISupportInitialize)_LayoutGroupMain).BeginInit();
        ((ISupportInitialize)emptySpaceItem1).BeginInit();
        ((ISupportInitialize)_LabelJiraWorkflowResult).BeginInit();
        ((ISupportInitialize)_LabelJiraWorkflow).BeginInit();
        ((ISupportInitialize)_LabelItemStatus).BeginInit();
        ((ISupportInitialize)emptySpaceItem2).BeginInit();
        ((ISupportInitialize)emptySpaceItem3).BeginInit();
        ((ISupportInitialize)_LayoutItemInfo).BeginInit();
        SuspendLayout();
        // 
        // _LayoutControl
        // 
        _LayoutControl.AllowCustomization = false;
        _LayoutControl.Controls.Add(_LabelInfo);
        _LayoutControl.Dock = DockStyle.Fill;
        _LayoutControl.Location = new System.Drawing.Point(0, 0);
        _LayoutControl.Name = "_LayoutControl";
        _LayoutControl.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(917, 253, 250, 350);
        _LayoutControl.Root = _LayoutGroupMain;
        _LayoutControl.Size = new System.Drawing.Size(724, 404);
        _LayoutControl.TabIndex = 16;
        _LayoutControl.Text = "layoutControl1";
        // 
        // _LabelInfo
        // 
        _LabelInfo.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
        _LabelInfo.Location = new System.Drawing.Point(12, 12);
        _LabelInfo.Name = "_LabelInfo";
        _LabelInfo.Size = new System.Drawing.Size(457, 21);
        _LabelInfo.StyleController = _LayoutControl;
        _LabelInfo.TabIndex = 4;
        _LabelInfo.Text = "Please wait while the jira project workflow configuration is loaded.";
        // 
        // _LayoutGroupMain
        // 
        _LayoutGroupMain.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 12F);
        _LayoutGroupMain.AppearanceItemCaption.Options.UseFont = true;
        _LayoutGroupMain.CustomizationFormText = "Root";
        _LayoutGroupMain.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
        _LayoutGroupMain.GroupBordersVisible = false;
        _LayoutGroupMain.Items.AddRange(new BaseLayoutItem[] { emptySpaceItem1, _LabelJiraWorkflowResult, _LabelJiraWorkflow, _LabelItemStatus, emptySpaceItem2, emptySpaceItem3, _LayoutItemInfo });
        _LayoutGroupMain.Location = new System.Drawing.Point(0, 0);
        _LayoutGroupMain.Name = "Root";
        _LayoutGroupMain.Size = new System.Drawing.Size(724, 404);
        _LayoutGroupMain.Text = "Root";
        _LayoutGroupMain.TextVisible = false;
        // 
        // emptySpaceItem1
        // 
        emptySpaceItem1.AllowHotTrack = false;
        emptySpaceItem1.CustomizationFormText = "emptySpaceItem1";
        emptySpaceItem1.Location = new System.Drawing.Point(0, 86);
        emptySpaceItem1.MaxSize = new System.Drawing.Size(0, 25);
        emptySpaceItem1.MinSize = new System.Drawing.Size(10, 25);
        emptySpaceItem1.Name = "emptySpaceItem1";
        emptySpaceItem1.Size = new System.Drawing.Size(704, 25);
        emptySpaceItem1.SizeConstraintsType = SizeConstraintsType.Custom;
        emptySpaceItem1.Text = "emptySpaceItem1";
        emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
        // 
        // _LabelJiraWorkflowResult
        // 
        _LabelJiraWorkflowResult.AllowHotTrack = false;
        _LabelJiraWorkflowResult.CustomizationFormText = "Done";
        _LabelJiraWorkflowResult.Location = new System.Drawing.Point(352, 61);
        _LabelJiraWorkflowResult.Name = "_LabelJiraWorkflowResult";
        _LabelJiraWorkflowResult.Size = new System.Drawing.Size(352, 25);
        _LabelJiraWorkflowResult.Text = "Done";
        _LabelJiraWorkflowResult.TextSize = new System.Drawing.Size(157, 21);
        // 
        // _LabelJiraWorkflow
        // 
        _LabelJiraWorkflow.AllowHotTrack = false;
        _LabelJiraWorkflow.CustomizationFormText = "Getting Jira projects...";
        _LabelJiraWorkflow.Location = new System.Drawing.Point(0, 61);
        _LabelJiraWorkflow.Name = "_LabelJiraWorkflow";
        _LabelJiraWorkflow.Size = new System.Drawing.Size(352, 25);
        _LabelJiraWorkflow.Text = "Getting Jira workflow...";
        _LabelJiraWorkflow.TextSize = new System.Drawing.Size(157, 21);
        // 
        // _LabelItemStatus
        // 
        _LabelItemStatus.AllowHotTrack = false;
        _LabelItemStatus.CustomizationFormText = "_LabelItemStatus";
        _LabelItemStatus.Location = new System.Drawing.Point(0, 111);
        _LabelItemStatus.Name = "_LabelItemStatus";
        _LabelItemStatus.Size = new System.Drawing.Size(704, 25);
        _LabelItemStatus.Text = "_LabelItemStatus";
        _LabelItemStatus.TextSize = new System.Drawing.Size(157, 21);
        // 
        // emptySpaceItem2
        // 
        emptySpaceItem2.AllowHotTrack = false;
        emptySpaceItem2.CustomizationFormText = "emptySpaceItem2";
        emptySpaceItem2.Location = new System.Drawing.Point(0, 25);
        emptySpaceItem2.MaxSize = new System.Drawing.Size(0, 36);
        emptySpaceItem2.MinSize = new System.Drawing.Size(10, 36);
        emptySpaceItem2.Name = "emptySpaceItem2";
        emptySpaceItem2.Size = new System.Drawing.Size(704, 36);
        emptySpaceItem2.SizeConstraintsType = SizeConstraintsType.Custom;
        emptySpaceItem2.Text = "emptySpaceItem2";
        emptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
        // 
        // emptySpaceItem3
        // 
        emptySpaceItem3.AllowHotTrack = false;
        emptySpaceItem3.CustomizationFormText = "emptySpaceItem3";
        emptySpaceItem3.Location = new System.Drawing.Point(0, 136);
        emptySpaceItem3.Name = "emptySpaceItem3";
        emptySpaceItem3.Size = new System.Drawing.Size(704, 248);
        emptySpaceItem3.Text = "emptySpaceItem3";
        emptySpaceItem3.TextSize = new System.Drawing.Size(0, 0);
        // 
        // _LayoutItemInfo
        // 
        _LayoutItemInfo.Control = _LabelInfo;
        _LayoutItemInfo.CustomizationFormText = "_LayoutItemInfo";
        _LayoutItemInfo.Location = new System.Drawing.Point(0, 0);
        _LayoutItemInfo.Name = "_LayoutItemInfo";
        _LayoutItemInfo.Size = new System.Drawing.Size(704, 25);
        _LayoutItemInfo.Text = "_LayoutItemInfo";
        _LayoutItemInfo.TextSize = new System.Drawing.Size(0, 0);
        _LayoutItemInfo.TextToControlDistance = 0;
        _LayoutItemInfo.TextVisible = false;
        // 
        // _BackgroundWorker
        // 
        _BackgroundWorker.DoWork += _BackgroundWorker_DoWork;
        // 
        // WizardJiraPage8Transitions
        // 
        Controls.Add(_LayoutControl);
        Name = "WizardJiraPage8Transitions";
        PageText = "Configure Jira Workflow";
        Size = new System.Drawing.Size(724, 404);
        ((ISupportInitialize)_LayoutControl).EndInit();
        _LayoutControl.ResumeLayout(false);
        ((ISupportInitialize)_LayoutGroupMain).EndInit();
        ((ISupportInitialize)emptySpaceItem1).EndInit();
        ((ISupportInitialize)_LabelJiraWorkflowResult).EndInit();
        ((ISupportInitialize)_LabelJiraWorkflow).EndInit();
        ((ISupportInitialize)_LabelItemStatus).EndInit();
        ((ISupportInitialize)emptySpaceItem2).EndInit();
        ((ISupportInitialize)emptySpaceItem3).EndInit();
        ((ISupportInitialize)_LayoutItemInfo).EndInit();
        ResumeLayout(false);
    }

    #endregion

    private LayoutControl _LayoutControl;
    private LayoutControlGroup _LayoutGroupMain;
    private EmptySpaceItem emptySpaceItem1;
    private SimpleLabelItem _LabelJiraWorkflowResult;
    private SimpleLabelItem _LabelJiraWorkflow;
    private SimpleLabelItem _LabelItemStatus;
    private EmptySpaceItem emptySpaceItem2;
    private BackgroundWorker _BackgroundWorker;
    private EmptySpaceItem emptySpaceItem3;
    private LabelControl _LabelInfo;
    private LayoutControlItem _LayoutItemInfo;
}
