using System;
using System.Collections.Generic;

namespace aqua.DataFetch
{
    /// <summary>
    /// The groups of a grouped data fetch and the number of all items.
    /// </summary>
    [Serializable]
    public class DataFetchGroupsResult
    {
        public DataFetchGroupsResult(IList<DataFetchGroupInfo> _groups, int _totalCount)
        {
            Groups = _groups;
            TotalCount = _totalCount;
        }

        public IList<DataFetchGroupInfo> Groups { get; private set; }

        public int TotalCount { get; private set; }
    }
}
