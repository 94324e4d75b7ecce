using System;

namespace aqua.Dto.ProjectPlan.Synchronization
{
    [Serializable]
    public class ProjectPlanActivitySynchronizationInfo
    {
        /// <summary>How an activity follows its linked item.</summary>
        public virtual bool SynchronizeName { get; set; }
        public virtual bool SynchronizeStatus { get; set; }
        /// <summary>Field value id of the item status last taken over.</summary>
        public virtual int? ItemStatus { get; set; }

        /// <summary>Takes over the linked item's changed name and status (null: unchanged), as far as the activity follows them.</summary>
        public virtual void SynchronizeOnItemChange(int? _itemStatus, string _itemFullName, ProjectPlanActivity _activity)
        {
            if (SynchronizeName && _itemFullName != null)
            {
                _activity.Name = _itemFullName;
            }
            if (SynchronizeStatus && _itemStatus.HasValue)
            {
                ItemStatus = _itemStatus;
            }
        }

        public virtual ProjectPlanActivitySynchronizationInfo GetCopy()
        {
            return (ProjectPlanActivitySynchronizationInfo)MemberwiseClone();
        }
    }
}
