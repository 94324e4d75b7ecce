using aqua.Dto.Notification;

namespace aqua.BusinessLogic.ServerSide.Notification
{
    /// <summary>
    /// Tells what kind of object a notification event concerns: a project item (requirement,
    /// defect, test case, ...) or a project plan.
    /// </summary>
    public static class NotificationEventTypesHelper
    {
        /// <summary>
        /// True when the events include an item event (the recipient-role flags do not count).
        /// </summary>
        public static bool IsForBaseObject(NotificationEventTypes _eventType)
        {
            return (_eventType & NotificationEventTypes.BaseObjectAllEvents) != NotificationEventTypes.None;
        }

        /// <summary>
        /// True when the events include a project plan event.
        /// </summary>
        public static bool IsForProjectPlan(NotificationEventTypes _eventType)
        {
            return (_eventType & NotificationEventTypes.ProjectPlanAllEvents) != NotificationEventTypes.None;
        }
    }
}
