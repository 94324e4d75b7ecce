using System;
using System.Collections.Generic;
using aqua.Dto;

namespace aqua.DataFetch
{
    /// <summary>
    /// A group of items with the same value of a grouping field: its caption, the raw values it stands for (per
    /// object type), the number of items, the filter that selects them and the groups of the next level.
    /// </summary>
    [Serializable]
    public class DataFetchGroupInfo
    {
        public DataFetchGroupInfo(string _caption)
        {
            Caption = _caption;
        }

        public string Caption { get; private set; }

        public int Count { get; set; }

        /// <summary>
        /// The raw field values of the group by object type.
        /// </summary>
        public Dictionary<ObjectType, List<object>> Values { get; set; } = new Dictionary<ObjectType, List<object>>();

        /// <summary>
        /// Criteria (filter string) that selects the items of the group.
        /// </summary>
        public string Filter { get; set; }

        public IList<DataFetchGroupInfo> SubGroups { get; set; } = new List<DataFetchGroupInfo>();
    }
}
