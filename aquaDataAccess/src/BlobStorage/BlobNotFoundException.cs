using System;
using System.Runtime.Serialization;

namespace aqua.DataAccess.BlobStorage
{
    /// <summary>
    /// A blob (or its container) does not exist in the blob storage.
    /// </summary>
    [Serializable]
    public class BlobNotFoundException : Exception
    {
        public BlobNotFoundException(string blobId) : base("Blob not found: " + blobId)
        {
            BlobId = blobId;
        }

        protected BlobNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            BlobId = info.GetString("BlobId");
        }

        /// <summary>The name of the blob looked for.</summary>
        public string BlobId { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("BlobId", BlobId);
        }
    }

    /// <summary>
    /// The blob of an attachment (hosted file or screenshot) does not exist in the blob storage.
    /// </summary>
    [Serializable]
    public class AttachmentBlobNotFoundException : Exception
    {
        public AttachmentBlobNotFoundException(Guid blobId) : base("Attachment blob not found: " + blobId)
        {
            BlobId = blobId;
        }

        protected AttachmentBlobNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            BlobId = (Guid)info.GetValue("BlobId", typeof(Guid));
        }

        /// <summary>The id of the blob looked for.</summary>
        public Guid BlobId { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("BlobId", BlobId);
        }
    }
}
