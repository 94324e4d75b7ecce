/*
 * Maps a Jira issue's field dictionary onto aqua items: the description and comments, attachments
 * and single property values, plus simple reads such as status, issue type, project and parent
 * keys. Each Map method converts the aqua text to Jira markup, compares the two sides, writes any
 * Jira change into the aqua object and returns whether something changed. Each method also
 * rebuilds the link lists in SyncItemData that pair aqua ids with Jira ids. Text conversions fill
 * a shared ScreenShotAttachmentLink list that MapJiraAttachments reads, so image checksums reach
 * the attachment links only if text mapping ran first. MapJiraComments builds posts for new
 * comments, and SaveNewPostsMappedFromJira saves them later.
 */
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Attachments;
using aqua.Dto.Customization;
using aqua.Dto.Discussions;
using aqua.DataAccess;
using aqua.SyncJira.Common.Exceptions;
using aqua.SyncJira.Dto.SyncDataXml;
using aqua.SyncJira.Dto;
using aqua.Utils;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace aqua.SyncJira.Common
{
	internal partial class JiraFieldValueHelper : IJiraFieldValueHelper
	{
		#region IJiraFieldValueHelper Members

		/// <summary>
		/// Syncs a defect's Jira description and comments into its aqua description, which holds an
		/// XML-serialized dsDefectEnclosures dataset with one enclosure row per text. The
		/// description lives in the enclosure whose id is stored in JiraDescriptionEnclosureId, and
		/// each comment lives in an enclosure tracked by an EnclosureLink. The dataset is written
		/// back only when the returned flag is true.
		/// </summary>
		public bool MapJiraDescriptionAndCommentsForDefect(aquaBaseObject _baseObject, Dictionary<string, object> _jiraFields, SyncItemData _syncData, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks)
		{
			bool hasChanges = false;
			// Stays empty when the aqua description is null or empty, so the description and every
			// comment are then created as new enclosures.
			dsDefectEnclosures ssEnclosures = new dsDefectEnclosures();
			//read aqua description into structure
			if (_baseObject.Description != null && _baseObject.Description.Length > 0)
			{
				var reader = new StringReader(_baseObject.Description);
				ssEnclosures.ReadXml(reader);
			}
			var jiraDescription = GetDescriptionFromJiraFields(_jiraFields);
			var jiraAttachments = GetAttachmentsFromJiraFields(_jiraFields);
			var jiraComments = GetCommentsFromJiraFields(_jiraFields);
			DateTime createdDateTime = (DateTime)_MapJiraDate(_jiraFields["created"]);
			// Indexed by enclosure id for lookups through the links; ToDictionary throws if two
			// rows share an id. An entry is removed when a deleted Jira comment's enclosure is
			// dropped.
			Dictionary<int, dsDefectEnclosures.EnclosuresRow> aquaEnclosures = ssEnclosures.Enclosures.ToDictionary((a) => { return a.Id; }, a => a);
			// Collects the links kept in this pass, keyed by Jira comment id; at the end it
			// replaces the stored link list, so any link not added here is forgotten.
			Dictionary<string, EnclosureLink> handledEnclosureLinks = new Dictionary<string, EnclosureLink>();

			//aqua and jira description: compare and update
			if (_syncData.JiraDescriptionEnclosureId != null && aquaEnclosures.ContainsKey(_syncData.JiraDescriptionEnclosureId.Value))
			{
				dsDefectEnclosures.EnclosuresRow aquaEncl = aquaEnclosures[_syncData.JiraDescriptionEnclosureId.Value];
				var newScreenShotAttachments = new List<ScreenShotAttachmentLink>();
				// The aqua RTF is converted to markup so that both sides are compared in the same
				// format; image links found on the way go to a local list first.
				var markup = _JiraRtfHelper.ConvertRtfToMarkup(aquaEncl.Text, _baseObject.ScreenShots, jiraAttachments, _syncData.Attachments, newScreenShotAttachments, null);
				if (!_JiraRtfHelper.IsDescriptionMarkupEqual(markup, jiraDescription))
				{
					var rtf = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(jiraDescription, jiraAttachments, _baseObject.ScreenShots, _screenShotAttachmentLinks);
					aquaEncl.Text = rtf;
					aquaEncl.PlainText = _RtfHelper.ExtractPlainText(rtf);
					hasChanges = true;
					_Log.DebugFormat("Jira description changed. Updated aqua enclosure {0}", aquaEncl.Id);
				}
				else
				{
					// Text is unchanged, so the image links found while converting the aqua side
					// are added to the shared list, where MapJiraAttachments can still record
					// them.
					_JiraRtfHelper.MergeScreenShotAttachmentLinks(_screenShotAttachmentLinks, newScreenShotAttachments);
				}
			}
			else
			{
				// Dates the new description no later than every existing enclosure: whenever the
				// candidate is later than an enclosure, it moves to one minute (60 × 10,000,000
				// ticks) before that enclosure. Example: created 10:00 with enclosures at 09:50
				// and 09:30 gives 09:29 in either loop order.
				long ticksNew = createdDateTime.ToLocalTime().Ticks;
				foreach (dsDefectEnclosures.EnclosuresRow encl in ssEnclosures.Enclosures)
				{
					if (ticksNew > encl.Date)
					{
						ticksNew = encl.Date - 60 * 10000000L;
					}
				}
				JiraUser reporter = JiraUser.FromJson(_jiraFields["reporter"]);
				// An unmapped reporter falls back to the local user so that the new row gets an
				// author id.
				User srcAuthor = _UserHelper.MapJiraUser(reporter, true);
				if (srcAuthor == null)
				{
					srcAuthor = _LocalUser;
				}
				var rtf = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(jiraDescription, jiraAttachments, _baseObject.ScreenShots, _screenShotAttachmentLinks);
				dsDefectEnclosures.EnclosuresRow newEncl = ssEnclosures.Enclosures.AddEnclosuresRow(2, null,
					ticksNew, rtf,
					new DateTime(ticksNew), "", (new DateTime(ticksNew)).ToString(), _RtfHelper.ExtractPlainText(rtf), srcAuthor.Id);
				// Stored so that the next run updates this enclosure instead of adding another
				// one.
				_syncData.JiraDescriptionEnclosureId = newEncl.Id;
				hasChanges = true;
				_Log.DebugFormat("Jira description mapped to new aqua enclosure {0}", newEncl.Id);
			}
			//aqua and jira comments: go through enclosure links
			foreach (EnclosureLink enclLink in _syncData.EnclosureLinks)
			{
				dsDefectEnclosures.EnclosuresRow aquaEnclosure = null;
				// Each link falls into one case. Both sides present: compare and update. Jira
				// only: the link is kept and nothing is recreated. Aqua only: the enclosure is
				// deleted and the link dropped. Neither side: the link is dropped.
				if (aquaEnclosures.ContainsKey(enclLink.AquaId))
				{
					aquaEnclosure = aquaEnclosures[enclLink.AquaId];
				}
				if (jiraComments.ContainsKey(enclLink.JiraId))
				{
					//enclosure link: enclosure exists in aqua and jira: compare and update 
					JiraComment jiraComment = jiraComments[enclLink.JiraId];
					if (aquaEnclosure != null)
					{
						var newScreenShotAttachments = new List<ScreenShotAttachmentLink>();
						if (!JiraRtfHelper.IsCommentMarkupEqual(_JiraRtfHelper.ConvertRtfToMarkup(aquaEnclosure.Text, _baseObject.ScreenShots, jiraAttachments, _syncData.Attachments, newScreenShotAttachments, null), jiraComment.body))
						{
							//update enclosure rtf text 
							string jiraCommentMarkup = JiraRtfHelper.ExtractBodyFromJiraComment(jiraComment.body);
							var rtf = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(jiraCommentMarkup, jiraAttachments, _baseObject.ScreenShots, _screenShotAttachmentLinks);
							aquaEnclosure.Text = rtf;
							aquaEnclosure.PlainText = _RtfHelper.ExtractPlainText(rtf);
							// The link records the Jira update time of the comment text that was
							// applied.
							enclLink.JiraDate = jiraComment.updated;
							hasChanges = true;
							_Log.DebugFormat("Jira comment {0} changed. Updated aqua enclosure {1}", jiraComment.id, aquaEnclosure.Id);
						}
						else
						{
							_JiraRtfHelper.MergeScreenShotAttachmentLinks(_screenShotAttachmentLinks, newScreenShotAttachments);
						}
					}
					// Dictionary.Add throws if two stored links share a Jira comment id.
					handledEnclosureLinks.Add(enclLink.JiraId, enclLink);
				}
				else if (aquaEnclosure != null)
				{
					//enclosure link: enclosure exists only in aqua: was deleted in jira (we don't update a jira comment)
					aquaEnclosures.Remove(aquaEnclosure.Id);
					// Removing the row also removes the enclosure from the description that is
					// serialized back below.
					ssEnclosures.Enclosures.RemoveEnclosuresRow(aquaEnclosure);
					hasChanges = true;
					_Log.DebugFormat("Jira comment {0} was deleted. Deleted aqua enclosure {1}", enclLink.JiraId, enclLink.AquaId);
				}
			}
			// Comments already handled through a link are skipped, including those whose aqua
			// enclosure no longer exists, so those are not recreated.
			foreach (var jiraComment in jiraComments.Values)
			{
				//jira comment not linked to aqua enclosure: create new enclosure
				if (!handledEnclosureLinks.ContainsKey(jiraComment.id))
				{
					User author = _UserHelper.MapJiraUser(jiraComment.author, true);
					if (author == null)
					{
						author = _LocalUser;
					}
					// DateTime.Parse throws if the Jira created string is not a recognizable date.
					DateTime dateTime = DateTime.Parse(jiraComment.created);
					string markup = JiraRtfHelper.ExtractBodyFromJiraComment(jiraComment.body);
					string rtf = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(markup, jiraAttachments, _baseObject.ScreenShots, _screenShotAttachmentLinks);
					dsDefectEnclosures.EnclosuresRow newEncl = ssEnclosures.Enclosures.AddEnclosuresRow(2, null,
						dateTime.ToLocalTime().Ticks, rtf, dateTime.ToLocalTime(), "", (dateTime.ToLocalTime()).ToString(), _RtfHelper.ExtractPlainText(rtf), author.Id);
					// The link's Jira date falls back to the created time when the comment has no
					// updated value.
					EnclosureLink encLink = new EnclosureLink(newEncl.Id, newEncl.Date, jiraComment.id, jiraComment.updated != null ? jiraComment.updated : jiraComment.created);
					handledEnclosureLinks.Add(jiraComment.id, encLink);
					hasChanges = true;
					_Log.DebugFormat("New Jira comment {0} found. Created new aqua enclosure {1}", jiraComment.id, newEncl.Id);
				}
			}
			_syncData.EnclosureLinks = new List<EnclosureLink>(handledEnclosureLinks.Values);

			// The plain-text description joins the plain text of all enclosures in row order with
			// single spaces: description "A" and comment "B" give "A B". The dataset is then
			// serialized back into Description.
			if (hasChanges)
			{
				//aqua description: set back in aqua item
				_baseObject.PlainTextDescription = _baseObject.PlainTextDescription = String.Join(" ", ssEnclosures.Enclosures.Select(e => { return e.PlainText; }));
				var writer = new StringWriter();
				ssEnclosures.WriteXml(writer);
				_baseObject.Description = writer.ToString();
			}
			return hasChanges;
		}

		/// <summary>
		/// Syncs the Jira description into an item whose description is one RTF text. On a change
		/// it sets both the RTF and its plain-text copy and returns true.
		/// </summary>
		public bool MapJiraDescription(aquaBaseObject _baseObject, Dictionary<string, object> _jiraFields, SyncItemData _syncData, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks)
		{
			var jiraDescription = GetDescriptionFromJiraFields(_jiraFields);
			string rtf;
			if (this.MapJiraText(_baseObject.Description, jiraDescription, _baseObject, _jiraFields, _syncData, _screenShotAttachmentLinks,out rtf))
			{
				//aqua description: set back in aqua item
				_baseObject.Description = rtf;
				_baseObject.PlainTextDescription = _RtfHelper.ExtractPlainText(rtf);
				_Log.Debug("Jira description changed. Updated aqua description");
				return true;
			}
			return false;
		}

		/// <summary>
		/// Converts the aqua RTF to markup and compares it with the Jira markup. If they differ,
		/// rtf receives the Jira markup converted to RTF and the method returns true; otherwise rtf
		/// is null. On a change, image links come from the Jira-to-RTF conversion; when the text is
		/// unchanged, they come from the aqua-side conversion.
		/// </summary>
		public bool MapJiraText(string _aquaRtf, string _jiraMarkup, aquaBaseObject _baseObject, Dictionary<string, object> _jiraFields, SyncItemData _syncData, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks, out string rtf)
		{
			var jiraAttachments = GetAttachmentsFromJiraFields(_jiraFields);
			var newScreenShotAttachments = new List<ScreenShotAttachmentLink>();
			var markup = _JiraRtfHelper.ConvertRtfToMarkup(_aquaRtf, _baseObject.ScreenShots, jiraAttachments, _syncData.Attachments, newScreenShotAttachments, null);
			if (!_JiraRtfHelper.IsDescriptionMarkupEqual(markup, _jiraMarkup))
			{
				rtf = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(_jiraMarkup, jiraAttachments, _baseObject.ScreenShots, _screenShotAttachmentLinks);
				return true;
			}
			_JiraRtfHelper.MergeScreenShotAttachmentLinks(_screenShotAttachmentLinks, newScreenShotAttachments);
			rtf = null;
			return false;
		}

		/// <summary>
		/// Syncs Jira comments with aqua discussion posts tracked by PostLinks. A changed comment
		/// updates and saves its post at once, and a comment missing from Jira deletes its post.
		/// Posts for new comments are only built and appended to _newPosts;
		/// SaveNewPostsMappedFromJira saves them and adds their links.
		/// </summary>
		public bool MapJiraComments(aquaBaseObject _aquaItem, Dictionary<string, object> _jiraFields, SyncItemData _syncData, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks, IList<Tuple<Post,JiraComment>> _newPosts)
		{
			bool hasChanges = false;
			var jiraComments = GetCommentsFromJiraFields(_jiraFields);
			var handledPostLinks = new Dictionary<string, PostLink>();
			var jiraAttachments = GetAttachmentsFromJiraFields(_jiraFields);
			//aqua and jira comments: go through post links
			foreach (PostLink postLink in _syncData.PostLinks)
			{
				if (jiraComments.ContainsKey(postLink.JiraId))
				{
					//post link: post exists in aqua and jira: compare and update 
					JiraComment jiraComment = jiraComments[postLink.JiraId];
					Post aquaPost = DiscussionDataManager.GetPostById(postLink.AquaId);
					// A link whose post is missing or flagged as deleted is still kept, but the
					// post is not updated and the comment is not recreated.
					if (aquaPost != null && !aquaPost.Deleted)
					{
						var newScreenShotAttachments = new List<ScreenShotAttachmentLink>();
						if (!JiraRtfHelper.IsCommentMarkupEqual(_JiraRtfHelper.ConvertRtfToMarkup(aquaPost.Content, aquaPost.ScreenShots, jiraAttachments, _syncData.Attachments, newScreenShotAttachments, null), jiraComment.body))
						{
							//update post content rtf text 
							string jiraCommentMarkup = JiraRtfHelper.ExtractBodyFromJiraComment(jiraComment.body);
							IList<int> mentionedUserIds;
							// This overload also returns the ids of users mentioned in the markup,
							// and these become the post's mentions.
							var rtf = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(jiraCommentMarkup, jiraAttachments, aquaPost.ScreenShots, _screenShotAttachmentLinks, out mentionedUserIds);
							aquaPost.Content = rtf;
							aquaPost.ContentPlainText = _RtfHelper.ExtractPlainText(rtf);
							aquaPost.Mentions = _PreparePostMentions(mentionedUserIds);
							// The post is saved under the comment's update author, mapped to an
							// aqua user.
							User source = _UserHelper.MapJiraUser(jiraComment.updateAuthor, true);
							Post updatedPost = _SavePostForBaseObject(_aquaItem, aquaPost, source);
							hasChanges = true;
							// The link keeps the version returned by the save, not the version the
							// post had before.
							postLink.AquaVersion = updatedPost.Version;
							postLink.JiraDate = jiraComment.updated;
							_Log.DebugFormat("Jira comment {0} changed. Updated aqua post {1}", jiraComment.id, aquaPost.Id);
						}
						else
						{
							_JiraRtfHelper.MergeScreenShotAttachmentLinks(_screenShotAttachmentLinks, newScreenShotAttachments);
						}
					}
					handledPostLinks.Add(postLink.JiraId, postLink);
				}
				else
				{
					//post link: post exists only in aqua: was deleted in jira (we don't update a jira comment)
					_serverDiscussionManager.DeletePost(_aquaItem.Id, _aquaItem.ProjectId, _aquaItem.ObjectType, postLink.AquaId, _LocalUser);
					hasChanges = true;
					_Log.DebugFormat("Jira comment {0} was deleted. Deleted aqua post{1}", postLink.JiraId, postLink.AquaId);
				}
			}
			foreach (var jiraComment in jiraComments.Values)
			{
				//jira comment not linked to aqua post: create new post
				if (!handledPostLinks.ContainsKey(jiraComment.id))
				{
					var post = _CreatePostForJiraComment(jiraComment, _aquaItem.Id, jiraAttachments, _screenShotAttachmentLinks);
					_newPosts.Add(Tuple.Create<Post,JiraComment>(post, jiraComment));
					hasChanges = true;
					_Log.DebugFormat("New Jira comment {0} found. Going to create new aqua post", jiraComment.id);
				}
			}
			// Replaces the link list with the kept links only. SaveNewPostsMappedFromJira adds to
			// this new list, so it must run after this method.
			_syncData.PostLinks = new List<PostLink>(handledPostLinks.Values);
			return hasChanges;
		}

		/// <summary>
		/// Saves each post built by MapJiraComments under its creator. It then adds a PostLink that
		/// pairs the saved post's id and version with the Jira comment id and the comment's updated
		/// date, or its created date if there is none.
		/// </summary>
		public void SaveNewPostsMappedFromJira(aquaBaseObject _aquaItem, IList<Tuple<Post,JiraComment>> _newPosts, SyncItemData _syncData)
		{
			foreach (var newPostAndComment in _newPosts)
			{
				var post = newPostAndComment.Item1;
				var jiraComment = newPostAndComment.Item2;
				Post createdPost = _SavePostForBaseObject(_aquaItem, post, post.Creator);
				_syncData.PostLinks.Add(new PostLink(createdPost.Id, createdPost.Version, jiraComment.id, jiraComment.updated != null ? jiraComment.updated : jiraComment.created));
			}
		}

		/// <summary>
		/// Syncs Jira attachments into _existingAttachments through AttachmentLinks keyed by Jira
		/// id. An AquaId of 0 marks a link that has no aqua attachment and carries only
		/// embedded-image checksums. New Jira attachments are uploaded and linked, and linked aqua
		/// attachments whose Jira attachment is gone are removed.
		/// </summary>
		public bool MapJiraAttachments(IList<HostedFileInfo> _existingAttachments, Dictionary<string, object> _jiraFields, SyncItemData _syncData, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks)
		{
			bool hasChanges = false;
			List<JiraAttachment> jiraAttachments = GetAttachmentsFromJiraFields(_jiraFields);
			// ToDictionary throws if two links share a Jira id.
			Dictionary<string, AttachmentLink> allAttachmentLinks = _syncData.Attachments.ToDictionary((a) => { return a.JiraId; }, a => a);
			// Holds the ids of aqua attachments still backed by a Jira attachment; a linked id
			// missing from this set is treated as deleted in Jira.
			HashSet<int> accountedAttachments = new HashSet<int>();
			foreach (var attachment in jiraAttachments)
			{
				if (!allAttachmentLinks.ContainsKey(attachment.id))
				{
					var hostedFile = _CreateHostedFileForJiraAttachment(attachment);
					// When no hosted file is created, no link is stored, so the attachment is
					// tried again on the next run.
					if (hostedFile != null)
					{
						_attachmentDataManager.UploadHostedFile(hostedFile);
						_existingAttachments.Add(hostedFile);
						accountedAttachments.Add(hostedFile.Id);
						hasChanges = true;
						var attachmentLink = new AttachmentLink(hostedFile.Id, attachment.id);
						// SingleOrDefault throws if the shared list holds more than one entry for
						// the same Jira id.
						var screenShotAttachmentLink = _screenShotAttachmentLinks.SingleOrDefault(sal => sal.JiraId == attachment.id);
						if (screenShotAttachmentLink != null)
						{
							// Records, by checksum, which aqua raw images and screenshots this
							// Jira attachment stands for.
							attachmentLink.UnionWith(screenShotAttachmentLink.AquaRawImageChecksums, screenShotAttachmentLink.AquaScreenShotChecksums);
						}
						_syncData.Attachments.Add(attachmentLink);
						_Log.DebugFormat("Created aqua attachment {0} for Jira attachment {1}{2}", hostedFile.Id, attachment.id, attachmentLink.AquaRawImageChecksums.Count > 0 ? String.Format(". Also used for raw images {0}(screenshots: {1})", String.Join(",", attachmentLink.AquaRawImageChecksums), String.Join(",", attachmentLink.AquaScreenShotChecksums)) : "");
					}
				}
				else
				{
					var attachmentLink = allAttachmentLinks[attachment.id];
					var screenShotAttachmentLink = _screenShotAttachmentLinks.SingleOrDefault(sal => sal.JiraId == attachment.id);
					if (screenShotAttachmentLink != null)
					{
						attachmentLink.UnionWith(screenShotAttachmentLink.AquaRawImageChecksums, screenShotAttachmentLink.AquaScreenShotChecksums);
						_Log.DebugFormat("Jira attachment {0} is embedded in markup for aqua raw images {1}(screenshots: {2}){3}", attachment.id, String.Join(",", attachmentLink.AquaRawImageChecksums), String.Join(",", attachmentLink.AquaScreenShotChecksums), attachmentLink.AquaId != 0 ? String.Format(". Also synced as aqua attachment {0}", attachmentLink.AquaId) : "");
					}
					// A link with AquaId 0 only carries image checksums, so there is no aqua
					// attachment to keep.
					if (attachmentLink.AquaId != 0)
					{
						accountedAttachments.Add(attachmentLink.AquaId);
					}
				}
			}
			// Iterates over a copy because links are removed from _syncData.Attachments inside the
			// loop.
			foreach (var attLink in _syncData.Attachments.ToList())
			{
				if (attLink.AquaId != 0 && !accountedAttachments.Contains(attLink.AquaId))
				{
					var existing = _existingAttachments.FirstOrDefault(a => a.Id == attLink.AquaId);
					// If the aqua attachment is not in the list, the link stays and nothing
					// changes. Links with AquaId 0 are never removed here.
					if (existing != null)
					{
						//attachment was deleted in Jira
						_existingAttachments.Remove(existing);
						_syncData.Attachments.Remove(attLink);
						hasChanges = true;
						_Log.DebugFormat("Deleted aqua attachment {0}", attLink.AquaId);
					}
				}
			}
			return hasChanges;
		}

		/// <summary>
		/// Returns the Jira updated time, or the created time when updated is missing or not a
		/// string; an issue without an updated value yields its creation time.
		/// </summary>
		public DateTime GetJiraLastModified(Dictionary<string, object> _jiraFields)
		{
			string strUpdated = null;
			if (_jiraFields.ContainsKey("updated"))
				strUpdated = _jiraFields["updated"] as string;
			if (strUpdated != null)
				return (DateTime)_MapJiraDate(_jiraFields["updated"]);
			else
				return (DateTime)_MapJiraDate(_jiraFields["created"]);
		}

		/// <summary>
		/// Returns null when status is missing or not a dictionary. The indexer throws if the
		/// status object has no id key.
		/// </summary>
		public string GetJiraStatusId(Dictionary<string, object> _jiraFields)
		{
			if (_jiraFields.ContainsKey("status"))
			{
				var jiraStatus = _jiraFields["status"] as IDictionary<string, object>;
				if (jiraStatus != null)
				{
					return jiraStatus["id"] as string;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns null when issuetype is missing or not a dictionary, or when its id is not a
		/// string that parses as a long. For example, id "10004" gives 10004.
		/// </summary>
		public long? GetJiraIssueTypeId(Dictionary<string, object> _jiraFields)
		{
			if (_jiraFields.ContainsKey("issuetype"))
			{
				var issueType = _jiraFields["issuetype"] as IDictionary<string, object>;
				if (issueType != null)
				{
					string idString = issueType["id"] as string;
					long id;
					if (idString != null && long.TryParse(idString, out id))
					{
						return id;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the project's key, or null when project is missing or not a dictionary.
		/// </summary>
		public string GetJiraProjectKey(Dictionary<string, object> _jiraFields)
		{
			if (_jiraFields.ContainsKey("project"))
			{
				var project = _jiraFields["project"] as IDictionary<string, object>;
				if (project != null)
				{
					return project["key"] as string;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the parent issue's key, or null when parent is missing or not a dictionary.
		/// </summary>
		public string GetJiraParentIssueKey(Dictionary<string, object> _jiraFields)
		{
			if (_jiraFields.ContainsKey("parent"))
			{
				var parent = _jiraFields["parent"] as IDictionary<string, object>;
				if (parent != null)
				{
					return parent["key"] as string;
				}
			}
			return null;
		}

		public bool SetValueInAquaIfChanged(PropertyInfo _pi, aquaBaseObject _localElement, object _aquaJiraValue)
		{
			// HasValueChanged may replace the value by reference (decimal to int, sprint id to
			// Sprint), so the converted value is the one that gets set.
			if (HasValueChanged(_pi, _localElement, ref _aquaJiraValue))
			{
				SetValueInAqua(_pi, _localElement, _aquaJiraValue);
				return true;
			}
			return false;
		}

		public void SetValueInAqua(PropertyInfo _pi, aquaBaseObject _localElement, object _aquaJiraValue)
		{
			_pi.SetValue(_localElement, _aquaJiraValue, null);
			var attr = _pi.GetCustomAttributes(typeof(aqua.Dto.Customization.PropertyAttribute), false).FirstOrDefault() as aqua.Dto.Customization.PropertyAttribute;
			// For wiki text the model keeps a plain-text copy in the property named by
			// PlainTextProperty, so both must be set together; text without one (Name) is set alone.
			if (attr != null && attr.PropertyType == AquaElementPropertyType.wikiText && attr.PlainTextProperty != null)
			{
				//store plain text as well, according to model
				string richtext = (string)_aquaJiraValue;
				string plain = _RtfHelper.ExtractPlainText(richtext);
				// The plain-text property is looked up by name on the declaring type. If it is
				// missing, only a warning is logged, and the rich text stays set.
				var plainProp = _pi.DeclaringType.GetProperty(attr.PlainTextProperty);
				if (plainProp != null)
				{
					plainProp.SetValue(_localElement, plain, null);
				}
				else
				{
					_Log.WarnFormat("Could not not find plain text property {0} for property {1}", _pi.Name, attr.PlainTextProperty);
				}
			}
		}

		/// <summary>
		/// Converts the Jira-side value into the property's aqua form where needed, returns it
		/// through the ref parameter, and compares it with the current value. The property must
		/// carry PropertyAttribute, because attr.PropertyType is read directly.
		/// </summary>
		public bool HasValueChanged(PropertyInfo _pi, aquaBaseObject _localElement, ref object _aquaJiraValue)
		{
			var aquaValue = _pi.GetValue(_localElement, null);
			var attr = _pi.GetCustomAttributes(typeof(aqua.Dto.Customization.PropertyAttribute), false).FirstOrDefault() as aqua.Dto.Customization.PropertyAttribute;
			switch (attr.PropertyType)
			{
				case AquaElementPropertyType.decimalNumber:
					if (_aquaJiraValue is decimal)
					{
						decimal jiraDecimal = (decimal)_aquaJiraValue;
						// A decimal is accepted only if it is whole to ten places. 3.0 becomes 3,
						// while 3.5 (which Convert.ToInt32 turns into 4) throws
						// JiraSyncUnexpectedValueException. A value outside the int range makes
						// Convert.ToInt32 throw OverflowException.
						int intVal = System.Convert.ToInt32(_aquaJiraValue);
						if (Math.Round(jiraDecimal, 10) == intVal)
						{
							_aquaJiraValue = intVal;
						}
						else
						{
							throw new JiraSyncUnexpectedValueException(String.Format("Jira number field is mapped to an integer field in aqua but its value is not an integer. Jira value={0}", _aquaJiraValue));
						}
					}
					break;
				case AquaElementPropertyType.sprint:
					if (_aquaJiraValue is int)
					{
						int sprintId = ((int)_aquaJiraValue);
						// Sprint id 0 means no sprint and maps to null; any other id becomes a
						// Sprint that carries only its Id.
						var sprint = sprintId != 0 ? new aqua.Dto.Agile.Sprint { Id = sprintId } : null;
						_aquaJiraValue = sprint;
					}
					break;
			}
			return !AreAquaValuesEqual(attr, aquaValue, _aquaJiraValue);
		}

		/// <summary>
		/// Compares two aqua values by property type. Two nulls are equal, and without an attribute
		/// object.Equals is used.
		/// </summary>
		public bool AreAquaValuesEqual(aqua.Dto.Customization.PropertyAttribute _aquaPropertyAttribute, object _a, object _b)
		{
			if (_a == null && _b == null)
				return true;

			//actually, it absolutely suffices to use the given object to decide what to do... in theory
			object one = _a ?? _b;
			object two = _a != null ? _b : _a;

			if (_aquaPropertyAttribute != null)
			{
				switch (_aquaPropertyAttribute.PropertyType)
				{
					case AquaElementPropertyType.name:
					case AquaElementPropertyType.longText:
					case AquaElementPropertyType.shortText:
						string str1 = (string)one;
						string str2 = (string)two;
						// Null and empty strings count as equal.
						if (string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2))
							return true;
						return string.Equals(str1, str2);
					case AquaElementPropertyType.number:
						int intTwo;
						// When two is a string holding a number, it is compared as an int, so 5
						// and "5" are equal. Otherwise plain Equals is used, so 5 and null differ.
						if (Int32.TryParse(two as string, out intTwo))
						{
							return one.Equals(intTwo);
						}
						else
						{
							return one.Equals(two);
						}
					case AquaElementPropertyType.dateTime:
					case AquaElementPropertyType.priority:
					case AquaElementPropertyType.file:
					case AquaElementPropertyType.decimalNumber:
						return one.Equals(two);
					case AquaElementPropertyType.user:
						aqua.Dto.User useA = (aqua.Dto.User)one;
						aqua.Dto.User userB = (aqua.Dto.User)two;
						// A missing second user means unequal; otherwise users match by Id only.
						if (userB == null)
							return false;
						return useA.Id == userB.Id;
					case AquaElementPropertyType.wikiText:
						string crStr1 = (string)one;
						string crStr2 = (string)two;
						if (string.IsNullOrEmpty(crStr1) && string.IsNullOrEmpty(crStr2))
							return true;
						// Rich text is compared by its plain text only, so formatting differences
						// alone count as equal.
						string plain1 = _RtfHelper.ExtractPlainText(crStr1);
						string plain2 = _RtfHelper.ExtractPlainText(crStr2);
						if (string.IsNullOrEmpty(plain1) && string.IsNullOrEmpty(crStr2))
							return true;
						return string.Equals(plain1, plain2);
					case AquaElementPropertyType.sprint:
						Sprint sprintA = (Sprint)one;
						Sprint sprintB = (Sprint)two;
						// Sprint equality is whatever Sprint.Equals defines; two is null when one
						// side has no sprint.
						return sprintA.Equals(sprintB);
					default: 
						// Any other property type is not supported for sync and throws.
						throw new NotImplementedException(string.Format("Aqua property type {0} not supported for sync.", _aquaPropertyAttribute.PropertyType));
				}
			}
			return one.Equals(two);
		}		

		#endregion //IJiraFieldValueHelper Members
	}
}
