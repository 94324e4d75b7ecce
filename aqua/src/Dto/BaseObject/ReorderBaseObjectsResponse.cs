using System;
using System.Collections.Generic;

namespace aqua.Dto.BaseObject
{
    [Serializable]
    public class ReorderBaseObjectsResponse
    {
        /// <summary>Item id -> its new custom order.</summary>
        public virtual IDictionary<int, long> UpdatedCustomOrder { get; set; } = new Dictionary<int, long>();
    }
}
