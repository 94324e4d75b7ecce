/*
 * Converts item texts between aqua HTML and Jira wiki markup, and keeps the list of screenshot
 * attachment links up to date on the way. Toward Jira, the parser service swaps screenshots for
 * placeholders, _MarkupFromElements writes the markup into the HTML, the plain text is extracted,
 * and each placeholder becomes !name! through _ScreenShotToMarkup. Toward aqua,
 * ConvertMarkupToHtml calls back into _AttachmentToHtml and _FindMentionedUser, which may download
 * and upload images and add them to the item's screenshot list. Both directions merge links by raw
 * image checksum, so an image already known on either side is reused rather than uploaded again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using AngleSharp.Dom;
using AngleSharp.Html.Parser;
using aqua.DataAccess;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.SyncJira.Common.Exceptions;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Dto.SyncDataXml;
using aqua.SyncJira.Rest;
using aqua.Utils;
using aqua.Utils.TextExtraction;
using log4net;

namespace aqua.SyncJira.Common
{
    /// <summary>
    /// The conversions that need the screenshot storage, the Jira client and the user helper.
    /// aqua texts are HTML with screenshots as &lt;img data-screenshot-id&gt; and mentions as
    /// &lt;span data-mentioned-user-id&gt;; texts of old items may still be RTF.
    /// </summary>
    public partial class JiraRtfHelper : IJiraRtfHelper
    {
        #region Fields

        private static readonly ILog _Log = LogManager.GetLogger(typeof(JiraRtfHelper));

        // Jira text effect written around the text of each of these elements.
        private static readonly Dictionary<string, string[]> MarkupOfElement = new Dictionary<string, string[]>
        {
            { "b", new[] { "*" } }, { "strong", new[] { "*" } }, { "i", new[] { "_" } }, { "em", new[] { "_" } },
            { "u", new[] { "+" } }, { "ins", new[] { "+" } }, { "s", new[] { "-" } }, { "strike", new[] { "-" } },
            { "del", new[] { "-" } }, { "sup", new[] { "^" } }, { "sub", new[] { "~" } },
            { "code", new[] { "{{", "}}" } }, { "tt", new[] { "{{", "}}" } }
        };

        // Elements that end their own line, so what follows them needs no extra line break.
        private static readonly HashSet<string> LineElements = new HashSet<string> { "br", "p", "div", "ul", "ol", "pre", "h1", "h2", "h3", "h4", "h5", "h6" };

        private readonly IAttachmentDataManager _attachmentDataManager;
        private readonly IJiraHtmlParserService _htmlParserService;
        private readonly IHtmlUtil _htmlUtil;
        /// <summary>
        /// Null until Init runs.
        /// </summary>
        private IJiraSyncRestClient _fileDownloader;
        private IJiraUserHelper _userHelper;

        #endregion

        public JiraRtfHelper(IAttachmentDataManager _attachmentDataManager, IJiraHtmlParserService _htmlParserService, IHtmlUtil _htmlUtil)
        {
            this._attachmentDataManager = _attachmentDataManager;
            this._htmlParserService = _htmlParserService;
            this._htmlUtil = _htmlUtil;
        }

        /// <summary>
        /// Must run before ConvertRtfToMarkup and ConvertMarkupToRtfAndExtractImages, because the
        /// user helper and the downloader are used by both of them.
        /// </summary>
        public void Init(IJiraSyncRestClient _fileDownloader, IJiraUserHelper _userHelper)
        {
            this._fileDownloader = _fileDownloader;
            this._userHelper = _userHelper;
        }

        #region aqua to Jira

        /// <summary>
        /// _screenShotAttachmentsLinks gains or updates one link per image that is found. It must
        /// not be null when the text holds a screenshot of the item.
        /// </summary>
        public string ConvertRtfToMarkup(string _rtf, IList<ScreenShotInfo> _screenShots, IList<JiraAttachment> _jiraAttachments,
                                         IList<AttachmentLink> _attachmentLinks, IList<ScreenShotAttachmentLink> _screenShotAttachmentsLinks,
                                         ISet<string> _foundScreenShotChecksums)
        {
            // A null or empty text gives "" without any of the services being called.
            if (string.IsNullOrEmpty(_rtf)) return "";
            // Texts of old items are RTF; only their text goes to Jira.
            if (StringUtils.IsTextRtf(_rtf)) return new RtfHelper().ExtractPlainText(_rtf);

            // Screenshots become [ImageN.ext] placeholders, mentions @name and tables markup rows.
            var foundImages = new List<Tuple<string, int>>();
            // The service fills foundImages with pairs of placeholder name and screenshot id. A
            // null screenshot list is passed as an empty one, so the service never receives null.
            string html = _htmlParserService.PrepareHtmlForJira(_rtf, _userHelper, _screenShots ?? new List<ScreenShotInfo>(), foundImages);
            // A null result from the text extraction becomes "", so the Replace calls below always
            // have a string to work on.
            string markup = _htmlUtil.ExtractPlainTextFromHtml(_MarkupFromElements(html)) ?? "";
            // Replace swaps every occurrence of a placeholder at once. A screenshot that does not
            // belong to the item becomes "", so its placeholder disappears from the markup.
            foreach (var foundImage in foundImages)
                markup = markup.Replace("[" + foundImage.Item1 + "]", _ScreenShotToMarkup(foundImage.Item2, _screenShots, _jiraAttachments,
                    _attachmentLinks, _screenShotAttachmentsLinks, _foundScreenShotChecksums));
            return markup;
        }

        /// <summary>
        /// Writes the markup of text effects, links, headings, list items, preformatted text and
        /// paragraphs into the HTML as text, so that the plain text extraction keeps it.
        /// </summary>
        private static string _MarkupFromElements(string _html)
        {
            // A null text parses as an empty document, which gives "".
            IDocument doc = new HtmlParser().ParseDocument(_html ?? "");
            // Innermost first, so an element sees the markup of its content already written.
            foreach (IElement element in doc.Body.QuerySelectorAll("*").Reverse())
            {
                string name = element.LocalName;
                if (MarkupOfElement.TryGetValue(name, out var marks))
                {
                    // A mark around blank text would show as a stray symbol. Inside pre the text
                    // goes unchanged into {noformat}, so marks there are skipped.
                    if (string.IsNullOrWhiteSpace(element.TextContent) || element.Closest("pre") != null) continue;
                    // For example, <b>Hi</b> becomes <b>*Hi*</b>. A one-mark array puts the same
                    // mark on both sides, while code and tt get {{ in front and }} after.
                    element.Prepend(doc.CreateTextNode(marks[0]));
                    element.Append(doc.CreateTextNode(marks[marks.Length - 1]));
                }
                else if (name == "a" && element.HasAttribute("href"))
                {
                    string href = element.GetAttribute("href"), text = element.TextContent.Trim();
                    // Text already holds the marks of inner elements. For example, <a
                    // href="u">Doc</a> becomes [Doc|u], and a link whose text is empty or equals
                    // the href becomes [u].
                    element.Replace(doc.CreateTextNode(text.Length == 0 || text == href ? "[" + href + "]" : "[" + text + "|" + href + "]"));
                }
                else if (name == "p" || name == "div")
                {
                    var nodes = element.ChildNodes.ToList();
                    // The paragraph is unwrapped, and a br stands in for its end unless one is
                    // already last. For example, <p>a</p><p>b</p> becomes a<br>b<br>.
                    if (!(nodes.LastOrDefault() is IElement last && last.LocalName == "br")) nodes.Add(doc.CreateElement("br"));
                    element.Replace(nodes.ToArray());
                }
                else if (name.Length == 2 && name[0] == 'h' && name[1] >= '1' && name[1] <= '6')
                {
                    // For example, <h2>Title</h2> becomes "h2. Title" on its own line, with a br
                    // after it so that the following text starts a new line.
                    _StartOnNewLine(doc, element);
                    element.Prepend(doc.CreateTextNode(name + ". "));
                    element.After(doc.CreateElement("br"));
                }
                else if (name == "li")
                {
                    // GetAncestors runs from the nearest ancestor outward, so Reverse puts the
                    // outermost list first. An li in an ol inside an li of a ul gets "*# ". An li
                    // with no list above it gets "* ".
                    string markers = string.Concat(element.GetAncestors().OfType<IElement>().Where(a => a.LocalName == "ul" || a.LocalName == "ol")
                        .Reverse().Select(a => a.LocalName == "ol" ? "#" : "*"));
                    element.Prepend(doc.CreateTextNode((markers.Length == 0 ? "*" : markers) + " "));
                    // With a nested list, the br goes before that list, so the item's own text
                    // ends its line and the nested items follow on their own lines.
                    var nested = element.Children.FirstOrDefault(c => c.LocalName == "ul" || c.LocalName == "ol");
                    if (nested != null) nested.Before(doc.CreateElement("br"));
                    else element.Append(doc.CreateElement("br"));
                }
                else if ((name == "ul" || name == "ol") && element.Closest("li") == null)
                    _StartOnNewLine(doc, element);
                else if (name == "pre")
                {
                    _StartOnNewLine(doc, element);
                    var nodes = new List<INode> { doc.CreateTextNode("{noformat}"), doc.CreateElement("br") };
                    // CRLF is folded and the trailing newlines are dropped, so "a\nb\n" gives
                    // {noformat}, a, b and {noformat}, each followed by a br, with no empty last
                    // line.
                    foreach (var line in element.TextContent.Replace("\r\n", "\n").TrimEnd('\n').Split('\n'))
                        nodes.AddRange(new INode[] { doc.CreateTextNode(line), doc.CreateElement("br") });
                    nodes.AddRange(new INode[] { doc.CreateTextNode("{noformat}"), doc.CreateElement("br") });
                    element.Replace(nodes.ToArray());
                }
            }
            // The modified body is serialized back to HTML for the plain text extraction.
            return doc.Body.InnerHtml;
        }

        /// <summary>
        /// Adds a br before the element unless it already starts a line.
        /// </summary>
        private static void _StartOnNewLine(IDocument _doc, IElement _element)
        {
            INode previous = _element.PreviousSibling;
            // A line is already started when there is nothing before the element, when a line
            // element comes before it, or when only blank text that is itself first comes before
            // it.
            if (previous == null || (previous is IElement block && LineElements.Contains(block.LocalName))
                || (previous.NodeType == NodeType.Text && string.IsNullOrWhiteSpace(previous.TextContent) && previous.PreviousSibling == null)) return;
            _element.Before(_doc.CreateElement("br"));
        }

        /// <summary>
        /// An image already in Jira keeps its attachment name; a new one is named after its raw
        /// image checksum and is uploaded later from the screenshot link.
        /// </summary>
        private string _ScreenShotToMarkup(int _screenShotId, IList<ScreenShotInfo> _screenShots, IList<JiraAttachment> _jiraAttachments,
            IList<AttachmentLink> _attachmentLinks, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks, ISet<string> _foundRawImageChecksums)
        {
            // A null list or an unknown id leaves the image out, logs a warning and returns "".
            ScreenShotInfo screenShot = _screenShots?.FirstOrDefault(s => s.Id == _screenShotId);
            if (screenShot == null)
            {
                _Log.WarnFormat("Screenshot {0} does not belong to the item and is left out of the Jira markup", _screenShotId);
                return "";
            }
            // The raw checksum is the key shared with the links, so a compressed or RTF copy and a
            // plain copy of the same image match.
            string rawChecksum = GetRawImageChecksum(screenShot);
            // The set collects the checksums in the form that MarkFoundScreenShotsAsRequired
            // takes.
            _foundRawImageChecksums?.Add(rawChecksum);
            // This is the first link for this raw image whose Jira id is still among the current
            // attachments. Links pointing to deleted attachments are passed over.
            JiraAttachment attachment = (_attachmentLinks ?? new List<AttachmentLink>()).Where(al => al.AquaRawImageChecksums.Contains(rawChecksum))
                .Select(al => _jiraAttachments?.FirstOrDefault(a => a.id == al.JiraId)).FirstOrDefault(a => a != null);
            // The name comes from the attachment, or else from an earlier link for the same raw
            // image. Failing both, a checksum "ab12" with FileExtension ".jpg" gives
            // "aqua_ab12.jpg". RTF screenshots and a missing extension give ".png".
            var link = new ScreenShotAttachmentLink
            {
                JiraId = attachment?.id,
                Name = attachment?.filename ?? _screenShotAttachmentLinks.FirstOrDefault(l => l.AquaRawImageChecksums.Contains(rawChecksum))?.Name
                       ?? "aqua_" + rawChecksum + (RtfScreenShotsHelper.IsRtfScreenshot(screenShot) ? ".png" : screenShot.FileExtension ?? ".png")
            };
            link.AddRawImage(rawChecksum);
            link.AddScreenshot(screenShot.CheckSum);
            // An existing link for the same raw image keeps its Jira id and gains the checksums.
            // Otherwise this link is added, with no Jira id if no attachment was found.
            MergeScreenShotAttachmentLinks(_screenShotAttachmentLinks, new List<ScreenShotAttachmentLink> { link });
            return "!" + link.Name + "!";
        }

        #endregion

        #region Jira to aqua

        /// <summary>
        /// Same conversion with the list of mentioned user ids thrown away.
        /// </summary>
        public string ConvertMarkupToRtfAndExtractImages(string _markup, IList<JiraAttachment> _jiraAttachments, IList<ScreenShotInfo> _screenShots,
                                                         IList<ScreenShotAttachmentLink> _screenShotAttachmentsLinks)
        {
            return ConvertMarkupToRtfAndExtractImages(_markup, _jiraAttachments, _screenShots, _screenShotAttachmentsLinks, out _);
        }

        /// <summary>
        /// Returns aqua HTML. Images of Jira attachments become screenshots of the item (added to
        /// _screenShots), and users that are found become mentions.
        /// </summary>
        public string ConvertMarkupToRtfAndExtractImages(string _markup, IList<JiraAttachment> _jiraAttachments, IList<ScreenShotInfo> _screenShots,
                                                         IList<ScreenShotAttachmentLink> _screenShotAttachmentsLinks, out IList<int> _mentionedUserIds)
        {
            // This list collects each user id once, in the order of first mention. The closure
            // fills it while ConvertMarkupToHtml runs.
            var mentionedUserIds = new List<int>();
            string html = ConvertMarkupToHtml(_markup,
                name => _AttachmentToHtml(name, _jiraAttachments, _screenShots, _screenShotAttachmentsLinks),
                (name, explicitMention) =>
                {
                    User user = _FindMentionedUser(name, explicitMention);
                    // Null keeps the @name or [~name] as encoded text in the HTML.
                    if (user == null) return null;
                    if (!mentionedUserIds.Contains(user.Id)) mentionedUserIds.Add(user.Id);
                    // The user name is HTML-encoded, so characters such as < or & in it cannot
                    // break the span.
                    return string.Format("<span data-mentioned-user-id=\"{0}\">@{1}</span>", user.Id, WebUtility.HtmlEncode(user.UserName));
                });
            _mentionedUserIds = mentionedUserIds;
            return html;
        }

        /// <summary>
        /// Returns an img tag for a screenshot of the item, or null to keep !name! as text. It may
        /// add to _screenShots and _screenShotAttachmentLinks, and both must not be null once an
        /// attachment of that name exists.
        /// </summary>
        private string _AttachmentToHtml(string _name, IList<JiraAttachment> _jiraAttachments, IList<ScreenShotInfo> _screenShots,
                                         IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks)
        {
            // Jira shows the newest attachment of that name.
            JiraAttachment attachment = _jiraAttachments?.LastOrDefault(a => a.filename == _name);
            if (attachment == null) return null;

            // An attachment that came from an aqua screenshot is not downloaded again.
            string knownChecksum = _screenShotAttachmentLinks.Where(l => l.JiraId == attachment.id).SelectMany(l => l.AquaScreenShotChecksums).FirstOrDefault();
            // The item's own screenshots are searched first. Only then is the stored screenshot
            // with that checksum looked up.
            ScreenShotInfo screenShot = knownChecksum == null ? null
                : _screenShots.FirstOrDefault(s => s.CheckSum == knownChecksum) ?? _attachmentDataManager.GetScreenShotInfoByCheckSum(knownChecksum);
            if (screenShot == null)
            {
                try
                {
                    // When no screenshot is known, the file is downloaded from the attachment's
                    // content URL, made into a screenshot and uploaded. Exceptions other than
                    // ArgumentException propagate to the caller.
                    screenShot = _attachmentDataManager.UploadScreenShot(new ScreenshotHelper().CreateScreenShot(_fileDownloader.GetFileFromServer(attachment.content)));
                }
                catch (ArgumentException e)
                {
                    _Log.WarnFormat("Jira attachment {0} ({1}) is not an image and stays as text: {2}", attachment.id, attachment.filename, e.Message);
                    // Null keeps !name! as text in the HTML.
                    return null;
                }
            }
            // The caller's list gains the screenshot once, matched by id, so the item references
            // it.
            if (!_screenShots.Any(s => s.Id == screenShot.Id)) _screenShots.Add(screenShot);

            var link = new ScreenShotAttachmentLink { JiraId = attachment.id, Name = attachment.filename };
            link.AddRawImage(GetRawImageChecksum(screenShot));
            link.AddScreenshot(screenShot.CheckSum);
            // When a link for this raw image already exists, it keeps its own Jira id and only
            // gains the checksums.
            MergeScreenShotAttachmentLinks(_screenShotAttachmentLinks, new List<ScreenShotAttachmentLink> { link });
            return string.Format("<img data-screenshot-id=\"{0}\">", screenShot.Id);
        }

        /// <summary>
        /// @name is looked up among the aqua users only; [~name] is also looked up in Jira.
        /// </summary>
        private User _FindMentionedUser(string _name, bool _explicitMention)
        {
            // An aqua user found by name is returned for both kinds of mention. For @name without
            // a match, the lookup stops here with null.
            User user = _userHelper.GetAquaUserByUserName(_name);
            if (user != null || !_explicitMention) return user;
            try
            {
                JiraUser jiraUser = _userHelper.GetJiraUserByUserName(_name);
                // The found Jira user is mapped to an aqua user. A null Jira user gives null.
                return jiraUser == null ? null : _userHelper.MapJiraUser(jiraUser, false);
            }
            catch (Exception e) when (e is JiraSyncUnexpectedValueException || e is JiraRestException)
            {
                // Only these two exception types are turned into "no user". Any other exception
                // propagates.
                _Log.DebugFormat("Mentioned Jira user {0} has no aqua user: {1}", _name, e.Message);
                return null;
            }
        }

        #endregion

        #region Screenshot data

        public byte[] GetScreenShotBytes(ScreenShotInfo _screenShotInfo)
        {
            // These are the stored bytes, which may still be compressed or wrapped in RTF.
            return _attachmentDataManager.GetScreenShotImage(_screenShotInfo.Id, _screenShotInfo.CheckSum);
        }

        /// <summary>
        /// The image itself: expanded, and for RTF screenshots taken out of the RTF picture.
        /// </summary>
        public byte[] GetRawImageBytes(ScreenShotInfo _screenShotInfo)
        {
            byte[] data = GetScreenShotBytes(_screenShotInfo);
            if (RtfScreenShotsHelper.IsRtfScreenshot(_screenShotInfo))
            {
                // A null picture string is treated as "", which yields an empty array.
                string hex = JiraRtfScreenShotsHelper.GetActualPictureDataFromScreenShot(data, _screenShotInfo) ?? "";
                // Each byte is made from two hex digits, so "0AFF" gives { 0x0A, 0xFF }. With an
                // odd length, the last digit is dropped by the integer division.
                return Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray();
            }
            // A compressed image is expanded. A plain image is returned as stored.
            return _screenShotInfo.IsCompressed ? CompressionHelper.ExpandByteArray(data) : data;
        }

        public string GetRawImageChecksum(ScreenShotInfo _screenShotInfo)
        {
            // The checksum of a plain image already is that of its bytes, so nothing is loaded.
            if (!_screenShotInfo.IsCompressed && !RtfScreenShotsHelper.IsRtfScreenshot(_screenShotInfo)) return _screenShotInfo.CheckSum;
            // Compressed and RTF screenshots are loaded and unpacked, so that the hash covers the
            // image itself and not the stored form.
            return HashUtil.GetCorrectMD5Hash(GetRawImageBytes(_screenShotInfo));
        }

        #endregion
    }
}
