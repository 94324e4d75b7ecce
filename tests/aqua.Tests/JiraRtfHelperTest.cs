/*
 * Tests the JiraRtfHelper rules that the Jira sync relies on. These cover splitting the comment
 * header from the body and reading its values, and comparing markup while ignoring headers, line
 * ends and image options. They also cover converting Jira markup to HTML through callbacks for
 * images and mentions, and converting HTML back to markup. That last step collects screenshot
 * links and the checksums found, and MarkFoundScreenShotsAsRequired then uses those checksums to
 * flag the images that are needed.
 */
using System.Collections.Generic;
using aqua.Dto.Attachments;
using aqua.SyncJira.Common;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Dto.SyncDataXml;
using aqua.Utils;
using aqua.Utils.TextExtraction;
using Xunit;

namespace aqua.Tests
{
    /// <summary>
    /// The Jira markup rules of the Jira sync: comment header, comparisons, markup to HTML and the
    /// screenshot links that decide which images are uploaded.
    /// </summary>
    public class JiraRtfHelperTest
    {
        [Fact]
        public void CommentHeaderIsSplitFromBodyAndReadAsValues()
        {
            // The prefix ends with the first ": " after the header, so later colons stay in the
            // body.
            string body = JiraRtfHelper.ExtractBodyFromJiraComment("From aqua by John Doe [AquaPostId=12]: Hello: world", out string prefix);

            Assert.Equal("From aqua by John Doe [AquaPostId=12]: ", prefix);
            Assert.Equal("Hello: world", body);
            // The header values are keyed by the HEADER_ constants.
            var values = JiraRtfHelper.ExtractHeaderValuesFromJiraComment("From aqua by John Doe [AquaPostId=12]: Hello");
            Assert.Equal("John Doe", values[JiraRtfHelper.HEADER_AUTHOR]);
            Assert.Equal("12", values[JiraRtfHelper.HEADER_AQUAPOSTID]);
            // Text without a header is returned whole, with an empty prefix and no header values.
            Assert.Equal("Written in Jira", JiraRtfHelper.ExtractBodyFromJiraComment("Written in Jira", out prefix));
            Assert.Equal("", prefix);
            Assert.Empty(JiraRtfHelper.ExtractHeaderValuesFromJiraComment("Written in Jira"));
        }

        [Fact]
        public void CommentsCompareWithoutHeaderLineEndsAndImageOptions()
        {
            // The two texts are equal despite the header, CRLF against LF, trailing spaces and the
            // |thumbnail image option.
            Assert.True(JiraRtfHelper.IsCommentMarkupEqual("a *b*\r\n!x.png!", "From aqua by X: a *b*  \n!x.png|thumbnail!\n"));
            // A plain @john counts the same as the Jira mention form [~john].
            Assert.True(JiraRtfHelper.IsCommentMarkupEqual("hi @john", "hi [~john]"));
            // A difference in bold markup alone makes the comments unequal.
            Assert.False(JiraRtfHelper.IsCommentMarkupEqual("a *b*", "From aqua by X: a b"));
            // With images ignored, the bold markers, the image token and the line break no longer
            // count.
            Assert.True(JiraRtfHelper.IsCommentMarkupEqualIgnoreImages("a b\r\nc", "From aqua by X: a *b* !shot.png! c"));
            Assert.False(JiraRtfHelper.IsDescriptionMarkupEqualIgnoreImages("a b", "a c !shot.png!"));
        }

        [Fact]
        public void MarkupBecomesHtml()
        {
            // The image callback receives the file name and the mention callback receives the user
            // name and a flag; when a callback returns null, the text stays as written, as
            // "@nobody" shows.
            string html = JiraRtfHelper.ConvertMarkupToHtml(
                "h2. Title\n*bold* _it_ a-b [site|http://x.org] <&>\n* a\n** b\n# c\n||*H*||I||\n|1|2|\n!shot.png|thumbnail! [~john] @nobody",
                name => name == "shot.png" ? "<img data-screenshot-id=\"7\">" : null,
                (user, explicitMention) => user == "john" ? "<span data-mentioned-user-id=\"5\">@john</span>" : null);

            // Header cells come out as plain td without bold, nested list items nest their lists,
            // "<&>" is HTML-escaped, and "a-b" stays plain text.
            Assert.Equal("<h2>Title</h2><b>bold</b> <i>it</i> a-b <a href=\"http://x.org\">site</a> &lt;&amp;&gt;<br>" +
                         "<ul><li>a<ul><li>b</li></ul></li></ul><ol><li>c</li></ol>" +
                         "<table><tbody><tr><td>H</td><td>I</td></tr><tr><td>1</td><td>2</td></tr></tbody></table>" +
                         "<img data-screenshot-id=\"7\"> <span data-mentioned-user-id=\"5\">@john</span> @nobody", html);
        }

        [Fact]
        public void HtmlBecomesMarkupAndComesBackUnchanged()
        {
            var helper = new JiraRtfHelper(null, new JiraHtmlParserService(new ScreenshotHelper()), new HtmlUtil());
            string markup = helper.ConvertRtfToMarkup(
                "<h1>Title</h1><p>Hello <b>bold</b> &amp; <a href=\"http://x.org\">site</a></p><ul><li>a<ul><li>b</li></ul></li></ul>" +
                "<table><tbody><tr><td>A</td></tr><tr><td>1</td></tr></tbody></table>",
                new List<ScreenShotInfo>(), new List<JiraAttachment>(), new List<AttachmentLink>(), new List<ScreenShotAttachmentLink>(), new HashSet<string>());

            // Lines are joined with CRLF, "&amp;" comes back as "&", and the first table row
            // becomes the ||*A*|| header form.
            Assert.Equal("h1. Title\r\nHello *bold* & [site|http://x.org]\r\n* a\r\n** b\r\n||*A*||\r\n|1|", markup);
            // Converting the markup to HTML and back must give the same markup, and a null set for
            // found checksums is accepted.
            string html = helper.ConvertMarkupToRtfAndExtractImages(markup, new List<JiraAttachment>(), new List<ScreenShotInfo>(), new List<ScreenShotAttachmentLink>());
            Assert.Equal(markup, helper.ConvertRtfToMarkup(html, new List<ScreenShotInfo>(), new List<JiraAttachment>(), new List<AttachmentLink>(),
                new List<ScreenShotAttachmentLink>(), null));
        }

        [Fact]
        public void ScreenShotBecomesAttachmentLinkNamedAfterItsImage()
        {
            var helper = new JiraRtfHelper(null, new JiraHtmlParserService(new ScreenshotHelper()), new HtmlUtil());
            var screenShots = new List<ScreenShotInfo> { new ScreenShotInfo { Id = 7, CheckSum = "c7", FileExtension = ".png" } };
            var links = new List<ScreenShotAttachmentLink>();
            var found = new HashSet<string>();

            string markup = helper.ConvertRtfToMarkup("<p>See <img data-screenshot-id=\"7\"></p>", screenShots, new List<JiraAttachment>(),
                new List<AttachmentLink>(), links, found);

            // With no uploaded attachment, the screenshot becomes aqua_ followed by its checksum
            // and extension, and it is added to the links and to the found checksums.
            Assert.Equal("See !aqua_c7.png!", markup);
            Assert.Equal("aqua_c7.png", Assert.Single(links).Name);
            Assert.Equal(new[] { "c7" }, found);
            var uploaded = new AttachmentLink("10");
            // Once attachment "10" is linked to checksum c7, the markup refers to that
            // attachment's file name instead.
            uploaded.UnionWith(new List<string> { "c7" }, new List<string> { "c7" });
            Assert.Equal("See !shot.png!", helper.ConvertRtfToMarkup("<p>See <img data-screenshot-id=\"7\"></p>", screenShots,
                new List<JiraAttachment> { new JiraAttachment { id = "10", filename = "shot.png" } }, new List<AttachmentLink> { uploaded },
                new List<ScreenShotAttachmentLink>(), null));
        }

        [Fact]
        public void FoundScreenShotsAreMarkedRequired()
        {
            var used = new ScreenShotAttachmentLink { Name = "a.png" };
            used.AddRawImage("raw1");
            var unused = new ScreenShotAttachmentLink { Name = "b.png" };
            unused.AddRawImage("raw2");

            // Only the link whose raw image is in the found set is flagged as required.
            JiraRtfHelper.MarkFoundScreenShotsAsRequired(new List<ScreenShotAttachmentLink> { used, unused }, new HashSet<string> { "raw1" });

            Assert.True(used.Required);
            Assert.False(unused.Required);
        }
    }
}
