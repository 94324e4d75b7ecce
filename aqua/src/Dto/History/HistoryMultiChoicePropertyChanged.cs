using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// A property that holds several values changed; the values are the joined value lists.
    /// </summary>
    [Serializable]
    public class HistoryMultiChoicePropertyChanged : HistoryPropertyChanged
    {
    }
}
