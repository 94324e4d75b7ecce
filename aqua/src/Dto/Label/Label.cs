using System;
using System.Collections.Generic;

namespace aqua.Dto.Label
{
    [Serializable]
    public class Label
    {
        public virtual int Id { get; set; }
        public virtual int Version { get; set; }
        public virtual int ProjectId { get; set; }
        public virtual string Name { get; set; }
        /// <summary>Item types the label can be attached to.</summary>
        public virtual ObjectTypeMask TypeMask { get; set; }
        /// <summary>Labels grouped under this super label.</summary>
        public virtual IList<LabelInfo> SubLabels { get; set; }
    }
}
