using System;

namespace aqua.Dto.UserView
{
    /// <summary>
    /// A user view a user marked as favorite in a project.
    /// </summary>
    [Serializable]
    public class UserViewFavorite
    {
        public virtual int Id { get; set; }

        public virtual int UserViewId { get; set; }

        public virtual int OwnerId { get; set; }

        public virtual int ProjectId { get; set; }

        public virtual UserViewFavorite GetTransientCopy()
        {
            UserViewFavorite copy = (UserViewFavorite)MemberwiseClone();
            copy.Id = 0;
            return copy;
        }
    }
}
