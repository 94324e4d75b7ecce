// Small stand-in for the TMS FlexCel library, written from this project's callers; the workbook itself is
// read and written by NPOI.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

using FlexCel.Core;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace FlexCel.XlsAdapter
{
    /// <summary>
    /// An Excel workbook held in memory. Sheets, rows and columns are 1-based; cell reads and
    /// writes go to the active sheet. <see cref="Open(Stream)"/> reads .xls and .xlsx through NPOI,
    /// <see cref="Save(Stream, TFileFormats)"/> writes .xls, .xlsx or delimited text.
    /// </summary>
    public class XlsFile
    {
        #region Data

        /// <summary>One sheet: its name, visibility, cell values and hyperlinks.</summary>
        private class Sheet
        {
            public string Name;
            public TXlsSheetVisible Visible = TXlsSheetVisible.Visible;

            /// <summary>Row number to (column number to value); values are string, double, bool or DateTime.</summary>
            public readonly SortedDictionary<int, SortedDictionary<int, object>> Rows = new SortedDictionary<int, SortedDictionary<int, object>>();

            public readonly List<KeyValuePair<TXlsCellRange, THyperLink>> HyperLinks = new List<KeyValuePair<TXlsCellRange, THyperLink>>();
        }

        private List<Sheet> _sheets;
        private int _activeSheet;

        #endregion

        #region Construction

        public XlsFile()
            : this(false)
        {
        }

        /// <param name="aAllowOverwritingFiles">Whether saving to a file name may replace an existing file.</param>
        public XlsFile(bool aAllowOverwritingFiles)
        {
            AllowOverwritingFiles = aAllowOverwritingFiles;
        }

        public bool AllowOverwritingFiles { get; set; }

        /// <summary>
        /// Starts a new empty workbook with the given number of sheets, named Sheet1, Sheet2, ...;
        /// the first sheet is active.
        /// </summary>
        public void NewFile(int aSheetCount)
        {
            if (aSheetCount < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(aSheetCount), "A workbook needs at least one sheet.");
            }
            _sheets = new List<Sheet>();
            for (int i = 1; i <= aSheetCount; i++)
            {
                _sheets.Add(new Sheet { Name = "Sheet" + i });
            }
            _activeSheet = 1;
        }

        #endregion

        #region Sheets

        public int SheetCount
        {
            get { return Sheets.Count; }
        }

        /// <summary>The sheet that cell reads and writes go to (1-based).</summary>
        public int ActiveSheet
        {
            get
            {
                CheckOpen();
                return _activeSheet;
            }
            set
            {
                if (value < 1 || value > Sheets.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), value, "The workbook has " + Sheets.Count + " sheets.");
                }
                _activeSheet = value;
            }
        }

        public string SheetName
        {
            get { return Current.Name; }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    throw new ArgumentException("A sheet name can't be empty.", nameof(value));
                }
                Current.Name = value;
            }
        }

        public TXlsSheetVisible SheetVisible
        {
            get { return Current.Visible; }
            set { Current.Visible = value; }
        }

        #endregion

        #region Cells

        /// <summary>
        /// Sets the value of a cell of the active sheet. Strings, numbers, booleans and DateTime
        /// are kept as such; null clears the cell; anything else is stored as its text.
        /// </summary>
        public void SetCellValue(int row, int col, object value)
        {
            CheckCell(row, col);
            Sheet sheet = Current;
            if (value == null)
            {
                if (sheet.Rows.TryGetValue(row, out SortedDictionary<int, object> cleared))
                {
                    cleared.Remove(col);
                }
                return;
            }
            if (!sheet.Rows.TryGetValue(row, out SortedDictionary<int, object> cells))
            {
                cells = new SortedDictionary<int, object>();
                sheet.Rows[row] = cells;
            }
            cells[col] = Normalize(value);
        }

        /// <summary>
        /// Value of a cell of the active sheet: a string, a double (numbers and dates, as Excel
        /// stores them), a bool, or null for an empty cell. Formula cells give their last result.
        /// </summary>
        public object GetCellValue(int row, int col)
        {
            CheckCell(row, col);
            if (Current.Rows.TryGetValue(row, out SortedDictionary<int, object> cells) && cells.TryGetValue(col, out object value))
            {
                return value is DateTime ? (object)((DateTime)value).ToOADate() : value;
            }
            return null;
        }

        /// <summary>Number of the last row with a value on the active sheet (0 when empty).</summary>
        public int RowCount
        {
            get
            {
                Sheet sheet = Current;
                return sheet.Rows.Where(r => r.Value.Count > 0).Select(r => r.Key).DefaultIfEmpty(0).Max();
            }
        }

        /// <summary>Number of the last column with a value on the active sheet (0 when empty).</summary>
        public int ColCount
        {
            get
            {
                Sheet sheet = Current;
                return sheet.Rows.Values.Where(r => r.Count > 0).Select(r => r.Keys.Last()).DefaultIfEmpty(0).Max();
            }
        }

        /// <summary>Adds a hyperlink to every cell of the range of the active sheet.</summary>
        public void AddHyperLink(TXlsCellRange cellRange, THyperLink value)
        {
            if (cellRange == null)
            {
                throw new ArgumentNullException(nameof(cellRange));
            }
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            CheckCell(cellRange.Top, cellRange.Left);
            CheckCell(cellRange.Bottom, cellRange.Right);
            Current.HyperLinks.Add(new KeyValuePair<TXlsCellRange, THyperLink>(cellRange, value));
        }

        #endregion

        #region Open and save

        /// <summary>
        /// Reads a workbook (.xls or .xlsx) from the stream; the first sheet becomes active.
        /// </summary>
        /// <exception cref="FlexCelXlsAdapterException">The stream holds no readable workbook.</exception>
        public void Open(Stream aStream)
        {
            if (aStream == null)
            {
                throw new ArgumentNullException(nameof(aStream));
            }
            IWorkbook workbook;
            try
            {
                workbook = WorkbookFactory.Create(aStream, true);
            }
            catch (Exception e)
            {
                throw new FlexCelXlsAdapterException("The stream holds no readable Excel workbook: " + e.Message, e);
            }
            try
            {
                List<Sheet> sheets = new List<Sheet>();
                for (int i = 0; i < workbook.NumberOfSheets; i++)
                {
                    sheets.Add(ReadSheet(workbook, i));
                }
                if (sheets.Count == 0)
                {
                    throw new FlexCelXlsAdapterException("The workbook has no sheets.");
                }
                _sheets = sheets;
                _activeSheet = 1;
            }
            finally
            {
                workbook.Close();
            }
        }

        /// <summary>
        /// Writes the workbook in the given format: Xls or Xlsx (all sheets), or Text (the active
        /// sheet, tab delimited, in the system's default encoding).
        /// </summary>
        public void Save(Stream aStream, TFileFormats fileFormat)
        {
            Save(aStream, fileFormat, '\t', Encoding.Default);
        }

        /// <summary>
        /// Writes the workbook in the given format. Text writes the active sheet as delimited text:
        /// one line per row up to the last used row, every line with as many fields as the last used
        /// column; fields holding the delimiter, quotes or line breaks are quoted.
        /// </summary>
        public void Save(Stream aStream, TFileFormats fileFormat, char delimiter, Encoding fileEncoding)
        {
            if (aStream == null)
            {
                throw new ArgumentNullException(nameof(aStream));
            }
            CheckOpen();
            switch (fileFormat)
            {
                case TFileFormats.Text:
                    WriteText(aStream, delimiter, fileEncoding ?? Encoding.Default);
                    break;
                case TFileFormats.Xls:
                    WriteWorkbook(aStream, new HSSFWorkbook());
                    break;
                case TFileFormats.Xlsx:
                    WriteWorkbook(aStream, new XSSFWorkbook());
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(fileFormat), fileFormat, "Unknown file format.");
            }
        }

        #endregion

        #region Helpers

        private List<Sheet> Sheets
        {
            get
            {
                CheckOpen();
                return _sheets;
            }
        }

        private Sheet Current
        {
            get { return Sheets[_activeSheet - 1]; }
        }

        private void CheckOpen()
        {
            if (_sheets == null)
            {
                throw new InvalidOperationException("No workbook: call NewFile or Open first.");
            }
        }

        private static void CheckCell(int row, int col)
        {
            if (row < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(row), row, "Rows are 1-based.");
            }
            if (col < 1)
            {
                throw new ArgumentOutOfRangeException(nameof(col), col, "Columns are 1-based.");
            }
        }

        private static object Normalize(object value)
        {
            switch (value)
            {
                case string s:
                    return s;
                case bool b:
                    return b;
                case DateTime d:
                    return d;
                case double d:
                    return d;
                case float _:
                case decimal _:
                case int _:
                case long _:
                case short _:
                case byte _:
                case uint _:
                case ulong _:
                case ushort _:
                case sbyte _:
                    return Convert.ToDouble(value, CultureInfo.InvariantCulture);
                case char c:
                    return c.ToString();
                default:
                    return value.ToString();
            }
        }

        /// <summary>
        /// This stub reads only sheet names, visibility and cell values. Formats, styles, merged
        /// cells and hyperlinks of an opened file are dropped, so a later save writes none of them.
        /// FlexCel keeps them through an open and a save.
        /// </summary>
        private static Sheet ReadSheet(IWorkbook workbook, int index)
        {
            Sheet sheet = new Sheet
            {
                Name = workbook.GetSheetName(index),
                Visible = workbook.IsSheetVeryHidden(index) ? TXlsSheetVisible.VeryHidden
                    : workbook.IsSheetHidden(index) ? TXlsSheetVisible.Hidden
                    : TXlsSheetVisible.Visible,
            };
            ISheet npoiSheet = workbook.GetSheetAt(index);
            foreach (IRow row in npoiSheet)
            {
                SortedDictionary<int, object> cells = new SortedDictionary<int, object>();
                foreach (ICell cell in row.Cells)
                {
                    // A formula cell keeps only its cached result, so GetCellValue returns a plain
                    // value and a later save writes that value without the formula. FlexCel keeps
                    // the formula and returns a TFormula object for such a cell.
                    CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
                    object value;
                    switch (type)
                    {
                        case CellType.Numeric:
                            value = cell.NumericCellValue;
                            break;
                        case CellType.String:
                            value = cell.StringCellValue;
                            break;
                        case CellType.Boolean:
                            value = cell.BooleanCellValue;
                            break;
                        case CellType.Error:
                            // An error cell is stored here as its error text, so GetCellValue
                            // returns a string for it. FlexCel returns a TFlxFormulaErrorValue
                            // instead.
                            value = FormulaError.ForInt(cell.ErrorCellValue).String;
                            break;
                        default:
                            value = null;
                            break;
                    }
                    if (value != null)
                    {
                        cells[cell.ColumnIndex + 1] = value;
                    }
                }
                if (cells.Count > 0)
                {
                    sheet.Rows[row.RowNum + 1] = cells;
                }
            }
            return sheet;
        }

        private void WriteWorkbook(Stream stream, IWorkbook workbook)
        {
            ICreationHelper helper = workbook.GetCreationHelper();
            ICellStyle dateStyle = null;
            for (int i = 0; i < _sheets.Count; i++)
            {
                Sheet sheet = _sheets[i];
                ISheet npoiSheet = workbook.CreateSheet(sheet.Name);
                foreach (KeyValuePair<int, SortedDictionary<int, object>> row in sheet.Rows)
                {
                    if (row.Value.Count == 0)
                    {
                        continue;
                    }
                    IRow npoiRow = npoiSheet.CreateRow(row.Key - 1);
                    foreach (KeyValuePair<int, object> cell in row.Value)
                    {
                        ICell npoiCell = npoiRow.CreateCell(cell.Key - 1);
                        switch (cell.Value)
                        {
                            case string s:
                                npoiCell.SetCellValue(s);
                                break;
                            case double d:
                                npoiCell.SetCellValue(d);
                                break;
                            case bool b:
                                npoiCell.SetCellValue(b);
                                break;
                            case DateTime dt:
                                if (dateStyle == null)
                                {
                                    dateStyle = workbook.CreateCellStyle();
                                    dateStyle.DataFormat = helper.CreateDataFormat().GetFormat("yyyy-mm-dd hh:mm:ss");
                                }
                                npoiCell.SetCellValue(dt);
                                npoiCell.CellStyle = dateStyle;
                                break;
                        }
                    }
                }
                foreach (KeyValuePair<TXlsCellRange, THyperLink> link in sheet.HyperLinks)
                {
                    for (int r = link.Key.Top; r <= link.Key.Bottom; r++)
                    {
                        IRow npoiRow = npoiSheet.GetRow(r - 1) ?? npoiSheet.CreateRow(r - 1);
                        for (int c = link.Key.Left; c <= link.Key.Right; c++)
                        {
                            ICell npoiCell = npoiRow.GetCell(c - 1) ?? npoiRow.CreateCell(c - 1);
                            npoiCell.Hyperlink = CreateHyperlink(helper, link.Value);
                        }
                    }
                }
                if (sheet.Visible != TXlsSheetVisible.Visible)
                {
                    workbook.SetSheetHidden(i, sheet.Visible == TXlsSheetVisible.VeryHidden ? SheetState.VeryHidden : SheetState.Hidden);
                }
            }

            // Excel opens the workbook at its active sheet, which must be a visible one.
            int firstVisible = _sheets.FindIndex(s => s.Visible == TXlsSheetVisible.Visible);
            if (firstVisible >= 0)
            {
                for (int i = 0; i < _sheets.Count; i++)
                {
                    workbook.GetSheetAt(i).IsSelected = i == firstVisible;
                }
                workbook.SetActiveSheet(firstVisible);
                workbook.FirstVisibleTab = firstVisible;
            }
            workbook.Write(stream, true);
        }

        private static IHyperlink CreateHyperlink(ICreationHelper helper, THyperLink link)
        {
            HyperlinkType type;
            switch (link.LinkType)
            {
                case THyperLinkType.URL:
                    type = link.Text != null && link.Text.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? HyperlinkType.Email : HyperlinkType.Url;
                    break;
                case THyperLinkType.CurrentWorkbook:
                    type = HyperlinkType.Document;
                    break;
                default:
                    type = HyperlinkType.File;
                    break;
            }
            IHyperlink hyperlink = helper.CreateHyperlink(type);
            hyperlink.Address = type == HyperlinkType.Document ? (link.TextMark ?? link.Text) : link.Text;
            if (link.Description != null)
            {
                hyperlink.Label = link.Description;
            }
            if (type != HyperlinkType.Document && !string.IsNullOrEmpty(link.TextMark))
            {
                hyperlink.TextMark = link.TextMark;
            }
            return hyperlink;
        }

        private void WriteText(Stream stream, char delimiter, Encoding encoding)
        {
            Sheet sheet = Current;
            int rowCount = RowCount;
            int colCount = ColCount;
            using (StreamWriter writer = new StreamWriter(stream, encoding, 4096, true))
            {
                for (int r = 1; r <= rowCount; r++)
                {
                    sheet.Rows.TryGetValue(r, out SortedDictionary<int, object> cells);
                    for (int c = 1; c <= colCount; c++)
                    {
                        if (c > 1)
                        {
                            writer.Write(delimiter);
                        }
                        if (cells != null && cells.TryGetValue(c, out object value))
                        {
                            writer.Write(Quote(FormatText(value), delimiter));
                        }
                    }
                    writer.Write("\r\n");
                }
            }
        }

        private static string FormatText(object value)
        {
            switch (value)
            {
                case bool b:
                    return b ? "TRUE" : "FALSE";
                case double d:
                    return d.ToString(CultureInfo.CurrentCulture);
                case DateTime dt:
                    return dt.ToString(CultureInfo.CurrentCulture);
                default:
                    return value.ToString();
            }
        }

        private static string Quote(string text, char delimiter)
        {
            if (text.IndexOf(delimiter) < 0 && text.IndexOf('"') < 0 && text.IndexOf('\r') < 0 && text.IndexOf('\n') < 0)
            {
                return text;
            }
            return "\"" + text.Replace("\"", "\"\"") + "\"";
        }

        #endregion
    }
}
