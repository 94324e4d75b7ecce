using System;

namespace aqua.Dto.Relations
{
    /// <summary>
    /// A stored relation between two items (or an item and an external item), by their ids as text.
    /// </summary>
    [Serializable]
    public class Relation
    {
        public virtual RelationItemType SourceType { get; set; }

        public virtual RelationItemType TargetType { get; set; }

        public virtual RelationType RelationType { get; set; }

        public virtual int Id { get; set; }

        public virtual string TargetExtraInfo { get; set; }

        public virtual string SourceExtraInfo { get; set; }

        public virtual string SourceId { get; set; }

        public virtual string TargetId { get; set; }
    }
}
