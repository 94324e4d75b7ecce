using System;
using aqua.Utils;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// One line of a summary list of a report: how many items of the report have a run status.
    /// </summary>
    [Serializable]
    public class ReportSummaryEntry
    {
        public virtual TestCaseRunStatus Status { get; set; }

        public virtual string StatusName
        {
            get { return TypeStringHelper.GetName(Status); }
        }

        public virtual int Count { get; set; }
    }
}
