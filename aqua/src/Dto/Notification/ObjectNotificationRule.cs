/*
 * Ties a notification rule to one item by its id and records the creator, the project and the
 * scope of the subscription.
 */
using System;

namespace aqua.Dto.Notification
{
    /// <summary>
    /// A user's subscription to the changes of one item.
    /// </summary>
    [Serializable]
    public class ObjectNotificationRule : NotificationRule
    {
        /// <summary>
        /// This constructor leaves FilterType at its default value, Disabled.
        /// </summary>
        public ObjectNotificationRule()
        {
        }

        public ObjectNotificationRule(int _objectId, int _ownerUserId, int _createdByUserId)
        {
            ObjectId = _objectId;
            OwnerUserId = _ownerUserId;
            CreatedByUserId = _createdByUserId;
            // New subscriptions use the Always filter, and EventType stays at None.
            FilterType = NotificationFilterType.Always;
        }

        public virtual int ObjectId { get; set; }

        public virtual int CreatedByUserId { get; set; }

        public virtual int ProjectId { get; set; }

        public virtual ItemNotificationScope Scope { get; set; }
    }
}
