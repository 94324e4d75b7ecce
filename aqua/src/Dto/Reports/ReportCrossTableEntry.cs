using System;

namespace aqua.Dto.Reports
{
    /// <summary>
    /// One cell of a report's cross table: an item of the report and a related item (by dependency) of another
    /// item type. Where the report holds only the number of related items of a type, the entry carries that
    /// number and no related item.
    /// </summary>
    [Serializable]
    public class ReportCrossTableEntry
    {
        public virtual int ItemId { get; set; }
        public virtual string ItemFormattedId { get; set; }
        public virtual string ItemName { get; set; }

        public virtual ObjectType RelatedObjectType { get; set; }

        /// <summary>
        /// The related item; 0 in an entry that only counts.
        /// </summary>
        public virtual int RelatedItemId { get; set; }
        public virtual string RelatedItemFormattedId { get; set; }
        public virtual string RelatedItemName { get; set; }

        /// <summary>
        /// Number of related items of <see cref="RelatedObjectType"/> the entry stands for (1 for an entry with a
        /// related item).
        /// </summary>
        public virtual int Count { get; set; }
    }
}
