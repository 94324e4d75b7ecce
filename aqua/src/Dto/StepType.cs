using System;

namespace aqua.Dto
{
    /// <summary>
    /// Kind of a test step. A step is either a manual step (the import also calls it a normal
    /// step), a condition, or a call of a nested test case.
    /// </summary>
    [Serializable]
    public enum StepType
    {
        MANUAL = 0,
        Condition = 1,
        TEST_CASE = 2,
        Normal = MANUAL,
        Step = MANUAL,
        TestCase = TEST_CASE,
    }
}
