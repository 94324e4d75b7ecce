/*
 * Collects relations between items, either one level for a single item or several levels outward.
 * Each end of every relation is marked with whether the current user may view it. The deep search
 * calls the single-level lookup for the items found in the previous level. It only follows ends
 * the user may view, so permission results decide how far the search spreads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.Dto.RightsManagement;
using aqua.Dto.Relations;
using aqua.Utils;

namespace aqua.BusinessLogic.ServerSide
{
    public class ServerRelationManager
    {
        /// <summary>
        /// Works breadth-first, with each pass of the loop exploring one level. A depth of 0
        /// returns an empty list, and a depth of 1 returns only the starting item's relations. A
        /// null _maxItemsPerType means no limit.
        /// </summary>
        public static IList<UnifiedRelation> GetUnifiedRelationsDeep(UnifiedRelationItemType _itemType, string _id, int _depth, int? _maxItemsPerType, UserRightsInCustomer _userRights)
        {
            List<UnifiedRelation> allRelations = new List<UnifiedRelation>();

            var lastLevelRelationIds = new HashSet<string>(); //optimization, not to reload relations which were already loaded in the last iteration

            var idsToExplore = new List<Tuple<UnifiedRelationItemType, string>>
            {
                Tuple.Create(_itemType, _id)
            };

            for (int i = 0; i < _depth; i++)
            {
                var currentRelations = new List<UnifiedRelation>();

                // A type whose group holds more ids than _maxItemsPerType is skipped entirely for
                // this level, not trimmed. With a limit of 10, eleven ids of one type yield no
                // relations of that type, while other types still load.
                foreach (var group in idsToExplore.GroupBy(t => t.Item1)
                    .Where(g => !_maxItemsPerType.HasValue || g.Count() <= _maxItemsPerType.Value))
                {
                    foreach (var groupitem in group)
                    {

                        var rels = GetUnifiedRelations(groupitem.Item1, groupitem.Item2, _userRights);
                        foreach (var r in rels)
                        {
                            // Orients the relation relative to the item being explored. The
                            // next-level selection reads Reversed.Value, so it must be set by this
                            // point.
                            r.ShouldReverse(groupitem.Item2);
                            currentRelations.Add(r);
                        }
                    }
                }

                // Drops relations already returned in the previous level, such as the link back to
                // the item this one was reached from. Relations from levels before that are not
                // filtered here.
                currentRelations = currentRelations.Where(r => !lastLevelRelationIds.Contains(r.Id)).ToList();

                //Accumulate all relations
                allRelations.AddRange(currentRelations);

                //Prepare the next iteration
                idsToExplore = currentRelations.Select(r => r.Reversed.Value ? r.Source : r.Target).Where(ri => ri.CanView == PermissionCheckResult.Allowed).Select(ri => Tuple.Create(ri.ItemType, ri.Id)).Distinct().ToList();
                // The ids for the next level come from the far end of each new relation, kept only
                // when CanView is Allowed and de-duplicated. This set records the level just
                // added, for the filter above.
                lastLevelRelationIds = new HashSet<string>(currentRelations.Select(r => r.Id));
            }

            return allRelations;
        }

        public static IList<UnifiedRelation> GetUnifiedRelations(UnifiedRelationItemType _itemType, string _id, UserRightsInCustomer _userRights)
        {
            // Builds each relation from its database row, then sets CanView on the Source and
            // Target objects the constructor created. The nested initializer assigns into those
            // existing objects; it does not replace them.
            return aqua.DataAccess.RelationDataManager.GetUnifiedRelationsForBaseObject(_itemType, _id).Select(dbRel =>
                new UnifiedRelation(dbRel)
                {
                    Source =
                    {
                        CanView = CanViewRelationItem(dbRel.Source, _userRights)
                    },
                    Target =
                    {
                        CanView = CanViewRelationItem(dbRel.Target, _userRights)
                    }
                }).ToList();
        }

        private static PermissionCheckResult CanViewRelationItem(UnifiedRelationItemDb _relationItem, UserRightsInCustomer _userRights)
        {
            // A base object is checked against its own project and folder. Without both ids, the
            // result falls through to NotDefined.
            if (UnifiedRelationUtils.IsBaseObject(_relationItem.ItemType))
            {
                if (_relationItem.ProjectId.HasValue && _relationItem.FolderId.HasValue)
                {
                    return _userRights.AllowViewContent(_relationItem.ProjectId.Value, _relationItem.FolderId.Value, UnifiedRelationUtils.ToObjectType(_relationItem.ItemType));
                }
            }
            else if (UnifiedRelationUtils.IsExecution(_relationItem.ItemType))
            {
                // An execution end may be visible through its execution folder or through a
                // planning in another project and folder. The available checks are merged with
                // UserRightsContainer.Or, and the result stays NotDefined when neither pair of ids
                // is present.
                var result = PermissionCheckResult.NotDefined;
                if (_relationItem.ProjectId.HasValue && _relationItem.FolderId.HasValue)
                {
                    result = UserRightsContainer.Or(new[] { result, _userRights.AllowViewContent(_relationItem.ProjectId.Value, _relationItem.FolderId.Value, ObjectType.Execution) });
                }
                if (_relationItem.OtherProjectId.HasValue && _relationItem.OtherFolderId.HasValue)
                {
                    result = UserRightsContainer.Or(new[] { result, _userRights.AllowViewContent(_relationItem.OtherProjectId.Value, _relationItem.OtherFolderId.Value, ObjectType.Planning) });
                }
                return result;
            }
            else if (UnifiedRelationUtils.IsExternal(_relationItem.ItemType))
            {
                // External items carry no project and folder, so they are always visible.
                return PermissionCheckResult.Allowed;
            }
            return PermissionCheckResult.NotDefined;
        }
    }
}
