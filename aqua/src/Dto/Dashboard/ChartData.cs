/*
 * Empty base type for the computed data of one dashboard chart.
 */
using System;

namespace aqua.Dto.Dashboard
{
    [Serializable]
    public class ChartData
    {

    }
}
