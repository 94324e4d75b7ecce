/*
 * Tells whether a report definition is locked for editing, by which user and since when. The
 * constructor sets only the definition id, so a new status is unlocked with its lock fields at
 * their defaults.
 */
using System;
using aqua.Dto.Reports.Store;

namespace aqua.Dto.Reports.Plugins
{
    [Serializable]
    public class ReportDefinitionLockingStatus
    {
        public ReportDefinitionLockingStatus() { }

        public ReportDefinitionLockingStatus(ReportDefinitionInfo _reportDefinition)
        {
            ReportDefinitionId = _reportDefinition.Id;
        }

        public virtual int ReportDefinitionId { get; set; }
        public virtual bool LockedForEdit { get; set; }
        public virtual int LockingUserId { get; set; }
        public virtual string LockingUserFullName { get; set; }
        public virtual DateTime LockingDate { get; set; }
    }
}
