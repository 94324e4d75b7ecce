/*
 * Collects the credentials and a server address, checks on the client that user name, password and
 * server are filled in, and passes them with the port and the HTTPS flag to SecurityManager.Login.
 * The form closes with OK only when that call returns true; on false it stays open. Cancel or
 * Escape closes it with Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using log4net;

using aquaSyncConfiguration.ManagerClasses;
using aquaSyncConfiguration.Properties;

namespace aquaSyncConfiguration
{
    /// <summary>
    /// The login form: user, password, server, port and https. Login checks the version, logs in
    /// and reads the server descriptor through <see cref="SecurityManager.Login"/>; the form closes
    /// with <see cref="LoggedIn"/> set once that succeeds. Closing it otherwise ends the program.
    /// </summary>
    public class SimpleLogin : XtraForm
    {
        private static ILog _Log = LogManager.GetLogger(typeof(SimpleLogin));

        /// <summary>
        /// The port the server's remoting channel listens on unless configured otherwise.
        /// </summary>
        private const int DEFAULT_SERVER_PORT = 9200;

        private LabelControl _LabelUser;
        private LabelControl _LabelPassword;
        private LabelControl _LabelServer;
        private LabelControl _LabelPort;
        private TextEdit _TextEditUser;
        private TextEdit _TextEditPassword;
        private TextEdit _TextEditServer;
        /// <summary>
        /// Takes whole numbers from 1 to 65535, the valid TCP port range, and starts at
        /// DEFAULT_SERVER_PORT.
        /// </summary>
        private SpinEdit _SpinEditPort;
        private CheckEdit _CheckEditHttps;
        private SimpleButton _SimpleButtonLogin;
        private SimpleButton _SimpleButtonCancel;

        public SimpleLogin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True once a login has succeeded.
        /// </summary>
        public bool LoggedIn { get; private set; }

        private void InitializeComponent()
        {
            this._LabelUser = new LabelControl();
            this._LabelPassword = new LabelControl();
            this._LabelServer = new LabelControl();
            this._LabelPort = new LabelControl();
            this._TextEditUser = new TextEdit();
            this._TextEditPassword = new TextEdit();
            this._TextEditServer = new TextEdit();
            this._SpinEditPort = new SpinEdit();
            this._CheckEditHttps = new CheckEdit();
            this._SimpleButtonLogin = new SimpleButton();
            this._SimpleButtonCancel = new SimpleButton();
            this.SuspendLayout();
            //
            // labels
            //
            this._LabelUser.Location = new Point(12, 15);
            this._LabelUser.Size = new Size(90, 20);
            this._LabelUser.Text = "User name:";
            this._LabelPassword.Location = new Point(12, 45);
            this._LabelPassword.Size = new Size(90, 20);
            this._LabelPassword.Text = "Password:";
            this._LabelServer.Location = new Point(12, 75);
            this._LabelServer.Size = new Size(90, 20);
            this._LabelServer.Text = "Server:";
            this._LabelPort.Location = new Point(12, 105);
            this._LabelPort.Size = new Size(90, 20);
            this._LabelPort.Text = "Port:";
            //
            // _TextEditUser
            //
            this._TextEditUser.Location = new Point(110, 12);
            this._TextEditUser.Name = "_TextEditUser";
            this._TextEditUser.Size = new Size(230, 22);
            this._TextEditUser.TabIndex = 0;
            //
            // _TextEditPassword
            //
            this._TextEditPassword.Location = new Point(110, 42);
            this._TextEditPassword.Name = "_TextEditPassword";
            this._TextEditPassword.Properties.UseSystemPasswordChar = true;
            this._TextEditPassword.Size = new Size(230, 22);
            this._TextEditPassword.TabIndex = 1;
            //
            // _TextEditServer
            //
            this._TextEditServer.EditValue = "localhost";
            this._TextEditServer.Location = new Point(110, 72);
            this._TextEditServer.Name = "_TextEditServer";
            this._TextEditServer.Size = new Size(230, 22);
            this._TextEditServer.TabIndex = 2;
            //
            // _SpinEditPort
            //
            this._SpinEditPort.Location = new Point(110, 102);
            this._SpinEditPort.Name = "_SpinEditPort";
            this._SpinEditPort.Properties.IsFloatValue = false;
            this._SpinEditPort.Properties.MinValue = 1;
            this._SpinEditPort.Properties.MaxValue = 65535;
            this._SpinEditPort.EditValue = DEFAULT_SERVER_PORT;
            this._SpinEditPort.Size = new Size(100, 22);
            this._SpinEditPort.TabIndex = 3;
            //
            // _CheckEditHttps
            //
            this._CheckEditHttps.Location = new Point(230, 102);
            this._CheckEditHttps.Name = "_CheckEditHttps";
            this._CheckEditHttps.Properties.Caption = "Use HTTPS";
            this._CheckEditHttps.Size = new Size(110, 22);
            this._CheckEditHttps.TabIndex = 4;
            //
            // _SimpleButtonLogin
            //
            this._SimpleButtonLogin.Location = new Point(154, 140);
            this._SimpleButtonLogin.Name = "_SimpleButtonLogin";
            this._SimpleButtonLogin.Size = new Size(90, 26);
            this._SimpleButtonLogin.TabIndex = 5;
            this._SimpleButtonLogin.Text = "Login";
            this._SimpleButtonLogin.Click += new EventHandler(this._SimpleButtonLogin_Click);
            //
            // _SimpleButtonCancel
            //
            this._SimpleButtonCancel.DialogResult = DialogResult.Cancel;
            this._SimpleButtonCancel.Location = new Point(250, 140);
            this._SimpleButtonCancel.Name = "_SimpleButtonCancel";
            this._SimpleButtonCancel.Size = new Size(90, 26);
            this._SimpleButtonCancel.TabIndex = 6;
            this._SimpleButtonCancel.Text = "Cancel";
            //
            // SimpleLogin
            //
            this.AcceptButton = this._SimpleButtonLogin;
            this.CancelButton = this._SimpleButtonCancel;
            this.ClientSize = new Size(354, 180);
            this.Controls.Add(this._LabelUser);
            this.Controls.Add(this._LabelPassword);
            this.Controls.Add(this._LabelServer);
            this.Controls.Add(this._LabelPort);
            this.Controls.Add(this._TextEditUser);
            this.Controls.Add(this._TextEditPassword);
            this.Controls.Add(this._TextEditServer);
            this.Controls.Add(this._SpinEditPort);
            this.Controls.Add(this._CheckEditHttps);
            this.Controls.Add(this._SimpleButtonLogin);
            this.Controls.Add(this._SimpleButtonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Icon = Resources.aqua_sync_icons;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SimpleLogin";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "aqua Sync Configurator - Login";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Asks for a user name and a password first; then logs in. The login reports its own
        /// failures, so the form only stays open for another try.
        /// </summary>
        private void _SimpleButtonLogin_Click(object sender, EventArgs e)
        {
            string user = _TextEditUser.Text.Trim();
            // Not trimmed, unlike the user name and the server, so leading or trailing spaces
            // count as part of the password.
            string password = _TextEditPassword.Text;
            string server = _TextEditServer.Text.Trim();

            if (string.IsNullOrEmpty(user))
            {
                XtraMessageBox.Show(SyncConfGlobalStrings.FormLogin_ErrorEmptyName, SyncConfGlobalStrings.FormLogin_LoginFailed, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _TextEditUser.Focus();
                return;
            }
            if (string.IsNullOrEmpty(password))
            {
                XtraMessageBox.Show(SyncConfGlobalStrings.FormLogin_ErrorEmptyPwd, SyncConfGlobalStrings.FormLogin_LoginFailed, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _TextEditPassword.Focus();
                return;
            }
            // An empty server field is reported with the server-not-available text, and focus
            // moves to that field.
            if (string.IsNullOrEmpty(server))
            {
                XtraMessageBox.Show(SyncConfGlobalStrings.FormLogin_ServerNotAvailable, SyncConfGlobalStrings.FormLogin_LoginFailed, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                _TextEditServer.Focus();
                return;
            }

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // The spin edit's decimal value fits an int within its 1 to 65535 range. A false
                // result leaves the form open for another try.
                LoggedIn = SecurityManager.Login(user, password, server, (int)_SpinEditPort.Value, _CheckEditHttps.Checked);
            }
            finally
            {
                // Restored in finally, so an exception from Login does not leave the wait cursor
                // showing.
                Cursor.Current = Cursors.Default;
            }

            if (LoggedIn)
            {
                // Only the user name and the server go to the log, not the password.
                _Log.Info("Logged in as " + user + " on " + server);
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }
}
