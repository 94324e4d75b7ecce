/*
 * Date buckets that a date-time chart axis can use.
 */
using System;

namespace aqua.Dto.Dashboard.PostProcessor
{
    [Serializable]
    public enum ChartScaleDateTime
    {
        Day,
        Week,
        Month,
    }
}
