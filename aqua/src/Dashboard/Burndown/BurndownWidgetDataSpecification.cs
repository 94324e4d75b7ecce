using System;
using aqua.DashboardNG.Widget;

namespace aqua.Dashboard.Burndown
{
    /// <summary>
    /// A burndown chart widget of a sprint.
    /// </summary>
    [Serializable]
    public class BurndownWidgetDataSpecification : BaseWidgetDataSpecification
    {
        public int SprintId { get; set; }
    }
}
