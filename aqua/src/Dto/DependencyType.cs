/*
 * Members take implicit values by position, from Scenario2TC = 0 to Duplication = 12, so inserting
 * or reordering members changes the number behind each name.
 */
using System;

namespace aqua.Dto
{
    /// <summary>
    /// Kind of a dependency between two items.
    /// </summary>
    [Serializable]
    public enum DependencyType
    {
        Scenario2TC,
        TestCase2NestedTestCase,
        TestCase2ReferencedTestCase,
        TestScenarioToTestCase,
        ScriptUtilityScript,
        REQ_CHILD_OF,
        STEPUTILIZESSCRIPT,
        ItemUsesScript,
        IsCausedBy,
        AdditionalScript,
        CopiedFrom,
        NewerVersion,
        Duplication,
    }
}
