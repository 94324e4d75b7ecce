/*
 * Rewrites a one-dimensional chart's counted data in place.
 */
using System;

namespace aqua.Dto.Dashboard.PostProcessor
{
    public interface IOneDimensionalChartDataPostProcessor
    {
        void PostProcess(OneDimensionalChartData _data);
    }
}
