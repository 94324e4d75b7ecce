using System;

namespace aqua.Dto.Export
{
    [Serializable]
    public class DisplayNameHolder
    {
        /// <summary>A property name with the name shown for it (column header).</summary>
        public virtual string Name { get; set; }
        public virtual string DisplayName { get; set; }
    }
}
