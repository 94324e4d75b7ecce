/*
 * Maps attachment rows to blob ids and names the containers that hold them. Blob ids live in the
 * BlobId column of HostedFile and ScreenShot. They are read and written with HQL on the current
 * NHibernate session, so changes follow that session's transaction. Container names depend on
 * whether customers have separate databases: either a shared name per kind, or a name that also
 * carries the current customer's database suffix.
 */
using System;

using aqua.DataAccess.Caching;
using aqua.DataAccess.Databases;
using aqua.Dto.Attachments;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;

namespace aqua.DataAccess.Attachments
{
   internal class ExternalAttachmentStorageHelper : IExternalAttachmentStorageHelper
   {
      private const string _hostedFileSuffix = "file";
      private const string _screenShotSuffix = "scrsht";

      private readonly ICustomerCache _customerCache;
      private readonly ICustomerDatabaseManager _customerDatabaseManager;
      private readonly INHibernateHelper _nHibernateHelper;

      public ExternalAttachmentStorageHelper(ICustomerCache customerCache, ICustomerDatabaseManager customerDatabaseManager, INHibernateHelper nHibernateHelper)
      {
         _customerCache = customerCache;
         _customerDatabaseManager = customerDatabaseManager;
         _nHibernateHelper = nHibernateHelper;
      }

      public Guid GenerateAndSetHostedFileBlobId(int hostedFileId)
      {
         Guid blobId = Guid.NewGuid();
         SetHostedFileBlobId(hostedFileId, blobId);
         return blobId;
      }

      public Guid GenerateAndSetScreenShotBlobId(int screenShotId)
      {
         Guid blobId = Guid.NewGuid();

         // The update must hit exactly one row. Zero rows (an unknown id) throws instead of
         // returning an id that nothing references.
         int checkResult = _nHibernateHelper.GetCurrentSession()
            .CreateQuery("UPDATE ScreenShot SET BlobId = :blobId WHERE Id = :id")
            .SetParameter("id", screenShotId)
            .SetParameter(nameof(blobId), blobId)
            .ExecuteUpdate();

         if (checkResult != 1)
            throw new DataAccessException($"Could not store blob ID for {nameof(ScreenShot)} {screenShotId}");

         return blobId;
      }

      public Guid GetHostedFileBlobId(int hostedFileId)
      {
         // UniqueResult gives null both when no row matches and when the row has no blob id;
         // either case throws.
         Guid? blobId = _nHibernateHelper.GetCurrentSession()
            .CreateQuery("SELECT BlobId FROM HostedFile WHERE Id = :id")
            .SetParameter("id", hostedFileId)
            .UniqueResult<Guid?>();

         if(blobId == null)
            throw new DataAccessException($"The blob ID is missing for the {nameof(HostedFile)} {hostedFileId}");

         return blobId.Value;
      }

      public Guid GetScreenShotBlobId(int screenShotId)
      {
         Guid? blobId = _nHibernateHelper.GetCurrentSession()
            .CreateQuery("SELECT BlobId FROM ScreenShot WHERE Id = :id")
            .SetParameter("id", screenShotId)
            .UniqueResult<Guid?>();

         if (blobId == null)
            throw new DataAccessException($"The blob ID is missing for the {nameof(ScreenShot)} {screenShotId}");

         return blobId.Value;
      }

      public string GetHostedFileContainerName()
      {
         return GetContainerName(_hostedFileSuffix);
      }

      public string GetScreenShotContainerName()
      {
         return GetContainerName(_screenShotSuffix);
      }

      public bool IsHostedFileBlobIdUsed(Guid blobId)
      {
         // Counts every HostedFile sharing this blob id, which rows copied by CopyHostedFileData
         // do. Zero means no row references the blob.
         long recordCount = _nHibernateHelper.GetCurrentSession()
            .CreateQuery("SELECT COUNT(Id) FROM HostedFile WHERE BlobId = :blobId")
            .SetParameter(nameof(blobId), blobId)
            .UniqueResult<long>();

         return recordCount > 0;
      }

      public void SetHostedFileBlobId(int hostedFileId, Guid blobId)
      {
         var executeResult = _nHibernateHelper.GetCurrentSession()
            .CreateQuery("UPDATE HostedFile SET BlobId = :blobId WHERE Id = :id")
            .SetParameter("id", hostedFileId)
            .SetParameter(nameof(blobId), blobId)
            .ExecuteUpdate();

         // Exactly one row must change; an unknown hosted file id throws.
         if (executeResult != 1)
            throw new DataAccessException($"Could not store blob ID for {nameof(HostedFile)} {hostedFileId}");
      }

      private string GetContainerName(string suffix)
      {
         // Without separate customer databases, every customer shares one container per kind,
         // "aqua-file" or "aqua-scrsht".
         if (_customerDatabaseManager.SupportsSeparateCustomerDatabases == false)
            return $"aqua-{suffix}";

         // The customer comes from the call context, so the name follows whichever customer the
         // current call serves. A customer missing from the cache throws.
         int customerId = _customerDatabaseManager.CustomerIdInCallContext;
         var customer = _customerCache.GetCustomerById(customerId);

         if (customer == null)
            throw new DataAccessException($"Could not find customer with ID {customerId}");

         // With a DatabaseSuffix of "Tenant7", the hosted-file container is "aqua-tenant7-file";
         // the suffix is lowercased.
         return $"aqua-{customer.DatabaseSuffix.ToLowerInvariant()}-{suffix}";
      }
   }
}
