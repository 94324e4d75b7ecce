using System;
using aqua.Dto.Reports.Store;

namespace aqua.Dto.Reports
{
    [Serializable]
    public class DefectReportOptions : BaseObjectReportOptions
    {
        /// <summary>
        /// Whether the executions related to each defect are included.
        /// </summary>
        public virtual bool IncludeRelatedExecutions { get; set; }
    }
}
