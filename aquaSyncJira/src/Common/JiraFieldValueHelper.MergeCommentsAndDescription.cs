/*
 * Reconciles the Jira comments and the Jira description of one synced item with the aqua
 * discussion posts and the aqua description. Comment merging runs three passes: the stored post
 * links first, then aqua posts still unmatched, then Jira comments still unmatched. Two id sets
 * mark what an earlier pass already handled. Changes on the aqua side are saved at once, while
 * work for Jira is only queued in the caller's new, updated and deleted comment lists. Both
 * methods throw a sync exception when content differs beyond embedded images and no forced merge
 * is requested.
 */
using aqua.BusinessLogic.ServerSide;
using aqua.Dto;
using aqua.Dto.Discussions;
using aqua.DataAccess;
using aqua.SyncJira.Common.Exceptions;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Dto.SyncDataXml;
using aqua.Utils;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace aqua.SyncJira.Common {
	/// <summary>
	/// This class handles all operations on Jira fields that reference values of a different type than is handled by Jira's custom field API directly
	/// </summary>
	internal partial class JiraFieldValueHelper : IJiraFieldValueHelper {

		/// <summary>
		/// Returns true only when an aqua post was saved, recreated or deleted. Jira-side work is
		/// queued in _newComments, _updatedComments and _deletedComments for the caller to apply.
		/// _syncData.PostLinks is changed in place, and NewestKnownPost is written back at the end.
		/// </summary>
		public bool MergeJiraCommentsWithAquaPosts(SyncItemData _syncData, bool _forceMerge, aquaBaseObject _baseObject
			, Dictionary<string, object> _jiraFields, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks
			, List<Tuple<string, CommentLink>> _newComments, List<Tuple<string, CommentLink>> _updatedComments, List<string> _deletedComments) 
		{
			bool retVal = false;
			Dictionary<string, JiraComment> commentsFromJira = GetCommentsFromJiraFields(_jiraFields);
			// Keyed by post Id so each link lookup is a dictionary hit. The map can hold posts
			// flagged Deleted, which the link pass checks explicitly.
			Dictionary<int, Post> existingPosts = DiscussionDataManager.GetPostsByBaseObjectId(_baseObject.Id, true).ToDictionary(_=>_.Id);

			// Ids of Jira comments already handled; the later passes skip any id in this set.
			HashSet<string> foundComments = new HashSet<string>();
			// Ids of aqua posts already handled; the unmatched-post pass skips any id in this set.
			HashSet<int> foundPosts = new HashSet<int>();

			// Figure out, if any posts have been changed since the last sync.
			DateTime? firstChangedPost = existingPosts.Values.Select(_ => _.DateModified)
				.OrderBy(_ => _)
				.FirstOrDefault();
			// The earliest DateModified of the loaded posts is combined with the stored value
			// through DateTimeMax. Each later save feeds its own DateModified into this same
			// running value.
			DateTime? newestKnownPost = DateTimeMax(_syncData.NewestKnownPost, firstChangedPost);

			var attachmentsFromJira = GetAttachmentsFromJiraFields(_jiraFields);

			// Each link pairs one Jira comment id with one aqua post id. The branches cover both
			// found, only the Jira comment found, or only the post found. If neither is found, the
			// link is left as is and nothing is marked.
			foreach (var postLink in _syncData.PostLinks) {
				var jiraComment = commentsFromJira.GetOrDefault(postLink.JiraId);
				var aquaPost = existingPosts.GetOrDefault(postLink.AquaId);

				if (jiraComment!=null && aquaPost!=null) {
					// Post-Link exists both in Jira and aqua.
					foundComments.Add(jiraComment.id);
					foundPosts.Add(aquaPost.Id);

					// A deleted aqua post takes priority: its Jira comment is queued for deletion
					// and no content comparison is done.
					if(aquaPost.Deleted)
					{
						// Aqua post has been deleted. Delete Jira comment
						foundComments.Add(jiraComment.id);
						_deletedComments.Add(jiraComment.id);
						_Log.DebugFormat("aqua post {0} was deleted. Going to delete Jira comment {1}", aquaPost.Id, jiraComment.id);
					}
					else
					{
						// Both in Jira and in aqua
						HashSet<string> usedImageFiles = new HashSet<string>();

						// Screenshot links produced by rendering are collected here first. They
						// reach the caller's list only in the branches that keep aqua's content.
						List<ScreenShotAttachmentLink> tempScreenShotAttachmentLinks = new List<ScreenShotAttachmentLink>();
						string jiraCommentPlainMarkup = _JiraRtfHelper.ConvertRtfToMarkup(aquaPost.Content, aquaPost.ScreenShots, attachmentsFromJira, _syncData.Attachments, tempScreenShotAttachmentLinks, usedImageFiles);

						if (!JiraRtfHelper.IsCommentMarkupEqual(jiraCommentPlainMarkup, jiraComment.body)) {
							#region Found diff between comment versions
							// Compares aqua's plain text with the Jira body while ignoring images,
							// so a difference that lies only in embedded images does not block the
							// sync.
							bool isOnlyDueToImages = JiraRtfHelper.IsCommentMarkupEqualIgnoreImages(aquaPost.ContentPlainText, jiraComment.body);

							// The exception is thrown before anything for this link is changed.
							if (!_forceMerge && !isOnlyDueToImages) {
								// Force merge not set and content change is not limited to images referenced only on one side => Sync blocker
								throw new JiraSyncInvalidFieldOperationException(
									string.Format("Diff detected: Jira comment {0} and aqua post {1} differ", jiraComment.id, aquaPost.Id));
							}

							if (isOnlyDueToImages)
							{
								_Log.DebugFormat("Jira comment {0} and aqua post {1} only differ in embedded images. Updating aqua post", jiraComment.id, aquaPost.Id);
							}


							// Compare last-known versions of the two posts on jira and aqua side to see, which side was changed
							if(isOnlyDueToImages || postLink.JiraDate != jiraComment.updated)
							{
								// Jira-Comment was changed. Use its content

								string commentText = JiraRtfHelper.ExtractBodyFromJiraComment(jiraComment.body);
								// Jira's content is used when the difference lies only in images,
								// or when Jira's updated stamp differs from the one stored on the
								// link. If the stored date equals updated, aqua is taken as the
								// changed side and its markup is queued for Jira instead.
								IList<int> embeddedImages;
								// Adds screenshot links to the caller's list and returns the
								// embedded image ids, which _PreparePostMentions turns into the
								// post's mentions.
								string rtfContent = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(commentText, attachmentsFromJira, aquaPost.ScreenShots, _screenShotAttachmentLinks, out embeddedImages);
								aquaPost.Content = rtfContent;
								aquaPost.ContentPlainText = _RtfHelper.ExtractPlainText(rtfContent);
								aquaPost.Mentions = _PreparePostMentions(embeddedImages);

								// The save is attributed to the mapped Jira user who last updated
								// the comment.
								User modifier = _UserHelper.MapJiraUser(jiraComment.updateAuthor, true);
								var updatedPost = _SavePostForBaseObject(_baseObject, aquaPost, modifier);

								// Storing the saved version and Jira's date makes both sides
								// compare as unchanged on the next sync.
								postLink.AquaVersion = updatedPost.Version;
								postLink.JiraDate = jiraComment.updated;

								newestKnownPost = DateTimeMax(newestKnownPost, updatedPost.DateModified);
								retVal = true;

								_Log.DebugFormat("Merging Jira comment {0} and aqua post {1}. Used Jira's content to update aqua post", jiraComment.id, aquaPost.Id);
							}
							else
							{
								// aqua post was changed. Jira side remains unchanged

								postLink.AquaVersion = aquaPost.Version;
								// Only AquaVersion is refreshed; JiraDate keeps its old value
								// because the Jira comment has not been updated yet. The existing
								// Jira body and the creator's full name go into the prefix.
								string tempCommentWithFullPrefix = _HandleAquaCommentPrefix(jiraCommentPlainMarkup, jiraComment.body, aquaPost.Creator.FullName);
								// The temporary screenshot links join the caller's list, and the
								// images the markup uses are then marked as required.
								_JiraRtfHelper.MergeScreenShotAttachmentLinks(_screenShotAttachmentLinks, tempScreenShotAttachmentLinks);
								_updatedComments.Add(Tuple.Create<string, CommentLink>(tempCommentWithFullPrefix, postLink));
								JiraRtfHelper.MarkFoundScreenShotsAsRequired(_screenShotAttachmentLinks, usedImageFiles);

								_Log.DebugFormat("Merging Jira comment {0} and aqua post {1}. Going to use aqua's content to update Jira comment", jiraComment.id, aquaPost.Id);
							}
							#endregion
						}
						else
						{
							// Even when the content is equal, the rendered screenshot links are
							// merged so that the attachments stay referenced.
							_JiraRtfHelper.MergeScreenShotAttachmentLinks(_screenShotAttachmentLinks, tempScreenShotAttachmentLinks);
						}
					}
				}
				else if(jiraComment != null)
				{
					// aqua post was not found
					foundComments.Add(jiraComment.id);

					// Recreate post from comment
					_Log.DebugFormat("aqua post {0} not found (should not happen normally). Going to recreate post from Jira comment {1}", postLink.AquaId, jiraComment.id);
					// The link's post is missing, so a post is created from the comment, and the
					// link is pointed at the new post id and version.
					Post recreatedPost = _CreatePostForJiraComment(jiraComment, _baseObject.Id, attachmentsFromJira, _screenShotAttachmentLinks);
					recreatedPost = _SavePostForBaseObject(_baseObject, recreatedPost, recreatedPost.Creator);

					postLink.AquaId = recreatedPost.Id;
					postLink.AquaVersion = recreatedPost.Version;
					// Falls back to the created date when the comment carries no updated stamp.
					postLink.JiraDate = jiraComment.updated!=null ? jiraComment.updated : jiraComment.created;

					newestKnownPost = DateTimeMax(newestKnownPost, recreatedPost.DateModified);

					retVal = true;				
				}
				else if(aquaPost != null)
				{
					// Only the aqua post exists, so the Jira comment is gone.
					newestKnownPost = DateTimeMax(newestKnownPost, aquaPost.DateModified);
					foundPosts.Add(aquaPost.Id);

					// If the post is already flagged deleted, nothing more happens and the link
					// stays.
					if (!aquaPost.Deleted)
					{
						// Jira comment was deleted
						foundPosts.Add(aquaPost.Id);

						// Mark post as deleted
						var deletedPost = _serverDiscussionManager.DeletePost(_baseObject.Id, _baseObject.ProjectId, _baseObject.ObjectType, aquaPost.Id, _LocalUser);
						newestKnownPost = DateTimeMax(newestKnownPost, deletedPost.DateModified);
						retVal = true;
						_Log.DebugFormat("Jira comment {0} was deleted. Deleted aqua post {1}", postLink.JiraId, aquaPost.Id);
					}
				}
			}

			// Unlinked aqua posts are visited in creation order, so new Jira comments are queued
			// in that same order.
			foreach (var post in existingPosts.Values.Where(_=>!foundPosts.Contains(_.Id)).OrderBy(_=>_.DateCreated)) {
				// Set of Aqua posts not found in Jira
				var jiraComment = commentsFromJira.Values.Where(_ => !foundComments.Contains(_.id))
					.Where(_ => post.Id.ToString().Equals(JiraRtfHelper.ExtractHeaderValuesFromJiraComment(_.body).GetOrDefault(JiraRtfHelper.HEADER_AQUAPOSTID)))
					.FirstOrDefault();

				// A free Jira comment matches when the HEADER_AQUAPOSTID header in its body equals
				// the post id as a string; for example, post 42 matches the header value "42". The
				// pair is then linked, and Jira's content is written into the post.
				if (jiraComment != null) {
					// Found aqua post matching existing Jira comment
					_Log.DebugFormat("Jira comment {0} and aqua post {1} only differ in embedded images. Mapping them and updating aqua post", jiraComment.id, post.Id);
					foundComments.Add(jiraComment.id);

					// Map comment and post
					var postLink = new PostLink(post.Id, post.Version, jiraComment.id, jiraComment.updated);
					_syncData.PostLinks.Add(postLink);

					// Update content of post
					string commentText = JiraRtfHelper.ExtractBodyFromJiraComment(jiraComment.body);
					IList<int> embeddedImages;
					string rtfContent = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(commentText, attachmentsFromJira, post.ScreenShots, _screenShotAttachmentLinks, out embeddedImages);
					post.Content = rtfContent;
					post.ContentPlainText = _RtfHelper.ExtractPlainText(rtfContent);
					post.Mentions = _PreparePostMentions(embeddedImages);

					// Falls back to the comment author when updateAuthor is null.
					var updatedPost = _SavePostForBaseObject(_baseObject, post, _UserHelper.MapJiraUser(jiraComment.updateAuthor ?? jiraComment.author, true));

					postLink.AquaVersion = updatedPost.Version;
					postLink.JiraDate = jiraComment.updated;

					newestKnownPost = DateTimeMax(newestKnownPost, updatedPost.DateModified);

					retVal = true;
				}
				else
				{
					// Found aqua post with no corresponding Jira comment => create Jira comment
					var usedImageFiles = new HashSet<string>();

					string jiraCommentPlainMarkup = _JiraRtfHelper.ConvertRtfToMarkup(post.Content, post.ScreenShots, attachmentsFromJira, _syncData.Attachments, _screenShotAttachmentLinks, usedImageFiles);

					// The Jira id and date stay null until the comment exists. This link is not
					// added to PostLinks here; it travels only in the _newComments tuple.
					var postLink = new PostLink(post.Id, post.Version, (string)null, (string)null);
					// Passes null as the existing Jira body because no comment exists yet.
					string jiraCommentWithFullPrefix = _HandleAquaCommentPrefix(jiraCommentPlainMarkup, null, post.Creator.FullName);
					
					_newComments.Add(Tuple.Create<string, CommentLink>(jiraCommentWithFullPrefix, postLink));
					JiraRtfHelper.MarkFoundScreenShotsAsRequired(_screenShotAttachmentLinks, usedImageFiles);

					_Log.DebugFormat("New aqua post {0} found. Going to create Jira comment", post.Id);				
				}				
			}

			// Jira comments still unmatched get new aqua posts, ordered by their id string.
			foreach (var jiraComment in commentsFromJira.Values.Where(_ => !foundComments.Contains(_.id)).OrderBy(_=>_.id)) {
				// Jira comment in not known => Create aqua post.
				var post = _CreatePostForJiraComment(jiraComment, _baseObject.Id, attachmentsFromJira, _screenShotAttachmentLinks);

				// Save!
				post = _SavePostForBaseObject(_baseObject, post, post.Creator);

				newestKnownPost = DateTimeMax(newestKnownPost, post.DateModified);

				retVal = true;
				// The new link stores the updated date, or the created date when the comment was
				// never edited.
				_syncData.PostLinks.Add(new PostLink(post.Id, post.Version, jiraComment.id, jiraComment.updated!=null ? jiraComment.updated : jiraComment.created));
				_Log.DebugFormat("New Jira comment {0}. Created aqua post {1}", jiraComment.id, post.Id);
			}

			// Stored so that the next sync starts from this value.
			_syncData.NewestKnownPost = newestKnownPost;

			return retVal;
		}

		/// <summary>
		/// Changes flow only from Jira to aqua here: nothing is queued for Jira. Description and
		/// PlainTextDescription are set on _baseObject without being saved in this method, and the
		/// method returns true when they were replaced.
		/// </summary>
		public bool MergeJiraDescription(bool _forceMerge, aquaBaseObject _baseObject, Dictionary<string, object> _jiraFields
			, SyncItemData _syncData, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks) {
			bool retVal = false;

			string jiraDescription = GetDescriptionFromJiraFields(_jiraFields);
			var attachmentsFromJira = GetAttachmentsFromJiraFields(_jiraFields);

			List<ScreenShotAttachmentLink> tempScreenShotAttachmentLinks = new List<ScreenShotAttachmentLink>();
			// Passes null for the used-image set, so no images are marked as required in this
			// method.
			string aquaDescription = _JiraRtfHelper.ConvertRtfToMarkup(_baseObject.Description, _baseObject.ScreenShots, attachmentsFromJira, _syncData.Attachments, tempScreenShotAttachmentLinks, null);

			if (!_JiraRtfHelper.IsDescriptionMarkupEqual(aquaDescription, jiraDescription)) {
				// Compares aqua's plain-text description with Jira's while ignoring images.
				bool isOnlyDueToImages = JiraRtfHelper.IsDescriptionMarkupEqualIgnoreImages(_baseObject.PlainTextDescription, jiraDescription);

				if (!_forceMerge && !isOnlyDueToImages) {
					// Force merge not set and content change is not limited to images referenced only on one side => Sync blocker
					throw new JiraSyncInvalidFieldOperationException(
						string.Format("Diff detected: description on Jira and aqua side differs."));
				}
				if(isOnlyDueToImages)
				{
					_Log.Debug("Jira and aqua description only differ in embedded images. Updating aqua description");
				}

				// Use Jira's description
				string rtfDescription = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(jiraDescription, attachmentsFromJira, _baseObject.ScreenShots, _screenShotAttachmentLinks);

				// Whenever the descriptions differ and the merge goes ahead, Jira's version
				// replaces aqua's. Screenshot links from the conversion go straight into the
				// caller's list.
				_baseObject.Description = rtfDescription;
				_baseObject.PlainTextDescription = _RtfHelper.ExtractPlainText(rtfDescription);
				retVal = true;

				_Log.DebugFormat("Merged Jira and aqua description. Jira's description was used");
			}
			else
			{
				// Equal descriptions still merge the rendered screenshot links into the caller's
				// list.
				_JiraRtfHelper.MergeScreenShotAttachmentLinks(_screenShotAttachmentLinks, tempScreenShotAttachmentLinks);
			}


			return retVal;
		}

	}
}
