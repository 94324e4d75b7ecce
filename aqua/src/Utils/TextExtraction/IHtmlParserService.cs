using System.Collections.Generic;
using aqua.Dto.Attachments;

namespace aqua.Utils.TextExtraction
{
    /// <summary>
    /// Processing of the HTML of rich texts (descriptions, posts).
    /// </summary>
    public interface IHtmlParserService
    {
        /// <summary>
        /// The HTML with everything removed that is not allowed (scripts, event handlers, ...); data attributes stay.
        /// </summary>
        string SanitizeHtml(string html);

        /// <summary>
        /// Replaces the local screenshot ids in the img tags of the HTML by the ids of the stored screenshots.
        /// </summary>
        string ReplaceLocalScreenshotIds(string html, IList<ScreenShotInfo> screenshotInfos);

        /// <summary>
        /// Ids of the saved screenshots that the HTML shows.
        /// </summary>
        IList<int> ExtractRequiredScreenshotIds(string html);
    }
}
