using System;
using System.Collections.Generic;

namespace aqua.Fields.Update
{
    /// <summary>
    /// The field updates of several items, by item id.
    /// </summary>
    [Serializable]
    public class FieldUpdateSet
    {
        public IDictionary<int, IList<FieldUpdater>> Updates { get; set; } = new Dictionary<int, IList<FieldUpdater>>();
    }
}
