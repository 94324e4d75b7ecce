/*
 * Parses HTML fragments into AngleSharp documents, rewrites img and mention elements in place and
 * returns the body's inner HTML. A screenshot image takes one of three attribute states: a
 * data-image src, a local id that indexes the caller's screenshot list, or a stored screenshot id.
 * ParseHtml turns data images into ids or list indices and then sanitizes.
 * ReplaceLocalScreenshotIds later maps indices to ids, so it needs the same list in the same
 * order. FillScreenshots turns ids back into src values. Mention links become id-carrying spans,
 * and EncodeMentionedUsers fills those spans with @user text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AngleSharp;
using AngleSharp.Css;
using AngleSharp.Css.Parser;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using aqua.Dto;
using aqua.Dto.Attachments;
using Ganss.XSS;

namespace aqua.Utils.TextExtraction
{
    public class HtmlParserService : IHtmlParserService
    {
        /// <summary>
        /// For a link whose href starts with this prefix, the rest of the href is used as the
        /// mentioned user's id.
        /// </summary>
        private const string DCMentionPrefix = "aquacmd://user/";
        private const string ScreenshotIdAttributeName = "data-screenshot-id";
        private const string LocalScreenshotIdAttributeName = "data-local-screenshot-id";
        protected const string MentionedUserIdAttributeName = "data-mentioned-user-id";
        private const string MentionedUserSpanClass = "aq-user-tag";
        private readonly IScreenshotHelper _screenshotHelper;

        public HtmlParserService(IScreenshotHelper screenshotHelper)
        {
            // A null helper fails at construction rather than on the first image.
            _screenshotHelper = screenshotHelper ?? throw new ArgumentNullException(nameof(screenshotHelper));
        }

        /// <summary>
        /// New screenshots are appended to screenShotInfos as a side effect, so the caller's list
        /// grows and its indices become the local ids written into the HTML.
        /// </summary>
        public string ParseHtml(string html, IList<ScreenShotInfo> screenShotInfos)
        {
            var doc = LoadHtml(html);

            ProcessImageNodes(doc, imgNode =>
            {
                // Any img whose src is missing or is not a data image, external URLs included,
                // loses its src and both id attributes.
                if (!ParseImageNode(imgNode, screenShotInfos))
                {
                    ClearData(imgNode);
                }
            });

            // The sanitizer keeps data-* attributes, so the screenshot id attributes set above
            // survive.
            return SanitizeDocument(doc);
        }

        public string RemoveImages(string html)
        {
            var doc = LoadHtml(html);

            // Every img is deleted outright, and the result is not sanitized.
            ProcessImageNodes(doc, imgNode => { imgNode.Remove(); });

            return doc.Body.InnerHtml;
        }

        public string ReplaceLocalScreenshotIds(string html, IList<ScreenShotInfo> screenshotInfos)
        {
            var doc = LoadHtml(html);
            ProcessImageNodes(doc, imgNode =>
            {
                // Only images that carry a local id are touched; images that already have a stored
                // id pass through unchanged.
                if (imgNode.Attributes.Any(p => p.Name == LocalScreenshotIdAttributeName))
                {
                    var localId = ExtractScreenshotIdFromImgNode(imgNode, true);
                    // For a list of 3, local id 2 maps to the third entry's Id, while 3 or an
                    // unparsable value throws below; a negative value passes this check but the
                    // list indexer throws.
                    if (localId != null && screenshotInfos.Count > localId)
                    {
                        SetScreenshotId(imgNode, screenshotInfos[localId.Value].Id);
                        return;
                    }

                    throw new ArgumentException("Malformed html received");
                }
            });

            return doc.Body.InnerHtml;
        }

        public IList<int> ExtractRequiredScreenshotIds(string html)
        {
            var doc = LoadHtml(html);

            // Ids are collected in document order and duplicates are kept; images without a
            // parsable stored id are skipped.
            var ids = new List<int>();
            ProcessImageNodes(doc, imgNode =>
            {
                var id = ExtractScreenshotIdFromImgNode(imgNode, false);
                if (id != null)
                {
                    ids.Add(id.Value);
                }
            });

            return ids;
        }

        public string FillScreenshots(
            string html,
            IList<ScreenShotInfo> screenshotInfos,
            RtfScreenShotsHelper.GetScreenShotDelegate getScreenShotDelegate)
        {
            var doc = LoadHtml(html);

            ProcessImageNodes(doc, imgNode =>
            {
                var id = ExtractScreenshotIdFromImgNode(imgNode, false);
                if (id != null)
                {
                    // If no entry has this id, the image keeps its id attribute and gets no src.
                    var screenshot = screenshotInfos.FirstOrDefault(a => a.Id == id);
                    if (screenshot != null)
                    {
                        var dataUri = getScreenShotDelegate(screenshot);
                        SetImageSrc(imgNode, dataUri);
                    }
                }
            });

            return doc.Body.InnerHtml;
        }

        public string SanitizeHtml(string html)
        {
            var doc = LoadHtml(html);
            return SanitizeDocument(doc);
        }

        protected string SanitizeDocument(IHtmlDocument doc)
        {
            // SanitizeDom cleans the parsed document itself, so no second parse is needed.
            var sanitized = new HtmlSanitizer {AllowDataAttributes = true}.SanitizeDom(doc);
            return sanitized.Body.InnerHtml;
        }

        protected IHtmlDocument LoadHtml(string html)
        {
            var context = BrowsingContext.New(Configuration.Default.WithCss());
            var parser = new HtmlParser(new HtmlParserOptions(), context);
            var doc = parser.ParseDocument(html);
            return doc;
        }

        protected virtual bool ParseImageNode(IElement imgNode, IList<ScreenShotInfo> screenShotInfos)
        {
            // Attributes[...] yields null when src is absent, which is checked before the helper
            // sees the value.
            var href = imgNode.Attributes["src"];
            if (href != null && _screenshotHelper.IsDataImage(href.Value))
            {
                ParseNewImage(imgNode, _screenshotHelper.LoadScreenShot(href.Value), screenShotInfos);
                return true;
            }

            return false;
        }

        protected void ParseNewImage(IElement imgNode, ScreenShot screenShot, IList<ScreenShotInfo> screenShotInfos)
        {
            // Only entries that already have a positive Id count as duplicates; for example, a
            // saved entry with Id 17 and the same checksum turns the image into data-screenshot-id
            // 17 and adds nothing. An unsaved duplicate is appended again.
            var existingScreenshotInfo = screenShotInfos.FirstOrDefault(p => p.CheckSum == screenShot.CheckSum && p.Id > 0);
            if (existingScreenshotInfo == null)
            {
                screenShotInfos.Add(screenShot);
                // The new entry's index is its local id; a list that held 2 entries gives the
                // image local id 2.
                SetLocalScreenshotId(imgNode, screenShotInfos.Count - 1);
                return;
            }

            SetScreenshotId(imgNode, existingScreenshotInfo.Id);
        }

        /// <summary>
        /// These four setters keep each img to at most one of src, stored id and local id, by
        /// removing the other two whenever one is set.
        /// </summary>
        protected void SetLocalScreenshotId(IElement imgNode, int localScreenshotId)
        {
            imgNode.RemoveAttribute("src");
            imgNode.RemoveAttribute(ScreenshotIdAttributeName);
            imgNode.SetAttribute(LocalScreenshotIdAttributeName, localScreenshotId.ToString());
        }

        protected void SetScreenshotId(IElement imgNode, int screenshotId)
        {
            imgNode.RemoveAttribute("src");
            imgNode.SetAttribute(ScreenshotIdAttributeName, screenshotId.ToString());
            imgNode.RemoveAttribute(LocalScreenshotIdAttributeName);
        }

        protected void ClearData(IElement imgNode)
        {
            imgNode.RemoveAttribute("src");
            imgNode.RemoveAttribute(ScreenshotIdAttributeName);
            imgNode.RemoveAttribute(LocalScreenshotIdAttributeName);
        }

        protected void SetImageSrc(IElement imgNode, string href)
        {
            imgNode.SetAttribute("src", href);
            imgNode.RemoveAttribute(ScreenshotIdAttributeName);
            imgNode.RemoveAttribute(LocalScreenshotIdAttributeName);
        }

        protected void ProcessImageNodes(IDocument doc, Action<IElement> action)
        {
            var imgNodes = doc.QuerySelectorAll("img");
            foreach (var imgNode in imgNodes)
            {
                action(imgNode);
            }
        }

        protected int? ExtractScreenshotIdFromImgNode(IElement imgNode, bool local)
        {
            var attributeName = local ? LocalScreenshotIdAttributeName : ScreenshotIdAttributeName;
            // A missing attribute hands null to TryParse, which fails, so absent and non-numeric
            // values both give null.
            if (!int.TryParse(imgNode.Attributes[attributeName]?.Value, out var id))
            {
                return null;
            }

            return id;
        }

        public string EncodeMentionedUsers(string html, IList<User> mentionedUsers)
        {
            var doc = LoadHtml(html);

            var imgNodes = doc.QuerySelectorAll("span");
            foreach (var imgNode in imgNodes)
            {
                // Spans without a parsable id, or whose id matches no given user, are left
                // unchanged, attribute included.
                if (int.TryParse(imgNode.Attributes[MentionedUserIdAttributeName]?.Value, out var id))
                {
                    var mentionedUser = mentionedUsers.FirstOrDefault(p => p.Id == id);
                    if (mentionedUser != null)
                    {
                        imgNode.RemoveAttribute(MentionedUserIdAttributeName);
                        imgNode.SetAttribute("title", mentionedUser.FullName);
                        imgNode.SetAttribute("class", MentionedUserSpanClass);
                        // Setting TextContent replaces all of the span's children with the @ name.
                        imgNode.TextContent = "@" + mentionedUser.UserName;
                    }
                }
            }

            return doc.Body.InnerHtml;
        }

        public string ParseImagesAndMentionsFromDC(string html, bool parseMentions)
        {
            var doc = LoadHtml(html);

            ProcessImageNodes(doc, imgNode =>
            {
                // The marker is stripped from src before parsing, so a src of the marker followed
                // by 42 becomes stored id 42; any other src is left untouched.
                if (int.TryParse(imgNode.Attributes["src"]?.Value?.Replace("AQUAID", ""), out var id))
                {
                    SetScreenshotId(imgNode, id);
                }
            });

            // Replace user mention links with mention spans
            if (parseMentions)
            {
                var linkNodes = doc.QuerySelectorAll("a");
                foreach (var linkNode in linkNodes)
                {
                    var href = linkNode.GetAttribute("href");

                    if (href?.StartsWith(DCMentionPrefix) == true)
                    {
                        if (!string.IsNullOrWhiteSpace(linkNode.TextContent))
                        {
                            var span = doc.CreateElement("span");
                            // The span gets the href minus the prefix, for example prefix plus 12
                            // gives 12; it has no text until EncodeMentionedUsers fills it.
                            span.SetAttribute(MentionedUserIdAttributeName, href.Replace(DCMentionPrefix, ""));
                            linkNode.Parent.ReplaceChild(span, linkNode);
                        }
                        else
                        {
                            // A mention link with blank text is dropped entirely instead of
                            // becoming an empty span.
                            linkNode.Remove();
                        }
                    }
                }
            }

            return doc.Body.InnerHtml;
        }
    }
}
