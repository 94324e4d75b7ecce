using System;
using aqua.DashboardNG.Widget.Data;
using aqua.Dto.Dashboard;

namespace aqua.DashboardNG.Widget
{
    /// <summary>
    /// Payload of a chart widget. It fits into TransferDashboardNG.Data, which holds
    /// BaseWidgetData.
    /// </summary>
    [Serializable]
    public class ChartWidgetData : BaseWidgetData
    {
        public ChartData ChartData { get; set; }
    }
}
