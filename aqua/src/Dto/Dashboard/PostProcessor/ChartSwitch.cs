/*
 * Keys used in ChartDefinition.AdditionalOptions, such as XAxisScale.
 */
using System;

namespace aqua.Dto.Dashboard.PostProcessor
{
    [Serializable]
    public enum ChartSwitch
    {
        XAxisScale,
        GroupByScale,
    }
}
