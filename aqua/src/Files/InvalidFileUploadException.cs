/*
 * Carries the id of a refused upload blob and the reason it was refused, and puts both into the
 * message. The serialization constructor and GetObjectData store and restore BlobId and ErrorType
 * under their property names, so both values survive serialization.
 */
using System;
using System.Runtime.Serialization;

namespace aqua.Files
{
    /// <summary>
    /// An uploaded file (blob) was refused; says which blob and why.
    /// </summary>
    [Serializable]
    public class InvalidFileUploadException : Exception
    {
        public Guid BlobId { get; private set; }

        public FileUploadErrorType ErrorType { get; private set; }

        public InvalidFileUploadException(Guid blobId, FileUploadErrorType errorType)
            : base("The upload " + blobId + " was refused: " + errorType)
        {
            BlobId = blobId;
            ErrorType = errorType;
        }

        /// <summary>
        /// Reads the values under the same names that GetObjectData writes. Renaming either
        /// property changes the key on both sides.
        /// </summary>
        protected InvalidFileUploadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            BlobId = (Guid)info.GetValue(nameof(BlobId), typeof(Guid));
            ErrorType = (FileUploadErrorType)info.GetValue(nameof(ErrorType), typeof(FileUploadErrorType));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(BlobId), BlobId);
            info.AddValue(nameof(ErrorType), ErrorType);
        }
    }
}
