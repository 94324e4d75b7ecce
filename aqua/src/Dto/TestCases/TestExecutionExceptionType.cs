using System;

namespace aqua.Dto.TestCases
{
    /// <summary>
    /// Why an execution could not be saved or started.
    /// </summary>
    [Serializable]
    public enum TestExecutionExceptionType
    {
        ExecutingFinalizedTests,
    }
}
