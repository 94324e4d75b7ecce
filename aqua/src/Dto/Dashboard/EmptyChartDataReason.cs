/*
 * Why a chart got EmptyChartData; Unknown is the default value.
 */
using System;

namespace aqua.Dto.Dashboard
{
    [Serializable]
    public enum EmptyChartDataReason
    {
        Unknown,
        InvalidChartDefinition,
        InvalidFilter,
        NoAccess,
        ItemsDeleted,
    }
}
