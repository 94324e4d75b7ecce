using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace aqua.SyncJira.Common
{
    /// <summary>
    /// Converts aqua rich text to Jira wiki markup and back. Embedded images become Jira
    /// attachments shown with !name!, mentioned users become @name / [~name], and comments written
    /// by the sync start with the header "From aqua by &lt;name&gt;: ".
    /// This part holds the markup parser, the comment header and the comparisons; the conversions
    /// that need the attachment and user services are in JiraRtfHelper.Conversions.cs.
    /// </summary>
    public partial class JiraRtfHelper
    {
        #region Constants

        /// <summary>
        /// Key of the author name in the values of a comment header.
        /// </summary>
        public const string HEADER_AUTHOR = "Author";

        /// <summary>
        /// Key of the aqua post id in the values of a comment header.
        /// </summary>
        public const string HEADER_AQUAPOSTID = "AquaPostId";

        // "From aqua by John Doe: " or "From aqua by John Doe [AquaPostId=12]: " at the start.
        private static readonly Regex CommentHeaderRegex = new Regex(@"^From aqua by (?<" + HEADER_AUTHOR + @">.+?)(?: \[" +
            HEADER_AQUAPOSTID + @"=(?<" + HEADER_AQUAPOSTID + @">\d+)\])?: ");

        // !name! or !name|thumbnail!
        private static readonly Regex ImageRegex = new Regex(@"!(?<name>[^!|\s][^!|\r\n]*)(?:\|[^!\r\n]*)?!");
        // [~name] or [~accountid:id]
        private static readonly Regex MentionRegex = new Regex(@"\[~(?<user>[^\]\r\n]+)\]");
        // [text|url] or [url]
        private static readonly Regex LinkRegex = new Regex(@"\[(?:(?<text>[^\]|\r\n]*)\|)?(?<url>(?:https?|ftp|mailto|file):[^\]\r\n]*)\]");
        private static readonly Regex MonospaceRegex = new Regex(@"\{\{(?<text>.+?)\}\}");
        // The inline elements that carry more than a text effect, in one pass; @name only outside
        // words and e-mail addresses.
        private static readonly Regex InlineTokenRegex = new Regex(
            @"(?<image>" + ImageRegex + @")|(?<mention>" + MentionRegex + @")|(?<link>" + LinkRegex + @")|(?<mono>" + MonospaceRegex + @")" +
            @"|(?<![\w@.])@(?<at>\w(?:[\w.\-]*\w)?)");
        // Text effects: *bold*, _italic_, +underline+, -strike-, ^sup^, ~sub~
        private static readonly Tuple<Regex, string>[] FormatRegexes = new[]
        {
            Tuple.Create('*', "b"), Tuple.Create('_', "i"), Tuple.Create('+', "u"),
            Tuple.Create('-', "s"), Tuple.Create('^', "sup"), Tuple.Create('~', "sub")
        }.Select(f => Tuple.Create(new Regex(string.Format(@"(?<![\w{0}]){0}(?=\S)(?<text>[^{0}\r\n]*?\S){0}(?![\w{0}])",
            Regex.Escape(f.Item1.ToString()))), f.Item2)).ToArray();
        private static readonly Regex HeadingRegex = new Regex(@"^h(?<level>[1-6])\.\s+(?<text>.*)$");
        private static readonly Regex ListRegex = new Regex(@"^(?<markers>[*#]+|-)\s+(?<text>.*)$");
        // Cell separators outside of [link|url]
        private static readonly Regex TableCellRegex = new Regex(@"\|(?![^\[]*\])");
        private static readonly Regex TableHeaderCellRegex = new Regex(@"\|\|(?![^\[]*\])");
        // *A* between the || of a header row, as the header cells written to Jira are bold
        private static readonly Regex BoldHeaderCellRegex = new Regex(@"(?<=\|\|)\*(?<text>[^|\r\n]*)\*(?=\|\|)");
        private static readonly Regex LinePrefixRegex = new Regex(@"^(?:h[1-6]\.|bq\.|[*#]+|-)\s", RegexOptions.Multiline);

        #endregion

        #region Comment header

        /// <summary>
        /// The comment without the "From aqua by ...: " header.
        /// </summary>
        public static string ExtractBodyFromJiraComment(string _comment)
        {
            return ExtractBodyFromJiraComment(_comment, out _);
        }

        /// <summary>
        /// The comment without the "From aqua by ...: " header; the header is returned in
        /// _prefix, or "" if the comment has none.
        /// </summary>
        public static string ExtractBodyFromJiraComment(string _comment, out string _prefix)
        {
            Match header = CommentHeaderRegex.Match(_comment ?? "");
            _prefix = header.Success ? header.Value : "";
            return _comment?.Substring(_prefix.Length);
        }

        /// <summary>
        /// The values of the comment header by key (<see cref="HEADER_AUTHOR"/>,
        /// <see cref="HEADER_AQUAPOSTID"/>); empty if the comment has no header.
        /// </summary>
        public static IDictionary<string, string> ExtractHeaderValuesFromJiraComment(string _comment)
        {
            Match header = CommentHeaderRegex.Match(_comment ?? "");
            var values = new Dictionary<string, string>();
            foreach (var key in new[] { HEADER_AUTHOR, HEADER_AQUAPOSTID })
                if (header.Groups[key].Success) values[key] = header.Groups[key].Value;
            return values;
        }

        #endregion

        #region Comparisons

        /// <summary>
        /// Compares the markup made from an aqua text with a Jira comment, leaving out the header.
        /// </summary>
        public static bool IsCommentMarkupEqual(string _aquaMarkup, string _jiraComment)
        {
            return _NormalizeMarkup(_aquaMarkup) == _NormalizeMarkup(ExtractBodyFromJiraComment(_jiraComment));
        }

        /// <summary>
        /// Compares the plain text of an aqua text with the text of a Jira comment, leaving out the
        /// header, images, text effects and white space.
        /// </summary>
        public static bool IsCommentMarkupEqualIgnoreImages(string _aquaPlainText, string _jiraComment)
        {
            return IsDescriptionMarkupEqualIgnoreImages(_aquaPlainText, ExtractBodyFromJiraComment(_jiraComment));
        }

        /// <summary>
        /// Compares the plain text of an aqua text with the text of Jira markup, leaving out
        /// images, text effects and white space.
        /// </summary>
        public static bool IsDescriptionMarkupEqualIgnoreImages(string _aquaPlainText, string _jiraMarkup)
        {
            return _RemoveWhiteSpace(_aquaPlainText) == _RemoveWhiteSpace(_MarkupToPlainText(_jiraMarkup));
        }

        public bool IsDescriptionMarkupEqual(string _aquaDescription, string _jiraDescription)
        {
            return _NormalizeMarkup(_aquaDescription) == _NormalizeMarkup(_jiraDescription);
        }

        /// <summary>
        /// Line ends, trailing blanks, image options, [~name] against @name, "-" against "*" lists
        /// and bold header cells do not count as differences.
        /// </summary>
        private static string _NormalizeMarkup(string _markup)
        {
            var lines = (_markup ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n').Select(line =>
            {
                line = ImageRegex.Replace(line.TrimEnd(), "!${name}!");
                line = MentionRegex.Replace(line, m => m.Groups["user"].Value.StartsWith("accountid:") ? m.Value : "@" + m.Groups["user"].Value);
                if (line.StartsWith("- ")) line = "* " + line.Substring(2);
                return line.StartsWith("||") ? BoldHeaderCellRegex.Replace(line, "${text}") : line;
            });
            return string.Join("\n", lines).Trim();
        }

        private static string _MarkupToPlainText(string _markup)
        {
            string text = ImageRegex.Replace(_NormalizeMarkup(_markup), "");
            text = LinkRegex.Replace(text, m => m.Groups["text"].Length > 0 ? m.Groups["text"].Value : m.Groups["url"].Value);
            text = MonospaceRegex.Replace(text, "${text}");
            foreach (var format in FormatRegexes) text = format.Item1.Replace(text, "${text}");
            return LinePrefixRegex.Replace(text, "").Replace("|", "");
        }

        private static string _RemoveWhiteSpace(string _text)
        {
            return new string((_text ?? "").Where(c => !char.IsWhiteSpace(c)).ToArray());
        }

        #endregion

        #region Screenshot links

        /// <summary>
        /// Links holding one of the found raw image checksums get uploaded even if Jira lacks them.
        /// </summary>
        public static void MarkFoundScreenShotsAsRequired(IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks, IEnumerable<string> _foundRawImageChecksums)
        {
            var found = new HashSet<string>(_foundRawImageChecksums ?? Enumerable.Empty<string>());
            foreach (var link in _screenShotAttachmentLinks.Where(l => l.AquaRawImageChecksums.Any(found.Contains)))
                link.Required = true;
        }

        /// <summary>
        /// A link for the same raw image takes over the checksums, the Jira id and the required
        /// flag; other links are added.
        /// </summary>
        public void MergeScreenShotAttachmentLinks(IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks, IList<ScreenShotAttachmentLink> _additionalLinks)
        {
            foreach (var additional in _additionalLinks)
            {
                var existing = _screenShotAttachmentLinks.FirstOrDefault(l => l.AquaRawImageChecksums.Intersect(additional.AquaRawImageChecksums).Any());
                if (existing == null)
                {
                    _screenShotAttachmentLinks.Add(additional);
                    continue;
                }
                existing.UnionWith(additional.AquaRawImageChecksums, additional.AquaScreenShotChecksums);
                existing.Required |= additional.Required;
                existing.JiraId = existing.JiraId ?? additional.JiraId;
            }
        }

        #endregion

        #region Markup to HTML

        /// <summary>
        /// Converts Jira wiki markup to HTML: headings, lists, tables, text effects, links and line
        /// breaks. Images and mentions go to the given functions, which return their HTML or null
        /// to keep the markup as text (the bool tells [~name] from @name).
        /// </summary>
        public static string ConvertMarkupToHtml(string _markup, Func<string, string> _imageToHtml, Func<string, bool, string> _mentionToHtml)
        {
            var html = new StringBuilder();
            string openLists = "";
            bool inTable = false;
            foreach (var line in (_markup ?? "").Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                Match list = ListRegex.Match(line);
                string markers = list.Success ? list.Groups["markers"].Value.Replace('-', '*') : "";
                int common = 0;
                while (common < openLists.Length && common < markers.Length && openLists[common] == markers[common]) common++;
                for (; openLists.Length > common; openLists = openLists.Substring(0, openLists.Length - 1))
                    html.Append(openLists.EndsWith("#") ? "</li></ol>" : "</li></ul>");
                bool tableRow = line.StartsWith("|");
                if (inTable != tableRow) html.Append(tableRow ? "<table><tbody>" : "</tbody></table>");
                inTable = tableRow;

                Match heading = HeadingRegex.Match(line);
                if (list.Success)
                {
                    if (openLists.Length == markers.Length) html.Append("</li><li>");
                    for (; openLists.Length < markers.Length; openLists += markers[openLists.Length])
                        html.Append(markers[openLists.Length] == '#' ? "<ol><li>" : "<ul><li>");
                    html.Append(_InlineToHtml(list.Groups["text"].Value, _imageToHtml, _mentionToHtml));
                }
                else if (tableRow)
                {
                    bool header = line.StartsWith("||");
                    html.Append("<tr>");
                    foreach (var cell in (header ? TableHeaderCellRegex : TableCellRegex).Split(line.Trim().Trim('|')))
                    {
                        string text = header && cell.Length > 1 && cell.StartsWith("*") && cell.EndsWith("*") ? cell.Substring(1, cell.Length - 2) : cell;
                        html.Append("<td>").Append(_InlineToHtml(text, _imageToHtml, _mentionToHtml)).Append("</td>");
                    }
                    html.Append("</tr>");
                }
                else if (heading.Success)
                    html.AppendFormat("<h{0}>{1}</h{0}>", heading.Groups["level"].Value, _InlineToHtml(heading.Groups["text"].Value, _imageToHtml, _mentionToHtml));
                else
                    html.Append(_InlineToHtml(line, _imageToHtml, _mentionToHtml)).Append("<br>");
            }
            for (; openLists.Length > 0; openLists = openLists.Substring(0, openLists.Length - 1))
                html.Append(openLists.EndsWith("#") ? "</li></ol>" : "</li></ul>");
            if (inTable) html.Append("</tbody></table>");
            string result = html.ToString();
            return result.EndsWith("<br>") ? result.Substring(0, result.Length - 4) : result;
        }

        private static string _InlineToHtml(string _text, Func<string, string> _imageToHtml, Func<string, bool, string> _mentionToHtml)
        {
            var html = new StringBuilder();
            int position = 0;
            foreach (Match token in InlineTokenRegex.Matches(_text))
            {
                html.Append(_FormatText(_text.Substring(position, token.Index - position)));
                string tokenHtml;
                if (token.Groups["image"].Success)
                    tokenHtml = _imageToHtml?.Invoke(token.Groups["name"].Value);
                else if (token.Groups["mention"].Success || token.Groups["at"].Success)
                    tokenHtml = _mentionToHtml?.Invoke(token.Groups["mention"].Success ? token.Groups["user"].Value : token.Groups["at"].Value, token.Groups["mention"].Success);
                else if (token.Groups["link"].Success)
                    tokenHtml = string.Format("<a href=\"{0}\">{1}</a>", WebUtility.HtmlEncode(token.Groups["url"].Value),
                        _FormatText(token.Groups["text"].Length > 0 ? token.Groups["text"].Value : token.Groups["url"].Value));
                else
                    tokenHtml = "<code>" + WebUtility.HtmlEncode(token.Groups["text"].Value) + "</code>";
                html.Append(tokenHtml ?? WebUtility.HtmlEncode(token.Value));
                position = token.Index + token.Length;
            }
            return html.Append(_FormatText(_text.Substring(position))).ToString();
        }

        private static string _FormatText(string _text)
        {
            string html = WebUtility.HtmlEncode(_text);
            foreach (var format in FormatRegexes)
                html = format.Item1.Replace(html, "<" + format.Item2 + ">${text}</" + format.Item2 + ">");
            return html;
        }

        #endregion
    }
}
