using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.Export
{
    [Serializable]
    public class ImportExportObjectTypeOptions
    {
        /// <summary>Which items of one type an export takes: those of the folder, or the given ids (or both).</summary>
        public virtual ObjectType ObjectType { get; set; }
        public virtual bool GetItemsByFolder { get; set; }
        public virtual int[] ItemIds { get; set; }
        /// <summary>The columns of the item type's sheet.</summary>
        public virtual IList<ImportExportFieldHolder> Fields { get; set; } = new List<ImportExportFieldHolder>();

        /// <summary>Adds ids not yet listed.</summary>
        public virtual void AddItemIds(int[] _ids)
        {
            ItemIds = (ItemIds ?? new int[0]).Union(_ids ?? new int[0]).ToArray();
        }
    }
}
