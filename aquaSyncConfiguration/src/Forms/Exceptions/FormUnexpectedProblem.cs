/*
 * Shows an error dialog for a given exception and, if the checkbox is ticked when OK is pressed,
 * copies a timestamped exception text to the clipboard. The Shown handler plays the system
 * exclamation sound. InitializeComponent lays out the explanation label on top, the copy checkbox
 * below it and the OK button centred between two equal empty spaces.
 */
using DevExpress.XtraEditors;
using System;
using System.ComponentModel;
using System.Windows.Forms;
namespace aquaSyncConfiguration.Forms.Exceptions
{
    public class FormUnexpectedProblem : XtraForm
    {
        /// <summary>
        /// Used only to build the clipboard text when OK is pressed.
        /// </summary>
        private Exception _Exception;
        private IContainer components;
        private DevExpress.XtraLayout.LayoutControl _LayoutControl;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutControlGroupMain;
        private DevExpress.XtraEditors.LabelControl _LabelControlExplanation;
        private DevExpress.XtraEditors.CheckEdit _CheckEditCopyToClipboard;
        private DevExpress.XtraEditors.SimpleButton _SimpleButtonOK;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutControlItemButtonOk;
        private DevExpress.XtraLayout.EmptySpaceItem _EmptySpaceItem1;
        private DevExpress.XtraLayout.EmptySpaceItem _EmptySpaceItem2;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutControlItemCheckEditCopyToClipboard;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutControlItemLabelExplanation;
        private DevExpress.XtraLayout.EmptySpaceItem _EmptySpaceItem3;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;

        public FormUnexpectedProblem(Exception _e)
        {
            this.InitializeComponent();
            this._Exception = _e;
        }

        private void _SimpleButtonOK_Click(object sender, EventArgs e)
        {
            if (this._CheckEditCopyToClipboard.Checked)
            {
                try
                {
                    DataObject dataObject = new DataObject();
                    // The text is local time in "yyyy-MM-dd HH:mm:ss", then ": ", then
                    // Exception.ToString(), which includes type, message and stack trace.
                    dataObject.SetData(DataFormats.Text, (object)(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ": " + this._Exception.ToString()));
                    Clipboard.Clear();
                    Clipboard.SetDataObject((object)dataObject);
                }
                catch (Exception ex)
                {
                    // A failed copy is swallowed and the clipboard is cleared once more, with that
                    // failure ignored too, so the dialog raises no second error.
                    try
                    {
                        Clipboard.Clear();
                    }
                    catch (Exception ex1)
                    {
                    }
                }
            }
            // Closes whether or not the copy succeeded.
            this.Close();
        }

        private void FormUnexpectedProblem_Shown(object sender, EventArgs e)
        {
            System.Media.SystemSounds.Exclamation.Play();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The OK item at x 149 with width 59 sits between two empty spaces 149 wide, and 149 + 59
        /// + 149 = 357, the full width of the other rows.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormUnexpectedProblem));
            this._LayoutControl = new DevExpress.XtraLayout.LayoutControl();
            this._LabelControlExplanation = new DevExpress.XtraEditors.LabelControl();
            this._CheckEditCopyToClipboard = new DevExpress.XtraEditors.CheckEdit();
            this._SimpleButtonOK = new DevExpress.XtraEditors.SimpleButton();
            this._LayoutControlGroupMain = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutControlItemButtonOk = new DevExpress.XtraLayout.LayoutControlItem();
            this._EmptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this._EmptySpaceItem2 = new DevExpress.XtraLayout.EmptySpaceItem();
            this._LayoutControlItemCheckEditCopyToClipboard = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutControlItemLabelExplanation = new DevExpress.XtraLayout.LayoutControlItem();
            this._EmptySpaceItem3 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControl)).BeginInit();
            this._LayoutControl.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditCopyToClipboard.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlGroupMain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlItemButtonOk)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._EmptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._EmptySpaceItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlItemCheckEditCopyToClipboard)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlItemLabelExplanation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._EmptySpaceItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            this.SuspendLayout();
            // 
            // _LayoutControl
            // 
            this._LayoutControl.AllowCustomization = false;
            this._LayoutControl.Controls.Add(this._LabelControlExplanation);
            this._LayoutControl.Controls.Add(this._CheckEditCopyToClipboard);
            this._LayoutControl.Controls.Add(this._SimpleButtonOK);
            resources.ApplyResources(this._LayoutControl, "_LayoutControl");
            this._LayoutControl.Name = "_LayoutControl";
            this._LayoutControl.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(795, 37, 250, 350);
            this._LayoutControl.Root = this._LayoutControlGroupMain;
            // 
            // _LabelControlExplanation
            // 
            resources.ApplyResources(this._LabelControlExplanation, "_LabelControlExplanation");
            this._LabelControlExplanation.Name = "_LabelControlExplanation";
            this._LabelControlExplanation.StyleController = this._LayoutControl;
            // 
            // _CheckEditCopyToClipboard
            // 
            resources.ApplyResources(this._CheckEditCopyToClipboard, "_CheckEditCopyToClipboard");
            this._CheckEditCopyToClipboard.Name = "_CheckEditCopyToClipboard";
            this._CheckEditCopyToClipboard.Properties.Caption = resources.GetString("_CheckEditCopyToClipboard.Properties.Caption");
            this._CheckEditCopyToClipboard.StyleController = this._LayoutControl;
            // 
            // _SimpleButtonOK
            // 
            resources.ApplyResources(this._SimpleButtonOK, "_SimpleButtonOK");
            this._SimpleButtonOK.Name = "_SimpleButtonOK";
            this._SimpleButtonOK.StyleController = this._LayoutControl;
            this._SimpleButtonOK.Click += new System.EventHandler(this._SimpleButtonOK_Click);
            // 
            // _LayoutControlGroupMain
            // 
            resources.ApplyResources(this._LayoutControlGroupMain, "_LayoutControlGroupMain");
            this._LayoutControlGroupMain.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this._LayoutControlGroupMain.GroupBordersVisible = false;
            this._LayoutControlGroupMain.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutControlItemButtonOk,
            this._EmptySpaceItem1,
            this._EmptySpaceItem2,
            this._LayoutControlItemCheckEditCopyToClipboard,
            this._LayoutControlItemLabelExplanation,
            this._EmptySpaceItem3,
            this.emptySpaceItem1});
            this._LayoutControlGroupMain.Location = new System.Drawing.Point(0, 0);
            this._LayoutControlGroupMain.Name = "_LayoutControlGroupMain";
            this._LayoutControlGroupMain.Size = new System.Drawing.Size(377, 132);
            this._LayoutControlGroupMain.TextVisible = false;
            // 
            // _LayoutControlItemButtonOk
            // 
            this._LayoutControlItemButtonOk.Control = this._SimpleButtonOK;
            resources.ApplyResources(this._LayoutControlItemButtonOk, "_LayoutControlItemButtonOk");
            this._LayoutControlItemButtonOk.Location = new System.Drawing.Point(149, 86);
            this._LayoutControlItemButtonOk.Name = "_LayoutControlItemButtonOk";
            this._LayoutControlItemButtonOk.Size = new System.Drawing.Size(59, 26);
            this._LayoutControlItemButtonOk.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutControlItemButtonOk.TextVisible = false;
            // 
            // _EmptySpaceItem1
            // 
            this._EmptySpaceItem1.AllowHotTrack = false;
            resources.ApplyResources(this._EmptySpaceItem1, "_EmptySpaceItem1");
            this._EmptySpaceItem1.Location = new System.Drawing.Point(0, 86);
            this._EmptySpaceItem1.Name = "_EmptySpaceItem1";
            this._EmptySpaceItem1.Size = new System.Drawing.Size(149, 26);
            this._EmptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // _EmptySpaceItem2
            // 
            this._EmptySpaceItem2.AllowHotTrack = false;
            resources.ApplyResources(this._EmptySpaceItem2, "_EmptySpaceItem2");
            this._EmptySpaceItem2.Location = new System.Drawing.Point(208, 86);
            this._EmptySpaceItem2.Name = "_EmptySpaceItem2";
            this._EmptySpaceItem2.Size = new System.Drawing.Size(149, 26);
            this._EmptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
            // 
            // _LayoutControlItemCheckEditCopyToClipboard
            // 
            this._LayoutControlItemCheckEditCopyToClipboard.Control = this._CheckEditCopyToClipboard;
            resources.ApplyResources(this._LayoutControlItemCheckEditCopyToClipboard, "_LayoutControlItemCheckEditCopyToClipboard");
            this._LayoutControlItemCheckEditCopyToClipboard.Location = new System.Drawing.Point(0, 52);
            this._LayoutControlItemCheckEditCopyToClipboard.Name = "_LayoutControlItemCheckEditCopyToClipboard";
            this._LayoutControlItemCheckEditCopyToClipboard.Size = new System.Drawing.Size(357, 23);
            this._LayoutControlItemCheckEditCopyToClipboard.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutControlItemCheckEditCopyToClipboard.TextVisible = false;
            // 
            // _LayoutControlItemLabelExplanation
            // 
            this._LayoutControlItemLabelExplanation.Control = this._LabelControlExplanation;
            resources.ApplyResources(this._LayoutControlItemLabelExplanation, "_LayoutControlItemLabelExplanation");
            this._LayoutControlItemLabelExplanation.Location = new System.Drawing.Point(0, 0);
            this._LayoutControlItemLabelExplanation.Name = "_LayoutControlItemLabelExplanation";
            this._LayoutControlItemLabelExplanation.Size = new System.Drawing.Size(357, 30);
            this._LayoutControlItemLabelExplanation.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutControlItemLabelExplanation.TextVisible = false;
            // 
            // _EmptySpaceItem3
            // 
            this._EmptySpaceItem3.AllowHotTrack = false;
            resources.ApplyResources(this._EmptySpaceItem3, "_EmptySpaceItem3");
            this._EmptySpaceItem3.Location = new System.Drawing.Point(0, 30);
            this._EmptySpaceItem3.Name = "_EmptySpaceItem3";
            this._EmptySpaceItem3.Size = new System.Drawing.Size(357, 22);
            this._EmptySpaceItem3.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem1
            // 
            this.emptySpaceItem1.AllowHotTrack = false;
            resources.ApplyResources(this.emptySpaceItem1, "emptySpaceItem1");
            this.emptySpaceItem1.Location = new System.Drawing.Point(0, 75);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(357, 11);
            this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // FormUnexpectedProblem
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._LayoutControl);
            this.FormBorderEffect = DevExpress.XtraEditors.FormBorderEffect.Default;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormUnexpectedProblem";
            this.Shown += new System.EventHandler(this.FormUnexpectedProblem_Shown);
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControl)).EndInit();
            this._LayoutControl.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditCopyToClipboard.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlGroupMain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlItemButtonOk)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._EmptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._EmptySpaceItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlItemCheckEditCopyToClipboard)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlItemLabelExplanation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._EmptySpaceItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
