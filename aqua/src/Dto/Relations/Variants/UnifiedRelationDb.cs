using System;
using System.Globalization;

namespace aqua.Dto.Relations.Variants
{
    /// <summary>
    /// A relation of an item as read from the database: a dependency between two items, a link
    /// between a defect and an execution, or a relation to an external item. Each has a
    /// constructor for its query (select new UnifiedRelationDb(...)).
    /// </summary>
    [Serializable]
    public class UnifiedRelationDb
    {
        /// <summary>
        /// Prefix of the ids of dependencies.
        /// </summary>
        public const string DEPENDENCY_ID_PREFIX = "D";

        /// <summary>
        /// Prefix of the ids of stored relations.
        /// </summary>
        public const string RELATION_ID_PREFIX = "R";

        public UnifiedRelationDb()
        {
        }

        /// <summary>
        /// A dependency: A depends on B.
        /// </summary>
        public UnifiedRelationDb(DependencyType _dependencyType, int _dependencyId,
            int _aId, string _aName, ObjectType _aType, int _aProjectId, int _aFolderId,
            int _bId, string _bName, ObjectType _bType, int _bProjectId, int _bFolderId)
        {
            Id = DEPENDENCY_ID_PREFIX + _dependencyId.ToString(CultureInfo.InvariantCulture);
            DependencyType = _dependencyType;
            Source = new UnifiedRelationItemDb(UnifiedRelationItemDb.FromObjectType(_aType), _aId.ToString(CultureInfo.InvariantCulture), _aName, _aProjectId, _aFolderId, null, null, null);
            Target = new UnifiedRelationItemDb(UnifiedRelationItemDb.FromObjectType(_bType), _bId.ToString(CultureInfo.InvariantCulture), _bName, _bProjectId, _bFolderId, null, null, null);
        }

        /// <summary>
        /// A link from an execution (located by its test case and test scenario) to a defect.
        /// </summary>
        public UnifiedRelationDb(RelationType _relationType, int _relationId,
            int _executionId, string _executionName, RelationItemType _executionType, string _executionExtraInfo,
            int? _testCaseProjectId, int? _testCaseFolderId, int? _testScenarioProjectId, int? _testScenarioFolderId,
            int _defectId, string _defectName, ObjectType _defectType, string _defectExtraInfo, int _defectProjectId, int _defectFolderId)
        {
            Id = RELATION_ID_PREFIX + _relationId.ToString(CultureInfo.InvariantCulture);
            RelationType = _relationType;
            Source = new UnifiedRelationItemDb(UnifiedRelationItemDb.FromRelationItemType(_executionType), _executionId.ToString(CultureInfo.InvariantCulture), _executionName,
                _testCaseProjectId, _testCaseFolderId, _testScenarioProjectId, _testScenarioFolderId, _executionExtraInfo);
            Target = new UnifiedRelationItemDb(UnifiedRelationItemDb.FromObjectType(_defectType), _defectId.ToString(CultureInfo.InvariantCulture), _defectName,
                _defectProjectId, _defectFolderId, null, null, _defectExtraInfo);
        }

        /// <summary>
        /// A relation from an item to an external item (which has only an id).
        /// </summary>
        public UnifiedRelationDb(RelationType _relationType, int _relationId,
            int _itemId, string _itemName, ObjectType _itemType, string _itemExtraInfo, int _itemProjectId, int _itemFolderId,
            string _externalId, string _externalName, RelationItemType _externalType, string _externalExtraInfo)
        {
            Id = RELATION_ID_PREFIX + _relationId.ToString(CultureInfo.InvariantCulture);
            RelationType = _relationType;
            Source = new UnifiedRelationItemDb(UnifiedRelationItemDb.FromObjectType(_itemType), _itemId.ToString(CultureInfo.InvariantCulture), _itemName,
                _itemProjectId, _itemFolderId, null, null, _itemExtraInfo);
            Target = new UnifiedRelationItemDb(UnifiedRelationItemDb.FromRelationItemType(_externalType), _externalId, _externalName, null, null, null, null, _externalExtraInfo);
        }

        /// <summary>
        /// Unique among all kinds: "D" and the dependency id, or "R" and the relation id.
        /// </summary>
        public virtual string Id { get; set; }

        /// <summary>
        /// The type of a dependency; null for other relations.
        /// </summary>
        public virtual DependencyType? DependencyType { get; set; }

        /// <summary>
        /// The type of a stored relation; null for dependencies.
        /// </summary>
        public virtual RelationType? RelationType { get; set; }

        public virtual UnifiedRelationItemDb Source { get; set; }

        public virtual UnifiedRelationItemDb Target { get; set; }
    }
}
