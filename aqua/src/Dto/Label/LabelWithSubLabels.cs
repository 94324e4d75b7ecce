/*
 * A label with the short forms of its sub labels, without the version and type mask that Label
 * carries.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.Label
{
    [Serializable]
    public class LabelWithSubLabels
    {
        public virtual int Id { get; set; }
        public virtual int ProjectId { get; set; }
        public virtual string Name { get; set; }
        public virtual IList<LabelInfo> SubLabels { get; set; }
    }
}
