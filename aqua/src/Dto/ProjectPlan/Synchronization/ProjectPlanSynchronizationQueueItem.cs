using System;

namespace aqua.Dto.ProjectPlan.Synchronization
{
    [Serializable]
    public class ProjectPlanSynchronizationQueueItem
    {
        /// <summary>A history entry whose item change still has to be taken over into project plans.</summary>
        public virtual int Id { get; set; }
        public virtual int HistoryEntryId { get; set; }
        public virtual int? ProjectPlanId { get; set; }
        public virtual DateTime ValidFrom { get; set; }
        public virtual int RetryCount { get; set; }
    }
}
