/*
 * Declares conversion between RTF and Jira markup in both directions, plus access to screenshot
 * image bytes and checksums. Init supplies a REST client, named here as a file downloader, and a
 * user helper. The conversion methods take Jira attachments, screenshots and screenshot attachment
 * links, and the RTF-to-markup direction also takes a set of screenshot checksums.
 */
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Dto.Attachments;
using aqua.Dto.Customization;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Dto.SyncDataXml;
using aqua.SyncJira.Rest;
using log4net;

namespace aqua.SyncJira.Common
{
    interface IJiraRtfHelper
    {
        void Init(IJiraSyncRestClient _fileDownloader, IJiraUserHelper _userHelper);

        string ConvertRtfToMarkup(string _rtf, IList<ScreenShotInfo> _screenShots,
                                  IList<JiraAttachment> _jiraAttachments,
                                  IList<AttachmentLink> _attachmentLinks,
                                  IList<ScreenShotAttachmentLink> _screenShotAttachmentsLinks, ISet<string> _foundScreenShotChecksums);
        /// <summary>
        /// This overload also returns, through the out list, the ids of users mentioned in the
        /// markup.
        /// </summary>
        string ConvertMarkupToRtfAndExtractImages(string _markup, IList<JiraAttachment> _jiraAttachments,
                                                  IList<ScreenShotInfo> _screenShots,
                                                  IList<ScreenShotAttachmentLink> _screenShotAttachmentsLinks,
                                                  out IList<int> _mentionedUserIds);
        /// <summary>
        /// Same conversion as the overload above, but without reporting mentioned user ids.
        /// </summary>
        string ConvertMarkupToRtfAndExtractImages(string _markup, IList<JiraAttachment> _jiraAttachments,
                                                  IList<ScreenShotInfo> _screenShots,
                                                  IList<ScreenShotAttachmentLink> _screenShotAttachmentsLinks);
        /// <summary>
        /// GetRawImageBytes and GetScreenShotBytes are separate members, so raw image bytes and
        /// screenshot bytes may differ for the same screenshot.
        /// </summary>
        byte[] GetRawImageBytes(ScreenShotInfo _screenShotInfo);
        string GetRawImageChecksum(ScreenShotInfo _screenShotInfo);
        byte[] GetScreenShotBytes(ScreenShotInfo _screenShotInfo);
        bool IsDescriptionMarkupEqual(string _aquaDescription, string _jiraDescription);
        /// <summary>
        /// Both arguments are lists of the same link type; the second holds the links to merge into
        /// the first.
        /// </summary>
        void MergeScreenShotAttachmentLinks(IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks, IList<ScreenShotAttachmentLink> _additionalLinks);
    }
}
