using System;
using aqua.Dto.UserView;

namespace aqua.Dto.Dashboard
{
    [Serializable]
    public class DashboardChartDefinition : ChartDefinition
    {
        public virtual string Title { get; set; }
        public virtual GalleryChartDefinition BasedOnGalleryChartDefinition { get; set; }
        /// <summary>The cell of the dashboard the chart is placed in.</summary>
        public virtual int ChartColumn { get; set; }
        public virtual int ChartRow { get; set; }
    }
}
