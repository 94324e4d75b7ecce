/*
 * Holds a report's defect items and gives them to the shared report code, through GetItems, as
 * base object report items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Reports.Store;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// The defect part of a report.
    /// </summary>
    [Serializable]
    public class DefectReport : BaseObjectReport
    {
        public virtual List<DefectReportItem> Defects { get; set; } = new List<DefectReportItem>();

        public override IEnumerable<BaseObjectReportItem> GetItems()
        {
            // If Defects was set to null, an empty sequence is returned, so callers can always
            // enumerate.
            return Defects ?? Enumerable.Empty<BaseObjectReportItem>();
        }
    }
}
