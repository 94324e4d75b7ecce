/*
 * Serializable record of one item whose synchronization failed: the module and object it belongs
 * to, the direction, the optional marker, when it last failed, and flags for retrying and forcing
 * a merge.
 */
using System;

namespace aqua.Dto.DataSynchronization
{
    /// <summary>
    /// An item whose synchronization failed, to be retried or reported.
    /// </summary>
    [Serializable]
    public class FailedSynchronizationItem
    {
        public virtual DateTime? SynchronizationMarker { get; set; }

        public virtual FailedSynchronizationDirection Direction { get; set; }

        public virtual DateTime LastFailedSyncTime { get; set; }

        public virtual bool Retry { get; set; }

        public virtual int Id { get; set; }

        public virtual string ObjectId { get; set; }

        public virtual string SynchronizationModuleName { get; set; }

        public virtual bool ForceMerge { get; set; }
    }
}
