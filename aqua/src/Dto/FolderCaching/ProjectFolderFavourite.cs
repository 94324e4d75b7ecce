/*
 * Holds one user's saved folder in a project by ids, with a text label.
 */
using System;
using aqua.Dto.Label;

namespace aqua.Dto.FolderCaching
{
    [Serializable]
    public class ProjectFolderFavourite
    {
        /// <summary>
        /// Id belongs to the favourite itself and is separate from FolderId.
        /// </summary>
        public virtual int Id { get; set; }
        public virtual int UserId { get; set; }
        public virtual int ProjectId { get; set; }
        public virtual int FolderId { get; set; }
        public virtual string Label { get; set; }
    }
}
