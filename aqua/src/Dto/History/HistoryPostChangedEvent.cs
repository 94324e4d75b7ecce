using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// What happened to a discussion post.
    /// </summary>
    [Serializable]
    public enum HistoryPostChangedEvent
    {
        Added = 0,
        Edited = 1,
        Deleted = 2,
        Removed = Deleted,
    }
}
