/*
 * Resolves screenshot references in RTF text into persisted screenshot entities, prepares
 * screenshot lists for saving, copies hosted files between objects and document repository items
 * between projects, checks hosted file sizes before upload, and issues upload and download URLs.
 * Lookups and saves go through the current NHibernate session, file work through the attachment
 * data manager, headers through the header helper, and size limits through the server descriptor.
 * LinkImagesFromBaseObject calls GetImagesFromBaseObjectsRtfForLink, which calls
 * GetImagesFromRtfForLink once per RTF field. All of these calls append to one shared list, and
 * that list also filters out duplicate screenshots.
 */
using System.Collections.Generic;
using System.IO.Abstractions;
using System.Linq;
using aqua.DataAccess;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.Customization;
using aqua.Dto.Interfaces;
using aqua.Exceptions;
using aqua.Utils;
using aqua.Utils.Attachments;
using NHibernate;
using TemporaryUpload = aqua.Dto.TemporaryUploads.TemporaryUpload;
using DocumentRepositoryItem = aqua.Dto.Attachments.DocumentRepositoryItem;
using ObjectNotFoundException = aqua.Exceptions.ObjectNotFoundException;

namespace aqua.BusinessLogic.ServerSide
{
    public class ServerAttachmentManager : IServerAttachmentManager
    {
        private readonly IAttachmentDataManager _attachmentDataManager;
        private readonly IAttachmentHeaderHelper _attachmentHeaderHelper;
        private readonly INHibernateHelper _nHibernateHelper;
        private readonly IRtfScreenShotsHelper _rtfScreenShotsHelper;
        private readonly IServerDescriptorManager _serverDescriptorManager;
        private readonly ITemporaryUploadDataManager _temporaryUploadDataManager;

        public ServerAttachmentManager(IAttachmentDataManager attachmentDataManager,
            IAttachmentHeaderHelper attachmentHeaderHelper,
            INHibernateHelper nHibernateHelper,
            IRtfScreenShotsHelper rtfScreenShotsHelper,
            IServerDescriptorManager serverDescriptorManager,
            ITemporaryUploadDataManager temporaryUploadDataManager)
        {
            this._attachmentDataManager = attachmentDataManager;
            this._attachmentHeaderHelper = attachmentHeaderHelper;
            this._nHibernateHelper = nHibernateHelper;
            this._rtfScreenShotsHelper = rtfScreenShotsHelper;
            this._serverDescriptorManager = serverDescriptorManager;
            this._temporaryUploadDataManager = temporaryUploadDataManager;
        }

        /// <summary>
        /// Rewrites the list in place so it can be persisted. Entries with Id 0 are uploaded.
        /// Entries with a nonzero Id that are not full ScreenShot objects are replaced by the
        /// instance loaded from the session. Full ScreenShot objects with a nonzero Id are left as
        /// they are. A null list is ignored, and the list must allow assignment by index.
        /// </summary>
        public void SaveScreenShotAttachments(IList<ScreenShotInfo> screenShotInfos)
        {
            if (screenShotInfos == null)
                return;

            var session = _nHibernateHelper.GetCurrentSession();

            for (var i = 0; i < screenShotInfos.Count; i++)
            {
                var screenShotInfo = screenShotInfos[i];

                // Id 0 marks an unpersisted screenshot, which can only be uploaded if it carries
                // full ScreenShot data. Otherwise an ArgumentException is thrown, and entries
                // before it have already been processed.
                if (screenShotInfo.Id == 0)
                {
                    var screenShot = screenShotInfo as ScreenShot;

                    if (screenShot == null)
                        throw new System.ArgumentException("Contains unpersisted instance which is not a full ScreenShot", "screenShotInfos");

                    var uploadResult = _attachmentDataManager.UploadScreenShot(screenShot);
                    // This is a reference comparison: the slot is replaced only when the upload
                    // returns a different object instance.
                    if (uploadResult != screenShotInfo)
                        screenShotInfos[i] = uploadResult;
                }
                else
                {
                    if (screenShotInfo.Id != 0 && !(screenShotInfo is ScreenShot))
                    {
                        // Only lightweight info objects are reloaded here. An id the session
                        // cannot find raises an ArgumentException.
                        var fullyLoadedScreenShot = session.Get<ScreenShotInfo>(screenShotInfo.Id);

                        if (fullyLoadedScreenShot == null)
                            throw new System.ArgumentException(string.Format("The screen shot with id {0} does not exist in the database", screenShotInfo.Id));

                        screenShotInfos[i] = fullyLoadedScreenShot;
                    }
                }
            }
        }

        /// <summary>
        /// The ScreenShots collection ends up holding exactly the screenshots referenced from the
        /// object's RTF fields. A previously linked screenshot that is no longer referenced drops
        /// out.
        /// </summary>
        public void LinkImagesFromBaseObject(aquaBaseObject baseObject)
        {
            var linkedScreenShots = new List<ScreenShotInfo>();

            GetImagesFromBaseObjectsRtfForLink(baseObject, linkedScreenShots);

            baseObject.ScreenShots = linkedScreenShots;
        }

        /// <summary>
        /// For a Defect, the text of every enclosure row is scanned instead of Description. For any
        /// other object, Description is scanned. CustomText00 to CustomText04 are scanned in both
        /// cases.
        /// </summary>
        public void GetImagesFromBaseObjectsRtfForLink(aquaBaseObject baseObject, IList<ScreenShotInfo> screenShotInfos)
        {
            var defect = baseObject as Defect;
            if (defect != null)
            {
                var enclosures = defect.GetEnclosures();
                if (enclosures != null)
                {
                    foreach (var row in enclosures.Enclosures)
                    {
                        GetImagesFromRtfForLink(row.Text, screenShotInfos);
                    }
                }
            }
            else
            {
                GetImagesFromRtfForLink(baseObject.Description, screenShotInfos);
            }

            GetImagesFromRtfForLink(baseObject.CustomText00, screenShotInfos);
            GetImagesFromRtfForLink(baseObject.CustomText01, screenShotInfos);
            GetImagesFromRtfForLink(baseObject.CustomText02, screenShotInfos);
            GetImagesFromRtfForLink(baseObject.CustomText03, screenShotInfos);
            GetImagesFromRtfForLink(baseObject.CustomText04, screenShotInfos);
        }

        /// <summary>
        /// Each id that the RTF helper extracts is loaded from the session, unless the list already
        /// holds an entry with that id. For example, if the list holds id 7 and the RTF references
        /// 7 and 9, only 9 is loaded and appended. An id that does not exist raises an
        /// ArgumentException naming the rtf parameter.
        /// </summary>
        public void GetImagesFromRtfForLink(string rtf, IList<ScreenShotInfo> screenShotInfos)
        {
            var session = _nHibernateHelper.GetCurrentSession();
            foreach (var screenShotId in _rtfScreenShotsHelper.ExtractRequiredScreenShotIds(rtf))
            {
                if (!screenShotInfos.Any(ssi => ssi.Id == screenShotId))
                {
                    var screenShot = session.Get<ScreenShotInfo>(screenShotId);

                    if (screenShot == null)
                        throw new System.ArgumentException("The RTF contains a nonexistent screenshot ID", "rtf");

                    screenShotInfos.Add(screenShot);
                }
            }
        }

        /// <summary>
        /// Creates a copy of all files attached to the original object and attaches the copies to the copied object.
        /// </summary>
        /// <param name="original">The object for which the files are duplicated.</param>
        /// <param name="copy">The object to which the files are attached.</param>
        public void CopyAttachmentFiles(aquaBaseObject original, aquaBaseObject copy)
        {
            // New lists are assigned so the copy never shares a collection with the original. Each
            // file is duplicated by the data manager rather than shared. HasAttachment is copied
            // from the original instead of being derived from the list.
            copy.AttachedFiles = new List<HostedFileInfo>();
            copy.HasAttachment = original.HasAttachment;

            foreach (var hostedFile in original.AttachedFiles)
            {
                var hostedFileCopy = _attachmentDataManager.CopyHostedFile(hostedFile);
                copy.AttachedFiles.Add(hostedFileCopy);
            }

            copy.SpecialFiles = new List<HostedFileInfo>();
            foreach (var hostedFile in original.SpecialFiles)
            {
                var hostedFileCopy = _attachmentDataManager.CopyHostedFile(hostedFile);
                copy.SpecialFiles.Add(hostedFileCopy);
            }
        }

        /// <summary>
        /// Only HostedFile entries are checked and uploaded; other entry types are skipped by
        /// OfType. The declared FileSize may reach the larger of the two descriptor limits, but
        /// inline Data must fit the regular attachment limit. For example, with limits of 10 MB and
        /// 100 MB, a declared 50 MB file without Data passes, while 50 MB of inline Data throws.
        /// Checking and uploading alternate per file, so files before a failing one are already
        /// uploaded.
        /// </summary>
        public void SaveHostedFiles(IAttachable attachable)
        {
            var serverDescriptor = _serverDescriptorManager.GetServerDescriptor();
            var maximumAllowedAttachmentSizeInBytes = serverDescriptor.MaximumAllowedAttachmentSizeInBytes;
            var maximumSizeOfFileWithDataInBytes = serverDescriptor.MaximumAllowedAttachmentSizeForUploadUrlInBytes;

            foreach (var hostedFile in attachable.AttachedFiles.OfType<HostedFile>())
            {
                if (hostedFile.FileSize > System.Math.Max(maximumAllowedAttachmentSizeInBytes, maximumSizeOfFileWithDataInBytes) ||
                    (hostedFile.Data != null && hostedFile.Data.LongLength > maximumAllowedAttachmentSizeInBytes))
                {
                    throw new System.ArgumentException(string.Format("Attachment size exceeded: was {0} but {1} allowed.", hostedFile.FileSize, maximumAllowedAttachmentSizeInBytes), nameof(attachable));
                }

                _attachmentDataManager.UploadHostedFile(hostedFile);
            }
        }

        public void CleanupHostedFiles<TAttachable>(TAttachable attachable) where TAttachable : class, IAttachable, IObjectWithId
        {
            _attachmentDataManager.CleanupHostedFiles(attachable);
        }

        /// <summary>
        /// Derives the content type and an attachment content disposition from the file name,
        /// obtains the upload URL, then saves a TemporaryUpload keyed by the returned blob id with
        /// the creator, declared size and UTC creation time. If that save fails, no URL reaches the
        /// caller.
        /// </summary>
        public HostedFileUploadUrlInfo CreateFileUploadUrl(string fileName, long fileSize, int creatorUserId)
        {
            var contentTypeHeader = _attachmentHeaderHelper.GetContentTypeHeader(fileName);
            var contentDispositionHeader = _attachmentHeaderHelper.GetContentDispositionHeader(fileName, true);
            var hostedFileUploadUrl = _attachmentDataManager.GetHostedFileUploadInfo(contentTypeHeader, contentDispositionHeader);

            var temporaryUpload = new TemporaryUpload
            {
                CreatedAt = System.DateTime.UtcNow,
                CreatorUserId = creatorUserId,
                FileName = fileName,
                FileSize = fileSize,
                Id = hostedFileUploadUrl.BlobId,
                StorageType = aqua.Dto.TemporaryUploads.TemporaryUploadStorageType.AzureBlobStorage
            };
            _temporaryUploadDataManager.SaveTemporaryUpload(temporaryUpload);

            return hostedFileUploadUrl;
        }

        public string GetHostedFileDownloadUrl(int hostedFileId, bool download)
        {
            // The hosted file is loaded only to confirm it exists and to build headers from it. An
            // unknown id raises ObjectNotFoundException.
            var hostedFile = _nHibernateHelper.GetCurrentSession().Get<HostedFileInfo>(hostedFileId);

            if (hostedFile == null)
            {
                throw new ObjectNotFoundException($"The HostedFile with ID {hostedFileId} does not exist");
            }

            return _attachmentDataManager.GetHostedFileDownloadUrl(hostedFileId,
                _attachmentHeaderHelper.GetContentTypeHeader(hostedFile),
                _attachmentHeaderHelper.GetContentDispositionHeader(hostedFile, download),
                _attachmentHeaderHelper.GetCacheControlHeader());
        }

        /// <summary>
        /// Saves a transient copy of every source project item under the target ProjectId in the
        /// current session. The source items themselves are not changed, and no commit happens
        /// here.
        /// </summary>
        public void CopyDocumentRepositoryItemsFromProject(int targetProjectId, int sourceProjectId)
        {
            var session = _nHibernateHelper.GetCurrentSession();
            var sourceProjectDocuments = _attachmentDataManager.GetDocumentRepositoryItemsForProject(sourceProjectId);

            foreach (var sourceDocument in sourceProjectDocuments)
            {
                var targetDocument = sourceDocument.GetTransientCopy();
                targetDocument.ProjectId = targetProjectId;
                session.Save(targetDocument);
            }
        }
    }
}
