using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Reports.Store;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// The test case part of a report.
    /// </summary>
    [Serializable]
    public class TestCaseReport : BaseObjectReport
    {
        public virtual List<TestCaseReportItem> TestCases { get; set; } = new List<TestCaseReportItem>();

        public override IEnumerable<BaseObjectReportItem> GetItems()
        {
            return TestCases ?? Enumerable.Empty<BaseObjectReportItem>();
        }

        /// <summary>
        /// Number of test cases per last run status (statuses without test cases left out); filled by
        /// <see cref="GenerateSummaryLists"/>.
        /// </summary>
        public virtual List<ReportSummaryEntry> RunStatusSummary { get; protected set; }

        /// <summary>
        /// Builds the summary lists of the test cases (and the cross table with the related items).
        /// </summary>
        public virtual void GenerateSummaryLists()
        {
            RunStatusSummary = (TestCases ?? new List<TestCaseReportItem>())
                .GroupBy(tc => tc.TestCase.LastExecutionStatus)
                .OrderBy(g => g.Key)
                .Select(g => new ReportSummaryEntry { Status = g.Key, Count = g.Count() })
                .ToList();
            GenerateCrossTable();
        }
    }
}
