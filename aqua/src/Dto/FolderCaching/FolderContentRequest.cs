using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.FolderCaching
{
    [Serializable]
    public class FolderContentRequest
    {
        public virtual int ProjectId { get; set; }
        public virtual int FolderId { get; set; }
        public virtual bool Recursive { get; set; }
        /// <summary>The items the client has cached for the folder.</summary>
        public virtual IList<EssentialBaseObjectInformation> ContainedItems { get; set; }

        /// <summary>All cached entries of the given item id (an item can be listed more than once, e.g. as several versions).</summary>
        public virtual IList<EssentialBaseObjectInformation> GetAllItemsByObjectId(int _id)
        {
            if (ContainedItems == null)
            {
                return new List<EssentialBaseObjectInformation>();
            }
            return ContainedItems.Where(item => item.Id == _id).ToList();
        }
    }
}
