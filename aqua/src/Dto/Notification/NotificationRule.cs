using System;

namespace aqua.Dto.Notification
{
    /// <summary>
    /// What a user wants to be notified of.
    /// </summary>
    [Serializable]
    public class NotificationRule
    {
        public virtual int Id { get; set; }

        /// <summary>
        /// The user the rule notifies.
        /// </summary>
        public virtual int OwnerUserId { get; set; }

        public virtual NotificationFilterType FilterType { get; set; }

        /// <summary>
        /// The events notified of (with <see cref="NotificationFilterType.ByEvent"/>).
        /// </summary>
        public virtual NotificationEventTypes EventType { get; set; }

        /// <summary>
        /// Do not notify of the user's own changes.
        /// </summary>
        public virtual bool IgnoreIfOwnerAction { get; set; }
    }
}
