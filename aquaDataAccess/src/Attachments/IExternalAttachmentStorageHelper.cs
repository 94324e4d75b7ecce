using System;
using aqua.DataAccess.Caching;
using aqua.DataAccess.Databases;
using aqua.Dto.Attachments;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;

namespace aqua.DataAccess.Attachments
{
    /// <summary>
    /// Blob ids and container names of attachments kept in an external blob storage.
    /// </summary>
    public interface IExternalAttachmentStorageHelper
    {
        Guid GenerateAndSetHostedFileBlobId(int hostedFileId);
        Guid GenerateAndSetScreenShotBlobId(int screenShotId);
        Guid GetHostedFileBlobId(int hostedFileId);
        Guid GetScreenShotBlobId(int screenShotId);
        string GetHostedFileContainerName();
        string GetScreenShotContainerName();
        bool IsHostedFileBlobIdUsed(Guid blobId);
        void SetHostedFileBlobId(int hostedFileId, Guid blobId);
    }
}
