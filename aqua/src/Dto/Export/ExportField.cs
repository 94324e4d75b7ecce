/*
 * Base export column; ExportPropField adds a property name and ExportSpecialField adds a special
 * type.
 */
using System;

namespace aqua.Dto.Export
{
    [Serializable]
    public class ExportField
    {
        /// <summary>A column of an export.</summary>
        public virtual int Id { get; set; }
        public virtual ObjectType ObjectType { get; set; }
        public virtual string DisplayName { get; set; }
    }
}
