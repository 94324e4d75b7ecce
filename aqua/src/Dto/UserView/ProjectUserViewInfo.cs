using System;
using System.Collections.Generic;

namespace aqua.Dto.UserView
{
    /// <summary>
    /// The user views a user can use in a project and those he marked as favorite.
    /// </summary>
    [Serializable]
    public class ProjectUserViewInfo
    {
        public ProjectUserViewInfo()
        {
        }

        public ProjectUserViewInfo(int _projectId, IList<UserView> _userViews, IList<UserViewFavorite> _favorites)
        {
            ProjectId = _projectId;
            UserViews = _userViews ?? new List<UserView>();
            Favorites = _favorites ?? new List<UserViewFavorite>();
        }

        public virtual int ProjectId { get; set; }

        public virtual IList<UserView> UserViews { get; set; }

        public virtual IList<UserViewFavorite> Favorites { get; set; }
    }
}
