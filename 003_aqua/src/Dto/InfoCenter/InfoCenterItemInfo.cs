using System;

namespace aqua.Dto.InfoCenter
{
    [Serializable]
    public class InfoCenterItemInfo
    {
        public virtual int Id { get; set; }
        public virtual int ProjectId { get; set; }
        public virtual string HashCode { get; set; }
    }
}
