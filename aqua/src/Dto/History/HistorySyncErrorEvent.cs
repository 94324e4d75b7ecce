using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// Whether a synchronization failure occurred or was resolved.
    /// </summary>
    [Serializable]
    public enum HistorySyncErrorEvent
    {
        Occured = 0,
        Resolved = 1,
    }
}
