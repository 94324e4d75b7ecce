/*
 * Reconciles a Jira issue's comments and description with the aqua object's enclosures, which are
 * kept as dataset XML in the object's Description. The XML is parsed into a dataset, then several
 * passes run over it in order. Stored enclosure links are checked first, and each one picks a
 * direction or a deletion. Next come the designated description enclosure and the enclosures with
 * no link, which are mapped by text or queued as new Jira comments. Jira comments still unmatched
 * become new enclosures, and a description enclosure is created if none is designated. Jira-side
 * work is only queued in the caller's lists, and _syncData's links and description id are changed
 * in place.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using aqua.Dto;
using aqua.SyncJira.Common.Exceptions;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Dto.SyncDataXml;
using aqua.Utils;
using log4net;
using RestSharp;

namespace aqua.SyncJira.Common
{
    internal partial class JiraFieldValueHelper : IJiraFieldValueHelper
    {
        #region IJiraFieldValueHelper methods

        /// <summary>
        /// The three comment lists are only appended to: new and updated entries pair a comment
        /// prefix with the enclosure link, and deleted entries are Jira comment ids. Without
        /// _forceMerge, a difference beyond embedded images throws
        /// JiraSyncInvalidFieldOperationException.
        /// </summary>
        public bool MergeJiraDescriptionCommentsWithAquaEnclosures(SyncItemData _syncData, bool _forceMerge, aquaBaseObject _baseObject, Dictionary<string, object> _jiraFields,
            IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks,
            List<Tuple<string, CommentLink>> _newComments, List<Tuple<string, CommentLink>> _updatedComments, List<string> _deletedComments)
        {
            // Decides whether the dataset is written back into _baseObject at the end.
            bool dataChanged = false;

            // Keyed by Jira comment id so that each enclosure link can look up its comment
            // directly.
            Dictionary<string, JiraComment> jiraComments = GetCommentsFromJiraFields(_jiraFields);
            List<JiraAttachment> jiraAttachments = GetAttachmentsFromJiraFields(_jiraFields);

            // With a null or empty Description the table has no rows, so linked Jira comments fall
            // into the deletion branch and unlinked ones become new enclosures.
            dsDefectEnclosures enclosures = new dsDefectEnclosures();
            if (_baseObject.Description != null && _baseObject.Description.Length > 0)
            {
                StringReader reader = new StringReader(_baseObject.Description);
                enclosures.ReadXml(reader);
            }

            // Keyed by enclosure id for link and description lookups; ToDictionary throws on
            // duplicate ids.
            Dictionary<int, dsDefectEnclosures.EnclosuresRow> aquaEnclosures = enclosures.Enclosures.ToDictionary(e => e.Id);

            // aqua enclosures which have been mapped with jira comments
            var foundEnclosures = new HashSet<int>();
            // Jira comment ids already handled, whether mapped or queued for deletion; any comment
            // not in this set becomes a new aqua enclosure in the last loop.
            var foundComments = new HashSet<string>();
            // there are aqua enclosures which have been mapped to jira comments (and former descriptions) by the jira sync id.
            foreach (EnclosureLink enclosureLink in _syncData.EnclosureLinks)
            {
                // TryGetValue leaves the out value null when the id is missing, and that is how
                // the three branches below tell which side was deleted.
                jiraComments.TryGetValue(enclosureLink.JiraId, out JiraComment jiraComment);
                aquaEnclosures.TryGetValue(enclosureLink.AquaId, out dsDefectEnclosures.EnclosuresRow aquaEnclosure);
                if (jiraComment != null && aquaEnclosure != null)
                {
                    // Create jiraComment out of aquaEnclosure to compare them. But don't override newly found images
                    var newlyFoundRequiredScreenShotUuids = new HashSet<string>();
                    var _tempScreenShotAttachmentLinks = new List<ScreenShotAttachmentLink>();
                    // Image links found while converting go into a temporary list and are merged
                    // into the shared list only when the texts match or aqua's content wins.
                    string generatedJiraBody = _JiraRtfHelper.ConvertRtfToMarkup(aquaEnclosure.Text, _baseObject.ScreenShots, jiraAttachments, _syncData.Attachments, _tempScreenShotAttachmentLinks, newlyFoundRequiredScreenShotUuids);
                    foundComments.Add(jiraComment.id);
                    foundEnclosures.Add(aquaEnclosure.Id);
                    // If the markup matches exactly, only the image links are carried over.
                    // Otherwise Jira wins when the texts differ only in images or when Jira's
                    // update stamp has moved since the link was stored, and aqua wins in the
                    // remaining case.
                    if (!JiraRtfHelper.IsCommentMarkupEqual(generatedJiraBody, jiraComment.body))
                    {
                        bool equalIgnoringImages = JiraRtfHelper.IsCommentMarkupEqualIgnoreImages(aquaEnclosure.PlainText, jiraComment.body);
                        if (!_forceMerge && !equalIgnoringImages)
                            throw new JiraSyncInvalidFieldOperationException(string.Format("Diff detected: Jira comment {0} and aqua enclosure {1} differ",
                                jiraComment.id, aquaEnclosure.Id));
                        else if (equalIgnoringImages)
                            _Log.DebugFormat("Jira comment {0} and aqua enclosure {1} only differ in embedded images. Updating aqua enclosure",
                                jiraComment.id, aquaEnclosure.Id);
                        // If the link stored JiraDate "A" and Jira now reports updated "B", the
                        // comment was edited in Jira since the last sync, so Jira's content
                        // replaces the enclosure; if both are still "A", the aqua text is pushed.
                        if (equalIgnoringImages || enclosureLink.JiraDate != jiraComment.updated)
                        {
                            string jiraBody = JiraRtfHelper.ExtractBodyFromJiraComment(jiraComment.body);
                            string newAquaEnclosureText = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(jiraBody, jiraAttachments, _baseObject.ScreenShots, _screenShotAttachmentLinks);
                            aquaEnclosure.Text = newAquaEnclosureText;
                            // PlainText is refreshed together with Text because the later text
                            // matching and the joined PlainTextDescription read it.
                            aquaEnclosure.PlainText = _RtfHelper.ExtractPlainText(newAquaEnclosureText);
                            dataChanged = true;
                            _Log.DebugFormat("Merging Jira comment {0} and aqua enclosure {1}. Used Jira's content to update aqua enclosure", jiraComment.id, aquaEnclosure.Id);
                        }
                        else
                        {
                            // The prefix is built from the aqua-generated body, the current Jira
                            // body and the full name of the enclosure's editor.
                            string commentPrefix = _HandleAquaCommentPrefix(generatedJiraBody, jiraComment.body, _UserHelper.ResolveAquaUserInCustomer(aquaEnclosure.EditorId).FullName);
                            _JiraRtfHelper.MergeScreenShotAttachmentLinks(_screenShotAttachmentLinks, _tempScreenShotAttachmentLinks);
                            // Since there are no newer changes in jira, use enclosures's content to update jira comments
                            _updatedComments.Add(Tuple.Create<string, CommentLink>(commentPrefix, enclosureLink));
                            // Runs after the temporary links have been merged, so it flags the
                            // screenshots found during conversion as required in the shared list.
                            JiraRtfHelper.MarkFoundScreenShotsAsRequired(_screenShotAttachmentLinks, newlyFoundRequiredScreenShotUuids);
                            _Log.DebugFormat("Merging Jira comment {0} and aqua enclosure {1}. Used aqua's enclosure content to update Jira comment", jiraComment.id, aquaEnclosure.Id);
                        }
                    }
                    else
                    {
                        // The texts already match, so only the image links found during conversion
                        // are kept.
                        _JiraRtfHelper.MergeScreenShotAttachmentLinks(_screenShotAttachmentLinks, _tempScreenShotAttachmentLinks);
                    }
                }
                else if (jiraComment != null)
                {
                    // The enclosure is gone but the comment remains, so the comment is queued for
                    // deletion and marked found so the last loop does not recreate it.
                    foundComments.Add(jiraComment.id);
                    _deletedComments.Add(jiraComment.id);
                    _Log.DebugFormat("aqua enclosure {0} deleted. Going to delete Jira comment {1}", enclosureLink.AquaId, jiraComment.id);
                }
                else if (aquaEnclosure != null)
                {
                    // The Jira comment is gone, so the row is removed from both the lookup and the
                    // table; the later passes and the serialized XML then no longer see it.
                    foundEnclosures.Add(aquaEnclosure.Id);
                    int index = aquaEnclosure.Id;
                    aquaEnclosures.Remove(index);
                    enclosures.Enclosures.RemoveEnclosuresRow(aquaEnclosure);
                    dataChanged = true;
                    _Log.DebugFormat("Jira comment {0} deleted. Deleted aqua enclosure {1}", enclosureLink.JiraId, index);
                }
            }

            // Read once and used for the designated enclosure, for text mapping and for creating a
            // description enclosure.
            string jiraDescriptionMarkup = GetDescriptionFromJiraFields(_jiraFields);

            if (_syncData.JiraDescriptionEnclosureId != null)
            {
                // check if different and merge
                aquaEnclosures.TryGetValue(_syncData.JiraDescriptionEnclosureId.Value, out dsDefectEnclosures.EnclosuresRow aquaDescription);
                if (aquaDescription != null)
                {
                    var _tempScreenShotAttachmentLinks = new List<ScreenShotAttachmentLink>();
                    // A null set is passed here, so description conversion flags no screenshots as
                    // required.
                    string aquaDescriptionMarkup = _JiraRtfHelper.ConvertRtfToMarkup(aquaDescription.Text, _baseObject.ScreenShots, jiraAttachments, _syncData.Attachments, _tempScreenShotAttachmentLinks, null);
                    // Unlike comments, the description has no path where aqua wins: any allowed
                    // difference makes Jira's description overwrite the enclosure.
                    if (!_JiraRtfHelper.IsDescriptionMarkupEqual(aquaDescriptionMarkup, jiraDescriptionMarkup))
                    {
                        bool equalIgnoringImages = JiraRtfHelper.IsDescriptionMarkupEqualIgnoreImages(aquaDescription.PlainText, jiraDescriptionMarkup);
                        if (!_forceMerge && !equalIgnoringImages)
                            throw new JiraSyncInvalidFieldOperationException(string.Format("Diff detected: description differs between Jira and aqua"));
                        else if( equalIgnoringImages )
                            _Log.DebugFormat("Jira description and aqua enclosure {0} only differ in embedded images. Updating aqua enclosure",
                                aquaDescription.Id);
                        string newAquaEnclosureText = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(jiraDescriptionMarkup, jiraAttachments, _baseObject.ScreenShots, _screenShotAttachmentLinks);
                        aquaDescription.Text = newAquaEnclosureText;
                        aquaDescription.PlainText = _RtfHelper.ExtractPlainText(newAquaEnclosureText);
                        dataChanged = true;
                        _Log.DebugFormat("Merged Jira and aqua description. Jira's description was used");
                    }
                    else
                    {
                        _JiraRtfHelper.MergeScreenShotAttachmentLinks(_screenShotAttachmentLinks, _tempScreenShotAttachmentLinks);
                    }
                }
                else
                {
                    _Log.DebugFormat("Designated aqua enclosure {0} for description not found", _syncData.JiraDescriptionEnclosureId);
                    // Clearing the id lets the mapping loop or the creation block below choose or
                    // create a new description enclosure.
                    _syncData.JiraDescriptionEnclosureId = null;
                }
            }

            // The remaining enclosures are those without a link that are not the description,
            // oldest first. Each is tried as the description, then matched against a free Jira
            // comment, and otherwise queued as a new Jira comment.
            foreach (var aquaEnclosure in aquaEnclosures.Values.Where(enclosure => !foundEnclosures.Contains(enclosure.Id))
                .Where(enclosure => enclosure.Id != _syncData.JiraDescriptionEnclosureId)
                .OrderBy(enclosure => enclosure.Date))
            {
                // The id is set inside this branch, so at most one enclosure per run can be mapped
                // to the description, and it is the oldest matching one.
                if (_syncData.JiraDescriptionEnclosureId == null && JiraRtfHelper.IsDescriptionMarkupEqualIgnoreImages(aquaEnclosure.PlainText, jiraDescriptionMarkup)) {
                    _Log.DebugFormat("Jira description and aqua enclosure {0} only differ in embedded images. Mapping them and updating aqua enclosure",
                        aquaEnclosure.Id);
                    _syncData.JiraDescriptionEnclosureId = aquaEnclosure.Id;
                    string newAquaEnclosureText = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(jiraDescriptionMarkup, jiraAttachments, _baseObject.ScreenShots, _screenShotAttachmentLinks);
                    aquaEnclosure.Text = newAquaEnclosureText;
                    aquaEnclosure.PlainText = _RtfHelper.ExtractPlainText(newAquaEnclosureText);
                    _Log.DebugFormat("Mapped Jira description with existing aqua enclosure {0}", aquaEnclosure.Id);
                } else
                {
                    // Takes the first free Jira comment whose extracted body equals the
                    // enclosure's plain text when images are ignored; older enclosures claim
                    // matches first.
                    JiraComment jiraComment = jiraComments.Values.Where(comment => !foundComments.Contains(comment.id)).FirstOrDefault(
                        c => JiraRtfHelper.IsCommentMarkupEqualIgnoreImages(aquaEnclosure.PlainText, JiraRtfHelper.ExtractBodyFromJiraComment(c.body)));
                    if (jiraComment != null)
                    {
                        _Log.DebugFormat("Jira comment {0} and aqua enclosure {1} only differ in embedded images. Mapping them and updating aqua enclosure",
                            jiraComment.id, aquaEnclosure.Id);
                        foundComments.Add(jiraComment.id);
                        // Stores both ids and dates, so the next run handles this pair in the link
                        // loop.
                        EnclosureLink enclosureLink = new EnclosureLink(aquaEnclosure.Id, aquaEnclosure.Date, jiraComment.id, jiraComment.updated);
                        _syncData.EnclosureLinks.Add(enclosureLink);
                        string newAquaEnclosureText = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(JiraRtfHelper.ExtractBodyFromJiraComment(jiraComment.body), jiraAttachments, _baseObject.ScreenShots, _screenShotAttachmentLinks);
                        aquaEnclosure.Text = newAquaEnclosureText;
                        aquaEnclosure.PlainText = _RtfHelper.ExtractPlainText(newAquaEnclosureText);
                        _Log.DebugFormat("Mapped Jira comment {0} with existing aqua enclosure {1}", jiraComment.id, aquaEnclosure.Id);
                    }
                    else
                    {
                        // No match found -> create new Jira comment
                        var newlyFoundRequiredScreenShotUuids = new HashSet<string>();
                        // Conversion writes straight into the shared link list because this
                        // enclosure is certain to go to Jira.
                        string jiraBody = _JiraRtfHelper.ConvertRtfToMarkup(aquaEnclosure.Text, _baseObject.ScreenShots, jiraAttachments, _syncData.Attachments, _screenShotAttachmentLinks, newlyFoundRequiredScreenShotUuids);
                        // The Jira id and date are null because the comment does not exist yet.
                        EnclosureLink enclosureLink = new EnclosureLink(aquaEnclosure.Id, aquaEnclosure.Date, null, null);
                        string commentPrefix = _HandleAquaCommentPrefix(jiraBody, null, _UserHelper.ResolveAquaUserInCustomer(aquaEnclosure.EditorId).FullName);
                        _newComments.Add(Tuple.Create<string, CommentLink>(commentPrefix, enclosureLink));
                        JiraRtfHelper.MarkFoundScreenShotsAsRequired(_screenShotAttachmentLinks, newlyFoundRequiredScreenShotUuids);
                        _Log.DebugFormat("New aqua enclosure {0} found. Going to create Jira comment", aquaEnclosure.Id);
                    }
                }
            }

            // Create aqua enclosures for remaning jira comments
            foreach (var comment in jiraComments.Values.Where(c => !foundComments.Contains(c.id)).OrderBy(c => c.updated))
            {
                // Unmatched comments are ordered by their updated value. The author falls back to
                // _LocalUser when no aqua user maps.
                var commentAuthor = _UserHelper.MapJiraUser(comment.author, true);
                if (commentAuthor == null)
                    commentAuthor = _LocalUser;
                // DateTime.Parse uses the current culture and throws FormatException on an
                // unreadable created value.
                var commentDate = DateTime.Parse(comment.created);
                string jiraBody = JiraRtfHelper.ExtractBodyFromJiraComment(comment.body);
                string newAquaEnclosureText = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(jiraBody, jiraAttachments, _baseObject.ScreenShots, _screenShotAttachmentLinks);
                // The comment's creation time, converted to local time, gives the row's tick
                // value, its DateTime and its string form; the editor is the mapped author.
                var aquaEnclosure = enclosures.Enclosures.AddEnclosuresRow(1, null, commentDate.ToLocalTime().Ticks,
                    newAquaEnclosureText, commentDate.ToLocalTime(), "", commentDate.ToLocalTime().ToString(), _RtfHelper.ExtractPlainText(newAquaEnclosureText), commentAuthor.Id);
                // Falls back to the created value when updated is null, so the link always carries
                // a date to compare against.
                EnclosureLink enclosureLink = new EnclosureLink(aquaEnclosure.Id, aquaEnclosure.Date, comment.id, comment.updated != null ? comment.updated : comment.created);
                _syncData.EnclosureLinks.Add(enclosureLink);
                dataChanged = true;
                _Log.DebugFormat("New Jira comment {0} found. Created aqua enclosure {1}", comment.id, aquaEnclosure.Id);
            }

            // Runs only when no enclosure is designated as the description and Jira's description
            // is non-empty.
            if (_syncData.JiraDescriptionEnclosureId == null && !string.IsNullOrEmpty(jiraDescriptionMarkup))
            {
                // create new description enclosure from Jira
                JiraUser jiraOwner       = JiraUser.FromJson(_jiraFields["reporter"]);
                var      aquaOwner       = _UserHelper.MapJiraUser(jiraOwner, true);
                if (aquaOwner == null)
                    aquaOwner = _LocalUser;
                var      jiraCreateDate  = (DateTime?)_MapJiraDate(_jiraFields["created"]);
                // The earlier of Jira's creation time and aqua's; .Value throws
                // InvalidOperationException if either is null.
                var      descriptionDate = Math.Min(jiraCreateDate.Value.Ticks, _baseObject.DateCreatedDateTime.Value.Ticks);
                // Check if description enclosure comes after every other enclosureand adjust otherwise.
                // As of a known bug in aqua, identical time stamps can riun the ordering.
                foreach (var existingEnclosure in enclosures.Enclosures)
                {
                    // descriptionDate only ever decreases, so it ends at or before every existing
                    // row. For example, with a row at T and descriptionDate at T plus 60 seconds,
                    // it becomes T minus 600 seconds (6,000,000,000 ticks).
                    if (descriptionDate > existingEnclosure.Date)
                        descriptionDate = existingEnclosure.Date - 60*10*1000*1000;     // Subtract 10 minutes
                }

                string newAquaEnclosureText = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(jiraDescriptionMarkup, jiraAttachments, _baseObject.ScreenShots, _screenShotAttachmentLinks);
                // The adjusted ticks serve both as the tick value and as the row's DateTime and
                // its string.
                var aquaDescription = enclosures.Enclosures.AddEnclosuresRow(2, null, descriptionDate,
                    newAquaEnclosureText, new DateTime(descriptionDate), "", new DateTime(descriptionDate).ToString(), _RtfHelper.ExtractPlainText(newAquaEnclosureText), aquaOwner.Id);
                // Designating the new row sends the next run down the comparison path above.
                _syncData.JiraDescriptionEnclosureId = aquaDescription.Id;
                dataChanged = true;
                _Log.DebugFormat("Mapped Jira description with new aqua enclosure {0}", aquaDescription.Id);
            }

            if (dataChanged)
            {
                // Every row's plain text is joined with single spaces in table order.
                _baseObject.PlainTextDescription = string.Join(" ", enclosures.Enclosures.Select(e => e.PlainText));
                using (var writer = new StringWriter())
                {
                    // Written back in the same XML form that is read at the top.
                    enclosures.WriteXml(writer);
                    _baseObject.Description = writer.ToString();
                }
            }

            return dataChanged;
        }
        #endregion
    }
}
