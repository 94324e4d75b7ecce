using System;

namespace aqua.Dto.Agile
{
    /// <summary>
    /// An item planned into a sprint, as the sprint board shows it.
    /// </summary>
    [Serializable]
    public class SprintItemData
    {
        public SprintItemData()
        {
        }

        public SprintItemData(aquaThinBaseObject _item)
        {
            Id = _item.Id;
            ObjectType = _item.ObjectType;
            Name = _item.Name;
            Status = _item.Status;
            AssignedToId = _item.AssignedTo != null ? _item.AssignedTo.Id : (int?)null;
        }

        public virtual int Id { get; set; }

        public virtual ObjectType ObjectType { get; set; }

        public virtual string Name { get; set; }

        /// <summary>
        /// Id of the status value.
        /// </summary>
        public virtual int Status { get; set; }

        public virtual int? AssignedToId { get; set; }
    }
}
