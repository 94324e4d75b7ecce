using System;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.Reports
{
    [Serializable]
    public enum FilterTarget
    {
        /// <summary>Which items a report filter applies to.</summary>
        BaseObject,
        TestJobExecution,
    }
}
