using System;

namespace aqua.Dto.Attachments
{
    /// <summary>
    /// An attached file without its content.
    /// </summary>
    [Serializable]
    public class HostedFileInfo
    {
        public virtual int Id { get; set; }

        public virtual string FileName { get; set; }

        /// <summary>
        /// Size of the content in bytes.
        /// </summary>
        public virtual long FileSize { get; set; }

        public virtual DateTime FileDate { get; set; }

        /// <summary>
        /// The content if it is loaded (the file is a <see cref="HostedFile"/> with data); else null.
        /// </summary>
        public virtual byte[] BinaryData
        {
            get
            {
                HostedFile file = this as HostedFile;
                return file != null ? file.Data : null;
            }
        }
    }
}
