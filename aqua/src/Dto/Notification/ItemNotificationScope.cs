using System;

namespace aqua.Dto.Notification
{
    /// <summary>
    /// Which kind of item a notification is about. An item's CC list (AllItem) is the rules the
    /// router reads for the item (BaseObject).
    /// </summary>
    [Serializable]
    public enum ItemNotificationScope
    {
        AllItem = 0,
        BaseObject = AllItem,
        ProjectPlan = 2,
        Plan = ProjectPlan,
    }
}
