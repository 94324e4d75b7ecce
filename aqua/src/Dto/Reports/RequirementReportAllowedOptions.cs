/*
 * Requirement counterpart of the shared allowed report options, with no options of its own.
 */
using System;

namespace aqua.Dto.Reports
{
    [Serializable]
    public class RequirementReportAllowedOptions : BaseObjectReportAllowedOptions
    {

    }
}
