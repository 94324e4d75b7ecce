/*
 * Marks one dashboard as a favourite of one user, by ids only.
 */
using System;

namespace aqua.Dto.DashboardNG
{
    [Serializable]
    public class DashboardNGFavourite
    {
        public virtual int Id { get; set; }
        public virtual int DashboardNGId { get; set; }
        public virtual int UserId { get; set; }
    }
}
