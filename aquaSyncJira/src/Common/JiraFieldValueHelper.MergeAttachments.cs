/*
 * Reconciles the files attached to an aqua object with the attachments of a Jira issue, keeping
 * the sync data's links between aqua file ids, Jira attachment ids and raw-image/screenshot
 * checksums up to date. MergeJiraAttachments makes four passes in a fixed order: existing links
 * first, then unlinked Jira attachments, then unlinked aqua files, then screenshot links. Shared
 * "found" sets carry matches from earlier passes into later ones, so nothing is linked or uploaded
 * twice. The remaining helpers build hosted files from Jira downloads, build posts from Jira
 * comments, prefix comment text, compare nullable dates, cache sprints and read hosted file data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Attachments;
using aqua.Dto.Customization;
using aqua.Dto.Discussions;
using aqua.DI;
using aqua.SyncJira.Common.Exceptions;
using aqua.SyncJira.Configuration;
using aqua.SyncJira.Dto;
using aqua.SyncJira.Dto.SyncDataXml;
using aqua.SyncJira.Rest;
using aqua.Utils;
using log4net;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.SyncJira.Common
{
   internal partial class JiraFieldValueHelper : IJiraFieldValueHelper
   {
      /// <summary>
      /// One static logger is shared by every instance of this partial class.
      /// </summary>
      private static log4net.ILog _Log = LogManager.GetLogger(typeof(JiraFieldValueHelper));

      /// <summary>
      /// Returns true only when _baseObject.AttachedFiles gained or lost a file; uploads to and
      /// deletions in Jira do not set it. Both _syncData.Attachments and _baseObject.AttachedFiles
      /// are changed in place. _forceMerge decides whether a name or size mismatch on a linked pair
      /// throws or splits the pair.
      /// </summary>
      public bool MergeJiraAttachments(SyncItemData _syncData, bool _forceMerge, aquaBaseObject _baseObject, string _issueId, Dictionary<string, object> _jiraFields, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks)
      {
         var result = false;

         // ToDictionary throws if two Jira attachments share an id, and likewise for aqua file ids
         // on the next line.
         var dictOfJiraAttachments = GetAttachmentsFromJiraFields(_jiraFields).ToDictionary(_1 => _1.id);
         var dictOfAquaAttachments = _baseObject.AttachedFiles.ToDictionary(_1 => _1.Id);

         // These sets record what the first pass matched, so the second and third passes skip it.
         // foundRawImages collects raw-image checksums already covered by a Jira attachment, which
         // the last pass uses to avoid uploading them again.
         var foundJiraAttachments = new HashSet<string>();
         var foundAquaAttachments = new HashSet<int>();
         var foundRawImages = new HashSet<string>();

         //find and process sync data links
         foreach (var attachmentLink in _syncData.Attachments.ToList()) //we may modify the collection during the loop
         {
            // TryGetValue leaves null when the id is absent, and the two null checks select one of
            // the four branches below.
            dictOfJiraAttachments.TryGetValue(attachmentLink.JiraId, out var jiraAttachment);
            dictOfAquaAttachments.TryGetValue(attachmentLink.AquaId, out var aquaAttachedFile);

            //find screenshots that may have been combined with this jira attachment
            var screenShotAttachmentLink = jiraAttachment == null ? null : _screenShotAttachmentLinks.SingleOrDefault(_1  => _1.JiraId == jiraAttachment.id);
            // When the tracker file is gone, jiraAttachment is null and no screenshot link is
            // matched.
            if(screenShotAttachmentLink != null)
            {
               // These raw images are already represented in Jira by this attachment, so the final
               // screenshot pass must not upload them again.
               foreach(var imageChecksum in screenShotAttachmentLink.AquaRawImageChecksums)
               {
                  foundRawImages.Add(imageChecksum);
               }
               // Passes the screenshot link's raw-image and screenshot checksums to this sync
               // link's UnionWith.
               attachmentLink.UnionWith(screenShotAttachmentLink.AquaRawImageChecksums, screenShotAttachmentLink.AquaScreenShotChecksums);
            }

            //sync both again if they are stil there and different
            if(jiraAttachment != null && aquaAttachedFile != null)
            {
               // Both ids count as found even if a mismatch follows, so neither is later treated
               // as unlinked.
               foundJiraAttachments.Add(jiraAttachment.id);
               foundAquaAttachments.Add(aquaAttachedFile.Id);

               var changed = false;

               // Without _forceMerge the first mismatch is logged and then thrown. With it, both
               // checks run, and each mismatch logs its own warning.
               if(jiraAttachment.filename != aquaAttachedFile.FileName)
               {
                  var msg = $"Inconsistent attachment file names detected: aqua(id={aquaAttachedFile.Id}; filename={aquaAttachedFile.FileName}) Jira(id={jiraAttachment.id}, filename={jiraAttachment.filename}).";
                  _Log.Warn(msg);
                  changed = true;
                  if(!_forceMerge)
                  {
                     throw new JiraSyncUnexpectedValueException(msg);
                  }
               }

               if(jiraAttachment.size != aquaAttachedFile.FileSize)
               {
                  var msg = $"Inconsistent attachment size detected: aqua(id={aquaAttachedFile.Id}; size={aquaAttachedFile.FileSize}) Jira(id={jiraAttachment.id}, size={jiraAttachment.size}).";
                  _Log.Warn(msg);
                  changed = true;
                  if(!_forceMerge)
                  {
                     throw new JiraSyncUnexpectedValueException(msg);
                  }
               }

               // Splits the pair: the Jira content becomes a new aqua file linked to the Jira id,
               // and the old aqua file's data is uploaded to Jira as a new attachment linked to
               // the old aqua id. If the Jira file is over the size limit, no file is created and
               // the link stays as it was.
               if(changed)
               {
                  //_forceMerge==true: remove invalid link; put valid values in new pair of aqua/jira attachment
                  var invalidAquaAttachmentId = aquaAttachedFile.Id;
                  var newAttachedFile = _CreateHostedFileForJiraAttachment(jiraAttachment);
                  if(newAttachedFile != null)
                  {
                     _attachmentDataManager.UploadHostedFile(newAttachedFile);
                     _baseObject.AttachedFiles.Add(newAttachedFile);
                     result = true;
                     attachmentLink.AquaId = newAttachedFile.Id;
                     var newAttachedFileData = GetHostedFileData(invalidAquaAttachmentId);
                     var newJiraAttachment = _RestClient.AddAttachmentToIssue(_issueId, aquaAttachedFile.FileName, newAttachedFileData);
                     // The link added here is not visited by this loop, because the loop runs over
                     // a ToList copy.
                     _syncData.Attachments.Add(new AttachmentLink(invalidAquaAttachmentId, newJiraAttachment.id));

                     _Log.Warn($"Inconsistent attachments separated. New attachment pairs are (aquaId={newAttachedFile.Id}, jiraId={jiraAttachment.id}) and (aquaId={invalidAquaAttachmentId}, jiraId={newJiraAttachment.id}).");
                  }
               }
            }
            //check if link can be restored...
            else if(jiraAttachment != null)
            {
               // The Jira attachment exists but its aqua file is gone. If a screenshot link uses
               // this attachment for embedded images, both the attachment and its link are kept.
               // Otherwise both are deleted.
               foundJiraAttachments.Add(jiraAttachment.id);
               if (screenShotAttachmentLink == null) //screenshot embed is not the link...
               {
                  //...lost aqua attachment for this jira attachment
                  _RestClient.DeleteAttachment(jiraAttachment.id);
                  _syncData.Attachments.Remove(attachmentLink);
                  _Log.DebugFormat("aqua attachment {0} was deleted. Deleted Jira attachment {1} as it was also not referenced in markup", attachmentLink.AquaId, jiraAttachment.id);
               }
            }
            else if(aquaAttachedFile != null)
            {
               // Marking the file as found keeps the third pass from uploading it back to Jira.
               foundAquaAttachments.Add(aquaAttachedFile.Id);
               _baseObject.AttachedFiles.Remove(aquaAttachedFile);
               _syncData.Attachments.Remove(attachmentLink);
               result = true;
               _Log.DebugFormat("Jira attachment {0} was deleted. Deleted aqua attachment {1}", attachmentLink.JiraId, aquaAttachedFile.Id);
            }
            else //links for attachments without file but with raw image (will be created in next step)...
            {
               // Both sides are gone. No screenshot link can match here, so its raw images stay
               // unfound and the last pass creates a new Jira attachment for them.
               _syncData.Attachments.Remove(attachmentLink);
            }
         }

         //check for Jira attachments that are not linked yet
         foreach (var jiraAttachment in dictOfJiraAttachments.Values.Where(_1 => !foundJiraAttachments.Contains(_1.id)).OrderBy(_1 => _1.created))
         {
            //we must check if only filename (but no content) matches to not upload an attachment twice...
            var aquaAttachedFile = dictOfAquaAttachments.Values
               .Where(_1 => !foundAquaAttachments.Contains(_1.Id)) //unknown already
               .Where(_1 => _1.FileName == jiraAttachment.filename)
               .Where(_1 => _1.FileSize == jiraAttachment.size)
               .OrderBy(_1 => _1.FileDate) //earliest first
               .FirstOrDefault();

            //find screenshots that may have been combined with this jira attachment
            var screenShotAttachmentLink = _screenShotAttachmentLinks.SingleOrDefault(_1 => _1.JiraId == jiraAttachment.id);
            // Jira attachments are visited oldest first. The match below uses only name and size,
            // not content, and takes the earliest FileDate. Example: two unlinked aqua "a.png"
            // files of 100 bytes and two Jira ones. The older Jira attachment gets the older aqua
            // file, and the newer gets the other.
            if(screenShotAttachmentLink != null)
            {
               foreach(var imageChecksum in screenShotAttachmentLink.AquaRawImageChecksums)
               {
                  foundRawImages.Add(imageChecksum);
               }
            }

            if (aquaAttachedFile != null)
            {
               foundAquaAttachments.Add(aquaAttachedFile.Id);
               var al = new AttachmentLink(aquaAttachedFile.Id, jiraAttachment.id);
               if(screenShotAttachmentLink != null)
               {
                  al.UnionWith(screenShotAttachmentLink.AquaRawImageChecksums, screenShotAttachmentLink.AquaScreenShotChecksums);
               }
               _syncData.Attachments.Add(al);
               _Log.DebugFormat(
                  "Found existing Jira attachment {0} for existing aqua attachment {1}. Sync data updated.{2}",
                  jiraAttachment.id,
                  aquaAttachedFile.Id,
                  al.AquaRawImageChecksums.Count > 0 ? $" Also used for aqua raw images {string.Join(",", al.AquaRawImageChecksums)}(screenshots: {string.Join(",", al.AquaScreenShotChecksums)})" : ""
               );
            }
            else
            {
               // Returns null when the Jira file exceeds the server's size limit. The attachment
               // then stays unlinked and is looked at again on the next merge.
               var newAttachedFile = _CreateHostedFileForJiraAttachment(jiraAttachment);
               if(newAttachedFile != null)
               {
                  _attachmentDataManager.UploadHostedFile(newAttachedFile);
                  _baseObject.AttachedFiles.Add(newAttachedFile);
                  result = true;
                  var al = new AttachmentLink(newAttachedFile.Id, jiraAttachment.id);
                  if(screenShotAttachmentLink != null)
                  {
                     al.UnionWith(screenShotAttachmentLink.AquaRawImageChecksums, screenShotAttachmentLink.AquaScreenShotChecksums);
                  }
                  _syncData.Attachments.Add(al);
                  _Log.DebugFormat(
                     "Created aqua attachment {0} for Jira attachment {1}. Sync data updated.{2}",
                     newAttachedFile.Id,
                     jiraAttachment.id,
                     al.AquaRawImageChecksums.Count > 0 ? $" Also used for aqua raw images {string.Join(",", al.AquaRawImageChecksums)}(screenshots: {string.Join(",", al.AquaScreenShotChecksums)})" : ""
                  );
               }
            }
         }

         //check for aqua attachments that are not linked yet
         foreach (var aquaAttachedFile in dictOfAquaAttachments.Values
            .Where(_1 => !foundAquaAttachments.Contains(_1.Id))
            .OrderBy(_1 => _1.Id))
         {
            // Aqua files not matched by either earlier pass are uploaded in Id order. A file whose
            // stored data is null is uploaded as zero bytes.
            var attachmentData = GetHostedFileData(aquaAttachedFile.Id);
            var jiraAttachment = _RestClient.AddAttachmentToIssue(_issueId, aquaAttachedFile.FileName, attachmentData);
            _syncData.Attachments.Add(new AttachmentLink(aquaAttachedFile.Id, jiraAttachment.id));
            _Log.DebugFormat("Created Jira attachment {0} for aqua attachment {1}", jiraAttachment.id, aquaAttachedFile.Id);
         }

         //check for aqua screenshots that are not linked to jira yet
         foreach(var screenShotAttachmentLink in _screenShotAttachmentLinks)
         {
            // Example: a link with raw checksums {A,B}. With none found, its screenshot is
            // uploaded. With only A found, a warning is logged. With both found, nothing happens.
            // First() throws if the link has no screenshot checksum.
            if(!screenShotAttachmentLink.AquaRawImageChecksums.Any(_1 => foundRawImages.Contains(_1)))
            {
               var screenShotCheckSum = screenShotAttachmentLink.AquaScreenShotChecksums.First();
               var aquaScreenShot = _attachmentDataManager.GetScreenShotInfoByCheckSum(screenShotCheckSum);
               if(aquaScreenShot == null)
               {
                  // By the time this throws, earlier passes may already have uploaded or deleted
                  // attachments and changed the sync data.
                  throw new JiraSyncInvalidOperationException(
                     $@"Could not create Jira attachment for raw images {string.Join(",", screenShotAttachmentLink.AquaRawImageChecksums)} using screenshot {screenShotCheckSum}: screenshot not found"
                  );
               }

               var screenShotData = _JiraRtfHelper.GetRawImageBytes(aquaScreenShot);
               var newJiraAttachment = _RestClient.AddAttachmentToIssue(_issueId, screenShotAttachmentLink.Name, screenShotData);
               // The link carries only a Jira id, because no aqua file backs this attachment; its
               // checksums tie it to the raw images.
               var al = new AttachmentLink(newJiraAttachment.id);
               al.UnionWith(screenShotAttachmentLink.AquaRawImageChecksums, screenShotAttachmentLink.AquaScreenShotChecksums);
               _syncData.Attachments.Add(al);
               _Log.DebugFormat(
                  "Created Jira attachment {0} for aqua raw images {1}(screenshots: {2})",
                  newJiraAttachment.id,
                  string.Join(",", al.AquaRawImageChecksums),
                  string.Join(",", al.AquaScreenShotChecksums)
               );
            }
            else if(!screenShotAttachmentLink.AquaRawImageChecksums.All(_1 => foundRawImages.Contains(_1)))
            {
               _Log.WarnFormat("Found a screenshot link for Jira attachment {0} with some (but not all) unknown raw images {1}", screenShotAttachmentLink.JiraId, string.Join(",", screenShotAttachmentLink.AquaRawImageChecksums));
            }
         }

         return result;
      }

      /// <summary>
      /// Maps the author, strips the comment prefix from the body and converts the markup to RTF.
      /// Embedded images are added to result.ScreenShots during the conversion, and mentioned user
      /// ids come back through the out parameter.
      /// </summary>
      private Post _CreatePostForJiraComment(JiraComment _jiraComment, int _baseObjectId, IList<JiraAttachment> _jiraAttachments, IList<ScreenShotAttachmentLink> _screenShotAttachmentLinks)
      {
         var user = _UserHelper.MapJiraUser(_jiraComment.author, true);
         var dt = DateTime.Parse(_jiraComment.created);
         var content = JiraRtfHelper.ExtractBodyFromJiraComment(_jiraComment.body);

         var result = new Post { Creator = user, BaseObjectId = _baseObjectId };
         IList<int> mentions;
         result.Content = _JiraRtfHelper.ConvertMarkupToRtfAndExtractImages(content, _jiraAttachments, result.ScreenShots, _screenShotAttachmentLinks, out mentions);
         result.ContentPlainText = _RtfHelper.ExtractPlainText(result.Content);
         result.Mentions = _PreparePostMentions(mentions);

         return result;
      }

      /// <summary>
      /// Each mention gets a User stub that carries only the Id.
      /// </summary>
      private IList<PostMention> _PreparePostMentions(IList<int> _userIds)
      {
         return _userIds.Select(id => new PostMention{User = new User{Id = id}}).ToList();
      }

      /// <summary>
      /// Returns null when the Jira size exceeds the server's MaximumAllowedAttachmentSizeInBytes,
      /// and does not download in that case. FileSize is taken from the downloaded bytes, not from
      /// the size Jira reports.
      /// </summary>
      private HostedFile _CreateHostedFileForJiraAttachment(JiraAttachment _jiraAttachment)
      {
         var result = new HostedFile();

         if(_jiraAttachment.size <= ServiceLocator.ServiceProvider.GetRequiredService<IServerDescriptorManager>().GetServerDescriptor().MaximumAllowedAttachmentSizeInBytes)
         {
            var data = _RestClient.GetFileFromServer(_jiraAttachment.content);
            result.Data = data;
            result.FileName = _jiraAttachment.filename;
            // The extension keeps its dot and starts at the last one: "report.v2.pdf" gives
            // ".pdf", and "README" gives "".
            var i = _jiraAttachment.filename.LastIndexOf('.');
            if(i > -1)
            {
               result.FileExtension = $"{_jiraAttachment.filename.Substring(i)}";
            }
            else
            {
               result.FileExtension = "";
            }
            result.FileName = $"{_jiraAttachment.filename}";
         }
         else
         {
            return null;
         }

         result.FileDate = _jiraAttachment.created;
         result.FileSize = result.Data.LongLength;
         result.IsCompressed = false;
         result.IsFileTypeSearchable = false;
         result.IsSearchable = false;
         result.PlainText = null;

         return result;
      }

      /// <summary>
      /// A new comment gets a "From aqua by" prefix, and null new content becomes empty text. When
      /// old content exists, its own prefix is extracted and reused, so an edited comment keeps the
      /// prefix it started with.
      /// </summary>
      private string _HandleAquaCommentPrefix(string _newContent, string _oldContent, string _creatorName)
      {
         string result;
         if(string.IsNullOrEmpty(_oldContent))
         {
            result = $@"From aqua by {_creatorName}: {_newContent ?? ""}";
         }
         else
         {
            JiraRtfHelper.ExtractBodyFromJiraComment(_oldContent, out var prefix);
            result = prefix + _newContent;
         }
         return result;
      }

      private DateTime? DateTimeMax(DateTime? _first, DateTime? _second)
      {
         // Nullable.Compare ranks null below any value, so (null, 5) gives 5 and (7, null) gives
         // 7. Equal values return _second.
         return Nullable.Compare(_first, _second) > 0 ? _first : _second;
      }

      private IDictionary<int, JiraSprint> GetJiraSprints()
      {
         // Sprints are fetched once and cached in _RemoteSprintsById, and later calls return the
         // same dictionary. ToDictionary throws if two sprints share an id.
         if(_RemoteSprintsById == null)
         {
            _RemoteSprintsById = _RestClient.GetAllSprints(_RemoteProjectKey).ToDictionary(s => s.id);
         }
         return _RemoteSprintsById;
      }

      byte[] GetHostedFileData(int _hostedFileId)
      {
         // A null from the data manager becomes an empty array, so callers always pass a non-null
         // byte array to the upload.
         return _attachmentDataManager.GetHostedFileData(_hostedFileId) ?? new byte[0];
      }
   }
}
