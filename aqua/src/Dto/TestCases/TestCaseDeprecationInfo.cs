using System;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// How a client's copy of a test case compares with the stored one.
    /// </summary>
    [Serializable]
    public enum TestCaseDeprecationInfo
    {
        /// <summary>The copy is current.</summary>
        Uptodate = 0,
        /// <summary>Only the last-execution information changed.</summary>
        UpdateExecInfo = 1,
        /// <summary>The test case itself changed.</summary>
        UpdateAll = 2,
    }
}
