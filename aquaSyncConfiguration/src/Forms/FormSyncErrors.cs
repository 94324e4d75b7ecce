/*
 * Lists a sync's failed items, fetched from the server by sync name, and lets the user act on
 * them. Data is loaded when the window is first shown, again on Refresh, and again after a force
 * merge, each time capped at the spin edit's value. The three panel buttons are matched by
 * reference in one click handler. Force merge sends the ids of the checked rows after a
 * confirmation dialog, and export writes whatever the binding source holds to a CSV file. The two
 * column arrays drive both the grid columns and the CSV.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using aqua.ClientUtils.Graphic;
using aqua.Dto.DataSynchronization;

using DevExpress.XtraBars.Docking2010;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

using aquaSyncConfiguration.Connectivity.Remote;
using aquaSyncConfiguration.Do;
using aquaSyncConfiguration.ManagerClasses;
using aquaSyncConfiguration.Properties;

namespace aquaSyncConfiguration.Forms
{
    /// <summary>
    /// The failed items of a sync: reload them (up to the chosen number of entries), merge the
    /// checked ones by force after a confirmation, or export the list to a CSV file.
    /// </summary>
    public class FormSyncErrors : XtraForm
    {
        /// <summary>
        /// Starting cap on how many failed items are requested; the spin edit lets the user pick
        /// any whole number from 1 to 100000.
        /// </summary>
        private const int DEFAULT_MAX_ENTRIES = 250;

        /// <summary>
        /// Parallel arrays: _ColumnFields[i] is the property bound by the column captioned
        /// _ColumnCaptions[i]. Keep both the same length and order, since the grid loop indexes
        /// captions by the field count and the CSV header and rows are built from them separately.
        /// </summary>
        private static readonly string[] _ColumnFields = { "Id", "SynchronizationModuleName", "ObjectId", "Direction", "Retry", "ForceMerge", "SynchronizationMarker", "LastFailedSyncTime", "LastErrorMessage" };
        private static readonly string[] _ColumnCaptions = { "Id", "Sync", "Object", "Direction", "Retry", "Force Merge", "Marker", "Last Failed", "Message" };

        private readonly string _SyncName;
        /// <summary>
        /// Created in the constructor after InitializeComponent, because the panel they join exists
        /// only then; the click handler compares against these exact instances.
        /// </summary>
        private readonly WindowsUIButton _WindowsUIButtonRefresh;
        private readonly WindowsUIButton _WindowsUIButtonForceMerge;
        private readonly WindowsUIButton _WindowsUIButtonExport;

        private WindowsUIButtonPanel _ButtonPanelSyncErrors;
        private LabelControl _LabelSyncName;
        private LabelControl _LabelMaxEntries;
        private SpinEdit _MaxEntriesSpinEdit;
        private GridControl _GridControlFailedItems;
        private GridView _GridViewFailedItems;
        private BindingSource _BindingSourceFailedItems;

        public FormSyncErrors(DoSyncModuleConfiguration _doSyncModuleConfiguration)
        {
            InitializeComponent();
            _SyncName = _doSyncModuleConfiguration.Name;
            _LabelSyncName.Text = _SyncName;
            Text = SyncConfGlobalStrings.SyncBrowserShowErrors + " - " + _SyncName;

            _WindowsUIButtonRefresh = new WindowsUIButton()
            {
                Caption = SyncConfGlobalStrings.SyncBrowserRefresh,
                Image = IconHelper.GetInstance().GetIcon(IconHelper.IconType.Refresh, Color.Black, 14f),
                Enabled = true
            };
            _WindowsUIButtonForceMerge = new WindowsUIButton()
            {
                Caption = SyncConfGlobalStrings.SyncErrorsForceMerge,
                Image = IconHelper.GetInstance().GetIcon(IconHelper.IconType.BasicPlus, Color.Black, 14f),
                Enabled = true
            };
            _WindowsUIButtonExport = new WindowsUIButton()
            {
                Caption = SyncConfGlobalStrings.SyncErrorsExport,
                Image = IconHelper.GetInstance().GetIcon(IconHelper.IconType.PaperAirplane, Color.Black, 14f),
                Enabled = true
            };
            _ButtonPanelSyncErrors.Buttons.Add(_WindowsUIButtonRefresh);
            _ButtonPanelSyncErrors.Buttons.Add(_WindowsUIButtonForceMerge);
            _ButtonPanelSyncErrors.Buttons.Add(_WindowsUIButtonExport);

            Icon = Resources.aqua_sync_icons;
        }

        private void InitializeComponent()
        {
            this._ButtonPanelSyncErrors = new WindowsUIButtonPanel();
            this._LabelSyncName = new LabelControl();
            this._LabelMaxEntries = new LabelControl();
            this._MaxEntriesSpinEdit = new SpinEdit();
            this._GridControlFailedItems = new GridControl();
            this._GridViewFailedItems = new GridView();
            this._BindingSourceFailedItems = new BindingSource();
            ((ISupportInitialize)(this._GridControlFailedItems)).BeginInit();
            ((ISupportInitialize)(this._GridViewFailedItems)).BeginInit();
            this.SuspendLayout();
            //
            // _ButtonPanelSyncErrors
            //
            this._ButtonPanelSyncErrors.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._ButtonPanelSyncErrors.ContentAlignment = ContentAlignment.MiddleLeft;
            this._ButtonPanelSyncErrors.Location = new Point(2, 2);
            this._ButtonPanelSyncErrors.Size = new Size(1080, 60);
            this._ButtonPanelSyncErrors.ButtonClick += new ButtonEventHandler(this._ButtonPanelSyncErrors_ButtonClick);
            //
            // _LabelSyncName
            //
            this._LabelSyncName.Appearance.Font = new Font("Tahoma", 10F, FontStyle.Bold);
            this._LabelSyncName.Location = new Point(8, 68);
            this._LabelSyncName.Size = new Size(600, 22);
            //
            // _LabelMaxEntries
            //
            this._LabelMaxEntries.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this._LabelMaxEntries.Location = new Point(860, 70);
            this._LabelMaxEntries.Size = new Size(120, 20);
            this._LabelMaxEntries.Text = "Number of entries:";
            //
            // _MaxEntriesSpinEdit
            //
            this._MaxEntriesSpinEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this._MaxEntriesSpinEdit.Location = new Point(982, 67);
            this._MaxEntriesSpinEdit.Properties.IsFloatValue = false;
            this._MaxEntriesSpinEdit.Properties.MinValue = 1;
            this._MaxEntriesSpinEdit.Properties.MaxValue = 100000;
            this._MaxEntriesSpinEdit.EditValue = DEFAULT_MAX_ENTRIES;
            this._MaxEntriesSpinEdit.Size = new Size(96, 22);
            //
            // _GridControlFailedItems
            //
            this._GridControlFailedItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this._GridControlFailedItems.DataSource = this._BindingSourceFailedItems;
            this._GridControlFailedItems.Location = new Point(2, 96);
            this._GridControlFailedItems.MainView = this._GridViewFailedItems;
            this._GridControlFailedItems.Size = new Size(1080, 464);
            this._GridControlFailedItems.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { this._GridViewFailedItems });
            //
            // _GridViewFailedItems
            //
            List<GridColumn> columns = new List<GridColumn>();
            for (int i = 0; i < _ColumnFields.Length; i++)
            {
                GridColumn column = new GridColumn();
                column.Caption = _ColumnCaptions[i];
                column.FieldName = _ColumnFields[i];
                column.OptionsColumn.AllowEdit = false;
                column.OptionsColumn.ReadOnly = true;
                column.Visible = true;
                column.VisibleIndex = i;
                columns.Add(column);
            }
            this._GridViewFailedItems.Columns.AddRange(columns.ToArray());
            this._GridViewFailedItems.GridControl = this._GridControlFailedItems;
            this._GridViewFailedItems.OptionsCustomization.AllowGroup = false;
            this._GridViewFailedItems.OptionsSelection.MultiSelect = true;
            this._GridViewFailedItems.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CheckBoxRowSelect;
            this._GridViewFailedItems.OptionsView.ShowGroupPanel = false;
            //
            // FormSyncErrors
            //
            this.ClientSize = new Size(1084, 562);
            this.Controls.Add(this._GridControlFailedItems);
            this.Controls.Add(this._MaxEntriesSpinEdit);
            this.Controls.Add(this._LabelMaxEntries);
            this.Controls.Add(this._LabelSyncName);
            this.Controls.Add(this._ButtonPanelSyncErrors);
            this.Name = "FormSyncErrors";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Shown += new EventHandler(this.FormSyncErrors_Shown);
            ((ISupportInitialize)(this._GridControlFailedItems)).EndInit();
            ((ISupportInitialize)(this._GridViewFailedItems)).EndInit();
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Loading here rather than in the constructor runs the remote call after the window
        /// appears. Best fit comes after the data so that column widths match the content.
        /// </summary>
        private void FormSyncErrors_Shown(object sender, EventArgs e)
        {
            InitializeWithData();
            _GridViewFailedItems.BestFitColumns();
        }

        private void InitializeWithData()
        {
            // Reads the spin edit at each call, so changing the number and pressing Refresh
            // fetches a new count. The decimal value is cast to int, which loses nothing because
            // the editor holds whole numbers.
            var syncErrors = RemoteCall.Execute(() => { return InterfaceManager.SyncConfigurationManager.GetFailedSynchronizationItems(_SyncName, (int)_MaxEntriesSpinEdit.Value); });
            _BindingSourceFailedItems.DataSource = syncErrors;
            _GridViewFailedItems.RefreshData();
        }

        private void _ButtonPanelSyncErrors_ButtonClick(object sender, ButtonEventArgs e)
        {
            if (e.Button == _WindowsUIButtonRefresh)
            {
                InitializeWithData();
            }
            if (e.Button == _WindowsUIButtonForceMerge)
            {
                _ForceMergeSelected();
            }
            if (e.Button == _WindowsUIButtonExport)
            {
                _ExportToCsv();
            }
        }

        private void _ForceMergeSelected()
        {
            // Turns the checked row handles into item ids. A null selection becomes empty, and
            // rows whose object is not a FailedSynchronizationItem are dropped. For example,
            // checking rows with Ids 17 and 42 gives the list [17, 42].
            IList<int> ids = (_GridViewFailedItems.GetSelectedRows() ?? new int[0])
                .Select(rowHandle => _GridViewFailedItems.GetRow(rowHandle) as FailedSynchronizationItem)
                .Where(item => item != null)
                .Select(item => item.Id)
                .ToList();
            // With nothing checked, only a warning is shown: no dialog opens and nothing is sent
            // to the server.
            if (ids.Count == 0)
            {
                XtraMessageBox.Show(SyncConfGlobalStrings.NoSyncErrorsSelected_Text, SyncConfGlobalStrings.NoSyncErrorsSelected_Caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // The dialog is disposed when the block ends; any result other than OK leaves the
            // items untouched.
            using (FormForceMergeLegacy forceMergeDialog = new FormForceMergeLegacy())
            {
                if (forceMergeDialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
            }
            RemoteCall.Execute(() => InterfaceManager.SyncConfigurationManager.ForceMergeOfFailedSynchronizationItems(_SyncName, ids));
            // Reloads so that the grid shows the server's state after the merge.
            InitializeWithData();
        }

        /// <summary>
        /// Writes the shown items with the grid's columns to a CSV file (semicolon separated,
        /// values quoted).
        /// </summary>
        private void _ExportToCsv()
        {
            // Takes all loaded items in data source order, not only checked rows or the rows the
            // grid shows. A missing data source gives a file with just the header.
            IEnumerable<object> items = (_BindingSourceFailedItems.DataSource as System.Collections.IEnumerable ?? new object[0]).Cast<object>();
            using (SaveFileDialog dialog = new SaveFileDialog() { Filter = "CSV (*.csv)|*.csv", FileName = _SyncName + "_errors.csv" })
            {
                // Cancelling writes nothing.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }
                StringBuilder csv = new StringBuilder();
                csv.AppendLine(string.Join(";", _ColumnCaptions.Select(_Quote)));
                foreach (object item in items)
                {
                    // Properties are looked up by name for each item, so a field the item lacks,
                    // or a null value, becomes an empty quoted cell instead of failing.
                    PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(item);
                    csv.AppendLine(string.Join(";", _ColumnFields.Select(field =>
                    {
                        PropertyDescriptor property = properties[field];
                        object value = property == null ? null : property.GetValue(item);
                        // Values are converted with the current culture, so numbers and dates in
                        // the file follow the user's regional settings.
                        return _Quote(value == null ? string.Empty : Convert.ToString(value, CultureInfo.CurrentCulture));
                    })));
                }
                // Encoding.UTF8 writes a byte order mark at the start of the file.
                File.WriteAllText(dialog.FileName, csv.ToString(), Encoding.UTF8);
            }
        }

        /// <summary>
        /// Wraps the value in double quotes and doubles any quote inside it, so ab"c becomes
        /// "ab""c" and a semicolon inside a value stays in one cell. The argument must not be null;
        /// row values are mapped to an empty string before they get here.
        /// </summary>
        private static string _Quote(string _value)
        {
            return "\"" + _value.Replace("\"", "\"\"") + "\"";
        }
    }
}
