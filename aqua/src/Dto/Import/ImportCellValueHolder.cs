/*
 * Holds one cell read during import: its sheet name, row, column and value.
 */
using System;

namespace aqua.Dto.Import
{
    [Serializable]
    public class ImportCellValueHolder
    {
        public ImportCellValueHolder() { }

        /// <summary>
        /// Takes the column before the row, the reverse of ImportError's Row, Column order.
        /// </summary>
        public ImportCellValueHolder(int _columnNumber, int _rowNumber, object _value, string _workSheetName)
        {
            ColumnNumber = _columnNumber;
            RowNumber = _rowNumber;
            Value = _value;
            WorkSheetName = _workSheetName;
        }

        public virtual int ColumnNumber { get; set; }
        public virtual int RowNumber { get; set; }
        /// <summary>
        /// Typed object, so callers must check the value's type before use.
        /// </summary>
        public virtual object Value { get; set; }
        public virtual string WorkSheetName { get; set; }
    }
}
