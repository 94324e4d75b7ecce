/*
 * Stores attachment content directly in database columns: HostedFile.Data and ScreenShot.Image.
 * Reads project only the content column through LINQ on the current NHibernate session. Writes are
 * HQL bulk updates on the existing row. Blob-specific operations, such as direct URLs and blob
 * cleanup, throw NotSupportedException.
 */
using System;
using System.Linq;

using aqua.Dto.Attachments;

namespace aqua.DataAccess.Attachments
{
   internal class DatabaseAttachmentStorage : IAttachmentStorage
   {
      private readonly INHibernateHelper _nHibernateHelper;

      public DatabaseAttachmentStorage(INHibernateHelper nHibernateHelper)
      {
         _nHibernateHelper = nHibernateHelper;
      }

      public bool IsHostedFileDownloadUrlSupported => false;
      public bool IsHostedFileUploadUrlSupported => false;

      public void CleanupHostedFileBlob(Guid blobId)
      {
         throw new NotSupportedException("This storage does not use separate blobs");
      }

      /// <summary>
      /// Copies the bytes in full: the source content is loaded into memory and written into the
      /// target row.
      /// </summary>
      public void CopyHostedFileData(int sourceId, int targetId)
      {
         byte[] data = GetHostedFileData(sourceId);

         SaveHostedFileData(targetId, data);
      }

      public void DeleteHostedFileData(int hostedFileId)
      {
         // no need to delete explicitly
      }

      public byte[] GetHostedFileData(int hostedFileId)
      {
         // Single throws when no row has this id, so a missing file raises an exception rather
         // than returning null.
         byte[] data = _nHibernateHelper.GetCurrentSession().Query<HostedFile>()
            .Where(a => a.Id == hostedFileId)
            .Select(a => a.Data)
            .Single();

         return data;
      }

      public string GetHostedFileDownloadUrl(int hostedFileId, string contentType, string contentDisposition, string cacheControl)
      {
         throw new NotSupportedException("Direct download URLs are not supported by this storage");
      }

      public HostedFileUploadUrlInfo GetHostedFileUploadUrl(string contentType, string contentDisposition)
      {
         throw new NotSupportedException("Direct upload URLs are not supported by this storage");
      }

      public byte[] GetScreenShotData(int screenShotId)
      {
         byte[] data = _nHibernateHelper.GetCurrentSession().Query<ScreenShot>()
            .Where(a => a.Id == screenShotId)
            .Select(a => a.Image)
            .Single();

         return data;
      }

      /// <summary>
      /// Only hostedFile.Data is written; any UploadBlobId on the entity is ignored here.
      /// </summary>
      public void SaveHostedFileData(HostedFile hostedFile)
      {
         SaveHostedFileData(hostedFile.Id, hostedFile.Data);
      }

      public void SaveScreenShotData(int screenShotId, byte[] data)
      {
         _nHibernateHelper.GetCurrentSession()
            .CreateQuery("UPDATE ScreenShot SET Image = :data WHERE Id = :id")
            .SetParameter("id", screenShotId)
            .SetParameter("data", data)
            .ExecuteUpdate();
      }

      /// <summary>
      /// nameof yields "id" and "data", which match the query's parameter names. The affected row
      /// count is not checked, so an unknown id changes nothing and raises no error.
      /// </summary>
      private void SaveHostedFileData(int id, byte[] data)
      {
         _nHibernateHelper.GetCurrentSession()
            .CreateQuery("UPDATE HostedFile SET Data = :data WHERE Id = :id")
            .SetParameter(nameof(id), id)
            .SetParameter(nameof(data), data)
            .ExecuteUpdate();
      }
   }
}
