using System;
using aqua.DashboardNG.Widget.Data;

namespace aqua.DashboardNG.Widget
{
    /// <summary>
    /// A widget that shows its own HTML content; it has no data to load.
    /// </summary>
    [Serializable]
    public class HtmlContentWidgetData : BaseWidgetData
    {
    }
}
