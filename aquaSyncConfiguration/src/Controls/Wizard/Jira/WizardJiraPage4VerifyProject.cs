/*
 * A wizard page that loads the Jira project configuration, the Jira issue screen fields and the
 * aqua project configuration on a background thread, showing a Done or Failed result for each
 * step. Initialize stores the controller and configuration and disables Next. InitializeOnSwitch,
 * while the controller's flag is set, locks navigation, hides the result and later-step labels and
 * starts the worker. The worker calls three controller steps in order, pushes each label update to
 * the UI thread, and on success clears the flag and re-enables Back and Next.
 */
using log4net;
using System;
using System.Windows.Forms;
using aquaSyncConfiguration.Do.Jira;
using aquaSyncConfiguration.Common.WizardControllers;
using aquaSyncConfiguration.Do;

namespace aquaSyncConfiguration.Controls.Wizard.Jira
{
    public partial class WizardJiraPage4VerifyProject : WizardPageContent
    {
        private static ILog _Log = LogManager.GetLogger(typeof(WizardJiraPage4VerifyProject));

        private DoJiraConfiguration _DoJiraConfiguration;
        private JiraWizardController _JiraWizardController;

        public WizardJiraPage4VerifyProject()
        {
            InitializeComponent();
        }

        public override void Initialize(DoSyncModuleConfiguration _doSyncModuleConfiguration, IWizardController _wizardController)
        {
            this._WizardController = _wizardController;
            // The cast throws InvalidCastException if the controller passed in is not a
            // JiraWizardController.
            this._JiraWizardController = (JiraWizardController) _wizardController;

            this._DoSyncModuleConfiguration = _doSyncModuleConfiguration;
            // A non-null SpecificConfiguration of any other type makes this cast throw.
            this._DoJiraConfiguration = (DoJiraConfiguration)_doSyncModuleConfiguration.SpecificConfiguration;

            // Next stays disabled until the background load finishes successfully.
            this.AllowNext = false;
        }

        public override void InitializeOnSwitch()
        {
            // The flag is cleared only after a successful load, so switching back to this page
            // later does not reload; after a failure it stays set and the load runs again on the
            // next switch.
            if (this._JiraWizardController.EnabledProjectFieldInitialization)
            {
                this.AllowBack = false;
                this.AllowNext = false;

                // These labels are made visible one by one from the worker as each step completes.
                this._LabelJiraProjectResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                
                this._LabelJiraScreens.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                this._LabelJiraScreensResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;

                this._LabelAquaProject.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
                this._LabelAquaProjectResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;

                this._LabelItemStatus.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;

                // RunWorkerAsync throws InvalidOperationException if the worker is still busy.
                this._BackgroundWorker.RunWorkerAsync();
            }
        }

        private void _BackgroundWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            // Tracks which result label to mark Failed; it is advanced only after the previous
            // step returns, so an exception is reported against the step that was running.
            var currentLabel = this._LabelJiraProjectResult;

            try
            {
                _Log.Debug("About to initialize dictionaries (dropdown field values)");
                this._JiraWizardController.InitializeDictionaries();

                currentLabel = this._LabelJiraScreensResult;

                // Invoke runs the update on the UI thread and blocks the worker until it finishes,
                // since controls cannot be touched from the worker thread.
                this.Invoke(new MethodInvoker(() => {
                    this._LabelJiraProjectResult.Text = "Done";
                    this._LabelJiraProjectResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

                    this._LabelJiraScreens.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                }));

           
                _Log.Debug("About to initialize type screens");
                this._JiraWizardController.ApplyTypeScreenFields();


                currentLabel = this._LabelAquaProjectResult;

                this.Invoke(new MethodInvoker(() => {
                    this._LabelJiraScreensResult.Text = "Done";
                    this._LabelJiraScreensResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

                    this._LabelAquaProject.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                }));


                this._JiraWizardController.InitializeAquaProject();

                currentLabel = this._LabelAquaProjectResult;

                this.Invoke(new MethodInvoker(() => {
                    this._LabelAquaProjectResult.Text = "Done";
                    this._LabelAquaProjectResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                }));

                this.Invoke(new MethodInvoker(() => {
                    this._LabelAquaProjectResult.Text = "Done";
                    this._LabelAquaProjectResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

                    this._LabelItemStatus.Text = "Project configuration read successfully";
                    this._LabelItemStatus.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

                    // Clearing the flag here stops later switches to this page from repeating the
                    // load.
                    this._JiraWizardController.EnabledProjectFieldInitialization = false;
                    this.AllowBack = true;
                    this.AllowNext = true;

                }));
            }

            catch (Exception _Exception)
            {
                // Any exception from a step lands here; Next stays disabled, so the user can only
                // go back.
                this.Invoke(new MethodInvoker(() =>
                {
                    currentLabel.Text = "Failed";
                    currentLabel.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

                    this._LabelItemStatus.Text = _Exception.Message;
                    this._LabelItemStatus.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
                    this.AllowBack = true;

                    _Log.Error(_Exception);
                }));
            }
        }
    }
}
