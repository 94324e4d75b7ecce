using System;

namespace aqua.Dto.Relations
{
    /// <summary>
    /// Kind of an end of a stored relation.
    /// </summary>
    [Serializable]
    public enum RelationItemType
    {
        TestJobExecution,
        aquaBaseObjectInstance,
        BaseObject,
        JiraIssue,
        Defect,
        TestCase,
        TestScenario,
        Script,
        Requirement,
    }
}
