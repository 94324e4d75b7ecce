// Small stand-in for the DevExpress RichEdit library, written from the project's callers.
namespace DevExpress.XtraRichEdit
{
    /// <summary>
    /// Formats a document can be loaded from.
    /// </summary>
    public enum DocumentFormat
    {
        Undefined,
        PlainText,
        Rtf
    }
}
