using System;

namespace aqua.Dto.UserView
{
    /// <summary>
    /// A gallery chart a user marked as favorite in a project.
    /// </summary>
    [Serializable]
    public class GalleryChartDefinitionFavorite
    {
        public virtual int Id { get; set; }

        public virtual int GalleryChartDefinitionId { get; set; }

        public virtual int OwnerId { get; set; }

        public virtual int ProjectId { get; set; }

        public virtual GalleryChartDefinitionFavorite GetTransientCopy()
        {
            GalleryChartDefinitionFavorite copy = (GalleryChartDefinitionFavorite)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }
    }
}
