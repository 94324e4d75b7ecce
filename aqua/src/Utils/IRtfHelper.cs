namespace aqua.Utils
{
    /// <summary>
    /// Rich text handling that is injected (see <see cref="RtfHelper"/>).
    /// </summary>
    public interface IRtfHelper
    {
        /// <summary>
        /// The plain text of a rich text (RTF or HTML); other text is returned as it is.
        /// </summary>
        string ExtractPlainText(string _richText);
    }
}
