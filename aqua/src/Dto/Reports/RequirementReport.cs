/*
 * Holds the requirement items of a report and hands them to the shared report logic through
 * GetItems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Reports.Store;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// The requirement part of a report.
    /// </summary>
    [Serializable]
    public class RequirementReport : BaseObjectReport
    {
        public virtual List<RequirementReportItem> Requirements { get; set; } = new List<RequirementReportItem>();

        public override IEnumerable<BaseObjectReportItem> GetItems()
        {
            // A null list is read as no items, so walking the items, setting the resolver or
            // building the cross table does not throw.
            return Requirements ?? Enumerable.Empty<BaseObjectReportItem>();
        }
    }
}
