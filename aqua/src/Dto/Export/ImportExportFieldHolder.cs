using System;

namespace aqua.Dto.Export
{
    [Serializable]
    public class ImportExportFieldHolder
    {
        /// <summary>A column of an import/export sheet: a property, a special column or a column of a sub item (test step, enclosure, test job).</summary>
        public virtual string Name { get; set; }
        public virtual string DisplayName { get; set; }
        /// <summary>Column index in the sheet.</summary>
        public virtual int Index { get; set; }
        public virtual bool IsSpecialField { get; set; }
        public virtual bool IsSubItemField { get; set; }
        /// <summary>For special and sub item columns: which part they belong to.</summary>
        public virtual ImportExportSpecialFieldType SpecialFieldType { get; set; }
        /// <summary>For sub item columns: how the value is written.</summary>
        public virtual SubitemFieldType SubitemFieldType { get; set; }
    }
}
