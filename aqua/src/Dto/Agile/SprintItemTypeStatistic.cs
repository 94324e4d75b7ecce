using System;

namespace aqua.Dto.Agile
{
    /// <summary>
    /// Number of items of one type in a sprint.
    /// </summary>
    [Serializable]
    public class SprintItemTypeStatistic
    {
        public virtual ObjectType Type { get; set; }

        public virtual int Count { get; set; }
    }
}
