using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// A synchronization of the item failed, or a failure was resolved.
    /// </summary>
    [Serializable]
    public class HistorySyncError : HistoryEntryElement
    {
        public virtual HistorySyncErrorEvent EventType { get; set; }

        public virtual int? SyncModuleId { get; set; }

        public virtual string SyncModuleName { get; set; }

        public virtual string SyncModuleType { get; set; }

        public virtual string ErrorMessage { get; set; }

        public virtual bool IsPushError { get; set; }

        public virtual bool IsAutoMergeError { get; set; }
    }
}
