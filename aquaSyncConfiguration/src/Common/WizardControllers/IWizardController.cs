/*
 * Contract for a wizard controller: it receives a sync module configuration, adds pages to a
 * DevExpress wizard between given welcome and completion pages, and reacts to page changes.
 */
using DevExpress.XtraWizard;
using System.Collections.Generic;
namespace aquaSyncConfiguration.Common.WizardControllers
{
    public interface IWizardController
    {
        void Init(Do.DoSyncModuleConfiguration _syncModuleConfiguration);
        void PageChanging(object sender, WizardPageChangingEventArgs e);
        WizardPage InitPages(WizardPageCollection _wpc, BaseWizardPage _welcomePage, BaseWizardPage _completionPage);
        bool AllowAquaTemplateEdit
        {
            get;
        }
        bool AllowSyncAquaTemplateEdit
        {
            get;
        }
        /// <summary>
        /// Completes the wizard and returns a list of strings to the caller.
        /// </summary>
        IList<string> Finish();
    }
}
