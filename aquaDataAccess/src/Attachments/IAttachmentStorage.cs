/*
 * Declares the storage contract for attachment data. Hosted files and screenshots are read and
 * written by their ids, while CleanupHostedFileBlob takes a blob Guid instead. The two Supported
 * flags go with the two URL methods.
 */
using System;
using System.Linq;
using aqua.Dto.Attachments;

namespace aqua.DataAccess.Attachments
{
    /// <summary>
    /// Where the data of hosted files and screenshots is stored (database, Azure, S3).
    /// </summary>
    public interface IAttachmentStorage
    {
        bool IsHostedFileDownloadUrlSupported { get; }
        bool IsHostedFileUploadUrlSupported { get; }
        void CleanupHostedFileBlob(Guid blobId);
        void CopyHostedFileData(int sourceId, int targetId);
        void DeleteHostedFileData(int hostedFileId);
        byte[] GetHostedFileData(int hostedFileId);
        string GetHostedFileDownloadUrl(int hostedFileId, string contentType, string contentDisposition, string cacheControl);
        /// <summary>
        /// Takes no hosted file id, so an upload URL is issued from content type and disposition
        /// alone.
        /// </summary>
        HostedFileUploadUrlInfo GetHostedFileUploadUrl(string contentType, string contentDisposition);
        byte[] GetScreenShotData(int screenShotId);
        void SaveHostedFileData(HostedFile hostedFile);
        void SaveScreenShotData(int screenShotId, byte[] data);
    }
}
