/*
 * Pairs a sheet row number with that row's raw cell values. The parameterless constructor leaves
 * RowData null, while the other stores the given list reference itself without copying it.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.Import
{
    [Serializable]
    public class SpecialImportRowItem
    {
        public SpecialImportRowItem() { }

        public SpecialImportRowItem(int _rowNumber, List<object> _rowData)
        {
            RowNumber = _rowNumber;
            RowData = _rowData;
        }

        public virtual int RowNumber { get; set; }
        public virtual List<object> RowData { get; set; }
    }
}
