using System;

namespace aqua.Dto.Notification
{
    /// <summary>
    /// What the folder notification rules of a folder are about: its items of one regular object type (named like the
    /// <see cref="ObjectType"/>) or its project plans.
    /// </summary>
    [Serializable]
    public enum FolderNotificationScope
    {
        TestCase = 1,
        Defect = 2,
        Requirement = 3,
        TestScenario = 4,
        Script = 5,
        ProjectPlan = 6,
        Plan = ProjectPlan,
    }
}
