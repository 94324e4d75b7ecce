using System;

namespace aqua.DataAccess
{
    /// <summary>
    /// A project a user marked as favourite (persisted, one row per user and project).
    /// </summary>
    [Serializable]
    public class ProjectFavourite
    {
        public virtual int Id { get; set; }

        public virtual int UserId { get; set; }

        public virtual int ProjectId { get; set; }
    }
}
