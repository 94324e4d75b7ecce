/*
 * Collects the problems found while reading an import file. Each AddNewErrorToReport call appends
 * one ImportError with its row, column and worksheet, plus an optional value, field name and
 * import key. NoErrorInReport then tells whether anything was collected.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace aqua.Dto.Import
{
    [Serializable]
    public class ImportErrorReport
    {
        public virtual CultureInfo CultureInfo { get; set; }
        public virtual List<ImportError> ErrorList { get; set; } = new List<ImportError>();

        public virtual bool NoErrorInReport
        {
            // A null list counts the same as an empty one, so the check works even after ErrorList
            // was set to null.
            get { return ErrorList == null || ErrorList.Count == 0; }
        }

        /// <summary>
        /// Errors keep the order they were added in, and duplicates are not merged. The optional
        /// arguments default to null. The list must not be null here; the property initializer
        /// supplies an empty one.
        /// </summary>
        public virtual void AddNewErrorToReport(ImportErrorType _type, int _row, int _column, string _workSheetName, string _value = null, string _fieldName = null, string _importKey = null)
        {
            ErrorList.Add(new ImportError
            {
                Type = _type,
                Row = _row,
                Column = _column,
                WorkSheetName = _workSheetName,
                Value = _value,
                FieldName = _fieldName,
                ImportKey = _importKey,
            });
        }
    }
}
