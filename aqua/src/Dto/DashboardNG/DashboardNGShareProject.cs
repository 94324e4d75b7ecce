using System;

namespace aqua.Dto.DashboardNG
{
    [Serializable]
    public class DashboardNGShareProject
    {
        public virtual int Id { get; set; }
        public virtual int DashboardNGId { get; set; }
        /// <summary>Null: shared in every project.</summary>
        public virtual int? ProjectId { get; set; }
        /// <summary>Null: shared with every role.</summary>
        public virtual int? RoleId { get; set; }
    }
}
