using System;

namespace aqua.Dto.Attachments
{
    /// <summary>
    /// Where a client uploads an attachment directly to the external blob storage.
    /// </summary>
    [Serializable]
    public class HostedFileUploadUrlInfo
    {
        public virtual Guid BlobId { get; set; }

        public virtual string UploadUrl { get; set; }

        public virtual string DownloadUrl { get; set; }

        /// <summary>
        /// How the upload URL is used; a value of the data access layer's HostedFileUploadUrlType.
        /// </summary>
        public virtual Enum UrlType { get; set; }
    }
}
