/*
 * Presents a Jira sync configuration to the editor as change-notifying properties. Most properties
 * forward to the wrapped JiraSyncConfiguration and raise PropertyChanged with their own name. Both
 * constructors and UpdateFromXml load through _Set, which replaces the wrapped object, makes sure
 * it has an issue type part, and derives the two OAuth2 flags from what was loaded. The flags are
 * then held only here, and take effect only when GetXml decides whether the OAuth2 settings stay
 * in the configuration.
 */
using aqua.SyncJira.Configuration;

namespace aquaSyncConfiguration.Do.Jira
{
    /// <summary>
    /// The Jira specific part of a sync configuration, wrapping the <see cref="JiraSyncConfiguration"/>
    /// that the sync module reads from the configuration XML. The separate login for configuration
    /// is held only in the client and never saved.
    /// </summary>
    public class DoJiraConfiguration : DoBase, IDoSpecificConfiguration, IUpdateableDoSpecificConfiguration
    {
        /// <summary>
        /// _Set replaces this object as a whole, so anything obtained from GetJiraSyncConfiguration
        /// before an UpdateFromXml still points to the old configuration.
        /// </summary>
        private JiraSyncConfiguration _JiraSyncConfiguration;
        /// <summary>
        /// Rebuilt by _Set around the issue type part of the current configuration, with the same
        /// staleness as the object above.
        /// </summary>
        private DoJiraIssueTypeSyncConfiguration _DoJiraIssueTypeSyncConfiguration;
        /// <summary>
        /// Only set from the settings on load; setting UseOauth2 neither creates nor removes the
        /// settings until GetXml runs.
        /// </summary>
        private bool _UseOauth2;
        private bool _Oauth2UseAzureAD;
        /// <summary>
        /// _Set leaves these two fields alone, so they keep their values across UpdateFromXml but
        /// start as null in a new instance.
        /// </summary>
        private string _JiraLoginForConfig;
        private string _JiraPasswordForConfig;

        public DoJiraConfiguration()
        {
            // A new configuration goes through _Set too, so it gets the same issue type part and
            // OAuth2 flags as a loaded one.
            _Set(new JiraSyncConfiguration());
        }

        public DoJiraConfiguration(string _xml)
        {
            _Set(JiraSyncConfiguration.FromXml(_xml));
        }

        private void _Set(JiraSyncConfiguration _configuration)
        {
            _JiraSyncConfiguration = _configuration;
            // Ensures the issue type wrapper below always has a part to work on.
            if (_JiraSyncConfiguration.JiraIssueTypeSyncConfiguration == null)
            {
                _JiraSyncConfiguration.JiraIssueTypeSyncConfiguration = new JiraIssueTypeSyncConfiguration();
            }
            _DoJiraIssueTypeSyncConfiguration = new DoJiraIssueTypeSyncConfiguration(_JiraSyncConfiguration.JiraIssueTypeSyncConfiguration);
            _UseOauth2 = _JiraSyncConfiguration.JiraOauthConfiguration != null;
            // The && keeps TenantId from being read when there are no settings; with settings and
            // an empty TenantId the flag is false.
            _Oauth2UseAzureAD = _UseOauth2 && !string.IsNullOrEmpty(_JiraSyncConfiguration.JiraOauthConfiguration.TenantId);
        }

        /// <summary>
        /// The OAuth2 settings, created on first use.
        /// </summary>
        private JiraOauthConfiguration _Oauth
        {
            get
            {
                // Every OAuth2 property goes through here, so merely reading Oauth2ClientId with
                // OAuth2 off creates an empty settings object; GetXml removes it again while
                // UseOauth2 stays off.
                if (_JiraSyncConfiguration.JiraOauthConfiguration == null)
                {
                    _JiraSyncConfiguration.JiraOauthConfiguration = new JiraOauthConfiguration();
                }
                return _JiraSyncConfiguration.JiraOauthConfiguration;
            }
        }

        #region IDoSpecificConfiguration
        /// <summary>
        /// The same value as JiraServer, under the name of the general configuration interface.
        /// </summary>
        public string RemoteServer
        {
            get { return _JiraSyncConfiguration.JiraServer; }
        }

        /// <summary>
        /// The same value as JiraProjectKey, under the name of the general configuration interface.
        /// </summary>
        public string RemotePath
        {
            get { return _JiraSyncConfiguration.JiraProjectKey; }
        }

        /// <summary>
        /// The configuration XML; OAuth2 settings are only written while OAuth2 is on.
        /// </summary>
        public string GetXml()
        {
            // The settings are removed from the wrapped configuration itself, so after this call
            // with OAuth2 off every OAuth2 property reads back empty.
            if (!_UseOauth2)
            {
                _JiraSyncConfiguration.JiraOauthConfiguration = null;
            }
            return _JiraSyncConfiguration.ToXml();
        }
        #endregion

        #region IUpdateableDoSpecificConfiguration
        public void UpdateFromXml(string _configurationXml)
        {
            _Set(JiraSyncConfiguration.FromXml(_configurationXml));
            // _Set replaced the whole configuration, so an empty property name is passed, which by
            // the PropertyChanged convention marks every property as changed.
            OnPropertyChanged(string.Empty);
        }
        #endregion

        public JiraSyncConfiguration GetJiraSyncConfiguration()
        {
            // Changes made directly on the returned object bypass the setters below and raise no
            // PropertyChanged.
            return _JiraSyncConfiguration;
        }

        public DoJiraIssueTypeSyncConfiguration DoJiraIssueTypeSyncConfiguration
        {
            get { return _DoJiraIssueTypeSyncConfiguration; }
        }

        public string JiraServer
        {
            get { return _JiraSyncConfiguration.JiraServer; }
            set { _JiraSyncConfiguration.JiraServer = value; OnPropertyChanged("JiraServer"); }
        }

        public string JiraLogin
        {
            get { return _JiraSyncConfiguration.JiraLogin; }
            set { _JiraSyncConfiguration.JiraLogin = value; OnPropertyChanged("JiraLogin"); }
        }

        public string JiraPassword
        {
            get { return _JiraSyncConfiguration.JiraPassword; }
            set { _JiraSyncConfiguration.JiraPassword = value; OnPropertyChanged("JiraPassword"); }
        }

        public bool SeparateJiraLoginForConfig
        {
            get { return _JiraSyncConfiguration.SeparateJiraLoginForConfig; }
            set { _JiraSyncConfiguration.SeparateJiraLoginForConfig = value; OnPropertyChanged("SeparateJiraLoginForConfig"); }
        }

        public string JiraLoginForConfig
        {
            get { return _JiraLoginForConfig; }
            set { _JiraLoginForConfig = value; OnPropertyChanged("JiraLoginForConfig"); }
        }

        public string JiraPasswordForConfig
        {
            get { return _JiraPasswordForConfig; }
            set { _JiraPasswordForConfig = value; OnPropertyChanged("JiraPasswordForConfig"); }
        }

        /// <summary>
        /// The login used to read the Jira configuration: the separate one when chosen, else the
        /// sync login.
        /// </summary>
        public string GetActualJiraLoginForConfig()
        {
            // The flag is saved but the separate login is not: after loading a configuration with
            // the flag on, this returns null until JiraLoginForConfig is set.
            return SeparateJiraLoginForConfig ? JiraLoginForConfig : JiraLogin;
        }

        public string GetActualJiraPasswordForConfig()
        {
            return SeparateJiraLoginForConfig ? JiraPasswordForConfig : JiraPassword;
        }

        public string ProxyUrl
        {
            get { return _JiraSyncConfiguration.ProxyUrl; }
            set { _JiraSyncConfiguration.ProxyUrl = value; OnPropertyChanged("ProxyUrl"); }
        }

        public string ProxyUsername
        {
            get { return _JiraSyncConfiguration.ProxyUsername; }
            set { _JiraSyncConfiguration.ProxyUsername = value; OnPropertyChanged("ProxyUsername"); }
        }

        public string ProxyPassword
        {
            get { return _JiraSyncConfiguration.ProxyPassword; }
            set { _JiraSyncConfiguration.ProxyPassword = value; OnPropertyChanged("ProxyPassword"); }
        }

        public string ProxyUserDomain
        {
            get { return _JiraSyncConfiguration.ProxyUserDomain; }
            set { _JiraSyncConfiguration.ProxyUserDomain = value; OnPropertyChanged("ProxyUserDomain"); }
        }

        public string JiraProjectKey
        {
            get { return _JiraSyncConfiguration.JiraProjectKey; }
            set { _JiraSyncConfiguration.JiraProjectKey = value; OnPropertyChanged("JiraProjectKey"); }
        }

        public string AquaUserLogin
        {
            get { return _JiraSyncConfiguration.AquaUserLogin; }
            set { _JiraSyncConfiguration.AquaUserLogin = value; OnPropertyChanged("AquaUserLogin"); }
        }

        public JiraSyncType JiraSyncType
        {
            get { return _JiraSyncConfiguration.JiraSyncType; }
            set { _JiraSyncConfiguration.JiraSyncType = value; OnPropertyChanged("JiraSyncType"); }
        }

        #region OAuth2
        public bool UseOauth2
        {
            get { return _UseOauth2; }
            // Only the flag changes here; the OAuth2 settings are kept or dropped later, by
            // GetXml.
            set { _UseOauth2 = value; OnPropertyChanged("UseOauth2"); }
        }

        public bool Oauth2UseAzureAD
        {
            get { return _Oauth2UseAzureAD; }
            // Does not change Oauth2TenantId; the two are set independently.
            set { _Oauth2UseAzureAD = value; OnPropertyChanged("Oauth2UseAzureAD"); }
        }

        public string Oauth2ClientId
        {
            get { return _Oauth.ClientId; }
            // Writing any OAuth2 value creates the settings object through _Oauth if it is
            // missing.
            set { _Oauth.ClientId = value; OnPropertyChanged("Oauth2ClientId"); }
        }

        public string Oauth2ClientSecret
        {
            get { return _Oauth.ClientSecret; }
            set { _Oauth.ClientSecret = value; OnPropertyChanged("Oauth2ClientSecret"); }
        }

        public string Oauth2Scope
        {
            get { return _Oauth.Scope; }
            set { _Oauth.Scope = value; OnPropertyChanged("Oauth2Scope"); }
        }

        public string Oauth2TenantId
        {
            get { return _Oauth.TenantId; }
            set { _Oauth.TenantId = value; OnPropertyChanged("Oauth2TenantId"); }
        }

        public string Oauth2Authority
        {
            get { return _Oauth.Authority; }
            set { _Oauth.Authority = value; OnPropertyChanged("Oauth2Authority"); }
        }

        public string Oauth2TokenHeader
        {
            get { return _Oauth.TokenHeader; }
            set { _Oauth.TokenHeader = value; OnPropertyChanged("Oauth2TokenHeader"); }
        }

        public string Oauth2TokenHeaderPrefix
        {
            get { return _Oauth.TokenHeaderPrefix; }
            set { _Oauth.TokenHeaderPrefix = value; OnPropertyChanged("Oauth2TokenHeaderPrefix"); }
        }

        public string Oauth2ExtraHeader
        {
            get { return _Oauth.ExtraHeader; }
            set { _Oauth.ExtraHeader = value; OnPropertyChanged("Oauth2ExtraHeader"); }
        }

        public string Oauth2ExtraHeaderValue
        {
            get { return _Oauth.ExtraHeaderValue; }
            set { _Oauth.ExtraHeaderValue = value; OnPropertyChanged("Oauth2ExtraHeaderValue"); }
        }
        #endregion
    }
}
