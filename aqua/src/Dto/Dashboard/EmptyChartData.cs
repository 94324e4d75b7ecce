/*
 * Chart data that stands for no result and carries its Reason, which defaults to Unknown.
 */
using System;

namespace aqua.Dto.Dashboard
{
    [Serializable]
    public class EmptyChartData : ChartData
    {
        public EmptyChartData() { }

        public EmptyChartData(EmptyChartDataReason _reason)
        {
            Reason = _reason;
        }

        public virtual EmptyChartDataReason Reason { get; set; }
    }
}
