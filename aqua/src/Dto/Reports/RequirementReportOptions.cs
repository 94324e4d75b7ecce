/*
 * Options of a requirement report; it adds nothing to the shared item-type options.
 */
using System;
using aqua.Dto.Reports.Store;

namespace aqua.Dto.Reports
{
    [Serializable]
    public class RequirementReportOptions : BaseObjectReportOptions
    {
    }
}
