/*
 * Provides the wizard page where the Jira connection is set up: a server URL, then either user and
 * password (with optional separate configuration credentials and proxy settings) or an OAuth2
 * gateway setup. Initialize must run first, because it binds the controls to the module's Jira
 * configuration object and may fill the configuration credentials from a cache; InitializeOnSwitch
 * then sets group visibility from that object. Test Connection disables inputs and runs a
 * background check whose UI updates go back through Invoke. Checkbox and header-edit handlers keep
 * the groups and the header-match note in step with the user's choices.
 */
using System;
using System.Text;
using aquaSyncConfiguration.Common.Jira;
using aquaSyncConfiguration.Common.WizardControllers;
using aquaSyncConfiguration.Do.Jira;
using aquaSyncConfiguration.Forms;
using DevExpress.XtraEditors.Controls;

using log4net;

namespace aquaSyncConfiguration.Controls.Wizard.Jira
{
    public partial class WizardJiraPage1Credentials : WizardPageContent
    {
        private static ILog _Log = LogManager.GetLogger(typeof(WizardJiraPage1Credentials));

        /// <summary>
        /// The Jira-specific part of the module configuration, which every handler reads and
        /// writes; it is null until Initialize has run.
        /// </summary>
        private DoJiraConfiguration _DoJiraConfiguration;
        /// <summary>
        /// The same controller as _WizardController, cast to the Jira type to reach IsSoap, the
        /// configuration helper and EnabledConnectionVerification.
        /// </summary>
        private JiraWizardController _JiraWizardController;

        public WizardJiraPage1Credentials()
        {
            InitializeComponent();
        }

        public override void Initialize(Do.DoSyncModuleConfiguration _doSyncModuleConfiguration,
                                        IWizardController _wizardController)
        {
            _WizardController = _wizardController;
            // Both casts throw InvalidCastException if this page is given a non-Jira controller or
            // configuration.
            _JiraWizardController = (JiraWizardController)_wizardController;
            _DoSyncModuleConfiguration = _doSyncModuleConfiguration;
            _DoJiraConfiguration = (DoJiraConfiguration)_doSyncModuleConfiguration.SpecificConfiguration;

            // Replaces the design-time type with the live object, so every bound edit reads and
            // writes this instance.
            _JiraConfigurationBindingSource.DataSource = _DoJiraConfiguration;

            // With SOAP the proxy group stays visible but its fields cannot be edited.
            if (_JiraWizardController.IsSoap) {
                _LayoutGroupProxy.Enabled = false;
            }

            JiraCredentialsForConfigUpdateVisibility();

            // The cache is looked up by JiraServer and used only when separate credentials are on
            // and no login is stored yet, so saved values are never overwritten; with no cache
            // entry the fields stay empty.
            if (_DoJiraConfiguration.SeparateJiraLoginForConfig && string.IsNullOrEmpty(_DoJiraConfiguration.JiraLoginForConfig)) {
                var cachedCredentials = JiraCredentialsCache.Instance.GetCredentials(_DoJiraConfiguration.JiraServer);

                if (cachedCredentials != null) {
                    _DoJiraConfiguration.JiraLoginForConfig = cachedCredentials.Login;
                    _DoJiraConfiguration.JiraPasswordForConfig = cachedCredentials.Password;
                }
            }

            // Next is allowed without a successful connection test.
            AllowNext = true;
        }

        /// <summary>
        /// The tenant ID and the authority/header details group are shown as alternatives: Azure AD
        /// shows only the tenant ID, otherwise only the details group.
        /// </summary>
        private void SetOauthAzureADVisibile(bool visible) {
            if (visible) {
                _LayoutItemOauthTenantId.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                _LayoutGroupOauthDetails.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            } else {
                _LayoutItemOauthTenantId.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                _LayoutGroupOauthDetails.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            }

        }

        /// <summary>
        /// Restores visibility from the stored configuration rather than from control state, and
        /// hides any result left from an earlier visit.
        /// </summary>
        public override void InitializeOnSwitch()
        {
            _LayoutItemConnectionResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;

            SetOauthGroupVisible(_DoJiraConfiguration.UseOauth2);

            SetOauthAzureADVisibile(_DoJiraConfiguration.Oauth2UseAzureAD);

            // Same rule as _TextEditHeader_EditValueChanging, applied to stored values: a token
            // header " Authorization " and an extra header "Authorization" match after Trim, so
            // the note shows; a null extra header never matches.
            if (!string.IsNullOrWhiteSpace(_DoJiraConfiguration.Oauth2TokenHeader)) {
                if (_DoJiraConfiguration.Oauth2TokenHeader.Trim().Equals(_DoJiraConfiguration.Oauth2ExtraHeader?.Trim(), StringComparison.InvariantCulture)) {
                    _LayoutItemHeaderMatchLabel.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                } else {
                    _LayoutItemHeaderMatchLabel.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                }
            } else {
                _LayoutItemHeaderMatchLabel.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            }

            _JiraWizardController.EnabledConnectionVerification = true;
            AllowBack = false;
        }

        /// <summary>
        /// Disables navigation and the three edits whose changes would hide the result; the DoWork
        /// handler re-enables them when the check ends. OAuth and proxy fields stay editable.
        /// </summary>
        private void _CheckConnectivity_Click(object sender, EventArgs e)
        {
            _LabelConnectionResult.Text = "Trying to connect to server...";
            _LayoutItemConnectionResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

            AllowBack = false;
            AllowNext = false;
            _ButtonJiraCheckConnectivity.Enabled = false;
            _TextEditPassword.Enabled = false;
            _TextEditServerUri.Enabled = false;
            _TextEditUser.Enabled = false;
            // The disabled button keeps a second click from calling RunWorkerAsync while the
            // worker is still busy, which would throw.
            _BackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Shared by the server, user and password edits: any change makes the shown result stale,
        /// so it is hidden.
        /// </summary>
        private void _TextEditServer_EditValueChanged(object sender, EventArgs e)
        {
            _LayoutItemConnectionResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
        }

        /// <summary>
        /// Runs on a worker thread, so each control or configuration update is marshalled with
        /// Invoke. On success or failure JiraServer is replaced by the connection string the helper
        /// returns; on an exception it is left as it was. The final Invoke runs in all three cases.
        /// </summary>
        private void _BackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            try {
                string jiraConnectionString;
                string errorMessage;
                if (_JiraWizardController.JiraConfigurationHelper.CheckServerCredentials(out jiraConnectionString, out errorMessage))
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        _DoJiraConfiguration.JiraServer = jiraConnectionString;
                        _LabelConnectionResult.Text = "Success!";
                    }));
                }
                else
                {
                    this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                    {
                        _DoJiraConfiguration.JiraServer = jiraConnectionString;
                        _LabelConnectionResult.Text = string.Format("Failed! {0}", errorMessage);
                        _Log.Error(errorMessage);
                    }));
                }
            }
            catch (Exception ex)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
                {
                    _LabelConnectionResult.Text = string.Format("Failed! {0}", ex.Message);
                    _Log.Error(ex);
                }));
            }

            this.Invoke(new System.Windows.Forms.MethodInvoker(delegate()
            {
                _LayoutItemConnectionResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                AllowBack = true;
                AllowNext = true;
                _ButtonJiraCheckConnectivity.Enabled = true;
                _TextEditPassword.Enabled = true;
                _TextEditServerUri.Enabled = true;
                _TextEditUser.Enabled = true;
            }));
        }

        private void _CheckEditSeparateJiraLoginForConfig_EditValueChanged(object sender, EventArgs e)
        {
            // Writes the flag to the configuration at once so the cache check below and later
            // pages see the new state.
            _DoJiraConfiguration.SeparateJiraLoginForConfig = _CheckEditSeparateJiraLoginForConfig.Checked;

            if (_CheckEditSeparateJiraLoginForConfig.Checked && string.IsNullOrEmpty(_DoJiraConfiguration.JiraLoginForConfig))
            {
                var cachedCredentials = JiraCredentialsCache.Instance.GetCredentials(_DoJiraConfiguration.JiraServer);

                if (cachedCredentials != null)
                {
                    _DoJiraConfiguration.JiraLoginForConfig = cachedCredentials.Login;
                    _DoJiraConfiguration.JiraPasswordForConfig = cachedCredentials.Password;
                }
            }

            JiraCredentialsForConfigUpdateVisibility();
        }

        /// <summary>
        /// Shows the Jira credentials for configuration only if they have been explicitly enabled.
        /// </summary>
        private void JiraCredentialsForConfigUpdateVisibility()
        {
            _LayoutGroupJiraLoginForConfig.Visibility = _CheckEditSeparateJiraLoginForConfig.Checked ? DevExpress.XtraLayout.Utils.LayoutVisibility.Always : DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
        }

        /// <summary>
        /// The OAuth2 group and the basic group (user, password, proxy, configuration credentials)
        /// are shown as alternatives: checked shows only OAuth2.
        /// </summary>
        private void SetOauthGroupVisible(bool visible) {
            if (visible) {
                _LayoutGroupOauth2.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                _LayoutGroupBasic.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            } else {
                _LayoutGroupOauth2.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                _LayoutGroupBasic.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
            }
        }

        private void _CheckEditUseOAuth2_CheckedChanged(object sender, EventArgs e) {
            // Reads the checkbox rather than the configuration, because that binding uses the
            // default update mode and the stored value may not be updated yet.
            SetOauthGroupVisible(_CheckEditUseOAuth2.Checked);
        }

        private void _CheckEditOAzure_CheckedChanged(object sender, EventArgs e) {
            SetOauthAzureADVisibile(_CheckEditOAzure.Checked);
        }

        /// <summary>
        /// Builds a Basic header from the dialog values: user "u" and password "p" give "u:p" as
        /// UTF-8, which Base64-encodes to "dTpw", so the value is "Basic dTpw". Cancel leaves both
        /// fields unchanged.
        /// </summary>
        private void _ButtonBasicAuthHelper_Click(object sender, EventArgs e)
        {
            var popup = new FormUsernamePassword();
            popup.ShowDialog();
            if(popup.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                _DoJiraConfiguration.Oauth2ExtraHeader = "Authorization";
                _DoJiraConfiguration.Oauth2ExtraHeaderValue = $"Basic {Convert.ToBase64String(Encoding.UTF8.GetBytes(popup.Username + ":" + popup.Password))}";
            }
        }

        private void _TextEditHeader_EditValueChanging(object sender, ChangingEventArgs e)
        {
            // Shared by both header edits; the note shows only when the token header is non-blank
            // and equals the extra header after trimming, using invariant-culture comparison.
            if (!string.IsNullOrWhiteSpace(_TextEditTokenHeader.Text)) {
                if (_TextEditTokenHeader.Text.Trim().Equals(_TextEditExtraHeader.Text?.Trim(), StringComparison.InvariantCulture)) {
                    _LayoutItemHeaderMatchLabel.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                }
                else {
                    _LayoutItemHeaderMatchLabel.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                }
            }
            else{
                _LayoutItemHeaderMatchLabel.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            }
        }
    }
}
