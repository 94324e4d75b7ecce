using System;

namespace aqua.Dto.Sync
{
    /// <summary>
    /// A synchronization problem, recorded once per distinct message (hash) and item until it is
    /// resolved.
    /// </summary>
    [Serializable]
    public class SyncHistoryEntry
    {
        public virtual int Id { get; set; }

        public virtual int SyncModuleId { get; set; }

        /// <summary>
        /// The link concerned; null for problems of the whole configuration.
        /// </summary>
        public virtual int? SyncItemId { get; set; }

        public virtual string LocalItemId { get; set; }

        public virtual string RemoteItemId { get; set; }

        public virtual SyncItemStatus Status { get; set; }

        public virtual string LogMessage { get; set; }

        public virtual string LogHash { get; set; }

        public virtual DateTime FirstTime { get; set; }

        public virtual DateTime LastTime { get; set; }

        public virtual bool Resolved { get; set; }

        public virtual bool Notified { get; set; }
    }
}
