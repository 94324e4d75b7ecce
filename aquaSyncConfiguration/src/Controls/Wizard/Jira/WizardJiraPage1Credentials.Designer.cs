namespace aquaSyncConfiguration.Controls.Wizard.Jira
{
    partial class WizardJiraPage1Credentials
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
            this.components = new System.ComponentModel.Container();
            this._LayoutControlJiraCredentials = new DevExpress.XtraLayout.LayoutControl();
            this._LabelOauthHeaderMatch = new DevExpress.XtraEditors.LabelControl();
            this._LabelCredentialsCachedInfo = new DevExpress.XtraEditors.LabelControl();
            this._TextEditJiraPasswordForConfig = new DevExpress.XtraEditors.TextEdit();
            this._JiraConfigurationBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this._TextEditJiraLoginForConfig = new DevExpress.XtraEditors.TextEdit();
            this._CheckEditSeparateJiraLoginForConfig = new DevExpress.XtraEditors.CheckEdit();
            this._TextEditProxyUserDomain = new DevExpress.XtraEditors.TextEdit();
            this._TextEditProxyPassword = new DevExpress.XtraEditors.TextEdit();
            this._TextEditProxyUsername = new DevExpress.XtraEditors.TextEdit();
            this._TextEditProxyUrl = new DevExpress.XtraEditors.TextEdit();
            this._LabelServerText = new DevExpress.XtraEditors.LabelControl();
            this._LabelServerInfo = new DevExpress.XtraEditors.LabelControl();
            this._LabelConnectionResult = new DevExpress.XtraEditors.LabelControl();
            this._ButtonJiraCheckConnectivity = new DevExpress.XtraEditors.SimpleButton();
            this._TextEditPassword = new DevExpress.XtraEditors.TextEdit();
            this._TextEditServerUri = new DevExpress.XtraEditors.TextEdit();
            this._TextEditUser = new DevExpress.XtraEditors.TextEdit();
            this._CheckEditUseOAuth2 = new DevExpress.XtraEditors.CheckEdit();
            this._TextEditOClientId = new DevExpress.XtraEditors.TextEdit();
            this._TextEditOClientSecret = new DevExpress.XtraEditors.TextEdit();
            this._TextEditOTenantId = new DevExpress.XtraEditors.TextEdit();
            this._TextEditOAuthority = new DevExpress.XtraEditors.TextEdit();
            this._TextEditOScope = new DevExpress.XtraEditors.TextEdit();
            this._CheckEditOAzure = new DevExpress.XtraEditors.CheckEdit();
            this._TextEditTokenHeader = new DevExpress.XtraEditors.TextEdit();
            this._TextEditTokenPrefix = new DevExpress.XtraEditors.TextEdit();
            this._TextEditExtraHeader = new DevExpress.XtraEditors.TextEdit();
            this._ButtonBasicAuthHelper = new DevExpress.XtraEditors.SimpleButton();
            this._TextEditExtraValue = new DevExpress.XtraEditors.TextEdit();
            this._LayoutGroupJiraCredentials = new DevExpress.XtraLayout.LayoutControlGroup();
            this.emptySpaceItem5 = new DevExpress.XtraLayout.EmptySpaceItem();
            this._LayoutItemServerInfo = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem9 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem1 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem10 = new DevExpress.XtraLayout.EmptySpaceItem();
            this._LayoutItemConnectionResult = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemCheckConnectivity = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemServerUri = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem2 = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutGroupBasic = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemUser = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemPassword = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutGroupJiraLoginForConfig = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemJiraLoginForConfig = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemJiraPasswordForConfig = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemCredentialsCachedInfo = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutGroupProxy = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemProxyUrl = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemProxyUserDomain = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemProxyPassword = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemProxyUsername = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemSeparateJiraLoginForConfig = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem3 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem11 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem12 = new DevExpress.XtraLayout.EmptySpaceItem();
            this._LayoutGroupOauth2 = new DevExpress.XtraLayout.LayoutControlGroup();
            this.layoutControlItem3 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem4 = new DevExpress.XtraLayout.LayoutControlItem();
            this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.layoutControlItem9 = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem8 = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutGroupOauthDetails = new DevExpress.XtraLayout.LayoutControlGroup();
            this._LayoutItemOauthAuthority = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemOauthHeader = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemHeaderPrefix = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemExtraHeader = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemExtraValue = new DevExpress.XtraLayout.LayoutControlItem();
            this.layoutControlItem6 = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemHeaderMatchLabel = new DevExpress.XtraLayout.LayoutControlItem();
            this._LayoutItemOauthTenantId = new DevExpress.XtraLayout.LayoutControlItem();
            this._BackgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.emptySpaceItem2 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem4 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem6 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem7 = new DevExpress.XtraLayout.EmptySpaceItem();
            this.emptySpaceItem8 = new DevExpress.XtraLayout.EmptySpaceItem();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlJiraCredentials)).BeginInit();
            this._LayoutControlJiraCredentials.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditJiraPasswordForConfig.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._JiraConfigurationBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditJiraLoginForConfig.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditSeparateJiraLoginForConfig.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditProxyUserDomain.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditProxyPassword.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditProxyUsername.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditProxyUrl.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditPassword.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditServerUri.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditUser.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditUseOAuth2.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditOClientId.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditOClientSecret.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditOTenantId.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditOAuthority.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditOScope.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditOAzure.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditTokenHeader.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditTokenPrefix.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditExtraHeader.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditExtraValue.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupJiraCredentials)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem5)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemServerInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem10)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemConnectionResult)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemCheckConnectivity)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemServerUri)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupBasic)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemUser)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemPassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupJiraLoginForConfig)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraLoginForConfig)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraPasswordForConfig)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemCredentialsCachedInfo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupProxy)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemProxyUrl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemProxyUserDomain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemProxyPassword)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemProxyUsername)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemSeparateJiraLoginForConfig)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem11)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem12)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupOauth2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupOauthDetails)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemOauthAuthority)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemOauthHeader)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemHeaderPrefix)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemExtraHeader)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemExtraValue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemHeaderMatchLabel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemOauthTenantId)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem6)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem7)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem8)).BeginInit();
            this.SuspendLayout();
            // 
            // _LayoutControlJiraCredentials
            // 
            this._LayoutControlJiraCredentials.AllowCustomization = false;
            this._LayoutControlJiraCredentials.Controls.Add(this._LabelOauthHeaderMatch);
            this._LayoutControlJiraCredentials.Controls.Add(this._LabelCredentialsCachedInfo);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditJiraPasswordForConfig);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditJiraLoginForConfig);
            this._LayoutControlJiraCredentials.Controls.Add(this._CheckEditSeparateJiraLoginForConfig);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditProxyUserDomain);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditProxyPassword);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditProxyUsername);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditProxyUrl);
            this._LayoutControlJiraCredentials.Controls.Add(this._LabelServerText);
            this._LayoutControlJiraCredentials.Controls.Add(this._LabelServerInfo);
            this._LayoutControlJiraCredentials.Controls.Add(this._LabelConnectionResult);
            this._LayoutControlJiraCredentials.Controls.Add(this._ButtonJiraCheckConnectivity);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditPassword);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditServerUri);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditUser);
            this._LayoutControlJiraCredentials.Controls.Add(this._CheckEditUseOAuth2);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditOClientId);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditOClientSecret);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditOTenantId);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditOAuthority);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditOScope);
            this._LayoutControlJiraCredentials.Controls.Add(this._CheckEditOAzure);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditTokenHeader);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditTokenPrefix);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditExtraHeader);
            this._LayoutControlJiraCredentials.Controls.Add(this._ButtonBasicAuthHelper);
            this._LayoutControlJiraCredentials.Controls.Add(this._TextEditExtraValue);
            this._LayoutControlJiraCredentials.Dock = System.Windows.Forms.DockStyle.Fill;
            this._LayoutControlJiraCredentials.Location = new System.Drawing.Point(0, 0);
            this._LayoutControlJiraCredentials.Name = "_LayoutControlJiraCredentials";
            this._LayoutControlJiraCredentials.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(917, 254, 582, 658);
            this._LayoutControlJiraCredentials.Root = this._LayoutGroupJiraCredentials;
            this._LayoutControlJiraCredentials.Size = new System.Drawing.Size(724, 496);
            this._LayoutControlJiraCredentials.TabIndex = 16;
            this._LayoutControlJiraCredentials.Text = "layoutControl1";
            // 
            // _LabelOauthHeaderMatch
            // 
            this._LabelOauthHeaderMatch.Location = new System.Drawing.Point(36, 365);
            this._LabelOauthHeaderMatch.Name = "_LabelOauthHeaderMatch";
            this._LabelOauthHeaderMatch.Size = new System.Drawing.Size(465, 13);
            this._LabelOauthHeaderMatch.StyleController = this._LayoutControlJiraCredentials;
            this._LabelOauthHeaderMatch.TabIndex = 44;
            this._LabelOauthHeaderMatch.Text = "Extra Header matches Token Header. Value will be appended with comma to token head" +
    "er value.";
            // 
            // _LabelCredentialsCachedInfo
            // 
            this._LabelCredentialsCachedInfo.Location = new System.Drawing.Point(36, 602);
            this._LabelCredentialsCachedInfo.Name = "_LabelCredentialsCachedInfo";
            this._LabelCredentialsCachedInfo.Size = new System.Drawing.Size(311, 13);
            this._LabelCredentialsCachedInfo.StyleController = this._LayoutControlJiraCredentials;
            this._LabelCredentialsCachedInfo.TabIndex = 28;
            this._LabelCredentialsCachedInfo.Text = "These credentials are cached by the client for your convenience.";
            // 
            // _TextEditJiraPasswordForConfig
            // 
            this._TextEditJiraPasswordForConfig.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "JiraPasswordForConfig", true));
            this._TextEditJiraPasswordForConfig.Location = new System.Drawing.Point(145, 578);
            this._TextEditJiraPasswordForConfig.Name = "_TextEditJiraPasswordForConfig";
            this._TextEditJiraPasswordForConfig.Properties.PasswordChar = '*';
            this._TextEditJiraPasswordForConfig.Size = new System.Drawing.Size(292, 20);
            this._TextEditJiraPasswordForConfig.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditJiraPasswordForConfig.TabIndex = 27;
            // 
            // _JiraConfigurationBindingSource
            // 
            this._JiraConfigurationBindingSource.DataSource = typeof(aquaSyncConfiguration.Do.Jira.DoJiraConfiguration);
            // 
            // _TextEditJiraLoginForConfig
            // 
            this._TextEditJiraLoginForConfig.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "JiraLoginForConfig", true));
            this._TextEditJiraLoginForConfig.Location = new System.Drawing.Point(145, 554);
            this._TextEditJiraLoginForConfig.Name = "_TextEditJiraLoginForConfig";
            this._TextEditJiraLoginForConfig.Size = new System.Drawing.Size(292, 20);
            this._TextEditJiraLoginForConfig.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditJiraLoginForConfig.TabIndex = 26;
            // 
            // _CheckEditSeparateJiraLoginForConfig
            // 
            this._CheckEditSeparateJiraLoginForConfig.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "SeparateJiraLoginForConfig", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this._CheckEditSeparateJiraLoginForConfig.Location = new System.Drawing.Point(24, 497);
            this._CheckEditSeparateJiraLoginForConfig.Name = "_CheckEditSeparateJiraLoginForConfig";
            this._CheckEditSeparateJiraLoginForConfig.Properties.Caption = "Use different Jira credentials for configuration";
            this._CheckEditSeparateJiraLoginForConfig.Size = new System.Drawing.Size(425, 20);
            this._CheckEditSeparateJiraLoginForConfig.StyleController = this._LayoutControlJiraCredentials;
            this._CheckEditSeparateJiraLoginForConfig.TabIndex = 25;
            this._CheckEditSeparateJiraLoginForConfig.EditValueChanged += new System.EventHandler(this._CheckEditSeparateJiraLoginForConfig_EditValueChanged);
            // 
            // _TextEditProxyUserDomain
            // 
            this._TextEditProxyUserDomain.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "ProxyUserDomain", true));
            this._TextEditProxyUserDomain.Location = new System.Drawing.Point(574, 554);
            this._TextEditProxyUserDomain.Name = "_TextEditProxyUserDomain";
            this._TextEditProxyUserDomain.Size = new System.Drawing.Size(97, 20);
            this._TextEditProxyUserDomain.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditProxyUserDomain.TabIndex = 24;
            // 
            // _TextEditProxyPassword
            // 
            this._TextEditProxyPassword.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "ProxyPassword", true));
            this._TextEditProxyPassword.Location = new System.Drawing.Point(574, 530);
            this._TextEditProxyPassword.Name = "_TextEditProxyPassword";
            this._TextEditProxyPassword.Size = new System.Drawing.Size(97, 20);
            this._TextEditProxyPassword.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditProxyPassword.TabIndex = 23;
            // 
            // _TextEditProxyUsername
            // 
            this._TextEditProxyUsername.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "ProxyUsername", true));
            this._TextEditProxyUsername.Location = new System.Drawing.Point(574, 506);
            this._TextEditProxyUsername.Name = "_TextEditProxyUsername";
            this._TextEditProxyUsername.Size = new System.Drawing.Size(97, 20);
            this._TextEditProxyUsername.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditProxyUsername.TabIndex = 22;
            // 
            // _TextEditProxyUrl
            // 
            this._TextEditProxyUrl.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "ProxyUrl", true));
            this._TextEditProxyUrl.Location = new System.Drawing.Point(574, 482);
            this._TextEditProxyUrl.Name = "_TextEditProxyUrl";
            this._TextEditProxyUrl.Size = new System.Drawing.Size(97, 20);
            this._TextEditProxyUrl.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditProxyUrl.TabIndex = 21;
            // 
            // _LabelServerText
            // 
            this._LabelServerText.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LabelServerText.Appearance.Options.UseFont = true;
            this._LabelServerText.Location = new System.Drawing.Point(12, 12);
            this._LabelServerText.Name = "_LabelServerText";
            this._LabelServerText.Size = new System.Drawing.Size(339, 21);
            this._LabelServerText.StyleController = this._LayoutControlJiraCredentials;
            this._LabelServerText.TabIndex = 20;
            this._LabelServerText.Text = "Please configure the connection to the Jira server";
            // 
            // _LabelServerInfo
            // 
            this._LabelServerInfo.Appearance.Font = new System.Drawing.Font("Segoe UI", 10F);
            this._LabelServerInfo.Appearance.Options.UseFont = true;
            this._LabelServerInfo.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this._LabelServerInfo.Location = new System.Drawing.Point(12, 47);
            this._LabelServerInfo.Name = "_LabelServerInfo";
            this._LabelServerInfo.Size = new System.Drawing.Size(683, 17);
            this._LabelServerInfo.StyleController = this._LayoutControlJiraCredentials;
            this._LabelServerInfo.TabIndex = 19;
            this._LabelServerInfo.Text = "The provided server URL is also used to construct the Jira links which the sync wi" +
    "ll add to synced aqua items.";
            // 
            // _LabelConnectionResult
            // 
            this._LabelConnectionResult.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LabelConnectionResult.Appearance.Options.UseFont = true;
            this._LabelConnectionResult.Appearance.Options.UseTextOptions = true;
            this._LabelConnectionResult.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this._LabelConnectionResult.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this._LabelConnectionResult.Location = new System.Drawing.Point(112, 673);
            this._LabelConnectionResult.Name = "_LabelConnectionResult";
            this._LabelConnectionResult.Size = new System.Drawing.Size(583, 21);
            this._LabelConnectionResult.StyleController = this._LayoutControlJiraCredentials;
            this._LabelConnectionResult.TabIndex = 18;
            this._LabelConnectionResult.Text = "Success!";
            // 
            // _ButtonJiraCheckConnectivity
            // 
            this._ButtonJiraCheckConnectivity.Location = new System.Drawing.Point(12, 673);
            this._ButtonJiraCheckConnectivity.MaximumSize = new System.Drawing.Size(100, 0);
            this._ButtonJiraCheckConnectivity.Name = "_ButtonJiraCheckConnectivity";
            this._ButtonJiraCheckConnectivity.Size = new System.Drawing.Size(96, 22);
            this._ButtonJiraCheckConnectivity.StyleController = this._LayoutControlJiraCredentials;
            this._ButtonJiraCheckConnectivity.TabIndex = 13;
            this._ButtonJiraCheckConnectivity.Text = "Test Connection";
            this._ButtonJiraCheckConnectivity.Click += new System.EventHandler(this._CheckConnectivity_Click);
            // 
            // _TextEditPassword
            // 
            this._TextEditPassword.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "JiraPassword", true));
            this._TextEditPassword.Location = new System.Drawing.Point(133, 473);
            this._TextEditPassword.Name = "_TextEditPassword";
            this._TextEditPassword.Properties.PasswordChar = '*';
            this._TextEditPassword.Size = new System.Drawing.Size(316, 20);
            this._TextEditPassword.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditPassword.TabIndex = 12;
            this._TextEditPassword.EditValueChanged += new System.EventHandler(this._TextEditServer_EditValueChanged);
            // 
            // _TextEditServerUri
            // 
            this._TextEditServerUri.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "JiraServer", true));
            this._TextEditServerUri.Location = new System.Drawing.Point(121, 78);
            this._TextEditServerUri.Name = "_TextEditServerUri";
            this._TextEditServerUri.Size = new System.Drawing.Size(316, 20);
            this._TextEditServerUri.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditServerUri.TabIndex = 10;
            this._TextEditServerUri.EditValueChanged += new System.EventHandler(this._TextEditServer_EditValueChanged);
            // 
            // _TextEditUser
            // 
            this._TextEditUser.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "JiraLogin", true));
            this._TextEditUser.Location = new System.Drawing.Point(133, 449);
            this._TextEditUser.Name = "_TextEditUser";
            this._TextEditUser.Size = new System.Drawing.Size(316, 20);
            this._TextEditUser.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditUser.TabIndex = 11;
            this._TextEditUser.EditValueChanged += new System.EventHandler(this._TextEditServer_EditValueChanged);
            // 
            // _CheckEditUseOAuth2
            // 
            this._CheckEditUseOAuth2.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "UseOauth2", true));
            this._CheckEditUseOAuth2.Location = new System.Drawing.Point(12, 102);
            this._CheckEditUseOAuth2.Name = "_CheckEditUseOAuth2";
            this._CheckEditUseOAuth2.Properties.Caption = "Use Gateway with Oauth2";
            this._CheckEditUseOAuth2.Size = new System.Drawing.Size(683, 20);
            this._CheckEditUseOAuth2.StyleController = this._LayoutControlJiraCredentials;
            this._CheckEditUseOAuth2.TabIndex = 29;
            this._CheckEditUseOAuth2.CheckedChanged += new System.EventHandler(this._CheckEditUseOAuth2_CheckedChanged);
            // 
            // _TextEditOClientId
            // 
            this._TextEditOClientId.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "Oauth2ClientId", true));
            this._TextEditOClientId.Location = new System.Drawing.Point(133, 159);
            this._TextEditOClientId.Name = "_TextEditOClientId";
            this._TextEditOClientId.Size = new System.Drawing.Size(550, 20);
            this._TextEditOClientId.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditOClientId.TabIndex = 30;
            // 
            // _TextEditOClientSecret
            // 
            this._TextEditOClientSecret.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "Oauth2ClientSecret", true));
            this._TextEditOClientSecret.Location = new System.Drawing.Point(133, 183);
            this._TextEditOClientSecret.Name = "_TextEditOClientSecret";
            this._TextEditOClientSecret.Properties.UseSystemPasswordChar = true;
            this._TextEditOClientSecret.Size = new System.Drawing.Size(550, 20);
            this._TextEditOClientSecret.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditOClientSecret.TabIndex = 31;
            // 
            // _TextEditOTenantId
            // 
            this._TextEditOTenantId.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "Oauth2TenantId", true));
            this._TextEditOTenantId.Location = new System.Drawing.Point(133, 255);
            this._TextEditOTenantId.Name = "_TextEditOTenantId";
            this._TextEditOTenantId.Size = new System.Drawing.Size(550, 20);
            this._TextEditOTenantId.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditOTenantId.TabIndex = 32;
            // 
            // _TextEditOAuthority
            // 
            this._TextEditOAuthority.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "Oauth2Authority", true));
            this._TextEditOAuthority.Location = new System.Drawing.Point(145, 291);
            this._TextEditOAuthority.Name = "_TextEditOAuthority";
            this._TextEditOAuthority.Size = new System.Drawing.Size(526, 20);
            this._TextEditOAuthority.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditOAuthority.TabIndex = 33;
            // 
            // _TextEditOScope
            // 
            this._TextEditOScope.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "Oauth2Scope", true));
            this._TextEditOScope.Location = new System.Drawing.Point(133, 207);
            this._TextEditOScope.Name = "_TextEditOScope";
            this._TextEditOScope.Size = new System.Drawing.Size(550, 20);
            this._TextEditOScope.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditOScope.TabIndex = 35;
            // 
            // _CheckEditOAzure
            // 
            this._CheckEditOAzure.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "Oauth2UseAzureAD", true));
            this._CheckEditOAzure.Location = new System.Drawing.Point(24, 231);
            this._CheckEditOAzure.Name = "_CheckEditOAzure";
            this._CheckEditOAzure.Properties.Caption = "Use Azure AD";
            this._CheckEditOAzure.Size = new System.Drawing.Size(659, 20);
            this._CheckEditOAzure.StyleController = this._LayoutControlJiraCredentials;
            this._CheckEditOAzure.TabIndex = 36;
            this._CheckEditOAzure.CheckedChanged += new System.EventHandler(this._CheckEditOAzure_CheckedChanged);
            // 
            // _TextEditTokenHeader
            // 
            this._TextEditTokenHeader.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "Oauth2TokenHeader", true));
            this._TextEditTokenHeader.Location = new System.Drawing.Point(145, 315);
            this._TextEditTokenHeader.Name = "_TextEditTokenHeader";
            this._TextEditTokenHeader.Size = new System.Drawing.Size(133, 20);
            this._TextEditTokenHeader.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditTokenHeader.TabIndex = 37;
            this._TextEditTokenHeader.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this._TextEditHeader_EditValueChanging);
            // 
            // _TextEditTokenPrefix
            // 
            this._TextEditTokenPrefix.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "Oauth2TokenHeaderPrefix", true));
            this._TextEditTokenPrefix.Location = new System.Drawing.Point(391, 315);
            this._TextEditTokenPrefix.Name = "_TextEditTokenPrefix";
            this._TextEditTokenPrefix.Size = new System.Drawing.Size(280, 20);
            this._TextEditTokenPrefix.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditTokenPrefix.TabIndex = 39;
            // 
            // _TextEditExtraHeader
            // 
            this._TextEditExtraHeader.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "Oauth2ExtraHeader", true));
            this._TextEditExtraHeader.Location = new System.Drawing.Point(145, 339);
            this._TextEditExtraHeader.Name = "_TextEditExtraHeader";
            this._TextEditExtraHeader.Size = new System.Drawing.Size(133, 20);
            this._TextEditExtraHeader.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditExtraHeader.TabIndex = 40;
            this._TextEditExtraHeader.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this._TextEditHeader_EditValueChanging);
            // 
            // _ButtonBasicAuthHelper
            // 
            this._ButtonBasicAuthHelper.Location = new System.Drawing.Point(611, 339);
            this._ButtonBasicAuthHelper.Name = "_ButtonBasicAuthHelper";
            this._ButtonBasicAuthHelper.Size = new System.Drawing.Size(60, 22);
            this._ButtonBasicAuthHelper.StyleController = this._LayoutControlJiraCredentials;
            this._ButtonBasicAuthHelper.TabIndex = 42;
            this._ButtonBasicAuthHelper.Text = "Basic  Auth";
            this._ButtonBasicAuthHelper.Click += new System.EventHandler(this._ButtonBasicAuthHelper_Click);
            // 
            // _TextEditExtraValue
            // 
            this._TextEditExtraValue.DataBindings.Add(new System.Windows.Forms.Binding("EditValue", this._JiraConfigurationBindingSource, "Oauth2ExtraHeaderValue", true));
            this._TextEditExtraValue.Location = new System.Drawing.Point(391, 339);
            this._TextEditExtraValue.Name = "_TextEditExtraValue";
            this._TextEditExtraValue.Size = new System.Drawing.Size(216, 20);
            this._TextEditExtraValue.StyleController = this._LayoutControlJiraCredentials;
            this._TextEditExtraValue.TabIndex = 43;
            // 
            // _LayoutGroupJiraCredentials
            // 
            this._LayoutGroupJiraCredentials.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._LayoutGroupJiraCredentials.AppearanceItemCaption.Options.UseFont = true;
            this._LayoutGroupJiraCredentials.CustomizationFormText = "Root";
            this._LayoutGroupJiraCredentials.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.True;
            this._LayoutGroupJiraCredentials.GroupBordersVisible = false;
            this._LayoutGroupJiraCredentials.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.emptySpaceItem5,
            this._LayoutItemServerInfo,
            this.emptySpaceItem9,
            this.layoutControlItem1,
            this.emptySpaceItem10,
            this._LayoutItemConnectionResult,
            this._LayoutItemCheckConnectivity,
            this._LayoutItemServerUri,
            this.layoutControlItem2,
            this._LayoutGroupBasic,
            this._LayoutGroupOauth2});
            this._LayoutGroupJiraCredentials.Name = "Root";
            this._LayoutGroupJiraCredentials.Size = new System.Drawing.Size(707, 707);
            this._LayoutGroupJiraCredentials.TextVisible = false;
            // 
            // emptySpaceItem5
            // 
            this.emptySpaceItem5.AllowHotTrack = false;
            this.emptySpaceItem5.CustomizationFormText = "emptySpaceItem5";
            this.emptySpaceItem5.Location = new System.Drawing.Point(0, 56);
            this.emptySpaceItem5.Name = "emptySpaceItem5";
            this.emptySpaceItem5.Size = new System.Drawing.Size(687, 10);
            this.emptySpaceItem5.TextSize = new System.Drawing.Size(0, 0);
            // 
            // _LayoutItemServerInfo
            // 
            this._LayoutItemServerInfo.Control = this._LabelServerInfo;
            this._LayoutItemServerInfo.Location = new System.Drawing.Point(0, 35);
            this._LayoutItemServerInfo.Name = "_LayoutItemServerInfo";
            this._LayoutItemServerInfo.Size = new System.Drawing.Size(687, 21);
            this._LayoutItemServerInfo.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemServerInfo.TextVisible = false;
            // 
            // emptySpaceItem9
            // 
            this.emptySpaceItem9.AllowHotTrack = false;
            this.emptySpaceItem9.Location = new System.Drawing.Point(0, 25);
            this.emptySpaceItem9.Name = "emptySpaceItem9";
            this.emptySpaceItem9.Size = new System.Drawing.Size(687, 10);
            this.emptySpaceItem9.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem1
            // 
            this.layoutControlItem1.Control = this._LabelServerText;
            this.layoutControlItem1.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItem1.Name = "layoutControlItem1";
            this.layoutControlItem1.Size = new System.Drawing.Size(687, 25);
            this.layoutControlItem1.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem1.TextVisible = false;
            // 
            // emptySpaceItem10
            // 
            this.emptySpaceItem10.AllowHotTrack = false;
            this.emptySpaceItem10.Location = new System.Drawing.Point(0, 651);
            this.emptySpaceItem10.Name = "emptySpaceItem10";
            this.emptySpaceItem10.Size = new System.Drawing.Size(687, 10);
            this.emptySpaceItem10.TextSize = new System.Drawing.Size(0, 0);
            // 
            // _LayoutItemConnectionResult
            // 
            this._LayoutItemConnectionResult.Control = this._LabelConnectionResult;
            this._LayoutItemConnectionResult.CustomizationFormText = "_LayoutItemConnectionResult";
            this._LayoutItemConnectionResult.Location = new System.Drawing.Point(100, 661);
            this._LayoutItemConnectionResult.Name = "_LayoutItemConnectionResult";
            this._LayoutItemConnectionResult.Size = new System.Drawing.Size(587, 26);
            this._LayoutItemConnectionResult.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemConnectionResult.TextVisible = false;
            this._LayoutItemConnectionResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
            // 
            // _LayoutItemCheckConnectivity
            // 
            this._LayoutItemCheckConnectivity.Control = this._ButtonJiraCheckConnectivity;
            this._LayoutItemCheckConnectivity.CustomizationFormText = "_LayoutItemCheckConnectivity";
            this._LayoutItemCheckConnectivity.Location = new System.Drawing.Point(0, 661);
            this._LayoutItemCheckConnectivity.Name = "_LayoutItemCheckConnectivity";
            this._LayoutItemCheckConnectivity.Size = new System.Drawing.Size(100, 26);
            this._LayoutItemCheckConnectivity.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemCheckConnectivity.TextVisible = false;
            // 
            // _LayoutItemServerUri
            // 
            this._LayoutItemServerUri.Control = this._TextEditServerUri;
            this._LayoutItemServerUri.CustomizationFormText = "Server";
            this._LayoutItemServerUri.Location = new System.Drawing.Point(0, 66);
            this._LayoutItemServerUri.MaxSize = new System.Drawing.Size(429, 24);
            this._LayoutItemServerUri.MinSize = new System.Drawing.Size(429, 24);
            this._LayoutItemServerUri.Name = "_LayoutItemServerUri";
            this._LayoutItemServerUri.Size = new System.Drawing.Size(687, 24);
            this._LayoutItemServerUri.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemServerUri.Text = "Server";
            this._LayoutItemServerUri.TextSize = new System.Drawing.Size(97, 17);
            // 
            // layoutControlItem2
            // 
            this.layoutControlItem2.Control = this._CheckEditUseOAuth2;
            this.layoutControlItem2.Location = new System.Drawing.Point(0, 90);
            this.layoutControlItem2.Name = "layoutControlItem2";
            this.layoutControlItem2.Size = new System.Drawing.Size(687, 24);
            this.layoutControlItem2.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem2.TextVisible = false;
            // 
            // _LayoutGroupBasic
            // 
            this._LayoutGroupBasic.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemUser,
            this._LayoutItemPassword,
            this._LayoutGroupJiraLoginForConfig,
            this._LayoutGroupProxy,
            this._LayoutItemSeparateJiraLoginForConfig,
            this.emptySpaceItem3,
            this.emptySpaceItem11,
            this.emptySpaceItem12});
            this._LayoutGroupBasic.Location = new System.Drawing.Point(0, 404);
            this._LayoutGroupBasic.Name = "_LayoutGroupBasic";
            this._LayoutGroupBasic.Size = new System.Drawing.Size(687, 247);
            this._LayoutGroupBasic.Text = "Jira Credentials";
            // 
            // _LayoutItemUser
            // 
            this._LayoutItemUser.Control = this._TextEditUser;
            this._LayoutItemUser.CustomizationFormText = "User";
            this._LayoutItemUser.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemUser.MaxSize = new System.Drawing.Size(429, 24);
            this._LayoutItemUser.MinSize = new System.Drawing.Size(429, 24);
            this._LayoutItemUser.Name = "_LayoutItemUser";
            this._LayoutItemUser.Size = new System.Drawing.Size(429, 24);
            this._LayoutItemUser.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemUser.Text = "User";
            this._LayoutItemUser.TextSize = new System.Drawing.Size(97, 17);
            // 
            // _LayoutItemPassword
            // 
            this._LayoutItemPassword.Control = this._TextEditPassword;
            this._LayoutItemPassword.CustomizationFormText = "Password";
            this._LayoutItemPassword.Location = new System.Drawing.Point(0, 24);
            this._LayoutItemPassword.MaxSize = new System.Drawing.Size(429, 24);
            this._LayoutItemPassword.MinSize = new System.Drawing.Size(429, 24);
            this._LayoutItemPassword.Name = "_LayoutItemPassword";
            this._LayoutItemPassword.Size = new System.Drawing.Size(429, 24);
            this._LayoutItemPassword.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this._LayoutItemPassword.Text = "Password";
            this._LayoutItemPassword.TextSize = new System.Drawing.Size(97, 17);
            // 
            // _LayoutGroupJiraLoginForConfig
            // 
            this._LayoutGroupJiraLoginForConfig.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemJiraLoginForConfig,
            this._LayoutItemJiraPasswordForConfig,
            this._LayoutItemCredentialsCachedInfo});
            this._LayoutGroupJiraLoginForConfig.Location = new System.Drawing.Point(0, 72);
            this._LayoutGroupJiraLoginForConfig.Name = "_LayoutGroupJiraLoginForConfig";
            this._LayoutGroupJiraLoginForConfig.Size = new System.Drawing.Size(429, 110);
            this._LayoutGroupJiraLoginForConfig.Text = "Jira credentials for configuration";
            // 
            // _LayoutItemJiraLoginForConfig
            // 
            this._LayoutItemJiraLoginForConfig.Control = this._TextEditJiraLoginForConfig;
            this._LayoutItemJiraLoginForConfig.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemJiraLoginForConfig.Name = "_LayoutItemJiraLoginForConfig";
            this._LayoutItemJiraLoginForConfig.Size = new System.Drawing.Size(405, 24);
            this._LayoutItemJiraLoginForConfig.Text = "User";
            this._LayoutItemJiraLoginForConfig.TextSize = new System.Drawing.Size(97, 17);
            // 
            // _LayoutItemJiraPasswordForConfig
            // 
            this._LayoutItemJiraPasswordForConfig.Control = this._TextEditJiraPasswordForConfig;
            this._LayoutItemJiraPasswordForConfig.Location = new System.Drawing.Point(0, 24);
            this._LayoutItemJiraPasswordForConfig.Name = "_LayoutItemJiraPasswordForConfig";
            this._LayoutItemJiraPasswordForConfig.Size = new System.Drawing.Size(405, 24);
            this._LayoutItemJiraPasswordForConfig.Text = "Password";
            this._LayoutItemJiraPasswordForConfig.TextSize = new System.Drawing.Size(97, 17);
            // 
            // _LayoutItemCredentialsCachedInfo
            // 
            this._LayoutItemCredentialsCachedInfo.Control = this._LabelCredentialsCachedInfo;
            this._LayoutItemCredentialsCachedInfo.Location = new System.Drawing.Point(0, 48);
            this._LayoutItemCredentialsCachedInfo.Name = "_LayoutItemCredentialsCachedInfo";
            this._LayoutItemCredentialsCachedInfo.Size = new System.Drawing.Size(405, 17);
            this._LayoutItemCredentialsCachedInfo.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemCredentialsCachedInfo.TextVisible = false;
            // 
            // _LayoutGroupProxy
            // 
            this._LayoutGroupProxy.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemProxyUrl,
            this._LayoutItemProxyUserDomain,
            this._LayoutItemProxyPassword,
            this._LayoutItemProxyUsername});
            this._LayoutGroupProxy.Location = new System.Drawing.Point(429, 0);
            this._LayoutGroupProxy.Name = "_LayoutGroupProxy";
            this._LayoutGroupProxy.Size = new System.Drawing.Size(234, 141);
            this._LayoutGroupProxy.Text = "Proxy settings";
            // 
            // _LayoutItemProxyUrl
            // 
            this._LayoutItemProxyUrl.Control = this._TextEditProxyUrl;
            this._LayoutItemProxyUrl.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemProxyUrl.Name = "_LayoutItemProxyUrl";
            this._LayoutItemProxyUrl.Size = new System.Drawing.Size(210, 24);
            this._LayoutItemProxyUrl.Text = "Proxy URL";
            this._LayoutItemProxyUrl.TextSize = new System.Drawing.Size(97, 17);
            // 
            // _LayoutItemProxyUserDomain
            // 
            this._LayoutItemProxyUserDomain.Control = this._TextEditProxyUserDomain;
            this._LayoutItemProxyUserDomain.Location = new System.Drawing.Point(0, 72);
            this._LayoutItemProxyUserDomain.Name = "_LayoutItemProxyUserDomain";
            this._LayoutItemProxyUserDomain.Size = new System.Drawing.Size(210, 24);
            this._LayoutItemProxyUserDomain.Text = "Domain";
            this._LayoutItemProxyUserDomain.TextSize = new System.Drawing.Size(97, 17);
            // 
            // _LayoutItemProxyPassword
            // 
            this._LayoutItemProxyPassword.Control = this._TextEditProxyPassword;
            this._LayoutItemProxyPassword.Location = new System.Drawing.Point(0, 48);
            this._LayoutItemProxyPassword.Name = "_LayoutItemProxyPassword";
            this._LayoutItemProxyPassword.Size = new System.Drawing.Size(210, 24);
            this._LayoutItemProxyPassword.Text = "Password";
            this._LayoutItemProxyPassword.TextSize = new System.Drawing.Size(97, 17);
            // 
            // _LayoutItemProxyUsername
            // 
            this._LayoutItemProxyUsername.Control = this._TextEditProxyUsername;
            this._LayoutItemProxyUsername.Location = new System.Drawing.Point(0, 24);
            this._LayoutItemProxyUsername.Name = "_LayoutItemProxyUsername";
            this._LayoutItemProxyUsername.Size = new System.Drawing.Size(210, 24);
            this._LayoutItemProxyUsername.Text = "Username";
            this._LayoutItemProxyUsername.TextSize = new System.Drawing.Size(97, 17);
            // 
            // _LayoutItemSeparateJiraLoginForConfig
            // 
            this._LayoutItemSeparateJiraLoginForConfig.Control = this._CheckEditSeparateJiraLoginForConfig;
            this._LayoutItemSeparateJiraLoginForConfig.Location = new System.Drawing.Point(0, 48);
            this._LayoutItemSeparateJiraLoginForConfig.Name = "_LayoutItemSeparateJiraLoginForConfig";
            this._LayoutItemSeparateJiraLoginForConfig.Size = new System.Drawing.Size(429, 24);
            this._LayoutItemSeparateJiraLoginForConfig.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemSeparateJiraLoginForConfig.TextVisible = false;
            // 
            // emptySpaceItem3
            // 
            this.emptySpaceItem3.AllowHotTrack = false;
            this.emptySpaceItem3.Location = new System.Drawing.Point(429, 141);
            this.emptySpaceItem3.Name = "emptySpaceItem3";
            this.emptySpaceItem3.Size = new System.Drawing.Size(234, 51);
            this.emptySpaceItem3.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem11
            // 
            this.emptySpaceItem11.AllowHotTrack = false;
            this.emptySpaceItem11.Location = new System.Drawing.Point(0, 192);
            this.emptySpaceItem11.Name = "emptySpaceItem11";
            this.emptySpaceItem11.Size = new System.Drawing.Size(663, 10);
            this.emptySpaceItem11.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem12
            // 
            this.emptySpaceItem12.AllowHotTrack = false;
            this.emptySpaceItem12.Location = new System.Drawing.Point(0, 182);
            this.emptySpaceItem12.Name = "emptySpaceItem12";
            this.emptySpaceItem12.Size = new System.Drawing.Size(429, 10);
            this.emptySpaceItem12.TextSize = new System.Drawing.Size(0, 0);
            // 
            // _LayoutGroupOauth2
            // 
            this._LayoutGroupOauth2.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.layoutControlItem3,
            this.layoutControlItem4,
            this.emptySpaceItem1,
            this.layoutControlItem9,
            this.layoutControlItem8,
            this._LayoutGroupOauthDetails,
            this._LayoutItemOauthTenantId});
            this._LayoutGroupOauth2.Location = new System.Drawing.Point(0, 114);
            this._LayoutGroupOauth2.Name = "_LayoutGroupOauth2";
            this._LayoutGroupOauth2.Size = new System.Drawing.Size(687, 290);
            this._LayoutGroupOauth2.Text = "Gateway with Oauth2 Configuration";
            // 
            // layoutControlItem3
            // 
            this.layoutControlItem3.Control = this._TextEditOClientId;
            this.layoutControlItem3.Location = new System.Drawing.Point(0, 0);
            this.layoutControlItem3.Name = "layoutControlItem3";
            this.layoutControlItem3.Size = new System.Drawing.Size(663, 24);
            this.layoutControlItem3.Text = "Client ID";
            this.layoutControlItem3.TextSize = new System.Drawing.Size(97, 17);
            // 
            // layoutControlItem4
            // 
            this.layoutControlItem4.Control = this._TextEditOClientSecret;
            this.layoutControlItem4.Location = new System.Drawing.Point(0, 24);
            this.layoutControlItem4.Name = "layoutControlItem4";
            this.layoutControlItem4.Size = new System.Drawing.Size(663, 24);
            this.layoutControlItem4.Text = "Client Secret";
            this.layoutControlItem4.TextSize = new System.Drawing.Size(97, 17);
            // 
            // emptySpaceItem1
            // 
            this.emptySpaceItem1.AllowHotTrack = false;
            this.emptySpaceItem1.Location = new System.Drawing.Point(0, 235);
            this.emptySpaceItem1.Name = "emptySpaceItem1";
            this.emptySpaceItem1.Size = new System.Drawing.Size(663, 10);
            this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
            // 
            // layoutControlItem9
            // 
            this.layoutControlItem9.Control = this._CheckEditOAzure;
            this.layoutControlItem9.Location = new System.Drawing.Point(0, 72);
            this.layoutControlItem9.Name = "layoutControlItem9";
            this.layoutControlItem9.Size = new System.Drawing.Size(663, 24);
            this.layoutControlItem9.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem9.TextVisible = false;
            // 
            // layoutControlItem8
            // 
            this.layoutControlItem8.Control = this._TextEditOScope;
            this.layoutControlItem8.Location = new System.Drawing.Point(0, 48);
            this.layoutControlItem8.Name = "layoutControlItem8";
            this.layoutControlItem8.Size = new System.Drawing.Size(663, 24);
            this.layoutControlItem8.Text = "Scope";
            this.layoutControlItem8.TextSize = new System.Drawing.Size(97, 17);
            // 
            // _LayoutGroupOauthDetails
            // 
            this._LayoutGroupOauthDetails.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this._LayoutItemOauthAuthority,
            this._LayoutItemOauthHeader,
            this._LayoutItemHeaderPrefix,
            this._LayoutItemExtraHeader,
            this._LayoutItemExtraValue,
            this.layoutControlItem6,
            this._LayoutItemHeaderMatchLabel});
            this._LayoutGroupOauthDetails.Location = new System.Drawing.Point(0, 120);
            this._LayoutGroupOauthDetails.Name = "_LayoutGroupOauthDetails";
            this._LayoutGroupOauthDetails.Size = new System.Drawing.Size(663, 115);
            this._LayoutGroupOauthDetails.TextVisible = false;
            // 
            // _LayoutItemOauthAuthority
            // 
            this._LayoutItemOauthAuthority.Control = this._TextEditOAuthority;
            this._LayoutItemOauthAuthority.Location = new System.Drawing.Point(0, 0);
            this._LayoutItemOauthAuthority.Name = "_LayoutItemOauthAuthority";
            this._LayoutItemOauthAuthority.Size = new System.Drawing.Size(639, 24);
            this._LayoutItemOauthAuthority.Text = "Authority";
            this._LayoutItemOauthAuthority.TextSize = new System.Drawing.Size(97, 17);
            // 
            // _LayoutItemOauthHeader
            // 
            this._LayoutItemOauthHeader.Control = this._TextEditTokenHeader;
            this._LayoutItemOauthHeader.Location = new System.Drawing.Point(0, 24);
            this._LayoutItemOauthHeader.Name = "_LayoutItemOauthHeader";
            this._LayoutItemOauthHeader.Size = new System.Drawing.Size(246, 24);
            this._LayoutItemOauthHeader.Text = "Token Header";
            this._LayoutItemOauthHeader.TextSize = new System.Drawing.Size(97, 17);
            // 
            // _LayoutItemHeaderPrefix
            // 
            this._LayoutItemHeaderPrefix.Control = this._TextEditTokenPrefix;
            this._LayoutItemHeaderPrefix.Location = new System.Drawing.Point(246, 24);
            this._LayoutItemHeaderPrefix.Name = "_LayoutItemHeaderPrefix";
            this._LayoutItemHeaderPrefix.Size = new System.Drawing.Size(393, 24);
            this._LayoutItemHeaderPrefix.Text = "Prefix";
            this._LayoutItemHeaderPrefix.TextSize = new System.Drawing.Size(97, 17);
            // 
            // _LayoutItemExtraHeader
            // 
            this._LayoutItemExtraHeader.Control = this._TextEditExtraHeader;
            this._LayoutItemExtraHeader.Location = new System.Drawing.Point(0, 48);
            this._LayoutItemExtraHeader.Name = "_LayoutItemExtraHeader";
            this._LayoutItemExtraHeader.Size = new System.Drawing.Size(246, 26);
            this._LayoutItemExtraHeader.Text = "Optional Header";
            this._LayoutItemExtraHeader.TextSize = new System.Drawing.Size(97, 17);
            // 
            // _LayoutItemExtraValue
            // 
            this._LayoutItemExtraValue.Control = this._TextEditExtraValue;
            this._LayoutItemExtraValue.Location = new System.Drawing.Point(246, 48);
            this._LayoutItemExtraValue.Name = "_LayoutItemExtraValue";
            this._LayoutItemExtraValue.Size = new System.Drawing.Size(329, 26);
            this._LayoutItemExtraValue.Text = "Value";
            this._LayoutItemExtraValue.TextSize = new System.Drawing.Size(97, 17);
            // 
            // layoutControlItem6
            // 
            this.layoutControlItem6.Control = this._ButtonBasicAuthHelper;
            this.layoutControlItem6.Location = new System.Drawing.Point(575, 48);
            this.layoutControlItem6.Name = "layoutControlItem6";
            this.layoutControlItem6.Size = new System.Drawing.Size(64, 26);
            this.layoutControlItem6.TextSize = new System.Drawing.Size(0, 0);
            this.layoutControlItem6.TextVisible = false;
            // 
            // _LayoutItemHeaderMatchLabel
            // 
            this._LayoutItemHeaderMatchLabel.Control = this._LabelOauthHeaderMatch;
            this._LayoutItemHeaderMatchLabel.Location = new System.Drawing.Point(0, 74);
            this._LayoutItemHeaderMatchLabel.Name = "_LayoutItemHeaderMatchLabel";
            this._LayoutItemHeaderMatchLabel.Size = new System.Drawing.Size(639, 17);
            this._LayoutItemHeaderMatchLabel.TextSize = new System.Drawing.Size(0, 0);
            this._LayoutItemHeaderMatchLabel.TextVisible = false;
            // 
            // _LayoutItemOauthTenantId
            // 
            this._LayoutItemOauthTenantId.Control = this._TextEditOTenantId;
            this._LayoutItemOauthTenantId.Location = new System.Drawing.Point(0, 96);
            this._LayoutItemOauthTenantId.Name = "_LayoutItemOauthTenantId";
            this._LayoutItemOauthTenantId.Size = new System.Drawing.Size(663, 24);
            this._LayoutItemOauthTenantId.Text = "Tenant ID";
            this._LayoutItemOauthTenantId.TextSize = new System.Drawing.Size(97, 17);
            // 
            // emptySpaceItem2
            // 
            this.emptySpaceItem2.AllowHotTrack = false;
            this.emptySpaceItem2.CustomizationFormText = "emptySpaceItem2";
            this.emptySpaceItem2.Location = new System.Drawing.Point(0, 415);
            this.emptySpaceItem2.Name = "emptySpaceItem2";
            this.emptySpaceItem2.Size = new System.Drawing.Size(704, 61);
            this.emptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem4
            // 
            this.emptySpaceItem4.AllowHotTrack = false;
            this.emptySpaceItem4.CustomizationFormText = "emptySpaceItem4";
            this.emptySpaceItem4.Location = new System.Drawing.Point(0, 425);
            this.emptySpaceItem4.Name = "emptySpaceItem4";
            this.emptySpaceItem4.Size = new System.Drawing.Size(704, 51);
            this.emptySpaceItem4.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem6
            // 
            this.emptySpaceItem6.AllowHotTrack = false;
            this.emptySpaceItem6.CustomizationFormText = "emptySpaceItem6";
            this.emptySpaceItem6.Location = new System.Drawing.Point(0, 425);
            this.emptySpaceItem6.MaxSize = new System.Drawing.Size(32, 0);
            this.emptySpaceItem6.MinSize = new System.Drawing.Size(32, 10);
            this.emptySpaceItem6.Name = "emptySpaceItem6";
            this.emptySpaceItem6.Size = new System.Drawing.Size(704, 16);
            this.emptySpaceItem6.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItem6.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem7
            // 
            this.emptySpaceItem7.AllowHotTrack = false;
            this.emptySpaceItem7.CustomizationFormText = "emptySpaceItem7";
            this.emptySpaceItem7.Location = new System.Drawing.Point(32, 425);
            this.emptySpaceItem7.MaxSize = new System.Drawing.Size(25, 0);
            this.emptySpaceItem7.MinSize = new System.Drawing.Size(25, 10);
            this.emptySpaceItem7.Name = "emptySpaceItem7";
            this.emptySpaceItem7.Size = new System.Drawing.Size(672, 16);
            this.emptySpaceItem7.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
            this.emptySpaceItem7.TextSize = new System.Drawing.Size(0, 0);
            // 
            // emptySpaceItem8
            // 
            this.emptySpaceItem8.AllowHotTrack = false;
            this.emptySpaceItem8.CustomizationFormText = "emptySpaceItem8";
            this.emptySpaceItem8.Location = new System.Drawing.Point(57, 425);
            this.emptySpaceItem8.Name = "emptySpaceItem8";
            this.emptySpaceItem8.Size = new System.Drawing.Size(647, 16);
            this.emptySpaceItem8.TextSize = new System.Drawing.Size(0, 0);
            this._BackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this._BackgroundWorker_DoWork);
            // 
            // WizardJiraPage1Credentials
            // 
            this.Controls.Add(this._LayoutControlJiraCredentials);
            this.Name = "WizardJiraPage1Credentials";
            this.PageText = "Configure Jira Connection";
            this.Size = new System.Drawing.Size(724, 496);
            ((System.ComponentModel.ISupportInitialize)(this._LayoutControlJiraCredentials)).EndInit();
            this._LayoutControlJiraCredentials.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._TextEditJiraPasswordForConfig.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._JiraConfigurationBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditJiraLoginForConfig.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditSeparateJiraLoginForConfig.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditProxyUserDomain.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditProxyPassword.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditProxyUsername.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditProxyUrl.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditPassword.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditServerUri.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditUser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditUseOAuth2.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditOClientId.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditOClientSecret.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditOTenantId.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditOAuthority.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditOScope.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._CheckEditOAzure.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditTokenHeader.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditTokenPrefix.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditExtraHeader.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._TextEditExtraValue.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupJiraCredentials)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem5)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemServerInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem10)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemConnectionResult)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemCheckConnectivity)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemServerUri)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupBasic)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemUser)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemPassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupJiraLoginForConfig)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraLoginForConfig)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemJiraPasswordForConfig)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemCredentialsCachedInfo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupProxy)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemProxyUrl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemProxyUserDomain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemProxyPassword)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemProxyUsername)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemSeparateJiraLoginForConfig)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem11)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem12)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupOauth2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem3)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutGroupOauthDetails)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemOauthAuthority)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemOauthHeader)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemHeaderPrefix)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemExtraHeader)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemExtraValue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.layoutControlItem6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemHeaderMatchLabel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._LayoutItemOauthTenantId)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem4)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem6)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem7)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem8)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private DevExpress.XtraLayout.LayoutControl _LayoutControlJiraCredentials;
        private DevExpress.XtraEditors.SimpleButton _ButtonJiraCheckConnectivity;
        private DevExpress.XtraEditors.TextEdit _TextEditPassword;
        private DevExpress.XtraEditors.TextEdit _TextEditServerUri;
        private DevExpress.XtraEditors.TextEdit _TextEditUser;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupJiraCredentials;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemCheckConnectivity;
        private System.Windows.Forms.BindingSource _JiraConfigurationBindingSource;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem5;
        private DevExpress.XtraEditors.LabelControl _LabelConnectionResult;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemConnectionResult;
        private System.ComponentModel.BackgroundWorker _BackgroundWorker;
        private DevExpress.XtraEditors.LabelControl _LabelServerInfo;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemServerInfo;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem9;
        private DevExpress.XtraEditors.LabelControl _LabelServerText;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem1;
        private DevExpress.XtraEditors.TextEdit _TextEditProxyUserDomain;
        private DevExpress.XtraEditors.TextEdit _TextEditProxyPassword;
        private DevExpress.XtraEditors.TextEdit _TextEditProxyUsername;
        private DevExpress.XtraEditors.TextEdit _TextEditProxyUrl;
        private DevExpress.XtraEditors.CheckEdit _CheckEditSeparateJiraLoginForConfig;
        private DevExpress.XtraEditors.TextEdit _TextEditJiraPasswordForConfig;
        private DevExpress.XtraEditors.TextEdit _TextEditJiraLoginForConfig;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem10;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem2;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem4;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem6;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem7;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem8;
        private DevExpress.XtraEditors.LabelControl _LabelCredentialsCachedInfo;
        private DevExpress.XtraEditors.CheckEdit _CheckEditUseOAuth2;
        private DevExpress.XtraEditors.TextEdit _TextEditOClientId;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem2;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemServerUri;
        private DevExpress.XtraEditors.TextEdit _TextEditOClientSecret;
        private DevExpress.XtraEditors.TextEdit _TextEditOTenantId;
        private DevExpress.XtraEditors.TextEdit _TextEditOAuthority;
        private DevExpress.XtraEditors.TextEdit _TextEditOScope;
        private DevExpress.XtraEditors.CheckEdit _CheckEditOAzure;
        private DevExpress.XtraEditors.TextEdit _TextEditTokenHeader;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupBasic;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemUser;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemPassword;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupJiraLoginForConfig;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemJiraLoginForConfig;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemJiraPasswordForConfig;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemSeparateJiraLoginForConfig;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemCredentialsCachedInfo;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem11;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupProxy;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemProxyUrl;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemProxyUserDomain;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemProxyPassword;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemProxyUsername;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupOauth2;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem3;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem4;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemOauthTenantId;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemOauthAuthority;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem8;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem1;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem9;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemOauthHeader;
        private DevExpress.XtraEditors.TextEdit _TextEditTokenPrefix;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemHeaderPrefix;
        private DevExpress.XtraEditors.TextEdit _TextEditExtraHeader;
        private DevExpress.XtraEditors.SimpleButton _ButtonBasicAuthHelper;
        private DevExpress.XtraEditors.TextEdit _TextEditExtraValue;
        private DevExpress.XtraLayout.LayoutControlGroup _LayoutGroupOauthDetails;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemExtraHeader;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemExtraValue;
        private DevExpress.XtraLayout.LayoutControlItem layoutControlItem6;
        private DevExpress.XtraEditors.LabelControl _LabelOauthHeaderMatch;
        private DevExpress.XtraLayout.LayoutControlItem _LayoutItemHeaderMatchLabel;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem3;
        private DevExpress.XtraLayout.EmptySpaceItem emptySpaceItem12;
    }
}
