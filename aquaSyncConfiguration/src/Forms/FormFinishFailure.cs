/*
 * Shows a fixed explanation above a list box holding each failure string in the order given. OK
 * closes the dialog with DialogResult.OK, and Enter does the same.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using aquaSyncConfiguration.Properties;

namespace aquaSyncConfiguration.Forms
{
    /// <summary>
    /// Lists the reasons the server gave for refusing to save a sync.
    /// </summary>
    public class FormFinishFailure : XtraForm
    {
        private LabelControl _LabelExplanation;
        private ListBoxControl _ListBoxFailures;
        private SimpleButton _SimpleButtonOk;

        /// <summary>
        /// The array must not be null, since it is enumerated directly.
        /// </summary>
        public FormFinishFailure(string[] _failures)
        {
            InitializeComponent();
            foreach (string failure in _failures)
            {
                _ListBoxFailures.Items.Add(failure);
            }
        }

        private void InitializeComponent()
        {
            this._LabelExplanation = new LabelControl();
            this._ListBoxFailures = new ListBoxControl();
            this._SimpleButtonOk = new SimpleButton();
            this.SuspendLayout();
            //
            // _LabelExplanation
            //
            this._LabelExplanation.Location = new Point(12, 12);
            this._LabelExplanation.Size = new Size(456, 20);
            this._LabelExplanation.Text = "The sync could not be saved:";
            //
            // _ListBoxFailures
            //
            this._ListBoxFailures.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._ListBoxFailures.HorizontalScrollbar = true;
            this._ListBoxFailures.Location = new Point(12, 38);
            this._ListBoxFailures.Size = new Size(456, 180);
            //
            // _SimpleButtonOk
            //
            this._SimpleButtonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._SimpleButtonOk.DialogResult = DialogResult.OK;
            this._SimpleButtonOk.Location = new Point(378, 228);
            this._SimpleButtonOk.Size = new Size(90, 26);
            this._SimpleButtonOk.Text = "OK";
            //
            // FormFinishFailure
            //
            this.AcceptButton = this._SimpleButtonOk;
            this.ClientSize = new Size(480, 266);
            this.Controls.Add(this._LabelExplanation);
            this.Controls.Add(this._ListBoxFailures);
            this.Controls.Add(this._SimpleButtonOk);
            this.Icon = Resources.aqua_sync_icons;
            this.MinimizeBox = false;
            this.Name = "FormFinishFailure";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Saving the sync failed";
            this.ResumeLayout(false);
        }
    }
}
