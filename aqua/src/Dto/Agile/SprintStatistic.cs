using System;
using System.Collections.Generic;

namespace aqua.Dto.Agile
{
    /// <summary>
    /// Number of items in a sprint per item type.
    /// </summary>
    [Serializable]
    public class SprintStatistic
    {
        public virtual IList<SprintItemTypeStatistic> ItemTypesStatistic { get; set; }
    }
}
