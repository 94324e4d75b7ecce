using System;
using System.Collections.Generic;

namespace aqua.Dto.Dynamic
{
    [Serializable]
    public class BaseObjectSearchDataFetchResult
    {
        public virtual int StartAt { get; set; }
        public virtual int MaxResults { get; set; }
        /// <summary>Number of all found items, not only of the returned page.</summary>
        public virtual int Count { get; set; }
        public virtual List<SearchedAquaBaseObject> Items { get; set; }
    }
}
