using System;

namespace aqua.Dto.TemporaryUploads
{
    /// <summary>
    /// A file a client uploaded ahead of the save that uses it; removed after a while if unused.
    /// </summary>
    [Serializable]
    public class TemporaryUpload
    {
        public virtual Guid Id { get; set; }

        public virtual string FileName { get; set; }

        public virtual long FileSize { get; set; }

        public virtual int CreatorUserId { get; set; }

        /// <summary>
        /// Time of the upload (UTC).
        /// </summary>
        public virtual DateTime CreatedAt { get; set; }

        public virtual TemporaryUploadStorageType StorageType { get; set; }
    }
}
