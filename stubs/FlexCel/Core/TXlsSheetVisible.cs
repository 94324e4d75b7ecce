// Small stand-in for the TMS FlexCel library, written from this project's callers; the workbook itself is
// read and written by NPOI.
namespace FlexCel.Core
{
    /// <summary>
    /// Visibility of a sheet.
    /// </summary>
    public enum TXlsSheetVisible
    {
        Hidden = 0,
        VeryHidden = 1,
        Visible = 2,

        /// <summary>Older name of <see cref="Visible"/>.</summary>
        ExcelSheetVisible_Visible = Visible,
    }
}
