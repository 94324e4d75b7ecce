using System;
using aqua.DashboardNG.Widget;

namespace aqua.Dto.DashboardNG
{
    [Serializable]
    public class DashboardNGWidgetModel
    {
        /// <summary>What a widget shows: the specification its data loader works from.</summary>
        public virtual BaseWidgetDataSpecification DataSpecification { get; set; }
    }
}
