// Small stand-in for the DevExpress Spreadsheet document API, written from this project's callers; the
// workbook file itself is written by NPOI.
namespace DevExpress.Spreadsheet
{
    /// <summary>
    /// File formats a workbook can be saved in.
    /// </summary>
    public enum DocumentFormat
    {
        /// <summary>Excel 2007 and later workbook (.xlsx).</summary>
        Xlsx,

        /// <summary>Excel 97-2003 binary workbook (.xls).</summary>
        Xls,
    }
}
