/*
 * Search request across projects: the item types to search in each project, a start folder with
 * optional subfolders and archived items, the search text and culture, and a paging window given
 * by StartAt and MaxResults.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using aqua.Dto.Tree;

namespace aqua.Dto.Dynamic
{
    [Serializable]
    public class BaseObjectSearchDataFetchRequest
    {
        /// <summary>Project id -> item types to search in that project.</summary>
        public virtual IList<KeyValuePair<int, IList<ObjectType>>> ProjectObjectTypes { get; set; }
        public virtual CultureInfo CultureInfo { get; set; }
        public virtual int FolderId { get; set; }
        public virtual bool IncludeSubfolders { get; set; }
        public virtual bool IncludeArchived { get; set; }
        public virtual string Search { get; set; }
        public virtual int StartAt { get; set; }
        public virtual int MaxResults { get; set; }
    }
}
