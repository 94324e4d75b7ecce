// Small stand-in for the DevExpress Spreadsheet document API, written from this project's callers; the
// workbook file itself is written by NPOI.
using System.Collections.Generic;

namespace DevExpress.Spreadsheet
{
    /// <summary>
    /// A hyperlink of a cell.
    /// </summary>
    public class Hyperlink
    {
        internal Hyperlink(Cell range, string uri, bool isExternal, string displayText)
        {
            Range = range;
            Uri = uri;
            IsExternal = isExternal;
            DisplayText = displayText;
        }

        public Cell Range { get; }

        /// <summary>The target: a URL or file path when external, else a place in the workbook.</summary>
        public string Uri { get; set; }

        public bool IsExternal { get; set; }

        public string DisplayText { get; set; }
    }

    /// <summary>
    /// The hyperlinks of a worksheet.
    /// </summary>
    public class HyperlinkCollection : List<Hyperlink>
    {
        /// <summary>
        /// Adds a hyperlink to the cell. The cell shows displayText when given, otherwise the uri
        /// if the cell is empty.
        /// </summary>
        public Hyperlink Add(Cell range, string uri, bool isExternal, string displayText = null)
        {
            if (displayText != null)
            {
                range.Value = displayText;
            }
            else if (range.Value.IsEmpty)
            {
                range.Value = uri;
            }
            RemoveAll(h => h.Range == range);
            Hyperlink hyperlink = new Hyperlink(range, uri, isExternal, displayText);
            Add(hyperlink);
            return hyperlink;
        }
    }
}
