/*
 * Turns aqua-side content into Jira markup and works out which Jira changes a sync needs,
 * recording links between aqua and Jira items in SyncItemData. Defect enclosures are read from
 * XML: the lowest-Id unlinked one becomes the Jira description, and the rest become comments that
 * are added, updated or deleted. Posts become comments the same way, tracked by version, and plain
 * text fields are converted and compared against the current Jira value. The text mappers call
 * MarkFoundScreenShotsAsRequired on the screenshot attachment links, and MapAquaAttachments later
 * reads their checksums and Required flag to upload images and remove stale Jira attachments. The
 * text mappers must therefore run before MapAquaAttachments for their results to count.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Discussions;
using aqua.Dto.Sync;
using aqua.Interfaces;
using aqua.Logging;
using aqua.SyncJira.Common.Exceptions;
using aqua.SyncJira.Configuration;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Dto.SyncDataXml;
using aqua.Utils;
using System.Data;
using aqua.SyncJira.Rest;
using Microsoft.Extensions.DependencyInjection;
using aqua.DI;
using log4net;

namespace aqua.SyncJira.Common
{
    internal partial class JiraFieldValueHelper : IJiraFieldValueHelper
    {
        #region Methods

        /// <summary>
        /// Returns true if anything differs from the stored sync state. The caller receives comment
        /// work in the three lists, and the new description in _changedDescription, which stays
        /// null when the description must not be written. _syncItemData.JiraDescriptionEnclosureId
        /// and EnclosureLinks are rewritten in place.
        /// </summary>
        public bool MapDefectEnclosuresToJiraDescriptionAndComments(string _enclosureXml,
            Dictionary<string, object> _jiraFields, SyncItemData _syncItemData,
            List<Tuple<string, CommentLink>> _newComments, List<Tuple<string, CommentLink>> _updatedComments,
            List<string> _deletedComments, out string _changedDescription, IList<ScreenShotInfo> _screenshots,
            IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks, ISet<int> _changedEnclosureIds)

        {
            bool _changed = false;
            string _newDescription = null;
            _changedDescription = null;
            // Set only when this call picks a new description enclosure, so its text is written
            // even though its Id may be missing from _changedEnclosureIds.
            bool _bDescriptionIdFoundByChangeMessage = false;

            string _currentJiraDescription = GetDescriptionFromJiraFields(_jiraFields);
            var attachments = GetAttachmentsFromJiraFields(_jiraFields);
            var comments = GetCommentsFromJiraFields(_jiraFields);
            dsDefectEnclosures _enclosures = new dsDefectEnclosures();
            if (_enclosureXml != null)
            {
                using (var sr = new StringReader(_enclosureXml))
                {
                    _enclosures.ReadXml(sr);
                }
            }

            // Both lookups use ToDictionary, so a duplicate enclosure Id or a duplicate linked
            // AquaId throws instead of being merged.
            var aquaEnclosuresRow = _enclosures.Enclosures.ToDictionary(a => a.Id, a => a);
            var linkedEnclosureIds = _syncItemData.EnclosureLinks.ToDictionary(a => a.AquaId, a => a);

            dsDefectEnclosures.EnclosuresRow _descriptionEnclosure;

            //Does description link exist and still exists?
            if (_syncItemData.JiraDescriptionEnclosureId != null &&
                !aquaEnclosuresRow.ContainsKey(_syncItemData.JiraDescriptionEnclosureId.Value))
            {
                // The linked description enclosure no longer exists, so the link is cleared here
                // and the next block can choose a replacement.
                _changed = true;
                _newDescription = null;
                _syncItemData.JiraDescriptionEnclosureId = null;
            }

            // Picks the lowest-Id enclosure that is not already linked to a comment. Example:
            // enclosures 5, 7 and 9 with 5 linked to a comment, so 7 becomes the description.
            if (_syncItemData.JiraDescriptionEnclosureId == null)
            {
                _descriptionEnclosure = null;
                foreach (dsDefectEnclosures.EnclosuresRow enclosure in _enclosures.Enclosures.Rows)
                {
                    if (linkedEnclosureIds.ContainsKey(enclosure.Id))
                        continue;

                    if (_descriptionEnclosure == null || _descriptionEnclosure.Id > enclosure.Id)
                        _descriptionEnclosure = enclosure;
                }

                if (_descriptionEnclosure != null)
                {
                    _changed = true;
                    _newDescription = _descriptionEnclosure.Text;
                    _syncItemData.JiraDescriptionEnclosureId = _descriptionEnclosure.Id;
                    _bDescriptionIdFoundByChangeMessage = true;
                    _Log.DebugFormat("aqua enclosure {0} is mapped to the Jira description",
                        _descriptionEnclosure.Id);
                }
                else
                {
                    // No candidate is left, so the description link stays empty and
                    // _changedDescription stays null, which leaves the Jira description as it is.
                    _syncItemData.JiraDescriptionEnclosureId = null;
                }
            }
            else
                _newDescription = aquaEnclosuresRow[_syncItemData.JiraDescriptionEnclosureId.Value].Text;

            if (_newDescription != null)
            {
                HashSet<string> foundRawImages = new HashSet<string>();
                // A new foundRawImages set is passed to the conversion and then to
                // MarkFoundScreenShotsAsRequired, but only when the description is actually
                // written.
                string aquaDecriptionMarkup = _JiraRtfHelper.ConvertRtfToMarkup(_newDescription, _screenshots,
                    attachments, _syncItemData.Attachments, _screenShotAttachmentLinks, foundRawImages);
                // Differing markup alone does not overwrite Jira. The enclosure must either be
                // newly chosen or listed in _changedEnclosureIds, so a Jira-side edit to an
                // unchanged enclosure survives.
                if (!_JiraRtfHelper.IsDescriptionMarkupEqual(aquaDecriptionMarkup, _currentJiraDescription))
                    if (_bDescriptionIdFoundByChangeMessage == true ||
                        _changedEnclosureIds.Contains(_syncItemData.JiraDescriptionEnclosureId.Value))
                    {
                        _changed = true;
                        _changedDescription = aquaDecriptionMarkup;

                        JiraRtfHelper.MarkFoundScreenShotsAsRequired(_screenShotAttachmentLinks, foundRawImages);
                    }
            }

            // Collects only links whose enclosure still exists. It replaces
            // _syncItemData.EnclosureLinks at the end, which drops links to deleted enclosures.
            Dictionary<int, EnclosureLink> enclosureLinks = new Dictionary<int, EnclosureLink>();
            foreach (var enclosureLink in _syncItemData.EnclosureLinks)
            {
                if (aquaEnclosuresRow.ContainsKey(enclosureLink.AquaId))
                {
                    var row = aquaEnclosuresRow[enclosureLink.AquaId];
                    HashSet<string> foundRawImages = new HashSet<string>();
                    var aquaMarkup = _JiraRtfHelper.ConvertRtfToMarkup(row.Text, _screenshots, attachments, _syncItemData.Attachments, _screenShotAttachmentLinks, foundRawImages);


                    // If the linked comment is missing from the Jira fields, nothing is updated,
                    // but the link is still kept below.
                    if (comments.ContainsKey(enclosureLink.JiraId))
                    {
                        var comment = comments[enclosureLink.JiraId];
                        if (!JiraRtfHelper.IsCommentMarkupEqual(aquaMarkup, comment.body))

                        {
                            if (_changedEnclosureIds.Contains(enclosureLink.AquaId))
                            {
                                string carrMarkup;
                                // The existing comment body and the editor's full name are passed
                                // so the prefix handling can build the updated text from both.
                                carrMarkup = _HandleAquaCommentPrefix(aquaMarkup, comment.body,
                                    _UserHelper.ResolveAquaUserInCustomer(row.EditorId).FullName);
                                _updatedComments.Add(new Tuple<string, CommentLink>(carrMarkup, enclosureLink));
                                _changed = true;

                                JiraRtfHelper.MarkFoundScreenShotsAsRequired(_screenShotAttachmentLinks, foundRawImages);

                                _Log.DebugFormat(
                                    "aqua enclosure {0} changed. Going to update Jira comment {1}",
                                    row.Id, comment.id);
                            }
                        }
                    }

                    enclosureLinks.Add(enclosureLink.AquaId, enclosureLink);
                }
                else
                {
                    // The enclosure was removed in aqua, so its Jira comment is queued for
                    // deletion and its link is not carried forward.
                    _deletedComments.Add(enclosureLink.JiraId);
                    _changed = true;
                    _Log.DebugFormat(
                        "aqua enclosure {0} deleted. Going to delete Jira comment {1}",
                        enclosureLink.AquaId, enclosureLink.JiraId);
                }
            }

            // Every enclosure that is neither linked nor used as the description becomes a new
            // comment.
            foreach (dsDefectEnclosures.EnclosuresRow enclosure in _enclosures.Enclosures.Rows)
            {
                if (enclosureLinks.ContainsKey(enclosure.Id))
                    continue;

                // Comparing with a null JiraDescriptionEnclosureId is false, so nothing is skipped
                // here when no description is linked.
                if (enclosure.Id == _syncItemData.JiraDescriptionEnclosureId)
                    continue;

                HashSet<string> foundRawImages = new HashSet<string>();
                var postMarkup = _JiraRtfHelper.ConvertRtfToMarkup(enclosure.Text, _screenshots, attachments,
                    _syncItemData.Attachments, _screenShotAttachmentLinks, foundRawImages);
                // The new link goes out only with the comment tuple; it is not added to
                // enclosureLinks, so it is absent from EnclosureLinks until the caller stores it.
                var id = new EnclosureLink(enclosure.Id, enclosure.Date);
                string xMarkup = _HandleAquaCommentPrefix(postMarkup, null,
                    _UserHelper.ResolveAquaUserInCustomer(enclosure.EditorId).FullName);
                _newComments.Add(new Tuple<string, CommentLink>(xMarkup, id));

                JiraRtfHelper.MarkFoundScreenShotsAsRequired(_screenShotAttachmentLinks, foundRawImages);

                _changed = true;
                _Log.DebugFormat("New aqua enclosure {0} found. Going to create a Jira comment",
                    enclosure.Id);
            }

            _syncItemData.EnclosureLinks = new List<EnclosureLink>(enclosureLinks.Values);
            return _changed;
        }

        /// <summary>
        /// Uses the current Jira description as the comparison base and delegates to the private
        /// MapAquaText.
        /// </summary>
        public bool MapAquaDescription(string _aquaDescription,
            Dictionary<string, object> _jiraFields, SyncItemData _syncItemData, out string _changedDescription,
            IList<ScreenShotInfo> _screenshots, IList<ScreenShotAttachmentLink> _screenshotAttachmentLinks)
        {
            string _currentJiraDescription = GetDescriptionFromJiraFields(_jiraFields);
            return this.MapAquaText(_aquaDescription, _currentJiraDescription,
                _jiraFields, _syncItemData, out _changedDescription, _screenshots, _screenshotAttachmentLinks);
        }

        public bool MapAquaText(string aquaText,
            JiraFieldMapping jiraFieldMapping,
            Dictionary<string, object> _jiraFields, SyncItemData _syncItemData, out string newJiraText,
            IList<ScreenShotInfo> _screenshots, IList<ScreenShotAttachmentLink> _screenshotAttachmentLinks)
        {
            object _jiraFieldValue;
            // A mapped field missing from the Jira fields is treated as an error rather than as an
            // empty value.
            if (_jiraFields.TryGetValue(jiraFieldMapping.JiraItemFieldId, out _jiraFieldValue))
            {
                // A null field value passes the cast; a non-string value makes the cast throw
                // InvalidCastException.
                return this.MapAquaText(aquaText, (string)_jiraFieldValue,
                    _jiraFields, _syncItemData, out newJiraText, _screenshots, _screenshotAttachmentLinks);
            }
            else
            {
                throw new JiraSyncValueMissingException("No value found for field " +
                                                        jiraFieldMapping.JiraItemFieldId +
                                                        ", please make sure fields are visible on all screens");
            }
        }

        /// <summary>
        /// Returns true and sets newJiraText only when the converted markup differs from jiraText.
        /// A null aquaText returns false with newJiraText null, so this path never clears a Jira
        /// field.
        /// </summary>
        private bool MapAquaText(
            string aquaText, string jiraText,
            Dictionary<string, object> _jiraFields, SyncItemData _syncItemData, out string newJiraText,
            IList<ScreenShotInfo> _screenshots, IList<ScreenShotAttachmentLink> _screenshotAttachmentLinks)
        {
            var jiraAttachments = GetAttachmentsFromJiraFields(_jiraFields);
            newJiraText = null;
            if (aquaText != null)
            {
                HashSet<string> foundRawImages = new HashSet<string>();
                string aquaMarkup = _JiraRtfHelper.ConvertRtfToMarkup(aquaText, _screenshots, jiraAttachments,
                    _syncItemData.Attachments, _screenshotAttachmentLinks, foundRawImages);
                if (!_JiraRtfHelper.IsDescriptionMarkupEqual(aquaMarkup, jiraText))
                {
                    newJiraText = aquaMarkup;

                    // Screenshots are marked required only when the text is actually written, so
                    // unchanged text does not request uploads.
                    JiraRtfHelper.MarkFoundScreenShotsAsRequired(_screenshotAttachmentLinks, foundRawImages);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the overloads above, this one does no comparison: it always returns markup, an
        /// empty string for null input, and always marks the screenshots it found as required.
        /// </summary>
        public string MapAquaText(string aquaText,
            Dictionary<string, object> _jiraFields, SyncItemData _syncItemData,
            IList<ScreenShotInfo> _screenshots, IList<ScreenShotAttachmentLink> _screenshotAttachmentLinks)
        {
            var jiraAttachments = GetAttachmentsFromJiraFields(_jiraFields);
            if (aquaText != null)
            {
                HashSet<string> foundRawImages = new HashSet<string>();
                string aquaMarkup = _JiraRtfHelper.ConvertRtfToMarkup(aquaText, _screenshots, jiraAttachments,
                    _syncItemData.Attachments, _screenshotAttachmentLinks, foundRawImages);

                JiraRtfHelper.MarkFoundScreenShotsAsRequired(_screenshotAttachmentLinks, foundRawImages);

                return aquaMarkup;
            }
            else
            {
                return string.Empty;
            }
        }


        /// <summary>
        /// Returns true if any comment must be created, updated or deleted. PostLinks is rewritten
        /// in place and NewestKnownPost is advanced to the latest DateModified seen.
        /// </summary>
        public bool MapPostsToJiraComments(IList<Post> _aquaPosts,
            Dictionary<string, object> _jiraFields, SyncItemData _syncItemData,
            List<Tuple<string, CommentLink>> _newComments, List<Tuple<string, CommentLink>> _updatedComments,
            List<string> _deletedComments, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks)
        {
            // SyncItem.JAN1ST1970 is the start value when no newest post has been recorded yet.
            DateTime _newestKnownPost = _syncItemData.NewestKnownPost ?? SyncItem.JAN1ST1970;
            bool _changed = false;
            var comments = GetCommentsFromJiraFields(_jiraFields);
            // Duplicate post Ids make ToDictionary throw.
            var postsById = _aquaPosts.ToDictionary(a => a.Id, a => a);
            var linkedPostIds = _syncItemData.PostLinks.ToDictionary(a => a.AquaId, a => a);
            Dictionary<int, PostLink> postLinks = new Dictionary<int, PostLink>();
            var attachments = GetAttachmentsFromJiraFields(_jiraFields);
            foreach (var postLink in _syncItemData.PostLinks)
            {
                Post post = null;
                if (postsById.ContainsKey(postLink.AquaId))
                {
                    post = postsById[postLink.AquaId];
                    if (post.Deleted == false)
                    {
                        HashSet<string> foundRawImages = new HashSet<string>();
                        var postMarkup = _JiraRtfHelper.ConvertRtfToMarkup(post.Content, post.ScreenShots, attachments,
                            _syncItemData.Attachments, _screenShotAttachmentLinks, foundRawImages);
                        // An update needs both an existing Jira comment and a version different
                        // from the stored one. AquaVersion is changed on the link object itself,
                        // which is what ends up in PostLinks.
                        if (comments.ContainsKey(postLink.JiraId) && post.Version != postLink.AquaVersion)
                        {
                            postLink.AquaVersion = post.Version;
                            var comment = comments[postLink.JiraId];
                            var carrMarkup = _HandleAquaCommentPrefix(postMarkup, comment.body,
                                post.Creator.FullName);
                            _updatedComments.Add(new Tuple<string, CommentLink>(carrMarkup, postLink));
                            JiraRtfHelper.MarkFoundScreenShotsAsRequired(_screenShotAttachmentLinks, foundRawImages);
                            _changed = true;

                            _Log.DebugFormat("aqua post {0} changed. Going to update Jira comment {1}",
                                post.Id, comment.id);
                        }

                        // Every existing, non-deleted post keeps its link, even when its comment
                        // is missing from the Jira fields.
                        postLinks.Add(postLink.AquaId, postLink);
                    }
                    else
                    {
                        // A post marked deleted queues its comment for deletion, and its link is
                        // not kept.
                        _deletedComments.Add(postLink.JiraId);
                        _changed = true;
                        _Log.DebugFormat("aqua post {0} was deleted. Going to delete Jira comment {1}",
                            postLink.AquaId, postLink.JiraId);
                    }
                }
                else
                {
                    // A linked post absent from _aquaPosts keeps its link untouched, so a partial
                    // post list does not delete comments.
                    postLinks.Add(postLink.AquaId, postLink);
                }
            }

            foreach (var post in _aquaPosts)
            {
                // Deleted posts also advance the newest known date.
                if (post.DateModified > _newestKnownPost)
                    _newestKnownPost = post.DateModified;

                // Posts already kept as links are skipped, and deleted unlinked posts get no
                // comment.
                if (!postLinks.ContainsKey(post.Id) && post.Deleted == false)
                {
                    HashSet<string> foundRawImages = new HashSet<string>();
                    var postMarkup = _JiraRtfHelper.ConvertRtfToMarkup(post.Content, post.ScreenShots, attachments,
                        _syncItemData.Attachments, _screenShotAttachmentLinks, foundRawImages);
                    // The version is stored with the new link, so the next run sees no change
                    // until the post is edited.
                    var id = new PostLink(post.Id, post.Version);
                    string xMarkup = _HandleAquaCommentPrefix(postMarkup, null, post.Creator.FullName);
                    _newComments.Add(new Tuple<string, CommentLink>(xMarkup, id));

                    JiraRtfHelper.MarkFoundScreenShotsAsRequired(_screenShotAttachmentLinks, foundRawImages);

                    _changed = true;
                    _Log.DebugFormat("New aqua post {0} found. Going to create Jira comment",
                        post.Id);
                }
            }

            //store post links...
            _syncItemData.PostLinks = new List<PostLink>(postLinks.Values);
            _syncItemData.NewestKnownPost = _newestKnownPost;
            return _changed;
        }

        /// <summary>
        /// Uploads aqua file attachments and screenshot images that Jira lacks, records them in
        /// _syncData.Attachments, and deletes Jira attachments that no longer back a file or an
        /// embedded image.
        /// </summary>
        public void MapAquaAttachments(
            string _issueId,
            IList<HostedFileInfo> _attachedFiles,
            IList<ScreenShotInfo> _screenshots,
            IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks,
            Dictionary<string, object> _jiraFields,
            SyncItemData _syncData)
        {
            // Only links with a nonzero AquaId represent aqua files; image-only links use 0 and
            // are left out of this lookup.
            var linkedAttachments = _syncData.Attachments.Where(al => al.AquaId != 0).ToDictionary(a => a.AquaId, a => a);
            var allAttachedFiles = new HashSet<int>();
            var allFoundRawImages = new HashSet<string>();

            var jiraAttachments = GetAttachmentsFromJiraFields(_jiraFields);
            // Starts from the attachments Jira currently reports and grows with each upload, so
            // new uploads count as present in the checks below.
            var allAttachmentIds = new HashSet<string>(jiraAttachments.Select(a => a.id));

            foreach (var attachedFile in _attachedFiles)
            {
                allAttachedFiles.Add(attachedFile.Id);

                if (!linkedAttachments.ContainsKey(attachedFile.Id))
                {
                    // Only files without a link are uploaded; already-linked files are not
                    // uploaded again.
                    var contents = GetHostedFileData(attachedFile.Id);
                    var _response = _RestClient.AddAttachmentToIssue(_issueId, attachedFile.FileName, contents);

                    var carrLink = new AttachmentLink(attachedFile.Id, _response.id);
                    linkedAttachments.Add(attachedFile.Id, carrLink);
                    
                    allAttachmentIds.Add(_response.id);

                    _syncData.Attachments.Add(carrLink);

                    _Log.DebugFormat("Created Jira attachment {0} for aqua attachment {1}",
                        _response.id, attachedFile.Id);
                }
            }

            // Gathers the raw-image checksums of all screenshot links, required or not; an
            // attachment is kept for images only if its checksums are in this set.
            foreach (var scrAttLink in _screenShotAttachmentLinks) foreach (var rimgChkSum in scrAttLink.AquaRawImageChecksums)
                    allFoundRawImages.Add(rimgChkSum);

            foreach (var scrAttLink in _screenShotAttachmentLinks)
            {
                //try to find a suitable existing attachment for this imageSet
                AttachmentLink existingAttachmentLink = _syncData.Attachments
                    .Where(al => al.AquaRawImageChecksums.Intersect(scrAttLink.AquaRawImageChecksums).Count() > 0).FirstOrDefault();

                // A matched attachment that Jira no longer has is dropped and uploaded again, but
                // only when the image is required; otherwise the stale link is kept and merged
                // below.
                if (existingAttachmentLink != null)
                    if (!allAttachmentIds.Contains(existingAttachmentLink.JiraId))
                        if (scrAttLink.Required)
                        {
                            _syncData.Attachments.Remove(existingAttachmentLink);
                            existingAttachmentLink = null;
                        }

                if (existingAttachmentLink == null)
                {
                    // Only the first screenshot checksum is used to fetch image data; an empty
                    // list makes First throw.
                    string screenshotChecksum = scrAttLink.AquaScreenShotChecksums.First();
                    ScreenShotInfo scrInfo = _attachmentDataManager.GetScreenShotInfoByCheckSum(screenshotChecksum);
                    if (scrInfo == null)
                        throw new JiraSyncUnexpectedValueException(string.Format("Could not create Jira attachment for raw images {0} using screenshot {1}: Screenshot not found",
                            string.Join(",", scrAttLink.AquaRawImageChecksums), screenshotChecksum));

                    byte[] bImageData = _JiraRtfHelper.GetRawImageBytes(scrInfo);

                    var replyAttach = _RestClient.AddAttachmentToIssue(_issueId, scrAttLink.Name, bImageData);

                    var attLink = new AttachmentLink(replyAttach.id);
                    // The new link takes both checksum lists, so later runs can match it by any of
                    // its raw images.
                    attLink.UnionWith(scrAttLink.AquaRawImageChecksums, scrAttLink.AquaScreenShotChecksums);

                    _syncData.Attachments.Add(attLink);

                    _Log.DebugFormat("Created Jira attachment {0} for aqua raw images {1}(screenshots: {2})",
                                            replyAttach.id, String.Join(",", scrAttLink.AquaRawImageChecksums), String.Join(",",scrAttLink.AquaScreenShotChecksums));
                }
                else 
                    existingAttachmentLink.AquaScreenShotChecksums = existingAttachmentLink.AquaScreenShotChecksums.Union(scrAttLink.AquaScreenShotChecksums).ToList();
            }

           // Attachments larger than this limit are never deleted below.
           int maxAttachmentSize = ServiceLocator.ServiceProvider
                .GetRequiredService<IServerDescriptorManager>().GetServerDescriptor()
                .MaximumAllowedAttachmentSizeInBytes;

            // Iterates over a copy because links are removed from _syncData.Attachments inside the
            // loop.
            foreach (var attLink in _syncData.Attachments.ToList())
            {
                // If any stored raw-image checksum was not found this run, both checksum lists are
                // cleared. Example: a link holds {a, b} but only a was found, so it loses both and
                // may be deleted below.
                if (attLink.AquaRawImageChecksums.Any())
                    if (attLink.AquaRawImageChecksums.Any(ric => !allFoundRawImages.Contains(ric)))
                    {
                        attLink.AquaRawImageChecksums = new List<string>();
                        attLink.AquaScreenShotChecksums = new List<string>();
                        _Log.DebugFormat("Jira attachment {0} not embedded in markup anymore", attLink.JiraId);
                    }

                // Only logs; deleting the attachment is decided in the next block.
                if (attLink.AquaId != 0)
                    if (!allAttachedFiles.Contains(attLink.AquaId))
                        _Log.DebugFormat("Jira attachment {0} not required for aqua attachment {1} anymore", attLink.JiraId, attLink.AquaId);

                // Deletion needs all of these: the link is not for a file still attached in aqua,
                // it holds no image checksums, Jira still has the attachment, and its size does
                // not exceed the limit. A link whose Jira attachment is already gone stays in the
                // list.
                if (attLink.AquaId == 0 || !allAttachedFiles.Contains(attLink.AquaId))
                    if (attLink.AquaRawImageChecksums.Count == 0)
                        if (jiraAttachments.Any(a => a.id == attLink.JiraId))
                            if (!jiraAttachments.Where(a => a.id == attLink.JiraId).Any(a=>a.size > maxAttachmentSize))
                            {
                                _RestClient.DeleteAttachment(attLink.JiraId);
                                _syncData.Attachments.Remove(attLink);
                                _Log.DebugFormat("Deleted Jira attachment {0}", attLink.JiraId);
                            }
            }
        }
        #endregion

    }
}
