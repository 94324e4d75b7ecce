using System;

namespace aqua.Dto.Notification
{
    /// <summary>
    /// When a rule notifies: never, always, for the user's own items, or for the chosen events.
    /// </summary>
    [Serializable]
    public enum NotificationFilterType
    {
        Disabled = 0,
        Always = 1,
        Own = 2,
        ByEvent = 3,
    }
}
