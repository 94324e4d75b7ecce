using System;

namespace aqua.Dto.Export
{
    [Serializable]
    public class ExportSpecialField : ExportField
    {
        /// <summary>A column holding a special part (test steps, enclosures, attachments, ...).</summary>
        public virtual SpecialFieldType Type { get; set; }
    }
}
