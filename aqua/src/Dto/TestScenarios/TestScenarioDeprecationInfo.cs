using System;

namespace aqua.Dto.TestScenarios
{
    /// <summary>
    /// How a client's copy of a test scenario compares with the stored one.
    /// </summary>
    [Serializable]
    public enum TestScenarioDeprecationInfo
    {
        Structure,
        LastExecution,
        OK,
    }
}
