using System;

namespace aqua.Dto.Export
{
    [Serializable]
    public class ExportPropField : ExportField
    {
        /// <summary>A column holding an item property.</summary>
        public virtual string Name { get; set; }
    }
}
