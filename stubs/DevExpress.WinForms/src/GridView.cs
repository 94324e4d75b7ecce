// Small stand-in for the DevExpress WinForms controls, written from this project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Behaviors.Common;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum DrawFocusRectStyle
    {
        None,
        CellFocus,
        RowFocus,
        RowFullFocus
    }

    public enum GridMultiSelectMode
    {
        RowSelect,
        CellSelect,
        CheckBoxRowSelect
    }

    public class GridOptionsBehavior
    {
        public bool Editable { get; set; } = true;

        public bool ReadOnly { get; set; }
    }

    public class GridOptionsCustomization
    {
        public bool AllowColumnMoving { get; set; } = true;

        public bool AllowGroup { get; set; } = true;
    }

    public class GridOptionsDetail
    {
        public bool EnableMasterViewMode { get; set; } = true;
    }

    public class GridOptionsSelection
    {
        public bool MultiSelect { get; set; }

        public GridMultiSelectMode MultiSelectMode { get; set; }

        public int CheckBoxSelectorColumnWidth { get; set; } = 30;
    }

    public class GridOptionsView
    {
        public bool ColumnAutoWidth { get; set; } = true;

        public bool ShowGroupPanel { get; set; } = true;
    }

    public class RowCellStyleEventArgs : EventArgs
    {
        public RowCellStyleEventArgs(int rowHandle, GridColumn column, AppearanceObject appearance)
        {
            RowHandle = rowHandle;
            Column = column;
            Appearance = appearance;
        }

        public int RowHandle { get; }

        public GridColumn Column { get; }

        public AppearanceObject Appearance { get; }
    }

    public delegate void RowCellStyleEventHandler(object sender, RowCellStyleEventArgs e);

    public class RowCellClickEventArgs : MouseEventArgs
    {
        public RowCellClickEventArgs(MouseEventArgs mouse, int rowHandle, GridColumn column)
            : base(mouse.Button, mouse.Clicks, mouse.X, mouse.Y, mouse.Delta)
        {
            RowHandle = rowHandle;
            Column = column;
        }

        public int RowHandle { get; }

        public GridColumn Column { get; }
    }

    public delegate void RowCellClickEventHandler(object sender, RowCellClickEventArgs e);

    /// <summary>
    /// Rows of the grid's data source as a table: filtered by ActiveFilterString, sorted by
    /// SortInfo (group columns first), edited in place with the columns' repository items.
    /// A row handle is the position of a row in this filtered and sorted order.
    /// </summary>
    public class GridView : BaseView
    {
        public const int InvalidRowHandle = int.MinValue;

        private readonly List<int> _rows = new List<int>();
        private readonly HashSet<int> _checkedRecords = new HashSet<int>();
        private IList _list;
        private IBindingList _bindingList;
        private string _activeFilterString = string.Empty;
        private bool _initializing;
        private bool _hooked;
        private string _columnSignature;
        private int _focusedRowHandle = InvalidRowHandle;
        private DataGridViewCheckBoxColumn _selectorColumn;
        private ComboBox _editingCombo;
        private RepositoryItemImageComboBox _editingRepository;
        private int _editingComboIndex;
        private readonly List<GridColumn> _gridColumns = new List<GridColumn>();

        public GridView()
        {
            Columns = new GridColumnCollection(this);
            SortInfo = new GridColumnSortInfoCollection(this);
        }

        public GridView(IContainer container)
            : this()
        {
            container?.Add(this);
        }

        public GridColumnCollection Columns { get; }

        public GridColumnSortInfoCollection SortInfo { get; }

        /// <summary>
        /// Unlike DevExpress, which turns grouped columns into group rows with negative handles,
        /// this stub builds no group rows and refreshes nothing when GroupCount is set. Here it
        /// only decides how many leading SortInfo entries a column header click keeps.
        /// </summary>
        public int GroupCount { get; set; }

        public DrawFocusRectStyle FocusRectStyle { get; set; }

        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();

        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();

        public GridOptionsDetail OptionsDetail { get; } = new GridOptionsDetail();

        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();

        public GridOptionsView OptionsView { get; } = new GridOptionsView();

        /// <summary>
        /// Row filter of the form "[Field] = value" (conditions joined by And).
        /// </summary>
        public string ActiveFilterString
        {
            get { return _activeFilterString; }
            set
            {
                _activeFilterString = value ?? string.Empty;
                RefreshData();
            }
        }

        public event FocusedRowChangedEventHandler FocusedRowChanged;

        public event RowCellClickEventHandler RowCellClick;

        public event RowCellStyleEventHandler RowCellStyle;

        public event CustomColumnDataEventHandler CustomUnboundColumnData;

        public event CustomColumnSortEventHandler CustomColumnSort;

        /// <summary>
        /// Set by DisabledCellBehavior: asked per row whether its cells are disabled.
        /// </summary>
        internal DisabledCellEvents DisabledCellEvents { get; set; }

        internal AppearanceObject DisabledAppearance { get; set; }

        private DataGridView Grid { get { return GridControl?.Grid; } }

        #region Rows

        internal int RowCount { get { return _rows.Count; } }

        public int FocusedRowHandle
        {
            get { return _focusedRowHandle; }
            set
            {
                DataGridView grid = Grid;
                if (grid != null && value >= 0 && value < _rows.Count && grid.Columns.Count > 0)
                {
                    DataGridViewColumn column = grid.CurrentCell != null ? grid.Columns[grid.CurrentCell.ColumnIndex] : FirstDisplayedColumn(grid);
                    if (column != null)
                    {
                        try
                        {
                            grid.CurrentCell = grid.Rows[value].Cells[column.Index];
                        }
                        catch (InvalidOperationException)
                        {
                        }
                    }
                }
                SetFocusedRow(value >= 0 && value < _rows.Count ? value : InvalidRowHandle);
            }
        }

        public object GetRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < _rows.Count && _list != null && _rows[rowHandle] < _list.Count ? _list[_rows[rowHandle]] : null;
        }

        public object GetFocusedRow()
        {
            return GetRow(_focusedRowHandle);
        }

        /// <summary>
        /// The handle of the row at a data source index.
        /// </summary>
        public int GetRowHandle(int listSourceIndex)
        {
            int handle = _rows.IndexOf(listSourceIndex);
            return handle >= 0 ? handle : InvalidRowHandle;
        }

        internal int GetDataSourceRowIndex(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < _rows.Count ? _rows[rowHandle] : -1;
        }

        /// <summary>
        /// Handles of the selected rows: the checked rows with a check box selector, else the
        /// highlighted rows.
        /// </summary>
        public int[] GetSelectedRows()
        {
            List<int> result = new List<int>();
            if (OptionsSelection.MultiSelect && OptionsSelection.MultiSelectMode == GridMultiSelectMode.CheckBoxRowSelect)
            {
                for (int handle = 0; handle < _rows.Count; handle++)
                {
                    if (_checkedRecords.Contains(_rows[handle]))
                    {
                        result.Add(handle);
                    }
                }
            }
            else if (Grid != null)
            {
                foreach (DataGridViewRow row in Grid.SelectedRows)
                {
                    result.Add(row.Index);
                }
                result.Sort();
                if (result.Count == 0 && _focusedRowHandle >= 0)
                {
                    result.Add(_focusedRowHandle);
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Reads the data source again, filters and sorts it, and shows it.
        /// </summary>
        public void RefreshData()
        {
            if (_initializing)
            {
                return;
            }
            object focused = GetFocusedRow();
            ReadList();
            _rows.Clear();
            if (_list != null)
            {
                List<KeyValuePair<string, string>> filter = ParseFilter(_activeFilterString);
                for (int i = 0; i < _list.Count; i++)
                {
                    if (Matches(_list[i], i, filter))
                    {
                        _rows.Add(i);
                    }
                }
                Sort();
            }
            _checkedRecords.RemoveWhere(record => _list == null || record >= _list.Count);
            DataGridView grid = Grid;
            if (grid == null)
            {
                return;
            }
            BuildColumns();
            if (grid.IsCurrentCellInEditMode)
            {
                grid.CancelEdit();
            }
            grid.RowCount = _rows.Count;
            grid.Invalidate();
            int handle = focused != null && _list != null ? GetRowHandle(_list.IndexOf(focused)) : InvalidRowHandle;
            if (handle == InvalidRowHandle && _rows.Count > 0)
            {
                handle = grid.CurrentCell != null && grid.CurrentCell.RowIndex < _rows.Count ? grid.CurrentCell.RowIndex : 0;
            }
            FocusedRowHandle = handle;
        }

        /// <summary>
        /// Groups are not collapsed here, so all rows are always shown.
        /// </summary>
        public void ExpandAllGroups()
        {
        }

        public void BestFitColumns()
        {
            DataGridView grid = Grid;
            if (grid != null && grid.Columns.Count > 0)
            {
                grid.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.DisplayedCells);
            }
        }

        /// <summary>
        /// Takes changed column settings over and redraws the rows.
        /// </summary>
        public void LayoutChanged()
        {
            BuildColumns();
            Grid?.Invalidate();
        }

        /// <summary>
        /// Writes the value of the active in-place editor into the row.
        /// </summary>
        public void PostEditor()
        {
            DataGridView grid = Grid;
            if (grid != null && grid.IsCurrentCellInEditMode)
            {
                grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        public override void BeginInit()
        {
            _initializing = true;
        }

        public override void EndInit()
        {
            _initializing = false;
            RefreshData();
        }

        internal void OnDataSourceChanged()
        {
            RefreshData();
        }

        internal void OnColumnsChanged()
        {
            if (!_initializing && Grid != null)
            {
                BuildColumns();
            }
        }

        protected override void OnGridControlChanged()
        {
            RefreshData();
        }

        private void ReadList()
        {
            object source = GridControl?.DataSource;
            if (source is IListSource listSource)
            {
                source = listSource.GetList();
            }
            IList list = source as IList;
            if (_bindingList != null && !ReferenceEquals(_bindingList, list))
            {
                _bindingList.ListChanged -= BindingListChanged;
                _bindingList = null;
            }
            if (list is IBindingList bindingList && _bindingList == null)
            {
                _bindingList = bindingList;
                _bindingList.ListChanged += BindingListChanged;
            }
            if (!ReferenceEquals(_list, list))
            {
                _checkedRecords.Clear();
            }
            _list = list;
        }

        private void BindingListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged && _list != null && _list.Count == Grid?.RowCount)
            {
                Grid?.Invalidate();
                return;
            }
            RefreshData();
        }

        private void SetFocusedRow(int handle)
        {
            if (handle == _focusedRowHandle)
            {
                return;
            }
            int previous = _focusedRowHandle;
            _focusedRowHandle = handle;
            FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(previous, handle));
        }

        #endregion

        #region Values

        /// <summary>
        /// The value of a column in a row: the property (path) named FieldName, or for unbound
        /// columns the value CustomUnboundColumnData gives.
        /// </summary>
        internal object GetRowCellValue(int rowHandle, GridColumn column)
        {
            int record = GetDataSourceRowIndex(rowHandle);
            return record < 0 ? null : GetRecordValue(record, column);
        }

        private object GetRecordValue(int record, GridColumn column)
        {
            object row = _list[record];
            // An unbound column named as a field of the rows shows that field, as the grid does.
            if (column.UnboundType != UnboundColumnType.Bound && TypeDescriptor.GetProperties(row)[column.FieldName ?? string.Empty] == null)
            {
                CustomColumnDataEventArgs e = new CustomColumnDataEventArgs(column, record, row, null, true);
                CustomUnboundColumnData?.Invoke(this, e);
                return e.Value;
            }
            object value = row;
            foreach (string part in (column.FieldName ?? string.Empty).Split('.'))
            {
                if (value == null || part.Length == 0)
                {
                    return null;
                }
                PropertyDescriptor property = TypeDescriptor.GetProperties(value)[part];
                if (property == null)
                {
                    return null;
                }
                value = property.GetValue(value);
            }
            return value;
        }

        private void SetRecordValue(int record, GridColumn column, object value)
        {
            object row = _list[record];
            if (column.UnboundType != UnboundColumnType.Bound)
            {
                CustomUnboundColumnData?.Invoke(this, new CustomColumnDataEventArgs(column, record, row, value, false));
                return;
            }
            string[] parts = (column.FieldName ?? string.Empty).Split('.');
            object target = row;
            for (int i = 0; i < parts.Length - 1 && target != null; i++)
            {
                target = TypeDescriptor.GetProperties(target)[parts[i]]?.GetValue(target);
            }
            PropertyDescriptor property = target == null ? null : TypeDescriptor.GetProperties(target)[parts[parts.Length - 1]];
            if (property == null || property.IsReadOnly)
            {
                return;
            }
            if (value != null && !property.PropertyType.IsInstanceOfType(value))
            {
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                value = value is string text && text.Length == 0 && !type.IsValueType ? null
                    : TypeDescriptor.GetConverter(type).ConvertFrom(null, CultureInfo.CurrentCulture, value);
            }
            property.SetValue(target, value);
        }

        private Type GetColumnType(GridColumn column)
        {
            if (column.UnboundType != UnboundColumnType.Bound || _list == null)
            {
                return column.UnboundType == UnboundColumnType.Boolean ? typeof(bool) : typeof(object);
            }
            Type itemType = ListItemType();
            foreach (string part in (column.FieldName ?? string.Empty).Split('.'))
            {
                PropertyDescriptor property = itemType == null ? null : TypeDescriptor.GetProperties(itemType)[part];
                if (property == null)
                {
                    return typeof(object);
                }
                itemType = property.PropertyType;
            }
            return itemType ?? typeof(object);
        }

        private Type ListItemType()
        {
            if (_list is ITypedList typed)
            {
                PropertyDescriptorCollection properties = typed.GetItemProperties(null);
                if (properties.Count > 0)
                {
                    return properties[0].ComponentType;
                }
            }
            Type listType = _list.GetType();
            foreach (Type face in listType.GetInterfaces())
            {
                if (face.IsGenericType && face.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    return face.GetGenericArguments()[0];
                }
            }
            return _list.Count > 0 && _list[0] != null ? _list[0].GetType() : null;
        }

        private string GetDisplayText(GridColumn column, object value)
        {
            if (column.ColumnEdit != null)
            {
                return column.ColumnEdit.GetDisplayText(value);
            }
            return column.DisplayFormat.GetDisplayText(value);
        }

        #endregion

        #region Filter and sort

        /// <summary>
        /// Only "[Field] = value" pairs are read. Any other operator in the filter string is
        /// skipped, and Or, Not and parentheses are not evaluated, so every pair found must hold.
        /// Matches then compares the record's value as invariant text, ignoring case. DevExpress
        /// instead evaluates the whole criteria expression.
        /// </summary>
        private static List<KeyValuePair<string, string>> ParseFilter(string filter)
        {
            List<KeyValuePair<string, string>> result = new List<KeyValuePair<string, string>>();
            foreach (Match match in Regex.Matches(filter ?? string.Empty, @"\[([^\]]+)\]\s*=\s*('(?:[^']|'')*'|[^\s\)]+)"))
            {
                string value = match.Groups[2].Value;
                if (value.StartsWith("'"))
                {
                    value = value.Substring(1, value.Length - 2).Replace("''", "'");
                }
                result.Add(new KeyValuePair<string, string>(match.Groups[1].Value, value));
            }
            return result;
        }

        private bool Matches(object row, int record, List<KeyValuePair<string, string>> filter)
        {
            foreach (KeyValuePair<string, string> condition in filter)
            {
                GridColumn column = Columns[condition.Key] ?? new GridColumn { FieldName = condition.Key };
                object value = GetRecordValue(record, column);
                string text = value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value?.ToString();
                if (!string.Equals(text ?? string.Empty, condition.Value, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            return true;
        }

        private void Sort()
        {
            List<GridColumnSortInfo> sorts = SortInfo.Where(s => s.Column != null && s.SortOrder != ColumnSortOrder.None).ToList();
            if (sorts.Count == 0)
            {
                return;
            }
            List<int> ordered = _rows.ToList();
            Comparison<int> compare = (a, b) =>
            {
                foreach (GridColumnSortInfo sort in sorts)
                {
                    int result = CompareRecords(sort, a, b);
                    if (result != 0)
                    {
                        return sort.SortOrder == ColumnSortOrder.Descending ? -result : result;
                    }
                }
                return a.CompareTo(b);
            };
            ordered.Sort(compare);
            _rows.Clear();
            _rows.AddRange(ordered);
        }

        private int CompareRecords(GridColumnSortInfo sort, int a, int b)
        {
            GridColumn column = sort.Column;
            object value1 = GetRecordValue(a, column);
            object value2 = GetRecordValue(b, column);
            if (column.SortMode == ColumnSortMode.Custom && CustomColumnSort != null)
            {
                CustomColumnSortEventArgs e = new CustomColumnSortEventArgs(column, value1, value2, _list[a], _list[b], a, b, sort.SortOrder);
                CustomColumnSort(this, e);
                if (e.Handled)
                {
                    return e.Result;
                }
            }
            if (column.SortMode == ColumnSortMode.DisplayText || column.ColumnEdit is RepositoryItemImageComboBox)
            {
                return string.Compare(GetDisplayText(column, value1), GetDisplayText(column, value2), StringComparison.CurrentCultureIgnoreCase);
            }
            if (value1 == null || value2 == null)
            {
                return value1 == null ? (value2 == null ? 0 : -1) : 1;
            }
            if (value1 is IComparable comparable && value1.GetType() == value2.GetType())
            {
                return comparable.CompareTo(value2);
            }
            return string.Compare(value1.ToString(), value2.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }

        #endregion

        #region DataGridView

        private static DataGridViewColumn FirstDisplayedColumn(DataGridView grid)
        {
            return grid.Columns.GetFirstColumn(DataGridViewElementStates.Visible);
        }

        private bool CheckBoxSelector
        {
            get { return OptionsSelection.MultiSelect && OptionsSelection.MultiSelectMode == GridMultiSelectMode.CheckBoxRowSelect; }
        }

        /// <summary>
        /// Makes the DataGridView columns match the visible columns (by VisibleIndex).
        /// </summary>
        private void BuildColumns()
        {
            DataGridView grid = Grid;
            if (grid == null)
            {
                return;
            }
            Hook(grid);
            List<GridColumn> visible = Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
            string signature = string.Join("|", visible.Select(c => c.GetHashCode() + ":" + c.DisplayCaption + ":" + (c.ColumnEdit?.GetHashCode() ?? 0)))
                + "|" + CheckBoxSelector + "|" + (_list == null ? "" : _list.GetType().FullName);
            bool editable = OptionsBehavior.Editable && !OptionsBehavior.ReadOnly;
            grid.ReadOnly = false;
            grid.MultiSelect = OptionsSelection.MultiSelect && !CheckBoxSelector;
            grid.AllowUserToOrderColumns = OptionsCustomization.AllowColumnMoving;
            grid.AutoSizeColumnsMode = OptionsView.ColumnAutoWidth ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            if (signature == _columnSignature)
            {
                for (int i = 0; i < _gridColumns.Count; i++)
                {
                    DataGridViewColumn target = grid.Columns[i + (CheckBoxSelector ? 1 : 0)];
                    target.HeaderText = _gridColumns[i].DisplayCaption;
                    target.ReadOnly = !IsEditable(_gridColumns[i], editable);
                    if (target is DataGridViewComboBoxColumn combo && _gridColumns[i].ColumnEdit is RepositoryItemImageComboBox repository)
                    {
                        FillComboColumn(combo, repository);
                    }
                }
                return;
            }
            _columnSignature = signature;
            if (grid.IsCurrentCellInEditMode)
            {
                grid.CancelEdit();
            }
            grid.Columns.Clear();
            _gridColumns.Clear();
            _selectorColumn = null;
            if (CheckBoxSelector)
            {
                _selectorColumn = new DataGridViewCheckBoxColumn
                {
                    HeaderText = string.Empty,
                    Width = OptionsSelection.CheckBoxSelectorColumnWidth,
                    AutoSizeMode = DataGridViewAutoSizeColumnMode.None,
                    Resizable = DataGridViewTriState.False,
                    SortMode = DataGridViewColumnSortMode.NotSortable
                };
                grid.Columns.Add(_selectorColumn);
            }
            foreach (GridColumn column in visible)
            {
                DataGridViewColumn target;
                Type type = GetColumnType(column);
                if (column.ColumnEdit is RepositoryItemImageComboBox repository)
                {
                    DataGridViewComboBoxColumn combo = new DataGridViewComboBoxColumn { DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing, FlatStyle = FlatStyle.Flat };
                    FillComboColumn(combo, repository);
                    target = combo;
                }
                else if (column.ColumnEdit is RepositoryItemCheckEdit || (column.ColumnEdit == null && (type == typeof(bool) || type == typeof(bool?))))
                {
                    target = new DataGridViewCheckBoxColumn { ThreeState = type == typeof(bool?) };
                }
                else
                {
                    target = new DataGridViewTextBoxColumn();
                }
                target.HeaderText = column.DisplayCaption;
                target.Name = column.Name ?? column.FieldName;
                target.Width = Math.Max(column.MinWidth, column.Width);
                target.MinimumWidth = Math.Max(2, column.MinWidth);
                target.FillWeight = Math.Max(1, column.Width);
                target.Resizable = column.OptionsColumn.AllowSize && !column.OptionsColumn.FixedWidth ? DataGridViewTriState.True : DataGridViewTriState.False;
                if (column.OptionsColumn.FixedWidth)
                {
                    target.AutoSizeMode = DataGridViewAutoSizeColumnMode.None;
                }
                target.SortMode = column.OptionsColumn.AllowSort ? DataGridViewColumnSortMode.Programmatic : DataGridViewColumnSortMode.NotSortable;
                target.ReadOnly = !IsEditable(column, editable);
                grid.Columns.Add(target);
                _gridColumns.Add(column);
            }
            grid.RowCount = _rows.Count;
        }

        private static bool IsEditable(GridColumn column, bool viewEditable)
        {
            return viewEditable && column.OptionsColumn.AllowEdit && !column.OptionsColumn.ReadOnly && (column.ColumnEdit == null || !column.ColumnEdit.ReadOnly);
        }

        private static void FillComboColumn(DataGridViewComboBoxColumn combo, RepositoryItemImageComboBox repository)
        {
            bool same = combo.Items.Count == repository.Items.Count;
            for (int i = 0; same && i < combo.Items.Count; i++)
            {
                same = ReferenceEquals(combo.Items[i], repository.Items[i]);
            }
            if (!same)
            {
                combo.Items.Clear();
                foreach (ImageComboBoxItem item in repository.Items)
                {
                    combo.Items.Add(item);
                }
            }
        }

        private GridColumn ColumnAt(int gridColumnIndex)
        {
            int index = gridColumnIndex - (_selectorColumn != null ? 1 : 0);
            return index >= 0 && index < _gridColumns.Count ? _gridColumns[index] : null;
        }

        private void Hook(DataGridView grid)
        {
            if (_hooked)
            {
                return;
            }
            _hooked = true;
            grid.CellValueNeeded += GridCellValueNeeded;
            grid.CellValuePushed += GridCellValuePushed;
            grid.CellFormatting += GridCellFormatting;
            grid.CellPainting += GridCellPainting;
            grid.CellBeginEdit += GridCellBeginEdit;
            grid.CellMouseClick += GridCellMouseClick;
            grid.CurrentCellChanged += (s, e) =>
            {
                if (grid.CurrentCell != null && grid.CurrentCell.RowIndex < _rows.Count)
                {
                    SetFocusedRow(grid.CurrentCell.RowIndex);
                }
            };
            grid.CurrentCellDirtyStateChanged += (s, e) =>
            {
                if (grid.IsCurrentCellDirty && grid.CurrentCell is DataGridViewCheckBoxCell)
                {
                    grid.CommitEdit(DataGridViewDataErrorContexts.Commit);
                }
            };
            grid.ColumnHeaderMouseClick += GridColumnHeaderMouseClick;
            grid.EditingControlShowing += GridEditingControlShowing;
            grid.CellEndEdit += (s, e) => UnhookCombo();
            grid.DataError += (s, e) => e.ThrowException = false;
        }

        private void GridCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _rows.Count)
            {
                return;
            }
            if (_selectorColumn != null && e.ColumnIndex == _selectorColumn.Index)
            {
                e.Value = _checkedRecords.Contains(_rows[e.RowIndex]);
                return;
            }
            GridColumn column = ColumnAt(e.ColumnIndex);
            if (column == null)
            {
                return;
            }
            object value = GetRecordValue(_rows[e.RowIndex], column);
            if (column.ColumnEdit is RepositoryItemImageComboBox repository)
            {
                e.Value = repository.Items.GetItem(value);
            }
            else
            {
                e.Value = value;
            }
        }

        private void GridCellValuePushed(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _rows.Count)
            {
                return;
            }
            int record = _rows[e.RowIndex];
            if (_selectorColumn != null && e.ColumnIndex == _selectorColumn.Index)
            {
                if (e.Value is bool isChecked && isChecked)
                {
                    _checkedRecords.Add(record);
                }
                else
                {
                    _checkedRecords.Remove(record);
                }
                return;
            }
            GridColumn column = ColumnAt(e.ColumnIndex);
            if (column == null)
            {
                return;
            }
            object value = e.Value is ImageComboBoxItem item ? item.Value : e.Value;
            if (e.Value is string text && column.ColumnEdit is RepositoryItemImageComboBox comboRepository)
            {
                // Mono's combo cell hands back the shown text rather than the item.
                ImageComboBoxItem shown = comboRepository.Items.FirstOrDefault(i => i.Description == text);
                if (shown != null)
                {
                    value = shown.Value;
                }
            }
            if (value == DBNull.Value)
            {
                value = null;
            }
            if (!(column.ColumnEdit is RepositoryItemImageComboBox))
            {
                object old = GetRecordValue(record, column);
                if (Equals(old, value))
                {
                    return;
                }
                if (column.ColumnEdit != null)
                {
                    ChangingEventArgs changing = new ChangingEventArgs(old, value);
                    if (column.ColumnEdit.RaiseEditValueChanging(this, changing))
                    {
                        return;
                    }
                    value = changing.NewValue;
                }
                SetRecordValue(record, column, value);
                column.ColumnEdit?.RaiseEditValueChanged(this);
            }
            else
            {
                SetRecordValue(record, column, value);
            }
            Grid?.InvalidateRow(e.RowIndex);
        }

        private void GridCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _rows.Count)
            {
                return;
            }
            GridColumn column = ColumnAt(e.ColumnIndex);
            if (column == null)
            {
                return;
            }
            if (Grid.Columns[e.ColumnIndex] is DataGridViewTextBoxColumn)
            {
                e.Value = GetDisplayText(column, GetRecordValue(_rows[e.RowIndex], column));
                e.FormattingApplied = true;
            }
            if (IsRecordDisabled(_rows[e.RowIndex]) && DisabledAppearance != null)
            {
                e.CellStyle.ForeColor = DisabledAppearance.Options.UseForeColor ? DisabledAppearance.ForeColor : SystemColors.GrayText;
                if (DisabledAppearance.Font != null)
                {
                    e.CellStyle.Font = DisabledAppearance.Font;
                }
            }
            // The handler gets a new, empty AppearanceObject instead of the cell's prepared
            // appearance as in DevExpress. Only the back color, fore color and font it sets are
            // applied to the cell.
            if (RowCellStyle != null)
            {
                AppearanceObject appearance = new AppearanceObject();
                RowCellStyle(this, new RowCellStyleEventArgs(e.RowIndex, column, appearance));
                if (appearance.Options.UseBackColor && !appearance.BackColor.IsEmpty)
                {
                    e.CellStyle.BackColor = appearance.BackColor;
                }
                if (appearance.Options.UseForeColor && !appearance.ForeColor.IsEmpty)
                {
                    e.CellStyle.ForeColor = appearance.ForeColor;
                }
                if (appearance.Font != null)
                {
                    e.CellStyle.Font = appearance.Font;
                }
            }
        }

        /// <summary>
        /// Image combo cells show the item's image from SmallImages before its text.
        /// </summary>
        private void GridCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || !(ColumnAt(e.ColumnIndex)?.ColumnEdit is RepositoryItemImageComboBox repository)
                || !(e.Value is ImageComboBoxItem item) || item.ImageIndex < 0)
            {
                return;
            }
            Image image = new AppearanceObject { ImageList = repository.SmallImages, ImageIndex = item.ImageIndex }.GetImage();
            if (image == null)
            {
                return;
            }
            bool selected = (e.State & DataGridViewElementStates.Selected) != 0;
            e.PaintBackground(e.ClipBounds, selected);
            Rectangle bounds = e.CellBounds;
            e.Graphics.DrawImage(image, bounds.Left + 2, bounds.Top + Math.Max(0, (bounds.Height - image.Height) / 2), image.Width, image.Height);
            Rectangle textBounds = new Rectangle(bounds.Left + image.Width + 5, bounds.Top, Math.Max(0, bounds.Width - image.Width - 5), bounds.Height);
            TextRenderer.DrawText(e.Graphics, item.Description, e.CellStyle.Font, textBounds, selected ? e.CellStyle.SelectionForeColor : e.CellStyle.ForeColor,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
            e.Handled = true;
        }

        private bool IsRecordDisabled(int record)
        {
            if (DisabledCellEvents == null)
            {
                return false;
            }
            ProcessCellEventArgs e = new ProcessCellEventArgs(record);
            DisabledCellEvents.RaiseProcessingCell(this, e);
            return e.Disabled;
        }

        private void GridCellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
        {
            if (e.RowIndex >= 0 && e.RowIndex < _rows.Count && ColumnAt(e.ColumnIndex) != null && IsRecordDisabled(_rows[e.RowIndex]))
            {
                e.Cancel = true;
            }
        }

        private void GridCellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0 || e.RowIndex >= _rows.Count)
            {
                return;
            }
            GridColumn column = ColumnAt(e.ColumnIndex);
            if (column != null)
            {
                RowCellClick?.Invoke(this, new RowCellClickEventArgs(e, e.RowIndex, column));
            }
        }

        private void GridColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            GridColumn column = ColumnAt(e.ColumnIndex);
            if (column == null || !column.OptionsColumn.AllowSort || e.Button != MouseButtons.Left)
            {
                return;
            }
            // A left click always replaces every non-group sort with this one column, toggling
            // between ascending and descending. DevExpress also lets Shift+click add a column to
            // the existing sort, which this stub does not do.
            int groupSorts = Math.Min(GroupCount, SortInfo.Count);
            GridColumnSortInfo current = SortInfo.Skip(groupSorts).FirstOrDefault(s => s.Column == column);
            ColumnSortOrder order = current != null && current.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
            List<GridColumnSortInfo> groups = SortInfo.Take(groupSorts).Where(s => s.Column != column).ToList();
            SortInfo.Clear();
            SortInfo.AddRange(groups.Concat(new[] { new GridColumnSortInfo(column, order) }).ToArray());
            Grid.Columns[e.ColumnIndex].HeaderCell.SortGlyphDirection = order == ColumnSortOrder.Ascending ? SortOrder.Ascending : SortOrder.Descending;
        }

        /// <summary>
        /// An image combo cell editor raises the repository item's EditValueChanging (a
        /// cancelled change goes back) and EditValueChanged, and draws its entries through
        /// the repository item's DrawItem.
        /// </summary>
        private void GridEditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            UnhookCombo();
            GridColumn column = ColumnAt(Grid.CurrentCell.ColumnIndex);
            if (e.Control is ComboBox combo && column?.ColumnEdit is RepositoryItemImageComboBox repository)
            {
                _editingCombo = combo;
                _editingRepository = repository;
                // Mono's combo cell looks for the shown text among the entries, which are items: the
                // editor starts on the row's entry, so leaving it without a choice keeps that value.
                combo.SelectedItem = repository.Items.GetItem(GetRecordValue(_rows[Grid.CurrentCell.RowIndex], column));
                _editingComboIndex = combo.SelectedIndex;
                combo.DrawMode = DrawMode.OwnerDrawFixed;
                combo.DrawItem += EditingComboDrawItem;
                combo.SelectionChangeCommitted += EditingComboSelectionChangeCommitted;
            }
        }

        private void UnhookCombo()
        {
            if (_editingCombo != null)
            {
                _editingCombo.DrawItem -= EditingComboDrawItem;
                _editingCombo.SelectionChangeCommitted -= EditingComboSelectionChangeCommitted;
                _editingCombo = null;
                _editingRepository = null;
            }
        }

        private void EditingComboDrawItem(object sender, DrawItemEventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            ImageComboBoxEdit.DrawComboItem(sender, _editingRepository, combo, e);
        }

        private void EditingComboSelectionChangeCommitted(object sender, EventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            RepositoryItemImageComboBox repository = _editingRepository;
            if (repository == null)
            {
                return;
            }
            object oldValue = _editingComboIndex >= 0 && _editingComboIndex < combo.Items.Count ? (combo.Items[_editingComboIndex] as ImageComboBoxItem)?.Value : null;
            object newValue = (combo.SelectedItem as ImageComboBoxItem)?.Value;
            ChangingEventArgs changing = new ChangingEventArgs(oldValue, newValue);
            if (repository.RaiseEditValueChanging(this, changing))
            {
                combo.SelectedIndex = _editingComboIndex;
                return;
            }
            _editingComboIndex = combo.SelectedIndex;
            Grid.NotifyCurrentCellDirty(true);
            repository.RaiseEditValueChanged(this);
        }

        #endregion
    }
}
