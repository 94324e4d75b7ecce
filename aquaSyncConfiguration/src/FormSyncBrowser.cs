/*
 * Shows the sync module configurations in a read-only grid, grouped and sorted by sync type, and
 * runs new, edit, copy, activate/deactivate, delete, refresh and show-errors actions from a button
 * panel. The constructor builds the panel buttons and the image set that the Active column maps
 * true and false onto. The Shown event then calls InitializeWithData, which refreshes the project
 * and sync managers, rebinds the grid and sets the toggle and edit buttons for the first
 * configuration. The new, edit, copy and delete actions rerun InitializeWithData afterwards, while
 * toggling only repaints the grid. Button states follow the focused row through FocusedRowChanged,
 * and InvalidPath flags set while paths are resolved disable toggling and colour cells.
 */
using System;
using System.Windows.Forms;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.Forms;
using DevExpress.Utils;
using System.Drawing;
using DevExpress.XtraEditors;
using aquaSyncConfiguration.ManagerClasses;
using aqua.ClientUtils.Graphic;
using DevExpress.XtraBars.Docking2010;
using DevExpress.XtraEditors.ButtonPanel;
using aquaSyncConfiguration.Data.ProjectTree;
using DevExpress.XtraGrid.Columns;
using DevExpress.Data;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using aqua.Dto;

namespace aquaSyncConfiguration
{
    /// <summary>
    /// Zusammenfassung für SyncBrowser.
    /// </summary>
    public partial class FormSyncBrowser : XtraForm
    {
        #region Fields
        #region private

        #region TopToolButtons

        /// <summary>
        /// These buttons are created in code, not in the designer. The click handler tells them
        /// apart by comparing references with these fields, so each field must hold the same
        /// instance that was added to the panel.
        /// </summary>
        private WindowsUIButton _WindowsUIButtonCopySync;
        private WindowsUIButton _WindowsUIButtonNewSync;
        private WindowsUIButton _WindowsUIButtonEditSync;
        private WindowsUIButton _WindowsUIButtonToggleActiveSync;
        private WindowsUIButton _WindowsUIButtonDeleteSync;
        private WindowsUIButton _WindowsUIButtonRefresh;
        private WindowsUIButton _WindowsUIButtonShowErrors;

        /// <summary>
        /// Both toggle images are kept so the single toggle button can switch between them as the
        /// focused configuration's Active state changes, without rebuilding the icons each time.
        /// </summary>
        private Image _ImageDeactivateSync;
        private Image _ImageActivateSync;

        #endregion
        #endregion
        #endregion

        #region Construction
        public FormSyncBrowser()
        {
            // Must run first: the button panel, the image collection and the combo box repository
            // item it creates are filled below.
            InitializeComponent();

            #region TopToolButtons
            // Einstellung der TopButtons
            // Create
            _WindowsUIButtonNewSync = new WindowsUIButton()
            {
                Caption = Properties.SyncConfGlobalStrings.SyncBrowserNewSync,
                Image = IconHelper.GetInstance().GetIcon(IconHelper.IconType.SyncCreateNew, Color.Black, 14f, 24, 1, 1)
            };

            // Edit
            _WindowsUIButtonEditSync = new WindowsUIButton()
            {
                Caption = Properties.SyncConfGlobalStrings.SyncBrowserEditSync,
                Image = IconHelper.GetInstance().GetIcon(IconHelper.IconType.SyncEdit, Color.Black, 14f, 24, 1, 1)
            };

            // Toggle Active
            _ImageDeactivateSync = IconHelper.GetInstance().GetIcon(IconHelper.IconType.SyncDeactivate, Color.Black, 14f, 24, 1, 1);
            _ImageActivateSync = IconHelper.GetInstance().GetIcon(IconHelper.IconType.SyncActivate, Color.Black, 14f, 24, 1, 1);

            // Starts in the Deactivate state. InitializeWithData and FocusedRowChanged later set
            // the real caption, image and enabled state once data is loaded.
            _WindowsUIButtonToggleActiveSync = new WindowsUIButton()
            {
                Caption = Properties.SyncConfGlobalStrings.SyncBrowserDeactivate,
                Image = _ImageDeactivateSync
            };
            // Copy
            _WindowsUIButtonCopySync = new WindowsUIButton()
            {
                Caption = Properties.SyncConfGlobalStrings.SyncBrowserCopy,
                Image = IconHelper.GetInstance().GetIcon(IconHelper.IconType.Copy, Color.Black, 14f, 24, 1, 1)
            };


            // Delete
            _WindowsUIButtonDeleteSync = new WindowsUIButton()
            {
                Caption = Properties.SyncConfGlobalStrings.SyncBrowserDeleteSync,
                Image = IconHelper.GetInstance().GetIcon(IconHelper.IconType.Delete, Color.Black, 14f, 24, 1, 1)
            };

            // Refresh
            _WindowsUIButtonRefresh = new WindowsUIButton()
            {
                Caption = Properties.SyncConfGlobalStrings.SyncBrowserRefresh,
                Image = IconHelper.GetInstance().GetIcon(IconHelper.IconType.Refresh, Color.Black, 14f, 24, 1, 1)
            };

            // Errors
            _WindowsUIButtonShowErrors = new WindowsUIButton()
            {
                Caption = Properties.SyncConfGlobalStrings.SyncBrowserShowErrors,
                Image = IconHelper.GetInstance().GetIcon(IconHelper.IconType.Error, Color.Black, 14f, 24, 1, 1)
            };

            // Alle Buttons löschen
            _ButtonPanelSyncBrowser.Buttons.Clear();
            // The Clear call above removes the placeholder button that InitializeComponent puts
            // into the panel. The buttons then go in in this order: refresh, toggle, errors, copy,
            // edit, delete, new.
            _ButtonPanelSyncBrowser.Buttons.Add(_WindowsUIButtonRefresh);
            _ButtonPanelSyncBrowser.Buttons.Add(_WindowsUIButtonToggleActiveSync);
            _ButtonPanelSyncBrowser.Buttons.Add(_WindowsUIButtonShowErrors);
            _ButtonPanelSyncBrowser.Buttons.Add(_WindowsUIButtonCopySync);
            _ButtonPanelSyncBrowser.Buttons.Add(_WindowsUIButtonEditSync);
            _ButtonPanelSyncBrowser.Buttons.Add(_WindowsUIButtonDeleteSync);
            _ButtonPanelSyncBrowser.Buttons.Add(_WindowsUIButtonNewSync);
           
            
            #endregion

            // Beide Active-Bilder hinzufügen, um sie bei der Active-Spalte zu verwenden
            _activeImages.Clear();
            // Order matters: the deactivate icon becomes index 0 and the activate icon index 1.
            // The combo box items below refer to them by ImageIndex.
            _activeImages.AddImage(IconHelper.GetInstance().GetIcon(IconHelper.IconType.SyncDeactivate, Color.Black, 8f, 16, 0, 1));
            _activeImages.AddImage(IconHelper.GetInstance().GetIcon(IconHelper.IconType.SyncActivate, Color.Black, 8f, 16, 0, 1));

            // Spalte für Active initalisieren
            _RepositoryItemImageComboBoxActive.Items.Clear();
            // Maps the bound Active value to an image: true shows index 1 (activate icon), false
            // shows index 0 (deactivate icon). Because the grid view is read-only, these items
            // only affect how the column is displayed.
            _RepositoryItemImageComboBoxActive.Items.Add(new DevExpress.XtraEditors.Controls.ImageComboBoxItem() { Description = "on", ImageIndex = 1, Value = true });
            _RepositoryItemImageComboBoxActive.Items.Add(new DevExpress.XtraEditors.Controls.ImageComboBoxItem() { Description = "off", ImageIndex = 0, Value = false});

            // Replaces the icon that InitializeComponent loaded from the form's resources.
            this.Icon = Properties.Resources.aqua_sync_icons;
        }
        #endregion

        #region Events

        #region ButtonPanel
        /// <summary>
        /// Handles every panel button in one method, using a chain of independent if blocks that
        /// each match one button by reference. Every action except Refresh also requires at least
        /// one loaded sync module type, so with zero types the other buttons do nothing. Actions
        /// that work on a row read the focused row and do nothing when it is not a
        /// DoSyncModuleConfiguration, for example when the grid is empty.
        /// </summary>
        private void _ButtonPanelSyncBrowser_ButtonClick(object sender, ButtonEventArgs e)
        {
            if ((e.Button == _WindowsUIButtonNewSync) && SyncSyncManager.GetInstance().SyncModuleTypes.Count > 0)
            {
                // ShowDialog blocks, so InitializeWithData runs only after the wizard closes and
                // picks up whatever it stored.
                NewSyncWizardForm f = new NewSyncWizardForm();
                f.ShowDialog();
                InitializeWithData();
            }

            if ((e.Button == _WindowsUIButtonEditSync) && SyncSyncManager.GetInstance().SyncModuleTypes.Count > 0)
            {
                DoSyncModuleConfiguration do_sync = _GridViewSyncs.GetRow(_GridViewSyncs.FocusedRowHandle) as DoSyncModuleConfiguration;
                if (do_sync != null)
                {
                    // Passing the Id makes the wizard work on this existing configuration instead
                    // of creating a new one; the grid is reloaded once the dialog closes.
                    NewSyncWizardForm f = new NewSyncWizardForm(do_sync.Id);
                    f.ShowDialog();
                    InitializeWithData();
                }
            }

            if ((e.Button == _WindowsUIButtonToggleActiveSync) && SyncSyncManager.GetInstance().SyncModuleTypes.Count > 0)
            {
                DoSyncModuleConfiguration do_sync = _GridViewSyncs.GetRow(_GridViewSyncs.FocusedRowHandle) as DoSyncModuleConfiguration;
                if (do_sync != null)
                {
                    // Legacy-mode module types cannot be toggled here. The user gets an error box
                    // and the method returns before the manager is called.
                    if (do_sync.SyncModuleType.LegacyMode)
                    {
                        XtraMessageBox.Show(this, Properties.SyncConfGlobalStrings.SyncBrowserSoapNotSupportedMessage,
                            Properties.SyncConfGlobalStrings.SyncBrowserSoapNotSupportedCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }

                    // The caption below is chosen by reading do_sync.Active after this call, so
                    // the button shows whatever state the manager leaves on this same object.
                    SyncSyncManager.GetInstance().ToggleSyncActive(do_sync);

                    if (do_sync.Active)
                    {
                        _WindowsUIButtonToggleActiveSync.Caption = Properties.SyncConfGlobalStrings.SyncBrowserDeactivate;
                        _WindowsUIButtonToggleActiveSync.Image = _ImageDeactivateSync;
                    }
                    else
                    {
                        _WindowsUIButtonToggleActiveSync.Caption = Properties.SyncConfGlobalStrings.SyncBrowserActivate;
                        _WindowsUIButtonToggleActiveSync.Image = _ImageActivateSync;
                    }
                    _WindowsUIButtonToggleActiveSync.Enabled = true;
                    _WindowsUIButtonEditSync.Enabled = true;
                    // RefreshData repaints the Active icon and cell styles from the objects
                    // already in memory, without asking the managers to reload.
                    _GridViewSyncs.RefreshData();
                }
            }

            if ((e.Button == _WindowsUIButtonCopySync) && SyncSyncManager.GetInstance().SyncModuleTypes.Count > 0)
            {
                DoSyncModuleConfiguration do_sync = _GridViewSyncs.GetRow(_GridViewSyncs.FocusedRowHandle) as DoSyncModuleConfiguration;
                if (do_sync != null)
                {
                    // The copy dialog gets the source configuration's Id; the grid is reloaded
                    // after the modal dialog closes.
                    FormCopySyncConfiguration copy_sync = new FormCopySyncConfiguration(do_sync.Id);
                    copy_sync.ShowDialog();
                    InitializeWithData();
                }
            }

            if ((e.Button == _WindowsUIButtonDeleteSync) && SyncSyncManager.GetInstance().SyncModuleTypes.Count > 0)
            {
                DoSyncModuleConfiguration do_sync = _GridViewSyncs.GetRow(_GridViewSyncs.FocusedRowHandle) as DoSyncModuleConfiguration;
                if (do_sync != null)
                {
                    // An active configuration is never deleted from here. The user only sees a
                    // warning naming it, and nothing is removed.
                    if (do_sync.Active)
                    {
                        XtraMessageBox.Show(string.Format(Properties.SyncConfGlobalStrings.DeleteActiveSyncWarning_Text, do_sync.Name),
                            Properties.SyncConfGlobalStrings.DeleteActiveSyncWarning_Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                    {
                        if (XtraMessageBox.Show(string.Format(Properties.SyncConfGlobalStrings.ConfirmDeleteSync_Text, do_sync.Name),
                            Properties.SyncConfGlobalStrings.ConfirmDeleteSync_Caption, MessageBoxButtons.OKCancel,
                            MessageBoxIcon.Warning) == DialogResult.OK)
                        {
                            // Only InvalidOperationException from DeleteSync is caught, and its
                            // message is appended to the failure text. Other exception types leave
                            // the click handler. The reload below runs after both success and a
                            // caught failure.
                            try
                            {
                                SyncSyncManager.GetInstance().DeleteSync(do_sync.Id);
                            }
                            catch (InvalidOperationException ex)
                            {
                                XtraMessageBox.Show(string.Format(Properties.SyncConfGlobalStrings.DeleteSyncFailed_Text, do_sync.Name) +
                                    Environment.NewLine + ex.Message,
                                    Properties.SyncConfGlobalStrings.DeleteSyncFailed_Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            }
                            InitializeWithData();
                        }
                    }
                }
            }

            // The one action that does not need loaded sync module types, so a refresh is possible
            // even when none were found.
            if (e.Button == _WindowsUIButtonRefresh)
            {
                InitializeWithData();
            }

            if ((e.Button == _WindowsUIButtonShowErrors) && SyncSyncManager.GetInstance().SyncModuleTypes.Count > 0)
            {
                DoSyncModuleConfiguration do_sync = _GridViewSyncs.GetRow(_GridViewSyncs.FocusedRowHandle) as DoSyncModuleConfiguration;
                if (do_sync != null)
                {
                    // Legacy-mode types and other types open different error forms. Both are shown
                    // modeless with Show, so the browser stays usable and several error windows
                    // can be open at once.
                    if(do_sync.SyncModuleType.LegacyMode)
                    {
                        FormSyncErrorsLegacy form_error = new FormSyncErrorsLegacy(do_sync);
                        form_error.Show();
                    }
                    else
                    {
                        FormSyncErrors form_error = new FormSyncErrors(do_sync);
                        form_error.Show();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Data is loaded when the form is first shown rather than in the constructor, so the
        /// window is already on screen while the managers refresh.
        /// </summary>
        private void FormSyncBrowser_Shown(object sender, EventArgs e)
        {
            InitializeWithData();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Refreshes projects and users, then the sync configurations, rebinds the grid and focuses
        /// the first configuration. Afterwards it sets the toggle and edit buttons the same way
        /// FocusedRowChanged does, but only after updating that configuration's InvalidPath flag.
        /// </summary>
        private void InitializeWithData()
        {
            SyncProjectManager.GetInstance().RefreshProjectsAndUsers();
            SyncSyncManager.GetInstance().RefreshSyncs();
            // Assigns the manager's collection again on every call, so the grid shows the
            // collection the manager holds after RefreshSyncs, even if that collection was
            // replaced.
            _BindingSourceSyncModuleConfiguration.DataSource =
                SyncSyncManager.GetInstance().SyncModuleConfigurations;
            _GridViewSyncs.RefreshData();
            // With zero configurations nothing below runs, and the toggle and edit buttons keep
            // whatever state they had before.
            if (SyncSyncManager.GetInstance().SyncModuleConfigurations.Count > 0)
            {
                // GetRowHandle converts a data-source index into a row handle. The focus therefore
                // goes to the first configuration in the manager's list, which need not be the top
                // row after sorting by sync type in descending order. Expanding all groups first
                // makes every data row visible.
                _GridViewSyncs.ExpandAllGroups();
                _GridViewSyncs.FocusedRowHandle = _GridViewSyncs.GetRowHandle(0);
                DoSyncModuleConfiguration do_sync = _GridViewSyncs.GetRow(_GridViewSyncs.FocusedRowHandle)
                    as DoSyncModuleConfiguration;
                if (do_sync != null)
                {
                    // A configuration with no ProjectId skips the folder lookup and keeps its
                    // current InvalidPath value. With a ProjectId and no matching folder in
                    // SyncTree, it is flagged here, which disables the toggle below. Only this
                    // first row is checked here; other rows are flagged when their Local Path cell
                    // is computed.
                    if (do_sync.ProjectId != null)
                    {
                        if (SyncTree.GetInstance().GetFolderById((int)do_sync.ProjectId, do_sync.FolderId) == null)
                        {
                            do_sync.InvalidPath = true;
                        }
                    }
                    if (!do_sync.InvalidPath)
                    {
                        if (do_sync.Active)
                        {
                            _WindowsUIButtonToggleActiveSync.Caption = Properties.SyncConfGlobalStrings.SyncBrowserDeactivate;
                            _WindowsUIButtonToggleActiveSync.Image = _ImageDeactivateSync;
                        }
                        else
                        {
                            _WindowsUIButtonToggleActiveSync.Caption = Properties.SyncConfGlobalStrings.SyncBrowserActivate;
                            _WindowsUIButtonToggleActiveSync.Image = _ImageActivateSync;
                        }
                        _WindowsUIButtonToggleActiveSync.Enabled = true;
                    }
                    else
                    {
                        _WindowsUIButtonToggleActiveSync.Caption = Properties.SyncConfGlobalStrings.SyncBrowserActivate;
                        _WindowsUIButtonToggleActiveSync.Image = _ImageActivateSync;
                        _WindowsUIButtonToggleActiveSync.Enabled = false;
                    }
                    // Edit stays enabled even when the path is invalid; only toggling is blocked.
                    _WindowsUIButtonEditSync.Enabled = true;
                }
            }
        }
        #endregion

        #region EventsGrid
        /// <summary>
        /// Supplies values for the three unbound string columns, whose FieldNames match no bound
        /// property. Only get requests are answered. Local Path is resolved through SyncTree from
        /// ProjectId and FolderId. If no folder is found, the cell shows a placeholder text and the
        /// row's InvalidPath flag is set, which RowCellStyle and the toggle logic then read.
        /// Without a ProjectId or a SpecificConfiguration, e.Value is left unset and the cell stays
        /// empty.
        /// </summary>
        private void _GridViewSyncs_CustomUnboundColumnData(object sender, CustomColumnDataEventArgs e)
        {
            if (e.IsGetData)
            {
                DoSyncModuleConfiguration do_sync = e.Row as DoSyncModuleConfiguration;
                if (do_sync != null)
                {
                    if (e.Column == _ColumnLocalPath)
                    {
                        if (do_sync.ProjectId != null)
                        {
                            TreeFolder folder = SyncTree.GetInstance().GetFolderById((int)do_sync.ProjectId, do_sync.FolderId);
                            if (folder != null)
                            {
                                e.Value = folder.Path;
                            }
                            else
                            {
                                // The flag is set as a side effect of painting this cell. Nothing
                                // in this form sets it back to false.
                                do_sync.InvalidPath = true;
                                e.Value = Properties.SyncConfGlobalStrings.SyncBrowserInvalidPath;
                            }
                        }
                    }
                    else if (e.Column == _ColumnRemoteServer)
                    {
                        if (do_sync.SpecificConfiguration != null)
                        {
                            e.Value = do_sync.SpecificConfiguration.RemoteServer;
                        }
                    }
                    else if (e.Column == _ColumnRemotePath)
                    {
                        if (do_sync.SpecificConfiguration != null)
                        {
                            e.Value = do_sync.SpecificConfiguration.RemotePath;
                        }
                    }
                }             
            }
        }

        /// <summary>
        /// Keeps the toggle, edit and copy buttons in step with the focused row. A valid row gets
        /// the caption and image for its opposite state, for example Active true shows Deactivate.
        /// An invalid path shows Activate but disabled. A handle that is not a configuration
        /// disables all three buttons.
        /// </summary>
        private void _GridViewSyncs_FocusedRowChanged(object sender, FocusedRowChangedEventArgs e)
        {
            DoSyncModuleConfiguration do_sync = _GridViewSyncs.GetRow(e.FocusedRowHandle)
                as DoSyncModuleConfiguration;
            if (do_sync != null)
            {

                if (!do_sync.InvalidPath)
                {
                    if (do_sync.Active)
                    {
                        _WindowsUIButtonToggleActiveSync.Caption = Properties.SyncConfGlobalStrings.SyncBrowserDeactivate;
                        _WindowsUIButtonToggleActiveSync.Image = _ImageDeactivateSync;
                    }
                    else
                    {
                        _WindowsUIButtonToggleActiveSync.Caption = Properties.SyncConfGlobalStrings.SyncBrowserActivate;
                        _WindowsUIButtonToggleActiveSync.Image = _ImageActivateSync;
                    }
                    _WindowsUIButtonToggleActiveSync.Enabled = true;
                }
                else
                {
                    _WindowsUIButtonToggleActiveSync.Image = _ImageActivateSync;
                    _WindowsUIButtonToggleActiveSync.Caption = Properties.SyncConfGlobalStrings.SyncBrowserActivate;
                    _WindowsUIButtonToggleActiveSync.Enabled = false;
                }

                _WindowsUIButtonEditSync.Enabled = true;
                // Copy is enabled for the Jira types, which the copy dialog configures.
                _WindowsUIButtonCopySync.Enabled = do_sync.SyncModuleType.Name == "Jira Soap" || do_sync.SyncModuleType.Name == "Jira Rest";
            }
            else
            {
                // Delete and Show Errors are not disabled here; their click handlers simply do
                // nothing when no configuration is focused.
                _WindowsUIButtonToggleActiveSync.Enabled = false;
                _WindowsUIButtonEditSync.Enabled = false;
                _WindowsUIButtonCopySync.Enabled = false;
            }
        }
        /// <summary>
        /// Clicking an Active cell toggles the configuration just like the toggle button, even
        /// though the view is not editable, because it reacts to the click itself rather than to an
        /// editor. Rows with an invalid path are ignored here without any message, while the toggle
        /// button is disabled for them instead.
        /// </summary>
        private void _GridViewSyncs_RowCellClick(object sender, RowCellClickEventArgs e)
        {
            if (e.Column == _ColumnActive)
            {
                DoSyncModuleConfiguration do_sync = _GridViewSyncs.GetRow(e.RowHandle) as DoSyncModuleConfiguration;
                if (do_sync != null)
                {
                    if (!do_sync.InvalidPath)
                    {
                        if (do_sync.SyncModuleType.LegacyMode)
                        {
                            XtraMessageBox.Show(this, Properties.SyncConfGlobalStrings.SyncBrowserSoapNotSupportedMessage,
                                Properties.SyncConfGlobalStrings.SyncBrowserSoapNotSupportedCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        // As with the button, the caption and image below are chosen from the
                        // Active value this object has after the call.
                        SyncSyncManager.GetInstance().ToggleSyncActive(do_sync);

                        if (do_sync.Active)
                        {
                            _WindowsUIButtonToggleActiveSync.Caption = Properties.SyncConfGlobalStrings.SyncBrowserDeactivate;
                            _WindowsUIButtonToggleActiveSync.Image = _ImageDeactivateSync;
                        }
                        else
                        {
                            _WindowsUIButtonToggleActiveSync.Caption = Properties.SyncConfGlobalStrings.SyncBrowserActivate;
                            _WindowsUIButtonToggleActiveSync.Image = _ImageActivateSync;
                        }
                        _WindowsUIButtonToggleActiveSync.Enabled = true;
                        _WindowsUIButtonEditSync.Enabled = true;
                        // Repaints the grid so the Active icon of the clicked row shows its new
                        // state.
                        _GridViewSyncs.RefreshData();
                    }
                }
            }
        }

        /// <summary>
        /// Runs for each cell. A configuration with Error status gets every cell coloured pink and
        /// returns early, so the invalid-path styles below never apply to it. Otherwise, an
        /// InvalidPath row gets a pink Local Path background and a light gray Active foreground,
        /// and all other cells keep the default look.
        /// </summary>
        private void _GridViewSyncs_RowCellStyle(object sender, RowCellStyleEventArgs e)
        { 
            DoSyncModuleConfiguration do_sync = _GridViewSyncs.GetRow(e.RowHandle) as DoSyncModuleConfiguration;
            // Für Fehlerhafte Sync
            if((do_sync != null) && (do_sync.Status == SyncItemStatus.Error))
            {
                e.Appearance.BackColor = Color.LightPink;
                return;
            }

            // Fehlerhafter Pfad
            if ((e.Column == _ColumnLocalPath) || (e.Column == _ColumnActive))
            {             
                if ((do_sync != null) && (do_sync.InvalidPath))
                {
                    if (e.Column == _ColumnLocalPath)
                    {
                        e.Appearance.BackColor = Color.LightPink;
                    }
                    else if (e.Column == _ColumnActive)
                    {
                    
                        e.Appearance.ForeColor = Color.LightGray;
                    }
                }
            }
        }
        #endregion
    }
}
