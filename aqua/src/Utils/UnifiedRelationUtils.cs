using System;
using System.Linq;
using aqua.Dto;
using aqua.Dto.Relations;

namespace aqua.Utils
{
    /// <summary>
    /// Classifies the item types of unified relations: base objects (named like their <see cref="ObjectType"/>),
    /// executions (names ending in "Execution") and external items (everything else that is known).
    /// </summary>
    public static class UnifiedRelationUtils
    {
        /// <summary>
        /// True for the item types that are base objects (requirement, test case, ...).
        /// </summary>
        public static bool IsBaseObject(UnifiedRelationItemType _itemType)
        {
            ObjectType objectType;
            return TryGetObjectType(_itemType, out objectType) && ObjectTypeHelper.GetRegularObjectTypes().Contains(objectType);
        }

        /// <summary>
        /// True for executions (test job executions, test scenario executions).
        /// </summary>
        public static bool IsExecution(UnifiedRelationItemType _itemType)
        {
            return _itemType.ToString().EndsWith("Execution", StringComparison.Ordinal);
        }

        /// <summary>
        /// True for items outside the database (e.g. Jira issues).
        /// </summary>
        public static bool IsExternal(UnifiedRelationItemType _itemType)
        {
            return !IsBaseObject(_itemType) && !IsExecution(_itemType) && _itemType.ToString() != "Unknown";
        }

        /// <summary>
        /// The object type of a base object item type.
        /// </summary>
        /// <exception cref="ArgumentException">for item types that are no base objects</exception>
        public static ObjectType ToObjectType(UnifiedRelationItemType _itemType)
        {
            ObjectType objectType;
            if (!IsBaseObject(_itemType) || !TryGetObjectType(_itemType, out objectType))
                throw new ArgumentException("Item type " + _itemType + " is no base object");
            return objectType;
        }

        /// <summary>
        /// The stored relation item type of a unified item type (base objects of any kind are "BaseObject").
        /// </summary>
        public static RelationItemType ToRelationItemType(UnifiedRelationItemType _itemType)
        {
            RelationItemType relationItemType;
            if (IsBaseObject(_itemType))
                return RelationItemType.BaseObject;
            if (Enum.TryParse(_itemType.ToString(), out relationItemType))
                return relationItemType;
            throw new ArgumentException("Item type " + _itemType + " has no relation item type");
        }

        private static bool TryGetObjectType(UnifiedRelationItemType _itemType, out ObjectType _objectType)
        {
            return Enum.TryParse(_itemType.ToString(), out _objectType) && Enum.IsDefined(typeof(ObjectType), _objectType);
        }
    }
}
