using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// What happened to the script of a step.
    /// </summary>
    [Serializable]
    public enum HistoryScriptChangedEvent
    {
        Added = 0,
        Removed = 1,
        New = Added,
    }
}
