using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// Base of the rights of a user: who the rights are for. Its static helpers combine the
    /// results of permission checks and name the permissions by item type.
    /// </summary>
    [Serializable]
    public abstract class UserRightsContainer
    {
        /// <summary>
        /// The user the rights are for.
        /// </summary>
        public int UserId { get; protected set; }

        /// <summary>
        /// Allowed only if every check allowed (and there is at least one); otherwise the first
        /// result that is not Allowed.
        /// </summary>
        public static PermissionCheckResult And(params PermissionCheckResult[] _results)
        {
            if (_results == null || _results.Length == 0)
            {
                return PermissionCheckResult.Denied;
            }
            foreach (PermissionCheckResult result in _results)
            {
                if (result != PermissionCheckResult.Allowed)
                {
                    return result;
                }
            }
            return PermissionCheckResult.Allowed;
        }

        public static PermissionCheckResult And(IEnumerable<PermissionCheckResult> _results)
        {
            return And(_results == null ? null : _results.ToArray());
        }

        /// <summary>
        /// Allowed if one of the checks allowed; otherwise the first result (Denied if there is none).
        /// </summary>
        public static PermissionCheckResult Or(params PermissionCheckResult[] _results)
        {
            if (_results == null || _results.Length == 0)
            {
                return PermissionCheckResult.Denied;
            }
            return _results.Any(r => r == PermissionCheckResult.Allowed) ? PermissionCheckResult.Allowed : _results[0];
        }

        public static PermissionCheckResult Or(IEnumerable<PermissionCheckResult> _results)
        {
            return Or(_results == null ? null : _results.ToArray());
        }

        /// <summary>
        /// The permission that allows to see items of the type.
        /// </summary>
        public static Permission ViewPermissionByObjectType(ObjectType _objectType)
        {
            return PermissionByObjectType(_objectType, Operation.View);
        }

        /// <summary>
        /// What can be done with an item; each item type has one permission per operation.
        /// </summary>
        public enum Operation
        {
            View = 0,
            Create = 1,
            EditOwn = 2,
            EditAll = 3,
            EditStatus = 4,
            DeleteOwn = 5,
            DeleteAll = 6,
            Move = 7,
            CreateDependency = 8,
            DeleteDependency = 9,
        }

        /// <summary>
        /// The permission of an operation on items of a type. Types without item permissions
        /// throw ArgumentException.
        /// </summary>
        public static Permission PermissionByObjectType(ObjectType _objectType, Operation _operation)
        {
            Permission first;
            switch (_objectType)
            {
                case ObjectType.Requirement:
                    first = Permission.RequirementView;
                    break;
                case ObjectType.TestCase:
                    first = Permission.TestCaseView;
                    break;
                case ObjectType.TestScenario:
                    first = Permission.TestScenarioView;
                    break;
                case ObjectType.Defect:
                    first = Permission.DefectView;
                    break;
                case ObjectType.Script:
                    first = Permission.ScriptView;
                    break;
                default:
                    throw new ArgumentException("No item permissions for object type " + _objectType, nameof(_objectType));
            }
            return (Permission)((int)first + (int)_operation);
        }

        /// <summary>
        /// Item types that have item permissions.
        /// </summary>
        public static readonly ObjectType[] ItemTypes =
        {
            ObjectType.Requirement, ObjectType.TestCase, ObjectType.TestScenario, ObjectType.Defect, ObjectType.Script,
        };
    }
}
