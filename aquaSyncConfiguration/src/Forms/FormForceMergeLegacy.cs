/*
 * Holds no logic of its own: Force Merge closes the dialog with OK, and Cancel or Escape closes it
 * with Cancel, so the caller proceeds only on OK.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using aquaSyncConfiguration.Properties;

namespace aquaSyncConfiguration.Forms
{
    /// <summary>
    /// Asks before the selected sync errors are merged by force; OK confirms.
    /// </summary>
    public class FormForceMergeLegacy : XtraForm
    {
        private LabelControl _LabelExplanation;
        private LabelControl _LabelDetails;
        private SimpleButton _SimpleButtonForceMerge;
        private SimpleButton _SimpleButtonCancel;

        public FormForceMergeLegacy()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this._LabelExplanation = new LabelControl();
            this._LabelDetails = new LabelControl();
            this._SimpleButtonForceMerge = new SimpleButton();
            this._SimpleButtonCancel = new SimpleButton();
            this.SuspendLayout();
            //
            // _LabelExplanation
            //
            this._LabelExplanation.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this._LabelExplanation.Location = new Point(12, 12);
            this._LabelExplanation.Size = new Size(416, 40);
            this._LabelExplanation.Text = "The selected items will be synchronized again with the next sync run, and the values of this side overwrite those of the other side. Do you want to continue?";
            //
            // _LabelDetails
            //
            this._LabelDetails.Location = new Point(12, 58);
            this._LabelDetails.Size = new Size(416, 20);
            this._LabelDetails.Text = SyncConfGlobalStrings.FormForceMerge_Details_Jira;
            //
            // _SimpleButtonForceMerge
            //
            this._SimpleButtonForceMerge.DialogResult = DialogResult.OK;
            this._SimpleButtonForceMerge.Location = new Point(242, 90);
            this._SimpleButtonForceMerge.Size = new Size(90, 26);
            this._SimpleButtonForceMerge.Text = SyncConfGlobalStrings.SyncErrorsForceMerge;
            //
            // _SimpleButtonCancel
            //
            this._SimpleButtonCancel.DialogResult = DialogResult.Cancel;
            this._SimpleButtonCancel.Location = new Point(338, 90);
            this._SimpleButtonCancel.Size = new Size(90, 26);
            this._SimpleButtonCancel.Text = "Cancel";
            //
            // FormForceMergeLegacy
            //
            this.AcceptButton = this._SimpleButtonForceMerge;
            this.CancelButton = this._SimpleButtonCancel;
            this.ClientSize = new Size(440, 128);
            this.Controls.Add(this._LabelExplanation);
            this.Controls.Add(this._LabelDetails);
            this.Controls.Add(this._SimpleButtonForceMerge);
            this.Controls.Add(this._SimpleButtonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = Resources.aqua_sync_icons;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormForceMergeLegacy";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = SyncConfGlobalStrings.SyncErrorsForceMerge;
            this.ResumeLayout(false);
        }
    }
}
