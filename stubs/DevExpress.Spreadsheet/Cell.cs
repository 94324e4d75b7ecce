// Small stand-in for the DevExpress Spreadsheet document API, written from this project's callers; the
// workbook file itself is written by NPOI.
using System.Drawing;

namespace DevExpress.Spreadsheet
{
    /// <summary>
    /// One cell of a worksheet; row and column indexes are 0-based.
    /// </summary>
    public class Cell
    {
        private CellValue _value = CellValue.Empty;

        internal Cell(Worksheet worksheet, int rowIndex, int columnIndex)
        {
            Worksheet = worksheet;
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public Worksheet Worksheet { get; }

        public int RowIndex { get; internal set; }

        public int ColumnIndex { get; }

        public CellValue Value
        {
            get { return _value; }
            set { _value = value ?? CellValue.Empty; }
        }

        /// <summary>Background colour of the cell; Color.Empty for none.</summary>
        public Color FillColor { get; set; } = Color.Empty;

        /// <summary>Font of the cell.</summary>
        public SpreadsheetFont Font { get; } = new SpreadsheetFont();

        internal bool HasFormat
        {
            get { return !FillColor.IsEmpty || !Font.Color.IsEmpty; }
        }

        /// <summary>Sets the value from an object (see <see cref="CellValue.FromObject"/>).</summary>
        public void SetValue(object value)
        {
            Value = CellValue.FromObject(value);
        }
    }

    /// <summary>
    /// Font settings of a cell.
    /// </summary>
    public class SpreadsheetFont
    {
        /// <summary>Text colour; Color.Empty for the default.</summary>
        public Color Color { get; set; } = Color.Empty;
    }
}
