/*
 * Routes every attachment operation to either database or external storage, depending on whether
 * the customer in the current call has been migrated. The helper makes this decision anew on each
 * call. A single instance therefore serves migrated and unmigrated customers side by side, and
 * switching a customer changes where later reads and writes go. The class moves no data between
 * the two stores itself, and a migrated customer's reads go only to the external store.
 */
using System;

using aqua.Dto.Attachments;

namespace aqua.DataAccess.Attachments
{
   internal class MigrationAttachmentStorage : IAttachmentStorage
   {
      private readonly IAttachmentStorage _externalStorage;
      private readonly IAttachmentStorage _databaseStorage;
      private readonly IMigrationAttachmentStorageHelper _storageHelper;

      /// <summary>
      /// The parameter order is database first, external second, and the registration passes them
      /// in that order.
      /// </summary>
      public MigrationAttachmentStorage(IAttachmentStorage databaseBlobStorage, IAttachmentStorage externalBlobStorage, IMigrationAttachmentStorageHelper storageHelper)
      {
         _externalStorage = externalBlobStorage;
         _databaseStorage = databaseBlobStorage;
         _storageHelper = storageHelper;
      }

      public IAttachmentStorage ExternalStorage => _externalStorage;

      /// <summary>
      /// Both flags reflect the current customer's store. Only a migrated customer can get true, as
      /// far as the external blob store allows; others always get false.
      /// </summary>
      public bool IsHostedFileDownloadUrlSupported => 
         _storageHelper.IsCustomerMigrated() ?
         _externalStorage.IsHostedFileDownloadUrlSupported :
         _databaseStorage.IsHostedFileDownloadUrlSupported;
      public bool IsHostedFileUploadUrlSupported =>
         _storageHelper.IsCustomerMigrated() ?
         _externalStorage.IsHostedFileUploadUrlSupported :
         _databaseStorage.IsHostedFileUploadUrlSupported;

      /// <summary>
      /// For an unmigrated customer this reaches the database storage, which throws
      /// NotSupportedException.
      /// </summary>
      public void CleanupHostedFileBlob(Guid blobId)
      {
         if (_storageHelper.IsCustomerMigrated())
            _externalStorage.CleanupHostedFileBlob(blobId);
         else
            _databaseStorage.CleanupHostedFileBlob(blobId);
      }

      public void CopyHostedFileData(int sourceId, int targetId)
      {
         if (_storageHelper.IsCustomerMigrated())
            _externalStorage.CopyHostedFileData(sourceId, targetId);
         else
            _databaseStorage.CopyHostedFileData(sourceId, targetId);
      }

      public void DeleteHostedFileData(int hostedFileId)
      {
         if (_storageHelper.IsCustomerMigrated())
            _externalStorage.DeleteHostedFileData(hostedFileId);
         else
            _databaseStorage.DeleteHostedFileData(hostedFileId);
      }

      /// <summary>
      /// Reads use the current routing only; there is no fallback to the other store when data is
      /// not found there.
      /// </summary>
      public byte[] GetHostedFileData(int hostedFileId)
      {
         return _storageHelper.IsCustomerMigrated() ?
            _externalStorage.GetHostedFileData(hostedFileId) :
            _databaseStorage.GetHostedFileData(hostedFileId);
      }

      public string GetHostedFileDownloadUrl(int hostedFileId, string contentType, string contentDisposition, string cacheControl)
      {
         return _storageHelper.IsCustomerMigrated() ?
            _externalStorage.GetHostedFileDownloadUrl(hostedFileId, contentType, contentDisposition, cacheControl) :
            _databaseStorage.GetHostedFileDownloadUrl(hostedFileId, contentType, contentDisposition, cacheControl);
      }

      /// <summary>
      /// For an unmigrated customer the database storage throws, so IsHostedFileUploadUrlSupported
      /// tells callers beforehand whether this will work.
      /// </summary>
      public HostedFileUploadUrlInfo GetHostedFileUploadUrl(string contentType, string contentDisposition)
      {
         return _storageHelper.IsCustomerMigrated() ?
            _externalStorage.GetHostedFileUploadUrl(contentType, contentDisposition) :
            _databaseStorage.GetHostedFileUploadUrl(contentType, contentDisposition);
      }

      public byte[] GetScreenShotData(int screenShotId)
      {
         return _storageHelper.IsCustomerMigrated() ?
            _externalStorage.GetScreenShotData(screenShotId) :
            _databaseStorage.GetScreenShotData(screenShotId);
      }

      public void SaveHostedFileData(HostedFile hostedFile)
      {
         if (_storageHelper.IsCustomerMigrated())
            _externalStorage.SaveHostedFileData(hostedFile);
         else
            _databaseStorage.SaveHostedFileData(hostedFile);
      }

      public void SaveScreenShotData(int screenShotId, byte[] data)
      {
         if (_storageHelper.IsCustomerMigrated())
            _externalStorage.SaveScreenShotData(screenShotId, data);
         else
            _databaseStorage.SaveScreenShotData(screenShotId, data);
      }
   }
}
