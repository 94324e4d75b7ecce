/*
 * Runs the Jira wizard's verification steps on a background worker and reports each step's outcome
 * in a row of layout labels. The steps run in a fixed order: the credential check, Jira projects,
 * issue types, issue fields, then the aqua project and user refresh. Each step starts only after
 * the one before it returns, and each is marked Done through a blocking Invoke. The controller's
 * EnabledConnectionVerification flag is shared with other pages and decides whether a switch to
 * this page reruns the sequence; the flag is cleared only when every step succeeds.
 */
using System;
using System.Windows.Forms;

using DevExpress.XtraEditors;

using aquaSyncConfiguration.Common.WizardControllers;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.Do.Jira;
using aquaSyncConfiguration.ManagerClasses;
using System.ComponentModel;
using DevExpress.XtraLayout;
using System.Drawing;

namespace aquaSyncConfiguration.Controls.Wizard.Jira
{
	/// <summary>
	/// A wizard page that checks the Jira login and then loads projects, issue types, fields and
	/// aqua projects in order. Each step shows its own result label.
	/// </summary>
	public class WizardJiraPage2VerifyServer : WizardPageContent
	{
		/// <summary>
		/// Receives the JiraServer value produced by the credential check; it is the same object as
		/// the module configuration's SpecificConfiguration.
		/// </summary>
		DoJiraConfiguration _DoJiraConfiguration;
		/// <summary>
		/// Supplies the credential helper, the three Jira load steps and the flag that gates
		/// reruns.
		/// </summary>
		JiraWizardController _JiraWizardController;

		#region Init
		public WizardJiraPage2VerifyServer() : base()
		{
			InitializeComponent();
		}
		#endregion

		#region WizardPageContent implementation
		public override void Initialize(DoSyncModuleConfiguration _doSyncModuleConfiguration, IWizardController _wizardController)
		{
			_WizardController = _wizardController;
			// The cast throws if the page is used with a controller other than
			// JiraWizardController.
			_JiraWizardController = (JiraWizardController)_wizardController;
			_DoSyncModuleConfiguration = _doSyncModuleConfiguration;
			// This cast also throws unless the module's SpecificConfiguration is a
			// DoJiraConfiguration.
			_DoJiraConfiguration = (DoJiraConfiguration)_doSyncModuleConfiguration.SpecificConfiguration;

			// Next stays off until the verification on this page has succeeded.
			AllowNext = false;
		}

		/// <summary>
		/// Runs only while verification is enabled. Otherwise the page keeps the labels and button
		/// states from the earlier successful run.
		/// </summary>
		public override void InitializeOnSwitch()
		{
			// The flag stays true after a failed login or an exception, so the next switch reruns
			// every step from the start.
			if (_JiraWizardController.EnabledConnectionVerification)
			{
				// Both buttons stay locked while the worker runs. Back is released on failure, and
				// Next only on full success.
				this.AllowBack = false;
				this.AllowNext = false;

				// Hiding the result and later step labels lets a rerun start from a clean page.
				// _LabelConnection is not hidden, because it is the first step's caption.
				_LabelConnectionResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
				_LabelProjects.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
				_LabelProjectsResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
				_LabelIssueConfiguration.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
				_LabelIssueConfigurationResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
				_LabelFields.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
				_LabelFieldsResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
				_LayoutItemStatus.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
				_LabelAquaProjects.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;
				_LabelAquaProjectsResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Never;

				// The worker runs the checks off the UI thread. Every control change in DoWork
				// goes through Invoke, which blocks until the UI has applied it, so labels appear
				// in step order.
				_BackgroundWorker.RunWorkerAsync();
			}
		}

		/// <summary>
		/// No completion handler is wired, so this method reports every outcome itself. Exceptions
		/// are caught here and never reach the worker's Error result.
		/// </summary>
		private void _BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			// Tracks the result label of the step in progress, so the catch block marks that step
			// as Failed. It moves forward just before each next step starts.
			SimpleLabelItem currentLabel = _LabelConnectionResult;

			try
			{
				string jiraConnectionString;
				string message;
				
				// On success, message may still be non-null and is shown as a warning. On failure,
				// it becomes the status text.
				if (_JiraWizardController.JiraConfigurationHelper.CheckServerCredentials(out jiraConnectionString, out message))
				{
					// The label moves forward before the next step runs, so a throw from
					// InitializeJiraProjects marks the projects row Failed. If
					// InitializeIssueTypes throws, for example, the projects row reads Done and
					// the issue row reads Failed.
					currentLabel = _LabelProjectsResult;

					this.Invoke(new MethodInvoker(() =>
					{
						// The connection string returned by the check is stored in the
						// configuration on the UI thread.
						_DoJiraConfiguration.JiraServer = jiraConnectionString;

						// The credential check can succeed and still return a message. That
						// message is shown as a Warning with a tooltip instead of Success.
						if (message != null)
						{
							_LabelConnectionResult.Text = "Warning";
							// The success branch resets underline and tooltip. A rerun after an
							// exception in a later step can follow an earlier Warning, and without
							// this reset that run would keep the old warning look.
							_LabelConnectionResult.AppearanceItemCaption.FontStyleDelta = FontStyle.Underline;
							_LabelConnectionResult.OptionsToolTip.ToolTip = message;
							_LabelConnectionResult.OptionsToolTip.EnableIconToolTip = true;
						}
						else
						{
							_LabelConnectionResult.Text = "Success";
							_LabelConnectionResult.AppearanceItemCaption.FontStyleDelta = FontStyle.Regular;
							_LabelConnectionResult.OptionsToolTip.ToolTip = null;
							_LabelConnectionResult.OptionsToolTip.EnableIconToolTip = false;
						}

						_LabelConnectionResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
												
						// Each step's caption is shown before its work starts, so the user sees
						// which step is running.
						_LabelProjects.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
					}));

					// initalize the available Jira project list
					_JiraWizardController.InitializeJiraProjects();

					currentLabel = _LabelIssueConfigurationResult;

					this.Invoke(new MethodInvoker(() =>
					{
						_LabelProjectsResult.Text = "Done";						
						_LabelProjectsResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

						_LabelIssueConfiguration.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
					}));
					
					_JiraWizardController.InitializeIssueTypes();

					currentLabel = _LabelFieldsResult;

					this.Invoke(new MethodInvoker(() =>
					{
						_LabelIssueConfigurationResult.Text = "Done";						
						_LabelIssueConfigurationResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

						_LabelFields.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
					}));

					// initalize the available Jira fields list
					_JiraWizardController.InitializeIssueFields();

					currentLabel = _LabelAquaProjectsResult;

					this.Invoke(new MethodInvoker(() =>
					{
						_LabelFieldsResult.Text = "Done";						
						_LabelFieldsResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

						_LabelAquaProjects.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;
					}));

					// reload the projects and users for comparison
					SyncProjectManager.GetInstance().RefreshProjectsAndUsers();

					this.Invoke(new MethodInvoker(() =>
					{
						_LabelAquaProjectsResult.Text = "Done";						
						_LabelAquaProjectsResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

						_LabelStatus.Text = "Configuration read successfully";
						_LayoutItemStatus.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

						// This is the only place where Next becomes enabled.
						this.AllowBack = true;
						this.AllowNext = true;

						// disable connection verification
						// (conection needs to be verified only on the first switch to Page2)
						_JiraWizardController.EnabledConnectionVerification = false;
					}));
				}
				else
				{
					// In this path JiraServer is not written, so the configuration keeps its
					// earlier server value.
					this.Invoke(new MethodInvoker(() =>
					{
						_LabelConnectionResult.Text = "Failed";
						_LabelConnectionResult.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

						_LabelStatus.Text = message;
						_LayoutItemStatus.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

						// Next stays disabled after a failed login. Only going back to change the
						// credentials is allowed.
						this.AllowBack = true;
					}));
				} 
			}
			catch (Exception ex)
			{
				// The lambda reads currentLabel when it runs, and Invoke blocks, so the label
				// reflects the step that threw.
				this.Invoke(new MethodInvoker(() =>
				{
					currentLabel.Text = "Failed";
					currentLabel.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

					_LabelStatus.Text = ex.Message;
					// Logging happens inside the UI-thread callback, after the label has been
					// updated.
					_Log.Error("Exception occured on Jira Page 2.", ex);
					_LayoutItemStatus.Visibility = DevExpress.XtraLayout.Utils.LayoutVisibility.Always;

					// enable the back button again (it was disabled before the verification started)
					this.AllowBack = true;
				}));
			}
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Disposes the components container when there is one, then the base control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Builds a two-column layout. Step captions sit at x 0 and result labels at x 269, in rows
		/// 25 pixels apart starting at y 61. The default texts of the result labels are overwritten
		/// at run time. Only DoWork is wired on the worker.
		/// </summary>
		private void InitializeComponent()
		{
			this._LayoutControl = new DevExpress.XtraLayout.LayoutControl();
			this._LabelStatus = new DevExpress.XtraEditors.LabelControl();
			this._LabelInfo = new DevExpress.XtraEditors.LabelControl();
			this._LayoutGroupMain = new DevExpress.XtraLayout.LayoutControlGroup();
			this.emptySpaceItem1 = new DevExpress.XtraLayout.EmptySpaceItem();
			this._LabelConnection = new DevExpress.XtraLayout.SimpleLabelItem();
			this._LabelConnectionResult = new DevExpress.XtraLayout.SimpleLabelItem();
			this._LabelProjectsResult = new DevExpress.XtraLayout.SimpleLabelItem();
			this._LabelProjects = new DevExpress.XtraLayout.SimpleLabelItem();
			this._LabelIssueConfiguration = new DevExpress.XtraLayout.SimpleLabelItem();
			this._LabelIssueConfigurationResult = new DevExpress.XtraLayout.SimpleLabelItem();
			this.emptySpaceItem2 = new DevExpress.XtraLayout.EmptySpaceItem();
			this.emptySpaceItem3 = new DevExpress.XtraLayout.EmptySpaceItem();
			this._LabelFields = new DevExpress.XtraLayout.SimpleLabelItem();
			this._LabelFieldsResult = new DevExpress.XtraLayout.SimpleLabelItem();
			this._LayoutItemLabelInfo = new DevExpress.XtraLayout.LayoutControlItem();
			this._LabelAquaProjects = new DevExpress.XtraLayout.SimpleLabelItem();
			this._LabelAquaProjectsResult = new DevExpress.XtraLayout.SimpleLabelItem();
			this._LayoutItemStatus = new DevExpress.XtraLayout.LayoutControlItem();
			this._BackgroundWorker = new System.ComponentModel.BackgroundWorker();
			((System.ComponentModel.ISupportInitialize)(this._LayoutControl)).BeginInit();
			this._LayoutControl.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMain)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelConnection)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelConnectionResult)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelProjectsResult)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelProjects)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelIssueConfiguration)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelIssueConfigurationResult)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelFields)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelFieldsResult)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemLabelInfo)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelAquaProjects)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelAquaProjectsResult)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemStatus)).BeginInit();
			this.SuspendLayout();
			// 
			// _LayoutControl
			// 
			this._LayoutControl.AllowCustomization = false;
			this._LayoutControl.Controls.Add(this._LabelStatus);
			this._LayoutControl.Controls.Add(this._LabelInfo);
			this._LayoutControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this._LayoutControl.Location = new System.Drawing.Point(0, 0);
			this._LayoutControl.Name = "_LayoutControl";
			this._LayoutControl.OptionsCustomizationForm.DesignTimeCustomizationFormPositionAndSize = new System.Drawing.Rectangle(917, 253, 250, 350);
			this._LayoutControl.Root = this._LayoutGroupMain;
			this._LayoutControl.Size = new System.Drawing.Size(724, 404);
			this._LayoutControl.TabIndex = 16;
			this._LayoutControl.Text = "layoutControl1";
			// 
			// _LabelStatus
			// 
			this._LabelStatus.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F);
			this._LabelStatus.Appearance.Options.UseFont = true;
			this._LabelStatus.Appearance.Options.UseTextOptions = true;
			this._LabelStatus.Appearance.TextOptions.WordWrap = DevExpress.Utils.WordWrap.Wrap;
			this._LabelStatus.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
			this._LabelStatus.Location = new System.Drawing.Point(12, 223);
			this._LabelStatus.Name = "_LabelStatus";
			this._LabelStatus.Size = new System.Drawing.Size(700, 21);
			this._LabelStatus.StyleController = this._LayoutControl;
			this._LabelStatus.TabIndex = 5;
			this._LabelStatus.Text = "_LabelStatus";
			// 
			// _LabelInfo
			// 
			this._LabelInfo.Appearance.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._LabelInfo.Appearance.Options.UseFont = true;
			this._LabelInfo.Location = new System.Drawing.Point(12, 12);
			this._LabelInfo.Name = "_LabelInfo";
			this._LabelInfo.Size = new System.Drawing.Size(683, 21);
			this._LabelInfo.StyleController = this._LayoutControl;
			this._LabelInfo.TabIndex = 4;
			this._LabelInfo.Text = "Please wait while the wizard verifies the Jira connection and reads the issue and" +
    " field configuration.";
			// 
			// _LayoutGroupMain
			// 
			this._LayoutGroupMain.AppearanceItemCaption.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this._LayoutGroupMain.AppearanceItemCaption.Options.UseFont = true;
			this._LayoutGroupMain.CustomizationFormText = "Root";
			this._LayoutGroupMain.EnableIndentsWithoutBorders = DevExpress.Utils.DefaultBoolean.False;
			this._LayoutGroupMain.GroupBordersVisible = false;
			this._LayoutGroupMain.Items.AddRange(new DevExpress.XtraLayout.BaseLayoutItem[] {
            this.emptySpaceItem1,
            this._LabelConnection,
            this._LabelConnectionResult,
            this._LabelProjectsResult,
            this._LabelProjects,
            this._LabelIssueConfiguration,
            this._LabelIssueConfigurationResult,
            this.emptySpaceItem2,
            this.emptySpaceItem3,
            this._LabelFields,
            this._LabelFieldsResult,
            this._LayoutItemLabelInfo,
            this._LabelAquaProjects,
            this._LabelAquaProjectsResult,
            this._LayoutItemStatus});
			this._LayoutGroupMain.Name = "Root";
			this._LayoutGroupMain.Size = new System.Drawing.Size(724, 404);
			this._LayoutGroupMain.TextVisible = false;
			// 
			// emptySpaceItem1
			// 
			this.emptySpaceItem1.AllowHotTrack = false;
			this.emptySpaceItem1.CustomizationFormText = "emptySpaceItem1";
			this.emptySpaceItem1.Location = new System.Drawing.Point(0, 186);
			this.emptySpaceItem1.MaxSize = new System.Drawing.Size(0, 25);
			this.emptySpaceItem1.MinSize = new System.Drawing.Size(10, 25);
			this.emptySpaceItem1.Name = "emptySpaceItem1";
			this.emptySpaceItem1.Size = new System.Drawing.Size(704, 25);
			this.emptySpaceItem1.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
			this.emptySpaceItem1.TextSize = new System.Drawing.Size(0, 0);
			// 
			// _LabelConnection
			// 
			this._LabelConnection.AllowHotTrack = false;
			this._LabelConnection.CustomizationFormText = "Logging in to Jira server...";
			this._LabelConnection.Location = new System.Drawing.Point(0, 61);
			this._LabelConnection.Name = "_LabelConnection";
			this._LabelConnection.Size = new System.Drawing.Size(269, 25);
			this._LabelConnection.Text = "Logging in to Jira server...";
			this._LabelConnection.TextSize = new System.Drawing.Size(236, 21);
			// 
			// _LabelConnectionResult
			// 
			this._LabelConnectionResult.AllowHotTrack = false;
			this._LabelConnectionResult.CustomizationFormText = "Success!";
			this._LabelConnectionResult.Location = new System.Drawing.Point(269, 61);
			this._LabelConnectionResult.Name = "_LabelConnectionResult";
			this._LabelConnectionResult.Size = new System.Drawing.Size(435, 25);
			this._LabelConnectionResult.Text = "Success!";
			this._LabelConnectionResult.TextSize = new System.Drawing.Size(236, 21);
			// 
			// _LabelProjectsResult
			// 
			this._LabelProjectsResult.AllowHotTrack = false;
			this._LabelProjectsResult.CustomizationFormText = "Done";
			this._LabelProjectsResult.Location = new System.Drawing.Point(269, 86);
			this._LabelProjectsResult.Name = "_LabelProjectsResult";
			this._LabelProjectsResult.Size = new System.Drawing.Size(435, 25);
			this._LabelProjectsResult.Text = "Done";
			this._LabelProjectsResult.TextSize = new System.Drawing.Size(236, 21);
			// 
			// _LabelProjects
			// 
			this._LabelProjects.AllowHotTrack = false;
			this._LabelProjects.CustomizationFormText = "Getting Jira projects...";
			this._LabelProjects.Location = new System.Drawing.Point(0, 86);
			this._LabelProjects.Name = "_LabelProjects";
			this._LabelProjects.Size = new System.Drawing.Size(269, 25);
			this._LabelProjects.Text = "Getting Jira projects...";
			this._LabelProjects.TextSize = new System.Drawing.Size(236, 21);
			// 
			// _LabelIssueConfiguration
			// 
			this._LabelIssueConfiguration.AllowHotTrack = false;
			this._LabelIssueConfiguration.CustomizationFormText = "Getting Issue Configuration...";
			this._LabelIssueConfiguration.Location = new System.Drawing.Point(0, 111);
			this._LabelIssueConfiguration.Name = "_LabelIssueConfiguration";
			this._LabelIssueConfiguration.Size = new System.Drawing.Size(269, 25);
			this._LabelIssueConfiguration.Text = "Getting Issue Configuration...";
			this._LabelIssueConfiguration.TextSize = new System.Drawing.Size(236, 21);
			// 
			// _LabelIssueConfigurationResult
			// 
			this._LabelIssueConfigurationResult.AllowHotTrack = false;
			this._LabelIssueConfigurationResult.CustomizationFormText = "Done";
			this._LabelIssueConfigurationResult.Location = new System.Drawing.Point(269, 111);
			this._LabelIssueConfigurationResult.Name = "_LabelIssueConfigurationResult";
			this._LabelIssueConfigurationResult.Size = new System.Drawing.Size(435, 25);
			this._LabelIssueConfigurationResult.Text = "Done";
			this._LabelIssueConfigurationResult.TextSize = new System.Drawing.Size(236, 21);
			// 
			// emptySpaceItem2
			// 
			this.emptySpaceItem2.AllowHotTrack = false;
			this.emptySpaceItem2.CustomizationFormText = "emptySpaceItem2";
			this.emptySpaceItem2.Location = new System.Drawing.Point(0, 25);
			this.emptySpaceItem2.MaxSize = new System.Drawing.Size(0, 36);
			this.emptySpaceItem2.MinSize = new System.Drawing.Size(10, 36);
			this.emptySpaceItem2.Name = "emptySpaceItem2";
			this.emptySpaceItem2.Size = new System.Drawing.Size(704, 36);
			this.emptySpaceItem2.SizeConstraintsType = DevExpress.XtraLayout.SizeConstraintsType.Custom;
			this.emptySpaceItem2.TextSize = new System.Drawing.Size(0, 0);
			// 
			// emptySpaceItem3
			// 
			this.emptySpaceItem3.AllowHotTrack = false;
			this.emptySpaceItem3.CustomizationFormText = "emptySpaceItem3";
			this.emptySpaceItem3.Location = new System.Drawing.Point(0, 236);
			this.emptySpaceItem3.Name = "emptySpaceItem3";
			this.emptySpaceItem3.Size = new System.Drawing.Size(704, 148);
			this.emptySpaceItem3.TextSize = new System.Drawing.Size(0, 0);
			// 
			// _LabelFields
			// 
			this._LabelFields.AllowHotTrack = false;
			this._LabelFields.CustomizationFormText = "Getting Issue Field Configuration...";
			this._LabelFields.Location = new System.Drawing.Point(0, 136);
			this._LabelFields.Name = "_LabelFields";
			this._LabelFields.Size = new System.Drawing.Size(269, 25);
			this._LabelFields.Text = "Getting Issue Field Configuration...";
			this._LabelFields.TextSize = new System.Drawing.Size(236, 21);
			// 
			// _LabelFieldsResult
			// 
			this._LabelFieldsResult.AllowHotTrack = false;
			this._LabelFieldsResult.CustomizationFormText = "Done";
			this._LabelFieldsResult.Location = new System.Drawing.Point(269, 136);
			this._LabelFieldsResult.Name = "_LabelFieldsResult";
			this._LabelFieldsResult.Size = new System.Drawing.Size(435, 25);
			this._LabelFieldsResult.Text = "Done";
			this._LabelFieldsResult.TextSize = new System.Drawing.Size(236, 21);
			// 
			// _LayoutItemLabelInfo
			// 
			this._LayoutItemLabelInfo.Control = this._LabelInfo;
			this._LayoutItemLabelInfo.CustomizationFormText = "_LayoutItemLabelInfo";
			this._LayoutItemLabelInfo.Location = new System.Drawing.Point(0, 0);
			this._LayoutItemLabelInfo.Name = "_LayoutItemLabelInfo";
			this._LayoutItemLabelInfo.Size = new System.Drawing.Size(704, 25);
			this._LayoutItemLabelInfo.TextSize = new System.Drawing.Size(0, 0);
			this._LayoutItemLabelInfo.TextVisible = false;
			// 
			// _LabelAquaProjects
			// 
			this._LabelAquaProjects.AllowHotTrack = false;
			this._LabelAquaProjects.CustomizationFormText = "Getting aqua projects...";
			this._LabelAquaProjects.Location = new System.Drawing.Point(0, 161);
			this._LabelAquaProjects.Name = "_LabelAquaProjects";
			this._LabelAquaProjects.Size = new System.Drawing.Size(269, 25);
			this._LabelAquaProjects.Text = "Getting aqua projects...";
			this._LabelAquaProjects.TextSize = new System.Drawing.Size(236, 21);
			// 
			// _LabelAquaProjectsResult
			// 
			this._LabelAquaProjectsResult.AllowHotTrack = false;
			this._LabelAquaProjectsResult.CustomizationFormText = "Done";
			this._LabelAquaProjectsResult.Location = new System.Drawing.Point(269, 161);
			this._LabelAquaProjectsResult.Name = "_LabelAquaProjectsResult";
			this._LabelAquaProjectsResult.Size = new System.Drawing.Size(435, 25);
			this._LabelAquaProjectsResult.Text = "Done";
			this._LabelAquaProjectsResult.TextSize = new System.Drawing.Size(236, 21);
			// 
			// _LayoutItemStatus
			// 
			this._LayoutItemStatus.Control = this._LabelStatus;
			this._LayoutItemStatus.Location = new System.Drawing.Point(0, 211);
			this._LayoutItemStatus.Name = "_LayoutItemStatus";
			this._LayoutItemStatus.Size = new System.Drawing.Size(704, 25);
			this._LayoutItemStatus.TextSize = new System.Drawing.Size(0, 0);
			this._LayoutItemStatus.TextVisible = false;
			// 
			// _BackgroundWorker
			// 
			this._BackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this._BackgroundWorker_DoWork);
			// 
			// WizardJiraPage2VerifyServer
			// 
			this.Controls.Add(this._LayoutControl);
			this.Name = "WizardJiraPage2VerifyServer";
			this.PageText = "Verifying Jira Connection";
			this.Size = new System.Drawing.Size(724, 404);
			((System.ComponentModel.ISupportInitialize)(this._LayoutControl)).EndInit();
			this._LayoutControl.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this._LayoutGroupMain)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem1)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelConnection)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelConnectionResult)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelProjectsResult)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelProjects)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelIssueConfiguration)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelIssueConfigurationResult)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem2)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.emptySpaceItem3)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelFields)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelFieldsResult)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemLabelInfo)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelAquaProjects)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LabelAquaProjectsResult)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this._LayoutItemStatus)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		#region Private data
		private IContainer components;
		private LayoutControl _LayoutControl;
		private LayoutControlGroup _LayoutGroupMain;
		private EmptySpaceItem emptySpaceItem1;
		private SimpleLabelItem _LabelConnection;
		private SimpleLabelItem _LabelConnectionResult;
		private SimpleLabelItem _LabelProjectsResult;
		private SimpleLabelItem _LabelProjects;
		private SimpleLabelItem _LabelIssueConfiguration;
		private SimpleLabelItem _LabelIssueConfigurationResult;
		private EmptySpaceItem emptySpaceItem2;
		private BackgroundWorker _BackgroundWorker;
		private EmptySpaceItem emptySpaceItem3;
		private SimpleLabelItem _LabelFields;
		private SimpleLabelItem _LabelFieldsResult;
		private LabelControl _LabelInfo;
		private LayoutControlItem _LayoutItemLabelInfo;
		private SimpleLabelItem _LabelAquaProjects;
		private SimpleLabelItem _LabelAquaProjectsResult;
		private LabelControl _LabelStatus;
		private LayoutControlItem _LayoutItemStatus;
		#endregion

		#region Private static data
		/// <summary>
		/// One logger is shared by every instance of the page and is used only for exceptions from
		/// the verification steps.
		/// </summary>
		private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(WizardJiraPage2VerifyServer));
		#endregion
	}
}
