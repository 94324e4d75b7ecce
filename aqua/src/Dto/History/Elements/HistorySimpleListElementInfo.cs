using System;

namespace aqua.Dto.History.Elements
{
    /// <summary>
    /// How an element of a simple list is shown (label) and matched between versions (identity).
    /// </summary>
    [Serializable]
    public class HistorySimpleListElementInfo
    {
        public virtual string Identity { get; set; }

        public virtual string Label { get; set; }
    }
}
