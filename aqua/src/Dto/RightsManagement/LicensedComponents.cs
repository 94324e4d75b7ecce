/*
 * Flags for licensed modules; each value is a separate bit, so several can be combined with OR.
 */
using System;

namespace aqua.Dto.RightsManagement
{
    [Flags()]
    public enum LicensedComponents
    {
        None = 0,
        RequirementManagement = 1,
        TestManagement = 2,
        DefectTracking = 4,
        ProjectPlanning = 1 << 12, //4096
        Agile = 1 << 13            //8192
    }
}
