using System;
using aqua.Dto.Relations.Variants;

namespace aqua.Dto.Relations
{
    /// <summary>
    /// A relation of an item as the client shows it: both ends with the user's view rights, and
    /// its direction as seen from the item it was loaded for.
    /// </summary>
    [Serializable]
    public class UnifiedRelation
    {
        public UnifiedRelation()
        {
            Source = new UnifiedRelationItemDb();
            Target = new UnifiedRelationItemDb();
        }

        public UnifiedRelation(UnifiedRelationDb _dbRelation)
        {
            Id = _dbRelation.Id;
            DependencyType = _dbRelation.DependencyType;
            RelationType = _dbRelation.RelationType;
            Source = _dbRelation.Source ?? new UnifiedRelationItemDb();
            Target = _dbRelation.Target ?? new UnifiedRelationItemDb();
        }

        public virtual string Id { get; set; }

        public virtual DependencyType? DependencyType { get; set; }

        public virtual RelationType? RelationType { get; set; }

        public virtual UnifiedRelationItemDb Source { get; set; }

        public virtual UnifiedRelationItemDb Target { get; set; }

        /// <summary>
        /// True if the item the relation was loaded for is its target; null until
        /// <see cref="ShouldReverse"/> was called.
        /// </summary>
        public virtual bool? Reversed { get; set; }

        /// <summary>
        /// Orients the relation from the item with the given id: reversed if that item is the
        /// target, not the source.
        /// </summary>
        public virtual void ShouldReverse(string _itemId)
        {
            Reversed = Source.Id != _itemId && Target.Id == _itemId;
        }
    }
}
