/*
 * A base Windows Forms control for wizard page content, which subclasses fill in. Initialize
 * supplies the shared configuration and controller, and InitializeOnSwitch lets a page refresh
 * itself. The Allow flags pass through to the hosting DevExpress wizard page, so they only work
 * once the control sits inside one.
 */
using System.Windows.Forms;
using System.ComponentModel;

using DevExpress.XtraEditors;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.Common.WizardControllers;

namespace aquaSyncConfiguration.Controls.Wizard {
    public class WizardPageContent : UserControl {
        /// <summary>
        /// These stay null until Initialize runs, so subclasses should not read them in their
        /// constructors.
        /// </summary>
        protected DoSyncModuleConfiguration _DoSyncModuleConfiguration;
        protected IDoSpecificConfiguration _SpecificConfiguration;
        protected IWizardController _WizardController;

        public WizardPageContent() {
        }

        /// <summary>
        /// If the parent is not a BaseWizardPage, the getter returns false and the setter does
        /// nothing.
        /// </summary>
        protected bool AllowNext {
            get { 
                var temp = Parent as DevExpress.XtraWizard.BaseWizardPage;
                return (temp != null) && (temp.AllowNext); }
            set { var temp = Parent as DevExpress.XtraWizard.BaseWizardPage;
                if (temp != null) { temp.AllowNext = value; }; }
        }

        protected bool AllowBack {
            get { var temp = Parent as DevExpress.XtraWizard.BaseWizardPage;
                return (temp != null) && (temp.AllowBack); }
            set { var temp = Parent as DevExpress.XtraWizard.BaseWizardPage;
                if (temp != null) { temp.AllowBack = value; }; }
        }

        protected bool AllowFinish {
            get { var temp = Parent as DevExpress.XtraWizard.BaseWizardPage;
                return (temp != null) && (temp.AllowFinish); }
            set { var temp = Parent as DevExpress.XtraWizard.BaseWizardPage;
                if (temp != null) { temp.AllowFinish = value; }; }
        }

        /// <summary>
        /// Browsable(true) shows this property in the designer's property grid.
        /// </summary>
        [Browsable(true)]
        public string PageText { get; set; }

        /// <summary>
        /// Hands the page its configuration and controller; the controller calls it once when it
        /// builds the pages.
        /// </summary>
        public virtual void Initialize(DoSyncModuleConfiguration _doSyncModuleConfiguration, IWizardController _wizardController) {
            _WizardController = _wizardController;
            _DoSyncModuleConfiguration = _doSyncModuleConfiguration;
            // This keeps the reference as it is now, so a later replacement on the configuration
            // is not picked up; a null configuration throws here.
            _SpecificConfiguration = _doSyncModuleConfiguration.SpecificConfiguration;
        }

        /// <summary>
        /// Called each time the wizard switches to this page, so it can refresh what it shows.
        /// </summary>
        public virtual void InitializeOnSwitch() {
        }

    }
}
