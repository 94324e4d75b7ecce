/*
 * Adds no options of its own; defects use the shared set.
 */
using System;

namespace aqua.Dto.Reports
{
    [Serializable]
    public class DefectReportAllowedOptions : BaseObjectReportAllowedOptions
    {

    }
}
