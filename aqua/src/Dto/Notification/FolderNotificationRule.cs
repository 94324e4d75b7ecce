using System;

namespace aqua.Dto.Notification
{
    /// <summary>
    /// A notification rule for the items (or project plans) of a folder.
    /// </summary>
    [Serializable]
    public class FolderNotificationRule : NotificationRule
    {
        public virtual int ProjectId { get; set; }

        public virtual int FolderId { get; set; }

        /// <summary>
        /// The rule also holds for the subfolders.
        /// </summary>
        public virtual bool Recursive { get; set; }

        public virtual FolderNotificationScope Scope { get; set; }

        public virtual int? CreatedByUserId { get; set; }

        /// <summary>
        /// Ids of the statuses the rule is limited to, as CSV; null for all.
        /// </summary>
        public virtual string AcceptedStatuses { get; set; }

        /// <summary>
        /// An unsaved copy of the rule.
        /// </summary>
        public virtual FolderNotificationRule MakeTransientCopy()
        {
            FolderNotificationRule copy = (FolderNotificationRule)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }
    }
}
