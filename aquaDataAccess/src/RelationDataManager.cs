/*
 * Reads and writes Relation rows, which link two items, each given by a RelationItemType and a
 * string id. It also builds a combined list of an item's dependencies, defect links and external
 * links for display. Each IRelationDataManager member forwards to the static method of the same
 * name, so interface callers and static callers reach the same code. Deleting relations through
 * DeleteRelationOnItemRemoval calls OnRelationRemoved for each row. That step clears a test job
 * execution's defect flag once its last defect relation is gone. All work runs on the current
 * NHibernate session without opening a transaction.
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
    public class RelationDataManager : IRelationDataManager
    {
        /// <summary>
        /// Gets the relations.
        /// </summary>
        /// <param name="relationType">Type of the relation.</param>
        /// <param name="sourceType">Type of the source.</param>
        /// <param name="sourceId">The source id.</param>
        public static IList<Relation> GetRelations(RelationType relationType, RelationItemType sourceType , string sourceId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // The three Where calls are combined with AND, and the source id is compared as an
            // exact string.
            return session.QueryOver<Relation>()
                .Where(rel => rel.RelationType == relationType)
				.Where(rel => rel.SourceType == sourceType)
                .Where(rel => rel.SourceId == sourceId)
                .List<Relation>();
        }

        public static IList<Relation> GetRelationsBySource(RelationType relationType, RelationItemType sourceType, IList<string> sourceIds)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // The id list is copied into an array for the SQL IN restriction, matching any of the
            // given string ids.
            return session.QueryOver<Relation>()
                .Where(rel => rel.RelationType == relationType)
                .Where(rel => rel.SourceType == sourceType)
                .WhereRestrictionOn(rel => rel.SourceId).IsIn(sourceIds.ToArray())
                .List<Relation>();
        }

        IList<Relation> IRelationDataManager.GetRelationsBySource(RelationType relationType, RelationItemType sourceType, IList<string> sourceIds)
        {
            // Forwards to the static method so interface callers get the same query.
            return GetRelationsBySource(relationType, sourceType, sourceIds);
        }

        public static IList<Relation> GetRelationsByTarget(RelationType relationType, RelationItemType targetType, IList<string> targetIds)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // Mirror of GetRelationsBySource that matches the target type and target ids instead.
            return session.QueryOver<Relation>()
                .Where(rel => rel.RelationType == relationType)
                .Where(rel => rel.TargetType == targetType)
                .WhereRestrictionOn(rel => rel.TargetId).IsIn(targetIds.ToArray())
                .List<Relation>();
        }

        /// <summary>
        /// Creates the relation.
        /// </summary>
        /// <param name="newRelation">The new relation.</param>
        /// <returns>ID of the newly created relation</returns>
        public static int CreateRelationOrSkip(Relation newRelation)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            // Looks for a relation that equals the new one on all five identifying fields, and
            // expects at most one such row.
            Relation existing = session.QueryOver<Relation>()
                .Where(rel => rel.RelationType == newRelation.RelationType)
                .Where(rel => rel.SourceType == newRelation.SourceType)
                .Where(rel => rel.SourceId == newRelation.SourceId)
                .Where(rel => rel.TargetType == newRelation.TargetType)
                .Where(rel => rel.TargetId == newRelation.TargetId)
                .SingleOrDefault<Relation>();

            if (existing == null)
            {
                // Save assigns the new relation its Id, which is returned. If a match already
                // exists, newRelation is left unsaved and the existing Id is returned.
                session.Save(newRelation);
                return newRelation.Id;
            }
            return existing.Id;
        }

        int IRelationDataManager.CreateRelationOrSkip(Relation newRelation)
        {
            return CreateRelationOrSkip(newRelation);
        }

        /// <summary>
        /// Deletes the relations that had record removed on one end.
        /// Caution - this method has side effects
        /// </summary>
        /// <param name="itemType">Type of the item.</param>
        /// <param name="itemId">The item id.</param>
        public static void DeleteRelationOnItemRemoval(RelationItemType itemType, string itemId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            IList<Relation> relations = session.QueryOver<Relation>()
                .Where(rel => rel.SourceType == itemType && rel.SourceId == itemId || rel.TargetType == itemType && rel.TargetId == itemId)
                .List<Relation>();
            foreach (Relation relation in relations)
            {
                session.Delete(relation);
                // Runs after each delete, so side effects such as clearing a defect flag follow
                // every removed relation.
                OnRelationRemoved(relation);
            }
        }

        //caution - this method has side effects
        public static void OnRelationRemoved(Relation relation)
        {
            // Only defect-to-execution relations have a side effect. Their SourceId is parsed as
            // the test execution id, and int.Parse throws if it is not numeric.
            if (relation.RelationType == RelationType.DefectTestJobExecution)
            {
                int testExecutionId = int.Parse(relation.SourceId);
                // The execution's flag is cleared only when no relation of this type remains with
                // that execution as its source.
                if (GetRelationsBySource(RelationType.DefectTestJobExecution, RelationItemType.TestJobExecution, new string[] { testExecutionId.ToString() }).Count == 0)
                {
                    TestScenarioDataManager.SetTestJobExecutionHasDefect(testExecutionId, false);
                }
            }
        }

        void IRelationDataManager.OnRelationRemoved(Relation relation)
        {
            OnRelationRemoved(relation);
        }

        /// <summary>
        /// Gets relations between defect and test job executions
        /// </summary>
        public static IList<RelationDefectTJE> GetDefectsRelatedToExecution(int testJobExecutioinId)
        {
            // The execution is the source side of a defect relation, so relations are looked up by
            // source and each is wrapped in RelationDefectTJE.
            return GetRelationsBySource(RelationType.DefectTestJobExecution, RelationItemType.TestJobExecution, new string[] { testJobExecutioinId.ToString() }).Select(rel => new RelationDefectTJE(rel)).ToList();
        }

        /// <summary>
        /// Gets relations between defect and test job executions
        /// </summary>
        public static IList<RelationDefectTJE> GetExecutionsRelatedToDefect(int defectId)
        {
            // The defect is the target side, so the lookup goes by target with the Defect item
            // type.
            return GetRelationsByTarget(RelationType.DefectTestJobExecution, RelationItemType.Defect, new string[] { defectId.ToString() }).Select(rel => new RelationDefectTJE(rel)).ToList();
        }

        /// <summary>
        /// Builds one list from up to three queries, appended in this order: base-object
        /// dependencies, defect-to-execution relations, then external relations. The item type
        /// chooses which of the three queries run.
        /// </summary>
        public static IList<UnifiedRelationDb> GetUnifiedRelationsForBaseObject(UnifiedRelationItemType _itemType, string id)
        {
            ISession session = NHibernateHelper.GetCurrentSession();

            List<UnifiedRelationDb> list = new List<UnifiedRelationDb>();

            if (Utils.UnifiedRelationUtils.IsBaseObject(_itemType))
            {
                // Dependencies where the item is either end, skipping any dependency whose other
                // end or this end is in the recycle bin.
                IQuery queryDependencies = session.CreateQuery(@"SELECT new UnifiedRelationDb(d.DependencyType, d.Id,
                        d.ItemA.Id, d.ItemA.Name, d.ItemA.ObjectType, d.ItemA.ProjectId, d.ItemA.ProjectFolderId,
                        d.ItemB.Id, d.ItemB.Name, d.ItemB.ObjectType, d.ItemB.ProjectId, d.ItemB.ProjectFolderId)
                    FROM Dependency d
                    WHERE NOT d.ItemA.InRecycleBin AND NOT d.ItemB.InRecycleBin
                        AND (d.ItemA.Id = :baseObjectId OR d.ItemB.Id = :baseObjectId)")
                    .SetParameter("baseObjectId", id);
                list.AddRange(queryDependencies.List<UnifiedRelationDb>());
            }

            if (_itemType == UnifiedRelationItemType.TestJobExecution || _itemType == UnifiedRelationItemType.Unknown)
            {
                // Joins each defect relation to its test job execution and to the defect object
                // through the cast string ids. The LEFT JOINs give null project and folder values
                // when the execution has no test case or no test scenario.
                IQuery queryDefects = session.CreateQuery(@"SELECT new UnifiedRelationDb(
                    r.RelationType, r.Id, tjeh.Id, tjeh.TestCaseName, r.SourceType,
                    r.SourceExtraInfo, CASE WHEN tc is not null THEN tc.ProjectId ELSE null END,
                    CASE WHEN tc is not null THEN tc.ProjectFolderId ELSE null END,
                    CASE WHEN ts is not null THEN ts.ProjectId ELSE null END,
                    CASE WHEN ts is not null THEN ts.ProjectFolderId ELSE null END,
                    df.Id, df.Name, df.ObjectType, r.TargetExtraInfo, df.ProjectId, df.ProjectFolderId)
                FROM Relation r, aquaThinBaseObject df, TestJobExecution tjeh LEFT JOIN tjeh.TestCase tc LEFT JOIN tjeh.TestScenario ts
                WHERE r.RelationType = :relationType
                    AND cast(r.SourceId as int) = tjeh.Id
                    AND cast(r.TargetId as int) = df.Id AND NOT df.InRecycleBin
                    AND (r.SourceType = :itemType AND r.SourceId = :id
                        OR r.TargetType = :itemType AND r.TargetId = :id)")
                    .SetParameter("relationType", RelationType.DefectTestJobExecution)
                    .SetParameter("itemType", Utils.UnifiedRelationUtils.ToRelationItemType(_itemType))
                    .SetParameter("id", id);

                list.AddRange(queryDefects.List<UnifiedRelationDb>());

            }
            if (Utils.UnifiedRelationUtils.IsBaseObject(_itemType) || Utils.UnifiedRelationUtils.IsExternal(_itemType))
            {
                // External relations whose source is a base object that is not in the recycle bin.
                // The target has no object row, so its raw TargetId fills both the id and name
                // positions.
                IQuery queryExternal = session.CreateQuery(@"SELECT new UnifiedRelationDb(
                    r.RelationType, r.Id, bo.Id, bo.Name, bo.ObjectType, r.SourceExtraInfo,
                    bo.ProjectId, bo.ProjectFolderId,
                    r.TargetId, r.TargetId,  r.TargetType, r.TargetExtraInfo)
                FROM Relation r, aquaThinBaseObject bo
                WHERE r.RelationType = :relationType
                    AND cast(r.SourceId as int) = bo.Id AND NOT bo.InRecycleBin
                    AND (r.SourceType = :itemType AND r.SourceId = :id
                        OR r.TargetType = :itemType AND r.TargetId = :id)")
                    .SetParameter("relationType", RelationType.ExternalRelation)
                    .SetParameter("itemType", Utils.UnifiedRelationUtils.ToRelationItemType(_itemType))
                    .SetParameter("id", id);

                list.AddRange(queryExternal.List<UnifiedRelationDb>());
            }
            return list;
        }

    }
}
