using System;
using System.Collections.Generic;

namespace aqua.Fields.Update
{
    /// <summary>
    /// A batch operation on a list of items of any types in one project.
    /// </summary>
    [Serializable]
    public class BatchOperationByItemListRequestUntyped
    {
        public int ProjectId { get; set; }

        public IList<int> ItemIds { get; set; } = new List<int>();
    }
}
