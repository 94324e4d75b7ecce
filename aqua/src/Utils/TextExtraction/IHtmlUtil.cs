namespace aqua.Utils.TextExtraction
{
    public interface IHtmlUtil
    {
        /// <summary>
        /// The text of an HTML fragment: markup removed, block elements and &lt;br&gt; as line breaks, entities decoded.
        /// </summary>
        string ExtractPlainTextFromHtml(string html);
    }
}
