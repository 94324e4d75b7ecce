using System;

namespace aqua.Dto
{
    /// <summary>
    /// Whether an execution is run by a tester or by an agent.
    /// </summary>
    [Serializable]
    public enum TestJobExecutionType
    {
        Manual,
        Automated,
    }
}
