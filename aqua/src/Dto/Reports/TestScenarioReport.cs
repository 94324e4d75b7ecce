/*
 * Holds a report's test scenario items and exposes them through the base report's item
 * enumeration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Reports.Store;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// The test scenario part of a report.
    /// </summary>
    [Serializable]
    public class TestScenarioReport : BaseObjectReport
    {
        public virtual List<TestScenarioReportItem> TestScenarios { get; set; } = new List<TestScenarioReportItem>();

        public override IEnumerable<BaseObjectReportItem> GetItems()
        {
            // Null-safe: a list set to null yields no items instead of throwing.
            return TestScenarios ?? Enumerable.Empty<BaseObjectReportItem>();
        }
    }
}
