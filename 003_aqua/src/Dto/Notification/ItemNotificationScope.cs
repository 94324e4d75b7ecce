using System;

namespace aqua.Dto.Notification
{
    /// <summary>
    /// Which kind of item a notification is about.
    /// </summary>
    [Serializable]
    public enum ItemNotificationScope
    {
        AllItem = 0,
        BaseObject = 1,
        ProjectPlan = 2,
        Plan = ProjectPlan,
    }
}
