using System;
using aqua.Dto.UserView;

namespace aqua.Dto.Dashboard
{
    [Serializable]
    public class DashboardChartDefinition : ChartDefinition
    {
        public virtual string Title { get; set; }
        public virtual GalleryChartDefinition BasedOnGalleryChartDefinition { get; set; }
    }
}
