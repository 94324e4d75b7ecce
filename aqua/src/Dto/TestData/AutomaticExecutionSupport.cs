using System;

namespace aqua.Dto.TestData
{
    /// <summary>
    /// How many of the steps of a test case can run automatically.
    /// </summary>
    [Serializable]
    public enum AutomaticExecutionSupport
    {
        NONE = 0,
        PARTIAL = 1,
        ALL = 2,
    }
}
