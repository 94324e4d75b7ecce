// Small stand-in for the DevExpress Spreadsheet document API, written from this project's callers; the
// workbook file itself is written by NPOI.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.Spreadsheet
{
    /// <summary>
    /// One worksheet: its cells (0-based row and column indexes), column widths and hyperlinks.
    /// </summary>
    public class Worksheet
    {
        /// <summary>Largest column width Excel allows, in characters.</summary>
        private const int MaxColumnWidth = 255;

        /// <summary>Row index to (column index to cell).</summary>
        internal readonly SortedDictionary<int, SortedDictionary<int, Cell>> CellRows = new SortedDictionary<int, SortedDictionary<int, Cell>>();

        /// <summary>Column widths in characters set by AutoFit.</summary>
        internal readonly Dictionary<int, int> ColumnWidths = new Dictionary<int, int>();

        internal Worksheet(string name)
        {
            Name = name;
            Cells = new CellCollection(this);
            Columns = new ColumnCollection(this);
            Rows = new RowCollection(this);
            Hyperlinks = new HyperlinkCollection();
        }

        public string Name { get; set; }

        public CellCollection Cells { get; }

        public ColumnCollection Columns { get; }

        public RowCollection Rows { get; }

        public HyperlinkCollection Hyperlinks { get; }

        public Cell this[int rowIndex, int columnIndex]
        {
            get { return Cells[rowIndex, columnIndex]; }
        }

        internal Cell GetCell(int rowIndex, int columnIndex)
        {
            if (rowIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(rowIndex), rowIndex, "Row indexes are 0-based.");
            }
            if (columnIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(columnIndex), columnIndex, "Column indexes are 0-based.");
            }
            if (!CellRows.TryGetValue(rowIndex, out SortedDictionary<int, Cell> row))
            {
                row = new SortedDictionary<int, Cell>();
                CellRows[rowIndex] = row;
            }
            if (!row.TryGetValue(columnIndex, out Cell cell))
            {
                cell = new Cell(this, rowIndex, columnIndex);
                row[columnIndex] = cell;
            }
            return cell;
        }

        internal void AutoFit(int first, int last)
        {
            for (int column = first; column <= last; column++)
            {
                int width = CellRows.Values
                    .Select(row => row.TryGetValue(column, out Cell cell) ? cell.Value.ToString() : string.Empty)
                    .Select(text => text.Split('\n').Max(line => line.TrimEnd('\r').Length))
                    .DefaultIfEmpty(0)
                    .Max();
                if (width > 0)
                {
                    ColumnWidths[column] = Math.Min(width + 2, MaxColumnWidth);
                }
                else
                {
                    ColumnWidths.Remove(column);
                }
            }
        }

        internal void RemoveRow(int index)
        {
            Hyperlinks.RemoveAll(h => h.Range.RowIndex == index);
            CellRows.Remove(index);
            foreach (int rowIndex in CellRows.Keys.Where(r => r > index).ToList())
            {
                SortedDictionary<int, Cell> row = CellRows[rowIndex];
                CellRows.Remove(rowIndex);
                foreach (Cell cell in row.Values)
                {
                    cell.RowIndex = rowIndex - 1;
                }
                CellRows[rowIndex - 1] = row;
            }
        }
    }

    /// <summary>
    /// All cells of a worksheet, addressed by 0-based row and column index.
    /// </summary>
    public class CellCollection
    {
        private readonly Worksheet _worksheet;

        internal CellCollection(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        public Cell this[int rowIndex, int columnIndex]
        {
            get { return _worksheet.GetCell(rowIndex, columnIndex); }
        }
    }

    /// <summary>
    /// The columns of a worksheet.
    /// </summary>
    public class ColumnCollection
    {
        private readonly Worksheet _worksheet;

        internal ColumnCollection(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        /// <summary>
        /// Sets the width of the columns first to last (0-based, inclusive) to fit their longest
        /// text line; empty columns keep the default width.
        /// </summary>
        public void AutoFit(int first, int last)
        {
            _worksheet.AutoFit(first, last);
        }
    }

    /// <summary>
    /// The rows of a worksheet.
    /// </summary>
    public class RowCollection
    {
        private readonly Worksheet _worksheet;

        internal RowCollection(Worksheet worksheet)
        {
            _worksheet = worksheet;
        }

        /// <summary>Removes the row (0-based) with its cells; the rows below move up by one.</summary>
        public void Remove(int index)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index), index, "Row indexes are 0-based.");
            }
            _worksheet.RemoveRow(index);
        }
    }
}
