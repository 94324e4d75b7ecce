using System;

namespace aqua.Dto.Relations
{
    /// <summary>
    /// Kind of an end of a unified relation. Base objects are named like their ObjectType,
    /// executions end in "Execution", the others are items outside the database.
    /// </summary>
    [Serializable]
    public enum UnifiedRelationItemType
    {
        Unknown = 0,
        Requirement = 1,
        TestCase = 2,
        TestScenario = 3,
        Defect = 4,
        Script = 5,
        TestJobExecution = 6,
        JiraIssue = 7,
    }
}
