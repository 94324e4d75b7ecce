/*
 * Drives a four-page wizard (welcome, credentials, XML, completion) over one shared sync module
 * configuration, then saves that configuration to the server. Init must run before InitPages,
 * because InitPages passes the stored configuration to each page content's Initialize.
 * PageChanging replaces the wizard's default step with a fixed order and calls InitializeOnSwitch
 * on the content being entered. Finish writes the module-specific XML into the configuration and
 * sends it in one remote call.
 */
using System.Collections.Generic;
using aqua.Utils;
using aquaSyncConfiguration.Connectivity.Remote;
using aquaSyncConfiguration.Controls.Wizard;
using aquaSyncConfiguration.Controls.Wizard.Generic;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.ManagerClasses;
using DevExpress.Utils;
using DevExpress.XtraWizard;

namespace aquaSyncConfiguration.Common.WizardControllers
{
    public class GenericWizardController : IWizardController
    {
        private DoSyncModuleConfiguration _DoSyncModuleConfiguration;

        private BaseWizardPage _WelcomePage;
        private BaseWizardPage _CompletionPage;

        public void Init(DoSyncModuleConfiguration _syncModuleConfiguration)
        {
            _DoSyncModuleConfiguration = _syncModuleConfiguration;
        }

        /// <summary>
        /// Each branch tests e.PrevPage, which this method never changes, so at most one branch per
        /// direction fires even though the ifs are not chained with else.
        /// </summary>
        public void PageChanging(object sender, WizardPageChangingEventArgs e)
        {
            if (e.Direction == Direction.Forward)
            {
                // Moving forward from the completion page matches no branch, so the wizard keeps
                // its own choice of e.Page.
                if (e.PrevPage == _WelcomePage)
                {
                    e.Page = _CredentialsPage;
                    _CredentialsContent.InitializeOnSwitch();
                }

                if (e.PrevPage == _CredentialsPage)
                {
                    e.Page = _XmlPage;
                    _XmlContent.InitializeOnSwitch();
                }
                
                if (e.PrevPage == _XmlPage)
                {
                    e.Page = _CompletionPage;
                    _CompletionContent.InitializeOnSwitch();
                }
            }
            
            if (e.Direction == Direction.Backward)
            {
                if (e.PrevPage == _CompletionPage)
                {
                    e.Page = _XmlPage;
                    _XmlContent.InitializeOnSwitch();
                }
                
                if (e.PrevPage == _XmlPage)
                {
                    e.Page = _CredentialsPage;
                    _CredentialsContent.InitializeOnSwitch();
                }
                
                // Going back from the credentials page is cancelled, so the user cannot return to
                // the welcome page.
                if (e.PrevPage == _CredentialsPage)
                {
                    e.Cancel = true;
                }
            }
        }

        private WizardPageContent _CredentialsContent;
        private WizardPage _CredentialsPage;

        private WizardPageContent _XmlContent;
        private WizardPage _XmlPage;

        private WizardPageContent _CompletionContent;

        /// <summary>
        /// Creates the credentials and XML pages here, reuses the caller's welcome and completion
        /// pages, and returns the credentials page as the first page shown.
        /// </summary>
        public WizardPage InitPages(WizardPageCollection _wpc, BaseWizardPage _welcomePage, BaseWizardPage _completionPage)
        {
            _WelcomePage = _welcomePage;
            _CompletionPage = _completionPage;

            // Clearing first stops a repeated call from leaving duplicate pages in the collection.
            _wpc.Clear();

            _CredentialsContent = new WizardGenericPage1Credentials();
            _CredentialsPage = new WizardPage();
            _CredentialsPage.Text = _CredentialsContent.PageText;
            _CredentialsPage.Controls.Add(_CredentialsContent);
            _CredentialsContent.Initialize(_DoSyncModuleConfiguration, this);

            _XmlContent = new WizardGenericPage2Xml();
            _XmlPage = new WizardPage();
            _XmlPage.Text = _XmlContent.PageText;
            _XmlPage.Controls.Add(_XmlContent);
            _XmlContent.Initialize(_DoSyncModuleConfiguration, this);

            _CompletionContent = new WizardGenericPage3Completion();
            _CompletionPage.Text = _CompletionContent.PageText;
            _CompletionPage.Controls.Add(_CompletionContent);
            _CompletionContent.Initialize(_DoSyncModuleConfiguration, this);

            _wpc.Add(_WelcomePage);
            _wpc.Add(_CredentialsPage);
            _wpc.Add(_XmlPage);
            _wpc.Add(_CompletionPage);
            // The returned first page gets the same switch initialization that PageChanging would
            // give it.
            _CredentialsContent.InitializeOnSwitch();

            return _CredentialsPage;
        }

        /* ReadMode, module specific */
        public bool AllowAquaTemplateEdit
        {
            get
            {
                return false;
            }
        }

        public bool AllowSyncAquaTemplateEdit
        {
            get
            {
                return false;
            }
        }

        private void PrepareForSave()
        {
            // Serializes the current SpecificConfiguration back into ConfigurationXml, so the save
            // sends its present state.
            _DoSyncModuleConfiguration.GetSyncModuleConfiguration().ConfigurationXml = _DoSyncModuleConfiguration.SpecificConfiguration.GetXml();
        }

        public IList<string> Finish()
        {
            PrepareForSave();
            
            // NoRetries allows only one attempt, and a stored remote error is rethrown, so a
            // failed save comes out of Finish as an exception.
            return RemoteCall.Execute<IList<string>>(
                () => InterfaceManager.SyncConfigurationManager.SaveSync(_DoSyncModuleConfiguration.GetSyncModuleConfiguration()),
                RemoteCallParameters.NoRetries);
        }
    }
}
