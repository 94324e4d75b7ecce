/*
 * Short form of a label: id, name, version and project; Label and LabelWithSubLabels hold their
 * sub labels in this form.
 */
using System;

namespace aqua.Dto.Label
{
    [Serializable]
    public class LabelInfo
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual int Version { get; set; }
        public virtual int ProjectId { get; set; }
    }
}
