/*
 * Lets the user pick an aqua project for the sync configuration from the projects held by
 * SyncProjectManager, with the combo's EditValue bound to the configuration's ProjectId.
 * Initialize must run first to store the configuration; InitializeOnSwitch then rebuilds the list
 * and attaches it each time the page is shown.
 */
using aquaSyncConfiguration.Common.WizardControllers;
using aquaSyncConfiguration.Do;
using System.Windows.Forms;

namespace aquaSyncConfiguration.Controls.Wizard.Generic
{
    public partial class WizardGenericPage1Credentials : WizardPageContent
    {
        public WizardGenericPage1Credentials()
        {
            this.InitializeComponent();

            this.Dock = DockStyle.Fill;
        }

        public override void Initialize(DoSyncModuleConfiguration _doSyncModuleConfiguration, IWizardController _wizardController)
        {
            _WizardController = _wizardController;
            _DoSyncModuleConfiguration = _doSyncModuleConfiguration;

            // Next stays enabled whether or not a project has been chosen.
            AllowNext = true;
        }

        public override void InitializeOnSwitch()
        {
            // The items are refilled before the configuration is attached, so the ProjectId that
            // the binding pushes into the combo has entries to match.
            this.InitializeAquaProjects();

            _BindingSourceSyncConfig.DataSource = _DoSyncModuleConfiguration;

            // Back is disabled each time the page is shown.
            AllowBack = false;
        }

        private void InitializeAquaProjects()
        {
            _ImageComboBoxEditAquaProject.Properties.Items.Clear();

            foreach (var project in ManagerClasses.SyncProjectManager.GetInstance().Projects)
            {
                _ImageComboBoxEditAquaProject.Properties.Items.Add(new DevExpress.XtraEditors.Controls.ImageComboBoxItem()
                {
                    Description = project.Name,
                    Value = project.Id
                });
            }
        }
    }
}
