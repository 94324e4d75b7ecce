using System;
using System.Collections.Generic;
using System.Globalization;
using aqua.Dto;

namespace aqua.DataFetch
{
    /// <summary>
    /// A request for a page of the items of some object types in a project folder.
    /// </summary>
    [Serializable]
    public class BaseObjectDataFetchRequest
    {
        public IList<ObjectType> ObjectTypes { get; set; } = new List<ObjectType>();

        public int ProjectId { get; set; }

        /// <summary>
        /// The folder; 0 for the whole project.
        /// </summary>
        public int FolderId { get; set; }

        /// <summary>
        /// Include the items of the subfolders.
        /// </summary>
        public bool Recursive { get; set; }

        public bool IncludeArchived { get; set; }

        /// <summary>
        /// Sort order; the item id is always the last sort level.
        /// </summary>
        public IList<DataFetchSortProperty> Sort { get; set; } = new List<DataFetchSortProperty>();

        /// <summary>
        /// Index of the first item of the page (null with <see cref="MaxResults"/> null: all items).
        /// </summary>
        public int? FirstResult { get; set; }

        public int? MaxResults { get; set; }

        /// <summary>
        /// Culture for texts in the result (e.g. field value names).
        /// </summary>
        public CultureInfo CultureInfo { get; set; }
    }
}
