/*
 * Rewrites a two-dimensional chart's counted data in place.
 */
using System;

namespace aqua.Dto.Dashboard.PostProcessor
{
    public interface ITwoDimensionalChartDataPostProcessor
    {
        void PostProcess(TwoDimensionalChartData _data);
    }
}
