using System;

namespace aqua.Dto.Attachments
{
    /// <summary>
    /// A file of the document repository, either of a whole customer (no project) or of one project.
    /// </summary>
    [Serializable]
    public class DocumentRepositoryItem
    {
        public virtual int Id { get; set; }

        public virtual int CustomerId { get; set; }

        /// <summary>
        /// Null for an item that belongs to the customer rather than a project.
        /// </summary>
        public virtual int? ProjectId { get; set; }

        public virtual HostedFileInfo HostedFile { get; set; }

        /// <summary>
        /// An unsaved copy that refers to the same file.
        /// </summary>
        public virtual DocumentRepositoryItem GetTransientCopy()
        {
            DocumentRepositoryItem copy = (DocumentRepositoryItem)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }
    }
}
