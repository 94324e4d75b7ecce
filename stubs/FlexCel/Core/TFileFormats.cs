// Small stand-in for the TMS FlexCel library, written from this project's callers; the workbook itself is
// read and written by NPOI.
namespace FlexCel.Core
{
    /// <summary>
    /// Formats a workbook can be saved in.
    /// </summary>
    public enum TFileFormats
    {
        /// <summary>Excel 97-2003 binary workbook (.xls).</summary>
        Xls,

        /// <summary>Delimited text of the active sheet (for example CSV).</summary>
        Text,

        /// <summary>Excel 2007 and later workbook (.xlsx).</summary>
        Xlsx,
    }
}
