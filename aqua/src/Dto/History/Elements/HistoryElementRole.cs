using System;

namespace aqua.Dto.History.Elements
{
    /// <summary>
    /// Whether an element is the one before (source) or after (target) the change.
    /// </summary>
    [Serializable]
    public enum HistoryElementRole
    {
        Source = 0,
        Target = 1,
    }
}
