using System;
using aqua.Dto.Agile;

namespace aqua.Dto.SimpleHistory
{
    [Serializable]
    public class ItemSimpleHistory
    {
        /// <summary>The state of an item at one time, for burndown charts.</summary>
        public ItemSimpleHistory() { }

        public ItemSimpleHistory(aquaThinBaseObject _item)
        {
            ItemId = _item.Id;
            CreationDate = DateTime.Now;
            SprintId = _item.Sprint?.Id;
            InRecycleBin = _item.InRecycleBin;
            Status = _item.Status;
        }

        public virtual int Id { get; set; }
        public virtual int ItemId { get; set; }
        public virtual DateTime CreationDate { get; set; }
        public virtual int? SprintId { get; set; }
        public virtual bool InRecycleBin { get; set; }
        /// <summary>Field value id of the item's status.</summary>
        public virtual int Status { get; set; }
        public virtual decimal Points { get; set; }
    }
}
