/*
 * Declares relation lookup, creation and removal handling for typed relations between items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Linq;
using aqua.Dto.Relations;
using aqua.Dto.Relations.Variants;

namespace aqua.DataAccess
{
    /// <summary>
    /// Relations between items, implemented by RelationDataManager.
    /// </summary>
    public interface IRelationDataManager
    {
        /// <summary>
        /// Source ids are strings, not ints, and are matched together with a relation type and a
        /// source item type.
        /// </summary>
        IList<Relation> GetRelationsBySource(RelationType relationType, RelationItemType sourceType, IList<string> sourceIds);
        /// <summary>
        /// Returns an int rather than the Relation.
        /// </summary>
        int CreateRelationOrSkip(Relation newRelation);
        void OnRelationRemoved(Relation relation);
    }
}
