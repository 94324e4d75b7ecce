/*
 * Lets the user edit the module's specific configuration as raw XML text inside the wizard. The
 * page keeps the wizard's Back and Next flags in step with the editor. Any edit blocks both until
 * the text is committed. A successful commit writes the XML back into the configuration object and
 * then allows only Next. Initialize must run before InitializeOnSwitch, which reads the
 * configuration stored by Initialize.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;

using log4net;

using aquaSyncConfiguration.Common.WizardControllers;
using aquaSyncConfiguration.Do;

namespace aquaSyncConfiguration.Controls.Wizard.Generic
{
    /// <summary>
    /// Page for editing the configuration as raw text XML.
    /// </summary>
    public class WizardGenericPage2Xml : WizardPageContent
    {
        #region CTor
        /// <summary>
        /// CTor.
        /// </summary>
        public WizardGenericPage2Xml()
        {
            InitializeComponent();

            Dock = DockStyle.Fill;
        }
        #endregion

        #region Public methods
        public override void Initialize(DoSyncModuleConfiguration _doSyncModuleConfiguration, IWizardController _wizardController)
        {
            // Keeps both references for the switch and commit handlers; no XML is loaded yet.
            this._WizardController = _wizardController;
            this._DoSyncModuleConfiguration = _doSyncModuleConfiguration;

            AllowNext = true;
        }

        public override void InitializeOnSwitch()
        {
            // Reloads the text from the configuration on every switch, so uncommitted edits from
            // an earlier visit are replaced.
            _MemoEditXml.EditValue = _DoSyncModuleConfiguration.SpecificConfiguration.GetXml();
            // The flags and the button are set after the text is loaded, so these values hold even
            // if loading the text raised the change handler.
            AllowNext = true;
            AllowBack = true;
            _ButtonCommitChanges.Enabled = false;
        }
        #endregion

        #region Events
        private void _ButtonCommitChanges_Click(object sender, EventArgs e)
        {
            // Any exception in this block lands in the catch and is reported as invalid XML,
            // including a failed cast when the configuration does not implement the update
            // interface.
            try
            {
                ((IUpdateableDoSpecificConfiguration)_DoSyncModuleConfiguration.SpecificConfiguration).UpdateFromXml((string)_MemoEditXml.EditValue);
                // After a successful commit Back stays blocked and only Next is allowed; the
                // button stays disabled until the next edit.
                AllowBack = false;
                AllowNext = true;
                _ButtonCommitChanges.Enabled = false;
            }
            catch (Exception ex)
            {
                // On failure the flags keep the values set by the last edit, so Back and Next stay
                // blocked until a commit succeeds.
                XtraMessageBox.Show(this, "The XML is invalid:\r\n" + ex.ToString(), "Cannot apply changes to XML", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void _MemoEditXml_EditValueChanging(object sender, ChangingEventArgs e)
        {
            // Runs on each edit, so the wizard cannot move on while there are uncommitted changes
            // in the editor.
            AllowBack = false;
            AllowNext = false;
            _ButtonCommitChanges.Enabled = true;
        }
        #endregion
        #region Private variables
        private static ILog _Log = LogManager.GetLogger(typeof(WizardGenericPage2Xml));
        #endregion
        #region Construction and Destruction
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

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
        #region Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._MemoEditXml = new DevExpress.XtraEditors.MemoEdit();
            this._ButtonCommitChanges = new DevExpress.XtraEditors.SimpleButton();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            ((System.ComponentModel.ISupportInitialize)(this._MemoEditXml.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _MemoEditXml
            // 
            this._MemoEditXml.Dock = System.Windows.Forms.DockStyle.Fill;
            this._MemoEditXml.Location = new System.Drawing.Point(0, 35);
            this._MemoEditXml.Name = "_MemoEditXml";
            this._MemoEditXml.Properties.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this._MemoEditXml.Properties.WordWrap = false;
            this._MemoEditXml.Size = new System.Drawing.Size(540, 397);
            this._MemoEditXml.TabIndex = 0;
            this._MemoEditXml.EditValueChanging += new DevExpress.XtraEditors.Controls.ChangingEventHandler(this._MemoEditXml_EditValueChanging);
            // 
            // _ButtonCommitChanges
            // 
            this._ButtonCommitChanges.Enabled = false;
            this._ButtonCommitChanges.Location = new System.Drawing.Point(5, 5);
            this._ButtonCommitChanges.Name = "_ButtonCommitChanges";
            this._ButtonCommitChanges.Size = new System.Drawing.Size(101, 23);
            this._ButtonCommitChanges.TabIndex = 1;
            this._ButtonCommitChanges.Text = "Commit changes";
            this._ButtonCommitChanges.Click += new System.EventHandler(this._ButtonCommitChanges_Click);
            // 
            // panelControl1
            // 
            this.panelControl1.Controls.Add(this._ButtonCommitChanges);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(540, 35);
            this.panelControl1.TabIndex = 2;
            // 
            // WizardGenericPage2Xml
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._MemoEditXml);
            this.Controls.Add(this.panelControl1);
            this.Name = "WizardGenericPage2Xml";
            this.PageText = "Edit configuration XML";
            this.Size = new System.Drawing.Size(540, 432);
            ((System.ComponentModel.ISupportInitialize)(this._MemoEditXml.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        /// <summary>
        /// Holds the XML text; its EditValue is cast to string when the commit button is clicked.
        /// </summary>
        private MemoEdit _MemoEditXml;
        private SimpleButton _ButtonCommitChanges;
        private PanelControl panelControl1;
        #endregion
    }
}
