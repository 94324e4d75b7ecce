/*
 * Runs a DevExpress wizard that either builds a new sync configuration or reopens a stored one for
 * editing. Choosing a sync type creates a fresh configuration and a matching controller, which
 * places its own pages between the welcome and completion pages. In edit mode the combo box is
 * locked and the stored configuration goes straight to the controller. Page changes are handed to
 * the controller, and Finish asks it to save, keeping the wizard open while it lists the failures.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using aqua.Dto.Sync;

using DevExpress.XtraEditors;
using DevExpress.XtraWizard;

using log4net;

using aquaSyncConfiguration.Common.WizardControllers;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.ManagerClasses;
using aquaSyncConfiguration.Properties;

namespace aquaSyncConfiguration.Forms
{
    /// <summary>
    /// The wizard that creates a sync or edits one. A new sync starts on the welcome page, where
    /// the sync type is chosen; an existing sync starts on the first page of its type. The pages
    /// between welcome and completion come from the controller of the sync type: the Jira wizard
    /// for "Jira Soap" and "Jira Rest", the generic XML wizard otherwise. Finish saves through the
    /// controller; refused saves are listed and the wizard stays open.
    /// </summary>
    public class NewSyncWizardForm : XtraForm
    {
        private static ILog _Log = LogManager.GetLogger(typeof(NewSyncWizardForm));

        private WizardControl _WizardControl;
        private WelcomeWizardPage _WelcomePage;
        private CompletionWizardPage _CompletionPage;
        private LabelControl _LabelWelcome;
        private LabelControl _LabelSyncType;
        private ComboBox _ComboBoxSyncType;

        private DoSyncModuleConfiguration _DoSyncModuleConfiguration;
        private IWizardController _WizardController;

        /// <summary>
        /// Creates a new sync.
        /// </summary>
        public NewSyncWizardForm()
        {
            InitializeComponent();
            Text = "New Sync";

            IList<SyncModuleType> types = SyncSyncManager.GetInstance().SyncModuleTypes;
            foreach (SyncModuleType type in types)
            {
                _ComboBoxSyncType.Items.Add(type);
            }
            // Prefers the type named exactly "Jira Rest", else the first one listed. With an empty
            // list this is null, the selection stays unchanged and no controller is built.
            SyncModuleType preselected = types.FirstOrDefault(t => t.Name == "Jira Rest") ?? types.FirstOrDefault();
            // Selecting the type builds the controller and its pages.
            _ComboBoxSyncType.SelectedItem = preselected;
        }

        /// <summary>
        /// Edits the sync with the given id; its type cannot be changed.
        /// </summary>
        public NewSyncWizardForm(int _syncId)
        {
            InitializeComponent();

            // First throws InvalidOperationException when no stored configuration has this id.
            _DoSyncModuleConfiguration = SyncSyncManager.GetInstance().SyncModuleConfigurations.First(c => c.Id == _syncId);
            Text = "Edit Sync - " + _DoSyncModuleConfiguration.Name;
            // Disabled before the item is selected, so the SelectedIndexChanged handler returns
            // early instead of replacing the stored configuration with an empty new one; the
            // controller is built explicitly below instead.
            _ComboBoxSyncType.Enabled = false;
            _ComboBoxSyncType.Items.Add(_DoSyncModuleConfiguration.SyncModuleType);
            _ComboBoxSyncType.SelectedIndex = 0;

            WizardPage firstPage = _InitController();
            _WizardControl.SelectedPage = firstPage;
        }

        private void InitializeComponent()
        {
            this._WizardControl = new WizardControl();
            this._WelcomePage = new WelcomeWizardPage();
            this._CompletionPage = new CompletionWizardPage();
            this._LabelWelcome = new LabelControl();
            this._LabelSyncType = new LabelControl();
            this._ComboBoxSyncType = new ComboBox();
            ((ISupportInitialize)(this._WizardControl)).BeginInit();
            this.SuspendLayout();
            //
            // _LabelWelcome
            //
            this._LabelWelcome.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
            this._LabelWelcome.Location = new Point(20, 20);
            this._LabelWelcome.Size = new Size(600, 40);
            this._LabelWelcome.Text = "This wizard configures a synchronization between an aqua project and a remote system. Choose the type of the sync and press Next.";
            //
            // _LabelSyncType
            //
            this._LabelSyncType.Location = new Point(20, 78);
            this._LabelSyncType.Size = new Size(100, 20);
            this._LabelSyncType.Text = "Sync type:";
            //
            // _ComboBoxSyncType
            //
            this._ComboBoxSyncType.DisplayMember = "Name";
            this._ComboBoxSyncType.DropDownStyle = ComboBoxStyle.DropDownList;
            this._ComboBoxSyncType.Location = new Point(130, 75);
            this._ComboBoxSyncType.Size = new Size(250, 22);
            this._ComboBoxSyncType.SelectedIndexChanged += new EventHandler(this._ComboBoxSyncType_SelectedIndexChanged);
            //
            // _WelcomePage
            //
            this._WelcomePage.Controls.Add(this._LabelWelcome);
            this._WelcomePage.Controls.Add(this._LabelSyncType);
            this._WelcomePage.Controls.Add(this._ComboBoxSyncType);
            this._WelcomePage.Text = "Welcome to the Sync Wizard";
            //
            // _WizardControl
            //
            this._WizardControl.Dock = DockStyle.Fill;
            this._WizardControl.Pages.Add(this._WelcomePage);
            this._WizardControl.Pages.Add(this._CompletionPage);
            this._WizardControl.SelectedPageChanging += new WizardPageChangingEventHandler(this._WizardControl_SelectedPageChanging);
            this._WizardControl.FinishClick += new CancelEventHandler(this._WizardControl_FinishClick);
            this._WizardControl.CancelClick += new CancelEventHandler(this._WizardControl_CancelClick);
            //
            // NewSyncWizardForm
            //
            this.ClientSize = new Size(1000, 720);
            this.Controls.Add(this._WizardControl);
            this.Icon = Resources.aqua_sync_icons;
            this.MinimumSize = new Size(800, 600);
            this.Name = "NewSyncWizardForm";
            this.StartPosition = FormStartPosition.CenterParent;
            ((ISupportInitialize)(this._WizardControl)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Picks the controller for the sync type and lets it build its pages.
        /// </summary>
        private WizardPage _InitController()
        {
            // The comparison is exact and case-sensitive: "Jira Soap" and "Jira Rest" share the
            // Jira controller, and every other name, however spelled, gets the generic controller.
            string typeName = _DoSyncModuleConfiguration.SyncModuleType.Name;
            if (typeName == "Jira Soap" || typeName == "Jira Rest")
            {
                _WizardController = new JiraWizardController();
            }
            else
            {
                _WizardController = new GenericWizardController();
            }
            _WizardController.Init(_DoSyncModuleConfiguration);
            // The controller gets the page collection and the two fixed pages to put its own pages
            // between, and returns the page the wizard should start on.
            return _WizardController.InitPages(_WizardControl.Pages, _WelcomePage, _CompletionPage);
        }

        /// <summary>
        /// A new sync of the chosen type replaces the one built for the previous choice.
        /// </summary>
        private void _ComboBoxSyncType_SelectedIndexChanged(object sender, EventArgs e)
        {
            SyncModuleType type = _ComboBoxSyncType.SelectedItem as SyncModuleType;
            if (type == null || !_ComboBoxSyncType.Enabled)
            {
                return;
            }
            // The previous type's configuration is dropped, so anything entered for it is lost.
            _DoSyncModuleConfiguration = new DoSyncModuleConfiguration();
            _DoSyncModuleConfiguration.SyncModuleType = type;
            _DoSyncModuleConfiguration.InitializeNewSpecificConfig();
            // The completion page keeps no content of the previous type's controller.
            foreach (Control control in _CompletionPage.Controls.Cast<Control>().ToList())
            {
                control.Dispose();
            }
            _CompletionPage.Controls.Clear();
            _InitController();
            _WizardControl.SelectedPage = _WelcomePage;
        }

        private void _WizardControl_SelectedPageChanging(object sender, WizardPageChangingEventArgs e)
        {
            // Before a controller exists, page moves pass through without any check.
            if (_WizardController != null)
            {
                _WizardController.PageChanging(sender, e);
            }
        }

        private void _WizardControl_FinishClick(object sender, CancelEventArgs e)
        {
            IList<string> failures = _WizardController.Finish();
            if (failures != null && failures.Count > 0)
            {
                _Log.Info("Saving the sync failed: " + string.Join("; ", failures));
                using (FormFinishFailure formFinishFailure = new FormFinishFailure(failures.ToArray()))
                {
                    formFinishFailure.ShowDialog(this);
                }
                // Cancelling the finish keeps the wizard open, so the entries can be corrected and
                // Finish pressed again.
                e.Cancel = true;
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void _WizardControl_CancelClick(object sender, CancelEventArgs e)
        {
            // Any answer other than Yes cancels the close and keeps the wizard open.
            if (XtraMessageBox.Show(this, SyncConfGlobalStrings.WizardConfirmCancel_Text, SyncConfGlobalStrings.WizardConfirmCancel_Caption,
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
            {
                e.Cancel = true;
                return;
            }
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
