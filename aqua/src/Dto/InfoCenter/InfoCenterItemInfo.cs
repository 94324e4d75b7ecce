/*
 * A lighter view of an info center entry without its content and version. It adds a validity
 * window, ValidFrom and ExpiryDate, both nullable.
 */
using System;

namespace aqua.Dto.InfoCenter
{
    [Serializable]
    public class InfoCenterItemInfo
    {
        public virtual int Id { get; set; }
        public virtual int? ProjectId { get; set; }
        public virtual string LangId { get; set; }
        public virtual int Priority { get; set; }
        public virtual string HashCode { get; set; }
        public virtual DateTime? ValidFrom { get; set; }
        public virtual DateTime? ExpiryDate { get; set; }
    }
}
