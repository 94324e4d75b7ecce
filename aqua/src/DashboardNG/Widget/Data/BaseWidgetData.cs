using System;

namespace aqua.DashboardNG.Widget.Data
{
    /// <summary>
    /// The data shown by one dashboard widget; the subclasses hold the data of each widget kind.
    /// </summary>
    [Serializable]
    public class BaseWidgetData
    {
        public int WidgetId { get; set; }
    }
}
