using System;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// Whether a requirement in a report is covered by tests (test cases or test scenarios depending on it).
    /// </summary>
    [Serializable]
    public enum RequirementCoverage
    {
        NotCovered = 0,
        Covered = 1,
    }
}
