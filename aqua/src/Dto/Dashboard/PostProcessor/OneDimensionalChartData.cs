/*
 * Chart data as one count per group-by value, which a post processor may rewrite.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.Dashboard.PostProcessor
{
    [Serializable]
    public class OneDimensionalChartData : ChartData
    {
        public virtual IList<OneDimensionalDataElement> Data { get; set; }
    }
}
