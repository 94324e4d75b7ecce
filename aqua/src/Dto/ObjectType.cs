using System;

namespace aqua.Dto
{
    /// <summary>
    /// The kind of an item. Persisted as its number, so new values are only appended.
    /// </summary>
    [Serializable]
    public enum ObjectType
    {
        Undefined = 0,
        TestCase = 1,
        Defect = 2,
        Requirement = 3,
        TestScenario = 4,
        Script = 5,
        ProjectPlan = 6,
        CollAnalysis = 7,
        Analysis = 8,
        PPReport = 9,
        Meeting = 10,
        Default = 11,
        DefectPool = 12,
        TestIssue = 13,
        TestSpecSpan = 14,
        TestJobExecution = 15,
        ComponentMatrix = 16,
        Simulation = 17,
        CodeReview = 18,
        Media = 19,
        Phase = 20,
        TestScenarioDefinition = 21,
        NoDevOps = 22,
        Execution = 23,
        Planning = 24,
        DataFile = 25,
        Issue = 26,
    }
}
