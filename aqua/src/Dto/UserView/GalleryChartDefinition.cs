using System;
using aqua.Dto.Dashboard;
using aqua.Dto.Interfaces;

namespace aqua.Dto.UserView
{
    /// <summary>
    /// A chart of the chart gallery of a project: private to its owner or public.
    /// </summary>
    [Serializable]
    public class GalleryChartDefinition : ChartDefinition, IPublishableElement
    {
        public virtual int OwnerId { get; set; }

        public virtual int ProjectId { get; set; }

        public virtual bool IsPublic { get; set; }

        /// <summary>
        /// Whether the current user marked the chart as favorite (filled when read, not stored).
        /// </summary>
        public virtual bool IsFavorite { get; set; }
    }
}
