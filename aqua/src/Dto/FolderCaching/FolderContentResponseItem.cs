using System;

namespace aqua.Dto.FolderCaching
{
    [Serializable]
    public class FolderContentResponseItem
    {
        /// <summary>One change of a cached folder's content: an item was removed, added or modified.</summary>
        public enum ChangeType
        {
            Removed,
            Added,
            Modified,
        }

        public virtual ChangeType Change { get; set; }
        /// <summary>The removed item as the client knew it.</summary>
        public virtual EssentialBaseObjectInformation RemovedItem { get; set; }
        /// <summary>The added or modified item.</summary>
        public virtual aquaBaseObject Item { get; set; }

        public static FolderContentResponseItem CreateForRemovedItem(EssentialBaseObjectInformation _item)
        {
            return new FolderContentResponseItem { Change = ChangeType.Removed, RemovedItem = _item };
        }

        public static FolderContentResponseItem CreateForAddedItem(aquaBaseObject _item)
        {
            return new FolderContentResponseItem { Change = ChangeType.Added, Item = _item };
        }

        public static FolderContentResponseItem CreateForModifiedItem(aquaBaseObject _item)
        {
            return new FolderContentResponseItem { Change = ChangeType.Modified, Item = _item };
        }
    }
}
