using System;

namespace aqua.Dto.Tree
{
    /// <summary>
    /// A row of the view that pairs each folder with each of its parent folders (all levels).
    /// </summary>
    [Serializable]
    public class FolderParentView
    {
        public virtual int FolderId { get; set; }

        public virtual int ParentFolderId { get; set; }

        public override bool Equals(object _other)
        {
            FolderParentView other = _other as FolderParentView;
            return other != null && other.FolderId == FolderId && other.ParentFolderId == ParentFolderId;
        }

        public override int GetHashCode()
        {
            return FolderId * 397 ^ ParentFolderId;
        }
    }
}
