using System;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// Which parts of a test case to load with it; combined as flags.
    /// </summary>
    [Serializable]
    [Flags]
    public enum TestCaseInitializationInfo
    {
        NONE = 0,
        TestSteps = 1,
        ExecutionDefaults = 2,
        MindMaps = 4,
        LinkedObjectsIds = 8,
        /// <summary>Only the headers of the related test data (no content).</summary>
        RelatedParametersAsHeadersOnly = 16,
        All = TestSteps | ExecutionDefaults | MindMaps | LinkedObjectsIds,
    }
}
