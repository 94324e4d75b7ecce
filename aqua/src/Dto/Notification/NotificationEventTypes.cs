using System;

namespace aqua.Dto.Notification
{
    /// <summary>
    /// Events a notification rule can subscribe to. A flags set: a rule's event mask combines the
    /// events it wants, a notification task carries the events that happened plus the role of the
    /// recipient (owner, assignee, changed assignee).
    /// </summary>
    [Serializable]
    [Flags]
    public enum NotificationEventTypes
    {
        None = 0,
        ObjectCreated = 1 << 0,
        ObjectDeleted = 1 << 1,
        ObjectMoved = 1 << 2,
        ObjectPropertyChanged = 1 << 3,
        ObjectStatusChanged = 1 << 4,
        StateChanged = 1 << 5,
        ProjectPlanCreated = 1 << 8,
        ProjectPlanDeleted = 1 << 9,
        ProjectPlanMoved = 1 << 10,
        ProjectPlanPropertyChanged = 1 << 11,
        ProjectPlanStatusChanged = 1 << 12,
        ProjectPlanActivityStatusChanged = 1 << 13,
        OwnerChangedObject = 1 << 16,
        AssigneeChangedObject = 1 << 17,
        ChangedAssigneeChangedObject = 1 << 18,

        BaseObjectAllEvents = ObjectCreated | ObjectDeleted | ObjectMoved | ObjectPropertyChanged | ObjectStatusChanged | StateChanged,
        ProjectPlanAllEvents = ProjectPlanCreated | ProjectPlanDeleted | ProjectPlanMoved | ProjectPlanPropertyChanged | ProjectPlanStatusChanged | ProjectPlanActivityStatusChanged,
    }
}
