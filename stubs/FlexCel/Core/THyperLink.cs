// Small stand-in for the TMS FlexCel library, written from this project's callers; the workbook itself is
// read and written by NPOI.
namespace FlexCel.Core
{
    /// <summary>
    /// Kind of target of a hyperlink.
    /// </summary>
    public enum THyperLinkType
    {
        /// <summary>A web or mail address.</summary>
        URL,

        /// <summary>A file, given by an absolute or a relative path.</summary>
        LocalFile,

        /// <summary>A file on a network share.</summary>
        UNC,

        /// <summary>A place in the same workbook (given in TextMark).</summary>
        CurrentWorkbook,
    }

    /// <summary>
    /// A hyperlink of a cell range.
    /// </summary>
    public class THyperLink
    {
        public THyperLink(THyperLinkType aLinkType, string aText, string aDescription, string aTargetFrame, string aTextMark)
        {
            LinkType = aLinkType;
            Text = aText;
            Description = aDescription;
            TargetFrame = aTargetFrame;
            TextMark = aTextMark;
        }

        public THyperLinkType LinkType { get; set; }

        /// <summary>The target: URL or file path.</summary>
        public string Text { get; set; }

        /// <summary>Text shown for the link (tool tip).</summary>
        public string Description { get; set; }

        public string TargetFrame { get; set; }

        /// <summary>Place inside the target (for example a cell reference).</summary>
        public string TextMark { get; set; }
    }
}
