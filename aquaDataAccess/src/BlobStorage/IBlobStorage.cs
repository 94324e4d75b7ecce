/*
 * Declares the operations on one blob store, each addressed by a container name and a Guid blob
 * id; ReadBlob alone takes the blob id as a string. UploadUrlType tells how the URL from
 * GetBlobUploadUrl is used, and HTTP PUT is the only way defined.
 */
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using aqua.Dto.Attachments;
using aqua.Exceptions;
using aqua.Utils.Attachments;
using System;
using System.IO;
using System.Net;

namespace aqua.DataAccess.BlobStorage
{
    /// <summary>
    /// A blob storage: blobs are kept by container name and blob id.
    /// </summary>
    public interface IBlobStorage
    {
        bool IsUploadUrlSupported { get; }
        HostedFileUploadUrlType UploadUrlType { get; }
        void DeleteBlob(string containerName, Guid blobId);
        byte[] GetBlob(string containerName, Guid blobId, long? maxBytes = null);
        /// <summary>
        /// validateBlobExists is true unless the caller passes false.
        /// </summary>
        string GetBlobDownloadUrl(string containerName, Guid blobId, string contentType, string contentDisposition, string cacheControl, bool validateBlobExists = true);
        string GetBlobUploadUrl(string containerName, Guid blobId);
        byte[] ReadBlob(string containerName, string blobId);
        void SaveBlob(string containerName, Guid blobId, byte[] data);
        void ValidateBlob(string containerName, Guid blobId, long size);
    }
}
