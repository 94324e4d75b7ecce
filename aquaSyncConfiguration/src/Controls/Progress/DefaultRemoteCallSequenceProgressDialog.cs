/*
 * Shows the progress of a remote call sequence without letting the sequence thread touch any
 * control. The other thread only writes two volatile fields, through RemoteCallFinished and
 * SetDescription. A WinForms timer, started once the dialog is shown, polls them on the UI thread
 * every POLL_INTERVAL_MS. Each poll copies the description into the label and closes the dialog
 * once the finished flag is set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using aquaSyncConfiguration.Connectivity.Remote;

namespace aquaSyncConfiguration.Controls.Progress
{
    /// <summary>
    /// The progress dialog of a <see cref="RemoteCallSequence"/>: shows a description and a
    /// running bar, closes with OK once the sequence reports that it has finished, and with
    /// Abort when the user cancels. The sequence thread may set the description and the finished
    /// flag.
    /// </summary>
    public class DefaultRemoteCallSequenceProgressDialog : XtraForm, IRemoteCallSequenceProgressDialog
    {
        /// <summary>
        /// A description or finished flag set by the sequence thread shows up after at most about
        /// one interval.
        /// </summary>
        private const int POLL_INTERVAL_MS = 100;

        /// <summary>
        /// Volatile because the sequence thread writes these fields while timer ticks read them on
        /// the UI thread.
        /// </summary>
        private volatile bool _RemoteCallFinished;
        private volatile string _Description = "Please wait...";
        private LabelControl _LabelDescription;
        private ProgressBar _ProgressBar;
        private SimpleButton _SimpleButtonCancel;
        private Timer _Timer;

        public DefaultRemoteCallSequenceProgressDialog()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this._LabelDescription = new LabelControl();
            this._ProgressBar = new ProgressBar();
            this._SimpleButtonCancel = new SimpleButton();
            this._Timer = new Timer();
            this.SuspendLayout();
            //
            // _LabelDescription
            //
            this._LabelDescription.Location = new Point(12, 12);
            this._LabelDescription.Size = new Size(336, 20);
            this._LabelDescription.Text = _Description;
            //
            // _ProgressBar
            //
            this._ProgressBar.Location = new Point(12, 40);
            this._ProgressBar.MarqueeAnimationSpeed = 30;
            this._ProgressBar.Size = new Size(336, 18);
            this._ProgressBar.Style = ProgressBarStyle.Marquee;
            //
            // _SimpleButtonCancel
            //
            this._SimpleButtonCancel.Location = new Point(258, 68);
            this._SimpleButtonCancel.Size = new Size(90, 26);
            this._SimpleButtonCancel.Text = "Cancel";
            this._SimpleButtonCancel.Click += new EventHandler(this._SimpleButtonCancel_Click);
            //
            // _Timer
            //
            this._Timer.Interval = POLL_INTERVAL_MS;
            this._Timer.Tick += new EventHandler(this._Timer_Tick);
            //
            // DefaultRemoteCallSequenceProgressDialog
            //
            this.ClientSize = new Size(360, 104);
            this.ControlBox = false;
            this.Controls.Add(this._LabelDescription);
            this.Controls.Add(this._ProgressBar);
            this.Controls.Add(this._SimpleButtonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "DefaultRemoteCallSequenceProgressDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "aqua";
            this.Shown += new EventHandler(this._Dialog_Shown);
            this.ResumeLayout(false);
        }

        public bool RemoteCallFinished
        {
            set { _RemoteCallFinished = value; }
        }

        public void SetDescription(string _str)
        {
            _Description = _str;
        }

        private void _Dialog_Shown(object sender, EventArgs e)
        {
            // The immediate _Update also catches a finish reported before the dialog was shown,
            // without waiting for the first tick.
            _Timer.Start();
            _Update();
        }

        private void _Timer_Tick(object sender, EventArgs e)
        {
            _Update();
        }

        private void _Update()
        {
            _LabelDescription.Text = _Description;
            if (_RemoteCallFinished)
            {
                // Stopping the timer before closing keeps later ticks from running _Update and
                // Close again.
                _Timer.Stop();
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void _SimpleButtonCancel_Click(object sender, EventArgs e)
        {
            // The timer is stopped first so a tick that sees the finished flag cannot replace
            // Abort with OK.
            _Timer.Stop();
            DialogResult = DialogResult.Abort;
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _Timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
