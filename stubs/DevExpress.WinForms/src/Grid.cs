// Small stand-in for the DevExpress WinForms controls, written from this project's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.Utils.Behaviors.Common;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode
    {
        Default,
        Value,
        DisplayText,
        Custom
    }

    /// <summary>
    /// A data grid: shows the rows of DataSource through its MainView (a GridView), drawn by a
    /// System.Windows.Forms.DataGridView in virtual mode.
    /// </summary>
    public class GridControl : UserControl, ISupportInitialize
    {
        private object _dataSource;
        private BaseView _mainView;

        public GridControl()
        {
            Grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                VirtualMode = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                AutoGenerateColumns = false,
                BackgroundColor = SystemColors.Window,
                EditMode = DataGridViewEditMode.EditOnEnter
            };
            Controls.Add(Grid);
        }

        internal DataGridView Grid { get; }

        /// <summary>
        /// A list, a BindingSource, a DataTable or any IListSource.
        /// </summary>
        public object DataSource
        {
            get { return _dataSource; }
            set
            {
                _dataSource = value;
                (_mainView as GridView)?.OnDataSourceChanged();
            }
        }

        public BaseView MainView
        {
            get { return _mainView; }
            set
            {
                _mainView = value;
                if (_mainView != null && _mainView.GridControl != this)
                {
                    _mainView.GridControl = this;
                }
            }
        }

        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();

        public List<BaseView> ViewCollection { get; } = new List<BaseView>();

        /// <summary>
        /// BeginInit does nothing in this stub, so DataSource, MainView and column changes made
        /// between BeginInit and EndInit take effect at once, and EndInit only reloads the rows of
        /// a GridView main view; the DevExpress GridControl instead holds back its updates until
        /// EndInit.
        /// </summary>
        public void BeginInit()
        {
        }

        public void EndInit()
        {
            (_mainView as GridView)?.OnDataSourceChanged();
        }

        /// <summary>
        /// Mono's DataGridView rebinds (and moves its current cell to the first one) when its
        /// binding context is first created, which a combo cell editor does lazily; it is created
        /// here instead, and the rows are shown again.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (Grid.BindingContext != null)
            {
                (_mainView as GridView)?.OnDataSourceChanged();
            }
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;

        public bool AllowSize { get; set; } = true;

        public bool AllowSort { get; set; } = true;

        public bool FixedWidth { get; set; }

        public bool ReadOnly { get; set; }
    }

    public class OptionsColumnFilter
    {
        public bool AllowFilter { get; set; } = true;
    }

    /// <summary>
    /// A grid column: the row property named FieldName (a dotted path may go deeper), or an
    /// unbound column whose values come from CustomUnboundColumnData.
    /// </summary>
    public class GridColumn : Component
    {
        private bool _visible;
        private int _visibleIndex = -1;
        private int _width = 75;
        private string _caption;

        public string Name { get; set; }

        public string FieldName { get; set; } = string.Empty;

        public string Caption { get { return _caption; } set { _caption = value; View?.OnColumnsChanged(); } }

        public bool Visible { get { return _visible; } set { _visible = value; View?.OnColumnsChanged(); } }

        public int VisibleIndex
        {
            get { return _visible ? _visibleIndex : -1; }
            set
            {
                _visibleIndex = value;
                _visible = value >= 0;
                View?.OnColumnsChanged();
            }
        }

        public int Width { get { return _width; } set { _width = value; View?.OnColumnsChanged(); } }

        public int MinWidth { get; set; } = 20;

        public RepositoryItem ColumnEdit { get; set; }

        public FormatInfo DisplayFormat { get; } = new FormatInfo();

        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();

        public OptionsColumnFilter OptionsFilter { get; } = new OptionsColumnFilter();

        public ColumnSortMode SortMode { get; set; }

        public UnboundColumnType UnboundType { get; set; }

        internal GridView View { get; set; }

        internal string DisplayCaption
        {
            get { return string.IsNullOrEmpty(_caption) ? FieldName : _caption; }
        }

        public override string ToString()
        {
            return DisplayCaption;
        }
    }

    /// <summary>
    /// The columns of a view.
    /// </summary>
    public class GridColumnCollection : List<GridColumn>
    {
        private readonly GridView _view;

        internal GridColumnCollection(GridView view)
        {
            _view = view;
        }

        public GridColumn this[string fieldName]
        {
            get { return this.FirstOrDefault(c => c.FieldName == fieldName || c.Name == fieldName); }
        }

        public void AddRange(GridColumn[] columns)
        {
            foreach (GridColumn column in columns)
            {
                column.View = _view;
            }
            base.AddRange(columns);
            _view.OnColumnsChanged();
        }
    }

    /// <summary>
    /// A sort column and direction.
    /// </summary>
    public class GridColumnSortInfo
    {
        public GridColumnSortInfo(GridColumn column, ColumnSortOrder sortOrder)
        {
            Column = column;
            SortOrder = sortOrder;
        }

        public GridColumn Column { get; }

        public ColumnSortOrder SortOrder { get; }
    }

    public class GridColumnSortInfoCollection : List<GridColumnSortInfo>
    {
        private readonly GridView _view;

        internal GridColumnSortInfoCollection(GridView view)
        {
            _view = view;
        }

        public void AddRange(GridColumnSortInfo[] infos)
        {
            base.AddRange(infos);
            _view.RefreshData();
        }
    }
}

namespace DevExpress.XtraGrid.Extensions
{
    /// <summary>
    /// Names the grid view as the source of cells for DisabledCellBehavior.
    /// </summary>
    public class GridViewDisabledCellSource
    {
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    /// <summary>
    /// Base of the grid views.
    /// </summary>
    public abstract class BaseView : Component, ISupportInitialize
    {
        private GridControl _gridControl;

        public string Name { get; set; }

        public GridControl GridControl
        {
            get { return _gridControl; }
            set
            {
                if (_gridControl == value)
                {
                    return;
                }
                _gridControl = value;
                if (_gridControl != null)
                {
                    if (_gridControl.MainView != this)
                    {
                        _gridControl.MainView = this;
                    }
                    OnGridControlChanged();
                }
            }
        }

        protected virtual void OnGridControlChanged()
        {
        }

        public virtual void BeginInit()
        {
        }

        public virtual void EndInit()
        {
        }
    }

    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle)
        {
            PrevFocusedRowHandle = prevFocusedRowHandle;
            FocusedRowHandle = focusedRowHandle;
        }

        public int PrevFocusedRowHandle { get; }

        public int FocusedRowHandle { get; }
    }

    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);

    /// <summary>
    /// Get (IsGetData) or set (IsSetData) the value of an unbound column for a row.
    /// </summary>
    public class CustomColumnDataEventArgs : EventArgs
    {
        public CustomColumnDataEventArgs(GridColumn column, int listSourceRowIndex, object row, object value, bool isGetData)
        {
            Column = column;
            ListSourceRowIndex = listSourceRowIndex;
            Row = row;
            Value = value;
            IsGetData = isGetData;
        }

        public GridColumn Column { get; }

        public int ListSourceRowIndex { get; }

        public object Row { get; }

        public object Value { get; set; }

        public bool IsGetData { get; }

        public bool IsSetData { get { return !IsGetData; } }
    }

    public delegate void CustomColumnDataEventHandler(object sender, CustomColumnDataEventArgs e);

    /// <summary>
    /// Compares two rows for a column with SortMode Custom; Handled and Result give the order.
    /// </summary>
    public class CustomColumnSortEventArgs : EventArgs
    {
        public CustomColumnSortEventArgs(GridColumn column, object value1, object value2, object rowObject1, object rowObject2,
            int listSourceRowIndex1, int listSourceRowIndex2, ColumnSortOrder sortOrder)
        {
            Column = column;
            Value1 = value1;
            Value2 = value2;
            RowObject1 = rowObject1;
            RowObject2 = rowObject2;
            ListSourceRowIndex1 = listSourceRowIndex1;
            ListSourceRowIndex2 = listSourceRowIndex2;
            SortOrder = sortOrder;
        }

        public GridColumn Column { get; }

        public object Value1 { get; }

        public object Value2 { get; }

        public object RowObject1 { get; }

        public object RowObject2 { get; }

        public int ListSourceRowIndex1 { get; }

        public int ListSourceRowIndex2 { get; }

        public ColumnSortOrder SortOrder { get; }

        public int Result { get; set; }

        public bool Handled { get; set; }
    }

    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);
}
