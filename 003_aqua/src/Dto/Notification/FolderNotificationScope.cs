using System;

namespace aqua.Dto.Notification
{
    /// <summary>
    /// What the folder notification rules of a folder are about: its items or its project plans.
    /// </summary>
    [Serializable]
    public enum FolderNotificationScope
    {
        BaseObject = 1,
        ProjectPlan = 2,
        Plan = ProjectPlan,
    }
}
