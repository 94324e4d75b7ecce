using System;

namespace aqua.Dto.Attachments
{
    /// <summary>
    /// An attached file with its content (or, for external storage, the blob it was uploaded to).
    /// </summary>
    [Serializable]
    public class HostedFile : HostedFileInfo
    {
        public HostedFile()
        {
        }

        /// <summary>
        /// A new, unsaved file that takes over the name and size of the given one; content and id
        /// are not copied.
        /// </summary>
        public HostedFile(HostedFileInfo _info)
        {
            FileName = _info.FileName;
            FileSize = _info.FileSize;
            FileDate = _info.FileDate;
            HostedFile file = _info as HostedFile;
            if (file != null)
            {
                FileExtension = file.FileExtension;
                IsCompressed = file.IsCompressed;
                IsSearchable = file.IsSearchable;
                IsFileTypeSearchable = file.IsFileTypeSearchable;
            }
        }

        public virtual byte[] Data { get; set; }

        public virtual string FileExtension { get; set; }

        public virtual bool IsCompressed { get; set; }

        public virtual bool IsSearchable { get; set; }

        public virtual bool IsFileTypeSearchable { get; set; }

        /// <summary>
        /// Text extracted from the content for the search.
        /// </summary>
        public virtual string PlainText { get; set; }

        /// <summary>
        /// Blob the client uploaded the content to (external storage); null when Data holds it.
        /// </summary>
        public virtual Guid? UploadBlobId { get; set; }
    }
}
