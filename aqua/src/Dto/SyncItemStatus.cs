using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto
{
    /// <summary>
    /// Synchronization state of a link between an item and a remote item, of a synchronization
    /// configuration, or (aggregated) of an item.
    /// </summary>
    [Serializable]
    public enum SyncItemStatus
    {
        /// <summary>Not synchronized.</summary>
        Default = 0,
        OK = 1,
        /// <summary>Failed; the next run tries again.</summary>
        FailedWithRetry = 2,
        /// <summary>Failed; needs a change before it is tried again.</summary>
        FailedNoRetry = 3,
        Error = 4,
    }

    /// <summary>
    /// Helpers on <see cref="SyncItemStatus"/>.
    /// </summary>
    public static class SyncItemStatusExtensions
    {
        /// <summary>
        /// The state of an item from the states of its links: the worst one (Error before
        /// FailedNoRetry before FailedWithRetry before OK); Default if it has none.
        /// </summary>
        public static SyncItemStatus AggregateSyncStatus(this IEnumerable<SyncItemStatus> _statuses)
        {
            List<SyncItemStatus> statuses = (_statuses ?? Enumerable.Empty<SyncItemStatus>()).ToList();
            if (statuses.Count == 0)
            {
                return SyncItemStatus.Default;
            }
            foreach (SyncItemStatus worst in new[] { SyncItemStatus.Error, SyncItemStatus.FailedNoRetry, SyncItemStatus.FailedWithRetry, SyncItemStatus.OK })
            {
                if (statuses.Contains(worst))
                {
                    return worst;
                }
            }
            return SyncItemStatus.Default;
        }
    }
}
