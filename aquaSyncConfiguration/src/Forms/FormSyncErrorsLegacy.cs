#nullable enable
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using aqua.ClientUtils.Graphic;

using aqua.Dto.DataSynchronization;

using aquaSyncConfiguration.Connectivity.Remote;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.ManagerClasses;
using aquaSyncConfiguration.Properties;

using DevExpress.XtraBars.Docking2010;
using DevExpress.XtraEditors;

namespace aquaSyncConfiguration.Forms;

/// <summary>   A legacy variant for displaying synchronization errors. </summary>
public partial class FormSyncErrorsLegacy : XtraForm
{
	/// <summary>   (Immutable) the window user interface button refresh. </summary>
	private readonly WindowsUIButton _WindowsUIButtonRefresh;
	/// <summary>   (Immutable) the window user interface button forcemerge. </summary>
	private readonly WindowsUIButton _WindowsUIButtonForceMerge;
	/// <summary>   Name of the synchronize. </summary>
	private readonly string _SyncName;
	/// <summary>   Type of the synchronize module. </summary>
	private readonly string _SyncModuleTypeDescriptor;

	/// <summary>   Initializes a new instance of the aquaSyncConfiguration.Forms.FormSyncErrorsLegacy class. </summary>
	/// <param name="_doSyncModuleConfiguration">   The do synchronize module configuration. </param>
	public FormSyncErrorsLegacy(DoSyncModuleConfiguration _doSyncModuleConfiguration)
	{
		InitializeComponent();
		this._SyncName = _doSyncModuleConfiguration.Name;
		this._SyncModuleTypeDescriptor = _doSyncModuleConfiguration.SyncModuleType.Name;
		this._SyncNameLabelControl.Text = this._SyncName;

		this._WindowsUIButtonRefresh = new WindowsUIButton()
		{
			Caption = SyncConfGlobalStrings.SyncBrowserRefresh,
			Image = IconHelper.GetInstance().GetIcon(IconHelper.IconType.PaperAirplane, Color.Black, 14f),
			Enabled = true
		};
		this._WindowsUIButtonForceMerge = new WindowsUIButton()
		{
			Caption = SyncConfGlobalStrings.SyncErrorsForceMerge,
			Image = IconHelper.GetInstance().GetIcon(IconHelper.IconType.BasicPlus, Color.Black, 14f),
			Enabled = true
		};

		// The designer adds a placeholder button to the panel; clearing first leaves only Refresh
		// and Force Merge.
		this._ButtonPanelSyncErrors.Buttons.Clear();
		this._ButtonPanelSyncErrors.Buttons.Add(this._WindowsUIButtonRefresh);
		this._ButtonPanelSyncErrors.Buttons.Add(this._WindowsUIButtonForceMerge);

		Icon = Resources.aqua_sync_icons;
	}

	/// <summary>   Window user interface button panel synchronize errors button click. </summary>
	/// <param name="sender">   Source of the event. </param>
	/// <param name="e">        Button event information. </param>
	private void _ButtonPanelSyncErrors_ButtonClick(object? sender, ButtonEventArgs e)
	{
		// The click handler tells buttons apart by reference, so these two instances must be the
		// ones added to the panel.
		if (e.Button == this._WindowsUIButtonRefresh)
		{
			InitializeWithData();
		}

		if (e.Button == this._WindowsUIButtonForceMerge)
		{
			var selectedSyncErrorRows = this._GridViewFailedSynchronizationItems.GetSelectedRows();

			// Force merge needs at least one checked row; otherwise warn and stop before the
			// confirmation dialog.
			if (selectedSyncErrorRows is null || selectedSyncErrorRows.Length is 0)
			{
				_ = XtraMessageBox.Show(SyncConfGlobalStrings.NoSyncErrorsSelected_Text, SyncConfGlobalStrings.NoSyncErrorsSelected_Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			using (var forceMergeDialog = new FormForceMergeLegacy())
			{
				if (forceMergeDialog.ShowDialog() is DialogResult.OK)
				{
					// Selected handles become item Ids here; rows whose data is not a
					// FailedSynchronizationItem are dropped, so the list can be shorter than the
					// selection or empty.
					IList<int> syncItemsToMerge = selectedSyncErrorRows
						.Select(rowIndex => this._GridViewFailedSynchronizationItems.GetRow(rowIndex) as FailedSynchronizationItem)
						.Where(fsi => fsi is not null)
						.Select(fsi => fsi!.Id)
						.ToList();

					// If no selected row maps to an item, no remote call is made and the grid is
					// not reloaded.
					if (syncItemsToMerge.Count > 0)
					{
						RemoteCall.Execute(() =>
						{
							InterfaceManager.SyncConfigurationManager.ForceMergeOfFailedSynchronizationItems(this._SyncName, syncItemsToMerge);
						});

						// Reload after the merge so the grid shows the server's current state;
						// selection indexes are then out of date.
						InitializeWithData();
					}
				}
			}
		}
	}

	/// <summary>   Event handler. Called by FormSyncErrorsLegacy for shown events. </summary>
	/// <param name="sender">   Source of the event. </param>
	/// <param name="e">        Event information. </param>
	private void FormSyncBrowser_Shown(object? sender, EventArgs e)
	{
		// Loading happens on Shown, not in the constructor, so the remote fetch runs once the
		// window is displayed.
		InitializeWithData();
		// Column widths are fitted once, after the first load; later refreshes keep the widths.
		this._GridViewFailedSynchronizationItems.BestFitColumns();
	}

	/// <summary>   Initializes the with data. </summary>
	private void InitializeWithData()
	{
		// The spin edit holds a decimal, cast to int as the row limit; its designer default is
		// 250.
		var syncErrors = RemoteCall.Execute(() => { return InterfaceManager.SyncConfigurationManager.GetFailedSynchronizationItems(this._SyncName, (int)this._MaxEntriesSpinEdit.Value); });
		this._FailedSynchronizationItemBindingSource.DataSource = syncErrors;
		this._GridViewFailedSynchronizationItems.RefreshData();
	}

	/// <summary>   Yes no text edit custom display text. </summary>
	/// <param name="sender">   Source of the event. </param>
	/// <param name="e">        Custom display text event information. </param>
	private void _YesNoTextEdit_CustomDisplayText(object? sender, DevExpress.XtraEditors.Controls.CustomDisplayTextEventArgs e)
	{
		// The cast assumes the Retry and ForceMerge columns bound to this editor always carry a
		// bool; a null value would throw.
		var flag = (bool)e.Value;

		e.DisplayText = flag
			? "Yes"
			: "No";
	}
}
