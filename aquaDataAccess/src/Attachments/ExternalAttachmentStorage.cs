/*
 * Keeps attachment content as blobs in external storage, while each HostedFile or ScreenShot row
 * holds only the blob id. The helper supplies the per-customer container name and reads or writes
 * the blob ids on rows; the blob store moves the bytes. Copies share one blob id instead of
 * duplicating data, so hosted-file deletion and rollback never remove a blob directly. Instead
 * they register a cleanup command that deletes the blob only when no HostedFile row references it.
 * Hosted files arrive either as bytes written by the server or as a client upload to a URL from
 * GetHostedFileUploadUrl.
 */
using System;

using aqua.DataAccess.BlobStorage;
using aqua.DataAccess.Caching;
using aqua.Dto.Attachments;
using aqua.Exceptions;
using aqua.Files;
using aqua.Utils.Files;

namespace aqua.DataAccess.Attachments
{
   internal class ExternalAttachmentStorage : IAttachmentStorage
   {
      private readonly IBlobStorage _blobStorage;
      private readonly IExternalAttachmentStorageHelper _storageHelper;
      private readonly IFileUploadChecker _fileUploadChecker;
      private readonly INHibernateHelper _nHibernateHelper;

      public ExternalAttachmentStorage(IBlobStorage blobStorage, IExternalAttachmentStorageHelper storageHelper, IFileUploadChecker fileUploadChecker, INHibernateHelper nHibernateHelper)
      {
         _blobStorage = blobStorage;
         _storageHelper = storageHelper;
         _fileUploadChecker = fileUploadChecker;
         _nHibernateHelper = nHibernateHelper;
      }

      public IBlobStorage BlobStorage => _blobStorage;

      public bool IsHostedFileDownloadUrlSupported => true;
      public bool IsHostedFileUploadUrlSupported => _blobStorage.IsUploadUrlSupported;

      public void CleanupHostedFileBlob(Guid blobId)
      {
         string containerName = _storageHelper.GetHostedFileContainerName();

         // Deletes only when no HostedFile row still points at the blob. For example, after a
         // copy, deleting one of the two rows leaves the blob in place for the other.
         if (_storageHelper.IsHostedFileBlobIdUsed(blobId) == false)
            _blobStorage.DeleteBlob(containerName, blobId);
      }

      public void CopyHostedFileData(int sourceId, int targetId)
      {
         // Only the id is copied, so both rows share one blob afterwards.
         Guid blobId = _storageHelper.GetHostedFileBlobId(sourceId);
         _storageHelper.SetHostedFileBlobId(targetId, blobId);
      }

      public void DeleteHostedFileData(int hostedFileId)
      {
         Guid blobId = _storageHelper.GetHostedFileBlobId(hostedFileId);

         // after commit, check all copies of the HostedFile (since the copies have been committed after this record)
         _nHibernateHelper.RegisterAfterCommitCommand(new CleanupHostedFileBlobAfterTransactionCommand(blobId));
      }

      public byte[] GetHostedFileData(int hostedFileId)
      {
         Guid blobId = _storageHelper.GetHostedFileBlobId(hostedFileId);
         string containerName = _storageHelper.GetHostedFileContainerName();
         byte[] data = _blobStorage.GetBlob(containerName, blobId);

         return data;
      }

      public string GetHostedFileDownloadUrl(int hostedFileId, string contentType, string contentDisposition, string cacheControl)
      {
         Guid blobId = _storageHelper.GetHostedFileBlobId(hostedFileId);
         string containerName = _storageHelper.GetHostedFileContainerName();

         return _blobStorage.GetBlobDownloadUrl(containerName, blobId,
            contentType, contentDisposition, cacheControl,
            validateBlobExists: true
         );
      }

      public HostedFileUploadUrlInfo GetHostedFileUploadUrl(string contentType, string contentDisposition)
      {
         // The fresh id is not stored anywhere yet. The client uploads to this blob and later
         // passes the id back as UploadBlobId to SaveHostedFileData.
         Guid blobId = Guid.NewGuid();
         string containerName = _storageHelper.GetHostedFileContainerName();
         string uploadUrl = _blobStorage.GetBlobUploadUrl(containerName, blobId);
         // The blob does not exist yet, so existence validation is turned off; cache control is
         // left empty.
         string downloadUrl = _blobStorage.GetBlobDownloadUrl(containerName, blobId,
            contentType, contentDisposition, "", validateBlobExists: false
         );

         return new HostedFileUploadUrlInfo
         {
            BlobId = blobId,
            UrlType = _blobStorage.UploadUrlType,
            UploadUrl = uploadUrl,
            DownloadUrl = downloadUrl
         };
      }

      public byte[] GetScreenShotData(int screenShotId)
      {
         Guid blobId = _storageHelper.GetScreenShotBlobId(screenShotId);
         string containerName = _storageHelper.GetScreenShotContainerName();
         byte[] data = _blobStorage.GetBlob(containerName, blobId);

         return data;
      }

      public void SaveHostedFileData(HostedFile hostedFile)
      {
         string containerName = _storageHelper.GetHostedFileContainerName();

         // A null UploadBlobId means the bytes are in hostedFile.Data and the server writes them
         // itself.
         if (hostedFile.UploadBlobId == null)
         {
            // generate ID for new file (clear text upload)
            Guid blobId = _storageHelper.GenerateAndSetHostedFileBlobId(hostedFile.Id);
            // The id is written to the row before the blob is saved, so a missing row throws
            // before anything reaches the store. On rollback that row update is undone, leaving
            // the blob unreferenced, so the cleanup command deletes it.
            _blobStorage.SaveBlob(containerName, blobId, hostedFile.Data);

            // rollback the blob if the transaction fails (has no effect after successful commit)
            _nHibernateHelper.RegisterAfterRollbackCommand(new CleanupHostedFileBlobAfterTransactionCommand(blobId));
         }
         else
         {
            // validate content length (integrity)
            _blobStorage.ValidateBlob(containerName, hostedFile.UploadBlobId.Value, hostedFile.FileSize);

            // validate type and contents
            byte[] data = _blobStorage.GetBlob(containerName, hostedFile.UploadBlobId.Value, _fileUploadChecker.RequiredContentLength);

            // Only the bytes read using the checker's RequiredContentLength are checked. A failure
            // throws with the upload blob id and the checker's error type, before the id is stored
            // on the row.
            if (_fileUploadChecker.IsFileContentValid(data, out var errorType) == false)
               throw new InvalidFileUploadException(hostedFile.UploadBlobId.Value, errorType);

            // store ID of the uploaded blob
            _storageHelper.SetHostedFileBlobId(hostedFile.Id, hostedFile.UploadBlobId.Value);
         }
      }

      public void SaveScreenShotData(int screenShotId, byte[] data)
      {
         // Each save generates a new blob id. On rollback this blob is removed unconditionally,
         // without the reference check used for hosted files.
         Guid blobId = _storageHelper.GenerateAndSetScreenShotBlobId(screenShotId);

         string containerName = _storageHelper.GetScreenShotContainerName();
         _blobStorage.SaveBlob(containerName, blobId, data);

         _nHibernateHelper.RegisterAfterRollbackCommand(new RemoveBlobAfterTransactionCommand(_blobStorage, containerName, blobId));
      }
   }
}
