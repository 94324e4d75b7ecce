using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// The item was taken over from another system; the old history may be kept as a file.
    /// </summary>
    [Serializable]
    public class HistoryObjectMigrated : HistoryEntryElement
    {
        public virtual string SystemInfo { get; set; }

        public virtual int? HistoryFileId { get; set; }
    }
}
