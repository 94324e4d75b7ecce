/*
 * Shows a modal marquee dialog that polls a remote call every 100 milliseconds on the UI thread.
 * It closes itself once the call reports that it has finished, returning OK for a successful call
 * and Abort otherwise.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using aquaSyncConfiguration.Connectivity.Remote;

namespace aquaSyncConfiguration.Forms.Remote
{
    /// <summary>
    /// Modal wait dialog shown while a slow remote call runs. It polls the call and closes itself
    /// as soon as the call has finished; it offers no way to cancel the call.
    /// </summary>
    public class RemoteCallDialog : XtraForm
    {
        private const int POLL_INTERVAL_MS = 100;

        private readonly IRemoteCall _RemoteCall;
        private LabelControl _LabelWait;
        private ProgressBar _ProgressBar;
        private Timer _Timer;

        public RemoteCallDialog(IRemoteCall _remoteCall)
        {
            _RemoteCall = _remoteCall;
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this._LabelWait = new LabelControl();
            this._ProgressBar = new ProgressBar();
            this._Timer = new Timer();
            this.SuspendLayout();
            //
            // _LabelWait
            //
            this._LabelWait.Location = new Point(12, 12);
            this._LabelWait.Size = new Size(296, 20);
            this._LabelWait.Text = "Waiting for the server, please wait...";
            //
            // _ProgressBar
            //
            this._ProgressBar.Location = new Point(12, 40);
            this._ProgressBar.MarqueeAnimationSpeed = 30;
            this._ProgressBar.Size = new Size(296, 18);
            this._ProgressBar.Style = ProgressBarStyle.Marquee;
            //
            // _Timer
            //
            this._Timer.Interval = POLL_INTERVAL_MS;
            this._Timer.Tick += new EventHandler(this._Timer_Tick);
            //
            // RemoteCallDialog
            //
            this.ClientSize = new Size(320, 72);
            this.ControlBox = false;
            this.Controls.Add(this._LabelWait);
            this.Controls.Add(this._ProgressBar);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Name = "RemoteCallDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "aqua";
            this.Shown += new EventHandler(this.RemoteCallDialog_Shown);
            this.ResumeLayout(false);
        }

        private void RemoteCallDialog_Shown(object sender, EventArgs e)
        {
            _Timer.Start();
            // Checks once right away, so a call that has already finished closes the dialog
            // without waiting for the first tick.
            _CloseIfFinished();
        }

        private void _Timer_Tick(object sender, EventArgs e)
        {
            _CloseIfFinished();
        }

        private void _CloseIfFinished()
        {
            if (_RemoteCall.IsFinished())
            {
                _Timer.Stop();
                DialogResult = _RemoteCall.IsSuccessful() ? DialogResult.OK : DialogResult.Abort;
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is not held in a components container, so it is disposed here, which
                // also stops its ticks.
                _Timer.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
