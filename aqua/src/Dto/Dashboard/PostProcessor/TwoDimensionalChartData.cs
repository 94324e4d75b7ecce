/*
 * Chart data as counts per pair of x-axis value and group-by value.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.Dashboard.PostProcessor
{
    [Serializable]
    public class TwoDimensionalChartData : ChartData
    {
        public virtual IList<TwoDimensionalDataElement> Data { get; set; }
    }
}
