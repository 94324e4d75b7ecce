/*
 * Loads the Jira workflow transitions for the configured project and issue type on a background
 * thread, then reports success or failure in labels. Initialize stores the configuration and
 * controller and blocks Next. InitializeOnSwitch starts the worker only while the controller's
 * EnabledTransitionInitialization flag is set, and locks Back and Next until the worker finishes.
 * The worker sends every label and button change back to the UI thread through Invoke.
 */
using aquaSyncConfiguration.Common.WizardControllers;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.Do.Jira;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;
using log4net;
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace aquaSyncConfiguration.Controls.Wizard.Jira;

public partial class WizardJiraPage8Transitions : WizardPageContent
{
    private static readonly ILog _Log = LogManager.GetLogger(typeof(WizardJiraPage8Transitions));

    private DoJiraConfiguration _DoJiraConfiguration = null;

    private JiraWizardController _JiraWizardController = null;

    public WizardJiraPage8Transitions()
    {
        InitializeComponent();
    }

    public override void Initialize(DoSyncModuleConfiguration _doSyncModuleConfiguration, IWizardController _wizardController)
    {
        _WizardController = _wizardController;
        // These casts expect a JiraWizardController and a DoJiraConfiguration; any other type
        // throws InvalidCastException here.
        _JiraWizardController = (JiraWizardController)_wizardController;
        _DoSyncModuleConfiguration = _doSyncModuleConfiguration;
        _DoJiraConfiguration = (DoJiraConfiguration)_doSyncModuleConfiguration.SpecificConfiguration;
        AllowNext = false;
    }

    public override void InitializeOnSwitch()
    {
        // Once a load has succeeded the flag is false, so the page keeps its earlier result and
        // Back/Next state.
        if (_JiraWizardController.EnabledTransitionInitialization)
        {
            AllowBack = false;
            AllowNext = false;
            _LabelJiraWorkflowResult.Visibility = LayoutVisibility.Never;
            _LabelItemStatus.Visibility = LayoutVisibility.Never;
            _BackgroundWorker.RunWorkerAsync();
        }
    }

    private void _BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
    {
        SimpleLabelItem currentLabel = _LabelJiraWorkflowResult;

        try
        {
            _JiraWizardController.GetTransitionsForProjectAndIssueType(_DoJiraConfiguration.JiraProjectKey, _DoJiraConfiguration.DoJiraIssueTypeSyncConfiguration.JiraIssueTypeId);
            currentLabel = _LabelJiraWorkflowResult;
            // Controls belong to the UI thread, so updates go through Invoke, which blocks the
            // worker until they have run.
            this.Invoke(new MethodInvoker(() =>
            {
                _LabelJiraWorkflowResult.Text = "Done";
                _LabelJiraWorkflowResult.Visibility = LayoutVisibility.Always;
                _LabelItemStatus.Text = "Jira workflow configuration read successfully";
                _LabelItemStatus.Visibility = LayoutVisibility.Always;
                // Clearing the flag means switching back to this page later does not reload the
                // workflow.
                _JiraWizardController.EnabledTransitionInitialization = false;
                AllowBack = true;
                AllowNext = true;

            }));
        }
        catch (Exception ex)
        {
            // Next stays disabled and the flag stays set, so switching to this page again retries
            // the load.
            this.Invoke(new MethodInvoker(() =>
            {
                currentLabel.Text = "Failed";
                currentLabel.Visibility = LayoutVisibility.Always;
                _LabelItemStatus.Text = "Failed to read the configuration\nPlease make sure the Jira user has administrative privileges.\nException:" + ex.Message;
                _Log.Error("Exception occured on Jira page 8.", ex);
                _LabelItemStatus.Visibility = LayoutVisibility.Always;
                AllowBack = true;

            }));
        }
    }
}
