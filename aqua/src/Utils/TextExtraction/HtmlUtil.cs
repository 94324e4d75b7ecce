using System.Net;
using HtmlAgilityPack;

namespace aqua.Utils.TextExtraction
{
    public class HtmlUtil : IHtmlUtil
    {
        /// <inheritdoc />
        public string ExtractPlainTextFromHtml(string html)
        {
            // A null input returns null rather than an empty string.
            if (html == null) return null;

            // Source line breaks are removed first, so the only breaks in the result are the ones
            // added below for p, div and br.
            html = html.Replace("\r", "").Replace("\n", "");

            //Convert HTML code into an HTML DOM object
            var htmlDoc = new HtmlDocument();
            htmlDoc.LoadHtml(html);

            //Remove unwanted nodes
            foreach (var node in SafeSelectNodes(htmlDoc.DocumentNode, "//comment() | //script | //style | //head"))
                node.ParentNode.RemoveChild(node);

            //Replace 'span' and 'label' elements with their InnerText. Otherwise, InnerText will concatenate in this manner: "FirstName" "LastName" -> "FirstNameLastName"
            foreach (var node in SafeSelectNodes(htmlDoc.DocumentNode, "//span | //label"))
            {
                var textNode = htmlDoc.CreateTextNode(node.InnerText);
                node.ParentNode.ReplaceChild(textNode, node);
            }

            //Add a new line after each 'p' and 'div' element
            foreach (var node in SafeSelectNodes(htmlDoc.DocumentNode, "//p | //div"))
            {
                // text() picks the first direct text child, so a p or div that only wraps other
                // elements, or whose own text is blank, gets no added breaks.
                var textNode = node.SelectSingleNode("text()");
                if (textNode == null || textNode.InnerHtml.Trim() == "") continue;

                // The leading break is skipped when the previous sibling already is one, such as
                // the trailing break of the block before, so adjacent blocks are separated by one
                // break.
                if (node.PreviousSibling?.InnerText != "\r\n") node.ParentNode.InsertBefore(htmlDoc.CreateTextNode("\r\n"), node);
                node.ParentNode.InsertAfter(htmlDoc.CreateTextNode("\r\n"), node);
            }

            //Replace 'br' element with a newline character
            foreach (var node in SafeSelectNodes(htmlDoc.DocumentNode, "//br"))
                node.ParentNode.ReplaceChild(htmlDoc.CreateTextNode("\r\n"), node);

            // Entities are decoded only after all DOM edits, so decoded text such as "<" is never
            // parsed as markup.
            return WebUtility.HtmlDecode(htmlDoc.DocumentNode.InnerText.Trim());
        }

        /// <summary>
        /// Returns a HtmlNodeCollection containing child nodes that match the specified selector.
        /// Coming from https://stackoverflow.com/questions/4974144/how-to-avoid-nullreferenceexceptions-when-selecting-nodes-with-htmlagilitypack
        /// </summary>
        public static HtmlNodeCollection SafeSelectNodes(HtmlNode node, string selector)
        {
            // SelectNodes yields null when nothing matches; an empty collection lets callers loop
            // without a null check.
            return node.SelectNodes(selector) ?? new HtmlNodeCollection(node);
        }
    }
}
