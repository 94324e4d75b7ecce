// Small stand-in for the DevExpress Spreadsheet document API, written from this project's callers; the
// workbook file itself is written by NPOI.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace DevExpress.Spreadsheet
{
    /// <summary>
    /// A workbook held in memory. A new workbook has one empty worksheet "Sheet1";
    /// <see cref="SaveDocument(DocumentFormat)"/> writes it as .xls or .xlsx.
    /// </summary>
    public class Workbook : IDisposable
    {
        /// <summary>Name of the worksheet a new document starts with.</summary>
        private const string FirstSheetName = "Sheet1";

        public Workbook()
        {
            Worksheets = new WorksheetCollection();
            Worksheets.Add(FirstSheetName);
        }

        public WorksheetCollection Worksheets { get; }

        /// <summary>Replaces the content by a new document with one empty worksheet.</summary>
        public void CreateNewDocument()
        {
            Worksheets.Clear();
            Worksheets.Add(FirstSheetName);
        }

        /// <summary>Starts a batch of changes; nothing is laid out here, so it only brackets them.</summary>
        public void BeginUpdate()
        {
        }

        /// <summary>Ends a batch of changes started by <see cref="BeginUpdate"/>.</summary>
        public void EndUpdate()
        {
        }

        /// <summary>Writes the workbook in the format and returns the file's bytes.</summary>
        public byte[] SaveDocument(DocumentFormat format)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                SaveDocument(stream, format);
                return stream.ToArray();
            }
        }

        /// <summary>Writes the workbook in the format to the stream, which stays open.</summary>
        public void SaveDocument(Stream stream, DocumentFormat format)
        {
            if (stream == null)
            {
                throw new ArgumentNullException(nameof(stream));
            }
            IWorkbook workbook;
            switch (format)
            {
                case DocumentFormat.Xls:
                    workbook = new HSSFWorkbook();
                    break;
                case DocumentFormat.Xlsx:
                    workbook = new XSSFWorkbook();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(format), format, "Unknown document format.");
            }
            ICreationHelper helper = workbook.GetCreationHelper();
            ICellStyle dateStyle = null;
            Dictionary<Tuple<Color, Color, bool>, ICellStyle> colorStyles = new Dictionary<Tuple<Color, Color, bool>, ICellStyle>();
            foreach (Worksheet worksheet in Worksheets)
            {
                ISheet sheet = workbook.CreateSheet(worksheet.Name);
                foreach (KeyValuePair<int, SortedDictionary<int, Cell>> row in worksheet.CellRows)
                {
                    List<Cell> cells = row.Value.Values.Where(c => !c.Value.IsEmpty || c.HasFormat || worksheet.Hyperlinks.Any(h => h.Range == c)).ToList();
                    if (cells.Count == 0)
                    {
                        continue;
                    }
                    IRow npoiRow = sheet.CreateRow(row.Key);
                    foreach (Cell cell in cells)
                    {
                        ICell npoiCell = npoiRow.CreateCell(cell.ColumnIndex);
                        switch (cell.Value.Raw)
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
                        if (cell.HasFormat)
                        {
                            npoiCell.CellStyle = GetColorStyle(workbook, colorStyles, cell, cell.Value.Raw is DateTime ? dateStyle : null);
                        }
                    }
                }
                foreach (Hyperlink hyperlink in worksheet.Hyperlinks)
                {
                    ICell npoiCell = sheet.GetRow(hyperlink.Range.RowIndex).GetCell(hyperlink.Range.ColumnIndex);
                    npoiCell.Hyperlink = CreateHyperlink(helper, hyperlink);
                }
                foreach (KeyValuePair<int, int> width in worksheet.ColumnWidths)
                {
                    sheet.SetColumnWidth(width.Key, width.Value * 256);
                }
            }
            if (Worksheets.ActiveWorksheet != null)
            {
                int active = Worksheets.ToList().IndexOf(Worksheets.ActiveWorksheet);
                for (int i = 0; i < workbook.NumberOfSheets; i++)
                {
                    workbook.GetSheetAt(i).IsSelected = i == active;
                }
                workbook.SetActiveSheet(active);
            }
            workbook.Write(stream, true);
        }

        /// <summary>
        /// Disposing does nothing in this stub. The DevExpress Workbook releases its resources
        /// here.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>One cell style per combination of fill colour, font colour and date format.</summary>
        private static ICellStyle GetColorStyle(IWorkbook workbook, Dictionary<Tuple<Color, Color, bool>, ICellStyle> styles, Cell cell, ICellStyle dateStyle)
        {
            Tuple<Color, Color, bool> key = Tuple.Create(cell.FillColor, cell.Font.Color, dateStyle != null);
            if (styles.TryGetValue(key, out ICellStyle style))
            {
                return style;
            }
            style = workbook.CreateCellStyle();
            if (dateStyle != null)
            {
                style.CloneStyleFrom(dateStyle);
            }
            if (!cell.FillColor.IsEmpty)
            {
                style.FillPattern = FillPattern.SolidForeground;
                if (style is XSSFCellStyle xssfStyle)
                {
                    xssfStyle.SetFillForegroundColor(new XSSFColor(new byte[] { 255, cell.FillColor.R, cell.FillColor.G, cell.FillColor.B }));
                }
                else
                {
                    style.FillForegroundColor = FindHssfColor(workbook, cell.FillColor);
                }
            }
            if (!cell.Font.Color.IsEmpty)
            {
                IFont font = workbook.CreateFont();
                if (font is XSSFFont xssfFont)
                {
                    xssfFont.SetColor(new XSSFColor(new byte[] { 255, cell.Font.Color.R, cell.Font.Color.G, cell.Font.Color.B }));
                }
                else
                {
                    font.Color = FindHssfColor(workbook, cell.Font.Color);
                }
                style.SetFont(font);
            }
            styles[key] = style;
            return style;
        }

        /// <summary>The .xls palette colour nearest to the colour.</summary>
        private static short FindHssfColor(IWorkbook workbook, Color color)
        {
            return ((HSSFWorkbook)workbook).GetCustomPalette().FindSimilarColor(color.R, color.G, color.B).Indexed;
        }

        private static IHyperlink CreateHyperlink(ICreationHelper helper, Hyperlink hyperlink)
        {
            HyperlinkType type;
            string uri = hyperlink.Uri ?? string.Empty;
            if (!hyperlink.IsExternal)
            {
                type = HyperlinkType.Document;
            }
            else if (uri.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            {
                type = HyperlinkType.Email;
            }
            else if (uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase)
                || uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                || uri.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase))
            {
                type = HyperlinkType.Url;
            }
            else
            {
                type = HyperlinkType.File;
            }
            IHyperlink link = helper.CreateHyperlink(type);
            link.Address = uri;
            if (hyperlink.DisplayText != null)
            {
                link.Label = hyperlink.DisplayText;
            }
            return link;
        }
    }
}
