using System;
using FlexCel.XlsAdapter;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using aqua.Dto.Customization;
using aqua.Dto.Export;
using aqua.Dto.Import;
using aqua.Dto.Requirements;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using aqua.Utils;

namespace aqua.Dto.Utils
{
    public static class ImportHelper
    {
        /// <summary>Name of the id column every import/export sheet has.</summary>
        public const string IdProperty = "Id";

        /// <summary>Culture of an import without a chosen culture.</summary>
        public const string CultureNameEn = "en-US";

        /// <summary>Item types an import file can hold, in import order (requirements first, so items can refer to them).</summary>
        public static readonly ObjectType[] ImportableObjectTypes = { ObjectType.Requirement, ObjectType.Defect, ObjectType.TestCase, ObjectType.TestScenario };

        /// <summary>Whether the import key is one of the mapped fields (and, with _checkWorkSheet, the sheet has that column).</summary>
        public static bool CheckWhetherImportKeyColumnExist(bool _checkWorkSheet, IList<DisplayNameHolder> _fields, WorkSheet _workSheet, string _importKey)
        {
            if (string.IsNullOrEmpty(_importKey) || _fields == null)
            {
                return false;
            }
            int index = IndexOfField(_fields, _importKey);
            if (index < 0)
            {
                return false;
            }
            if (!_checkWorkSheet)
            {
                return true;
            }
            if (_workSheet?.WorkSheetValues == null || _workSheet.WorkSheetValues.Count == 0)
            {
                return false;
            }
            return _workSheet.WorkSheetValues[_workSheet.WorkSheetValues.Keys.Min()].Count > index;
        }

        /// <summary>The (trimmed) value of the import key column in the row; null if there is none.</summary>
        public static string GetImportKeyColValue(string _importKey, IList<DisplayNameHolder> _fields, List<object> _rowData)
        {
            int index = IndexOfField(_fields, _importKey);
            if (index < 0 || _rowData == null || index >= _rowData.Count || _rowData[index] == null)
            {
                return null;
            }
            return _rowData[index].ToString().Trim();
        }

        /// <summary>
        /// The entries of a special column (e.g. requirement hierarchy, dependencies) in the row of the
        /// item with the given import key, split at the separator; null if the sheet has no such
        /// column or row or the cell is empty.
        /// </summary>
        public static string[] GetSpecialFieldEntriesFromWorkSheet(WorkSheet _workSheet, IList<DisplayNameHolder> _fields, KeyValuePair<string, aquaThinBaseObject> _item, string _importKey, int _startRowNumber, CultureInfo _culture, ImportSpecialFieldItemType _type, char _separator)
        {
            if (_workSheet?.WorkSheetValues == null || _fields == null)
            {
                return null;
            }
            int keyIndex = IndexOfField(_fields, _importKey);
            int specialIndex = -1;
            for (int i = 0; i < _fields.Count; i++)
            {
                var special = _fields[i] as ImportSpecialFieldNameHolder;
                if (special != null && special.Type == _type)
                {
                    specialIndex = i;
                    break;
                }
            }
            if (keyIndex < 0 || specialIndex < 0)
            {
                return null;
            }
            foreach (var row in _workSheet.WorkSheetValues.Where(r => r.Key > _startRowNumber).OrderBy(r => r.Key))
            {
                var values = row.Value;
                if (values == null || keyIndex >= values.Count || values[keyIndex] == null || values[keyIndex].ToString().Trim() != _item.Key)
                {
                    continue;
                }
                if (specialIndex >= values.Count || values[specialIndex] == null || string.IsNullOrWhiteSpace(values[specialIndex].ToString()))
                {
                    return null;
                }
                return values[specialIndex].ToString().Split(_separator).Select(e => e.Trim()).Where(e => e.Length > 0).ToArray();
            }
            return null;
        }

        /// <summary>"RQ000042" -> "42" and Requirement. Without a known prefix the text itself is returned and the type is Undefined.</summary>
        public static string GetIdStringFromFormattedId(string _formattedId, out ObjectType _objectType)
        {
            _objectType = ObjectType.Undefined;
            if (string.IsNullOrEmpty(_formattedId))
            {
                return _formattedId;
            }
            string text = _formattedId.Trim();
            foreach (var prefix in aquaThinBaseObject._ObjectTypePrefixes)
            {
                if (text.StartsWith(prefix.Value, StringComparison.OrdinalIgnoreCase))
                {
                    string number = text.Substring(prefix.Value.Length).TrimStart('0');
                    if (number.Length > 0 && number.All(char.IsDigit))
                    {
                        _objectType = (ObjectType)prefix.Key;
                        return number;
                    }
                }
            }
            return text;
        }

        /// <summary>Position of the next child of a parent: the number of children already placed under it.</summary>
        public static int GetChildPosition(List<string> _placedChildrenParents, string _parentKey)
        {
            return _placedChildrenParents == null ? 0 : _placedChildrenParents.Count(p => p == _parentKey);
        }

        /// <summary>A new dictionary with the same entries.</summary>
        public static Dictionary<string, TValue> GetCopyDictOfGivenDict<TValue>(Dictionary<string, TValue> _dict)
        {
            return new Dictionary<string, TValue>(_dict);
        }

        /// <summary>
        /// Reads the active sheet of the file into _values (row number -> cell values, from the header
        /// row on, which is row 1 there also when rows stand above it; empty cells as "") and returns
        /// the text of the id column header; null if no row has an id column. Rows and columns are 1-based.
        /// </summary>
        public static string ReadCellValuesFindKeyColumn(XlsFile _xlsFile, Dictionary<int, List<object>> _values)
        {
            int rowCount = _xlsFile.RowCount;
            int colCount = _xlsFile.ColCount;
            string keyColumn = null;
            int rowsAboveHeader = 0;
            for (int row = 1; row <= rowCount; row++)
            {
                var cells = new List<object>();
                for (int col = 1; col <= colCount; col++)
                {
                    cells.Add(_xlsFile.GetCellValue(row, col) ?? string.Empty);
                }
                if (keyColumn == null)
                {
                    var header = cells.FirstOrDefault(c => c != null && string.Equals(c.ToString().Trim(), IdProperty, StringComparison.OrdinalIgnoreCase));
                    if (header == null)
                    {
                        continue;
                    }
                    keyColumn = header.ToString().Trim();
                    rowsAboveHeader = row - 1;
                }
                _values[row - rowsAboveHeader] = cells;
            }
            return keyColumn;
        }

        /// <summary>
        /// Maps the header cells of the sheet to fields, one holder per column (so indexes match the
        /// row cells): a public property of the item type with that name, a special column (test
        /// step, enclosure, test job parts, hierarchy, ...) with that name, or an unmapped column
        /// (Name null).
        /// </summary>
        public static IList<DisplayNameHolder> CreateAutoMappings(ObjectType _objectType, ProjectTemplate _projectTemplate, WorkSheet _workSheet, CultureInfo _culture)
        {
            var result = new List<DisplayNameHolder>();
            if (_workSheet?.WorkSheetValues == null || _workSheet.WorkSheetValues.Count == 0)
            {
                return result;
            }
            Type itemType = aqua.Utils.ObjectTypeHelper.GetTypeForObjectType(_objectType);
            var header = _workSheet.WorkSheetValues[_workSheet.WorkSheetValues.Keys.Min()];
            foreach (var cell in header)
            {
                string text = cell?.ToString().Trim();
                if (string.IsNullOrEmpty(text))
                {
                    result.Add(new DisplayNameHolder { DisplayName = text });
                    continue;
                }
                ImportSpecialFieldItemType specialType;
                if (Enum.TryParse(text.Replace(" ", string.Empty), true, out specialType) && !int.TryParse(text, out _))
                {
                    result.Add(new ImportSpecialFieldNameHolder { Name = specialType.ToString(), DisplayName = text, Type = specialType });
                    continue;
                }
                PropertyInfo property = itemType?.GetProperty(text.Replace(" ", string.Empty), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                result.Add(new DisplayNameHolder { Name = property?.Name, DisplayName = text });
            }
            return result;
        }

        private static int IndexOfField(IList<DisplayNameHolder> _fields, string _name)
        {
            if (_fields == null || _name == null)
            {
                return -1;
            }
            for (int i = 0; i < _fields.Count; i++)
            {
                if (_fields[i] != null && _fields[i].Name == _name)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
