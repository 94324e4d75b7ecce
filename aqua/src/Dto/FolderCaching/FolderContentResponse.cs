/*
 * Carries a folder's counts together with the item changes sent for that folder.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.FolderCaching
{
    [Serializable]
    public class FolderContentResponse
    {
        public virtual ProjectFolderCounts ProjectFolderCounts { get; set; }
        /// <summary>
        /// Starts as an empty list, not null.
        /// </summary>
        public virtual IList<FolderContentResponseItem> Items { get; set; } = new List<FolderContentResponseItem>();
    }
}
