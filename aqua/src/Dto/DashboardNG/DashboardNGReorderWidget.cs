/*
 * Request to move one widget to a new position.
 */
using System;

namespace aqua.Dto.DashboardNG
{
    [Serializable]
    public class DashboardNGReorderWidget
    {
        public virtual int WidgetId { get; set; }
        public virtual int NewPosition { get; set; }
    }
}
