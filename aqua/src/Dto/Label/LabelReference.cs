using System;

namespace aqua.Dto.Label
{
    [Serializable]
    public class LabelReference
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        /// <summary>A super label groups sub labels and cannot be attached itself.</summary>
        public virtual bool IsSuperLabel { get; set; }
    }
}
