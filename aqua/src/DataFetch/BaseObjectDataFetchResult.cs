using System;
using System.Collections.Generic;
using aqua.Dto;

namespace aqua.DataFetch
{
    /// <summary>
    /// One page of fetched items and the number of all items that matched.
    /// </summary>
    [Serializable]
    public class BaseObjectDataFetchResult
    {
        public BaseObjectDataFetchResult(int? _firstResult, int? _maxResults, int _totalCount, IList<aquaBaseObject> _items)
        {
            FirstResult = _firstResult;
            MaxResults = _maxResults;
            TotalCount = _totalCount;
            Items = _items;
        }

        public int? FirstResult { get; private set; }

        public int? MaxResults { get; private set; }

        /// <summary>
        /// Number of all matching items (not only those of the page).
        /// </summary>
        public int TotalCount { get; private set; }

        public IList<aquaBaseObject> Items { get; private set; }
    }
}
