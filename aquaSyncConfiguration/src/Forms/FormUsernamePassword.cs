/*
 * Dialog that asks for a user name and password. After OK, the caller reads Username and Password;
 * Cancel leaves both properties unchanged.
 */
using System;
using System.Windows.Forms;

namespace aquaSyncConfiguration.Forms
{
    public partial class FormUsernamePassword : DevExpress.XtraEditors.XtraForm
    {
        public string Username { get; set; }

        public string Password { get; set; }


        public FormUsernamePassword()
        {
            InitializeComponent();

            this.Icon = Properties.Resources.aqua_sync_icons;
        }

        /// <summary>
        /// Handles the OK button and copies both text boxes into the properties before closing.
        /// </summary>
        private void _SimpleButtonForceMerge_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;

            Username = _TextEditUser.Text;
            Password = _TextEditPassword.Text;

            Close();
        }

        private void _SimpleButtonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;

            Close();
        }
    }
}
