/*
 * Builds a copy of an existing sync for editing. It looks up the sync by id and copies its module
 * type, customer, project, folder, interval, configuration XML and name into a new inactive
 * configuration. That configuration is handed to the Jira copy content. The Save button follows
 * the content's IsSaveEnabled through its change event, and only a successful SaveClicked closes
 * the form with OK.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using aqua.Dto.Sync;

using DevExpress.XtraEditors;

using aquaSyncConfiguration.Controls.Copy;
using aquaSyncConfiguration.Controls.Wizard.Jira;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.ManagerClasses;
using aquaSyncConfiguration.Properties;

namespace aquaSyncConfiguration.Forms
{
    /// <summary>
    /// Copies a sync: the copy starts with the configuration of the original (inactive, as a new
    /// sync) and is edited in the copy content of its type; Save stores it as a new sync.
    /// </summary>
    public class FormCopySyncConfiguration : XtraForm
    {
        private CopyDialogContent _CopyDialogContent;
        private SimpleButton _SimpleButtonSave;
        private SimpleButton _SimpleButtonCancel;
        private Panel _PanelButtons;

        public FormCopySyncConfiguration(int _syncId)
        {
            // First throws if no loaded sync has this id. The Id is not carried over into the new
            // object, so the copy is a new configuration.
            DoSyncModuleConfiguration original = SyncSyncManager.GetInstance().SyncModuleConfigurations.First(c => c.Id == _syncId);
            SyncModuleConfiguration source = original.GetSyncModuleConfiguration();
            SyncModuleConfiguration copy = new SyncModuleConfiguration()
            {
                SyncModuleType = source.SyncModuleType,
                CustomerId = source.CustomerId,
                ProjectId = source.ProjectId,
                FolderId = source.FolderId,
                SyncInterval = source.SyncInterval,
                ConfigurationXml = source.ConfigurationXml,
                Name = source.Name,
                Active = false
            };

            // Created before InitializeComponent, which sets its Dock and adds it to the form; in
            // the other order that step would hit a null field.
            _CopyDialogContent = new CopyDialogContentJira();
            InitializeComponent();
            Text = "Copy Sync - " + original.Name;

            // Subscribed before Initialize so that changes raised while it loads reach the button.
            // The line after sets the starting state in case no event fires.
            _CopyDialogContent.IsSaveEnabledChanged += new EventHandler(this._CopyDialogContent_IsSaveEnabledChanged);
            _CopyDialogContent.Initialize(new DoSyncModuleConfiguration(copy));
            _SimpleButtonSave.Enabled = _CopyDialogContent.IsSaveEnabled;
        }

        private void InitializeComponent()
        {
            this._SimpleButtonSave = new SimpleButton();
            this._SimpleButtonCancel = new SimpleButton();
            this._PanelButtons = new Panel();
            this.SuspendLayout();
            //
            // _CopyDialogContent
            //
            this._CopyDialogContent.Dock = DockStyle.Fill;
            //
            // _SimpleButtonSave
            //
            this._SimpleButtonSave.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this._SimpleButtonSave.Location = new Point(504, 8);
            this._SimpleButtonSave.Size = new Size(90, 26);
            this._SimpleButtonSave.Text = "Save";
            this._SimpleButtonSave.Click += new EventHandler(this._SimpleButtonSave_Click);
            //
            // _SimpleButtonCancel
            //
            this._SimpleButtonCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this._SimpleButtonCancel.DialogResult = DialogResult.Cancel;
            this._SimpleButtonCancel.Location = new Point(600, 8);
            this._SimpleButtonCancel.Size = new Size(90, 26);
            this._SimpleButtonCancel.Text = "Cancel";
            //
            // _PanelButtons
            //
            this._PanelButtons.Size = new Size(700, 42);
            this._PanelButtons.Controls.Add(this._SimpleButtonSave);
            this._PanelButtons.Controls.Add(this._SimpleButtonCancel);
            this._PanelButtons.Dock = DockStyle.Bottom;
            //
            // FormCopySyncConfiguration
            //
            this.CancelButton = this._SimpleButtonCancel;
            this.ClientSize = new Size(700, 560);
            this.Controls.Add(this._CopyDialogContent);
            this.Controls.Add(this._PanelButtons);
            this.Icon = Resources.aqua_sync_icons;
            this.Name = "FormCopySyncConfiguration";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }

        private void _CopyDialogContent_IsSaveEnabledChanged(object sender, EventArgs e)
        {
            _SimpleButtonSave.Enabled = _CopyDialogContent.IsSaveEnabled;
        }

        private void _SimpleButtonSave_Click(object sender, EventArgs e)
        {
            // On false the form stays open and the copy's edits are kept.
            if (_CopyDialogContent.SaveClicked())
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        }
    }
}
