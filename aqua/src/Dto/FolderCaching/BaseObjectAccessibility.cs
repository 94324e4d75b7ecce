/*
 * Result of a permission check for one item: its id, the check result, and the item itself when
 * one is supplied.
 */
using System;
using aqua.Dto.RightsManagement;

namespace aqua.Dto.FolderCaching
{
    [Serializable]
    public class BaseObjectAccessibility
    {
        public virtual int Id { get; set; }
        public virtual PermissionCheckResult PermissionCheckResult { get; set; }
        /// <summary>The item, null without permission.</summary>
        public virtual aquaThinBaseObject BaseObject { get; set; }

        /// <summary>
        /// Leaves BaseObject null and keeps only the id and the check result.
        /// </summary>
        public static BaseObjectAccessibility CreateFromNoPermission(int _id, PermissionCheckResult _result)
        {
            return new BaseObjectAccessibility { Id = _id, PermissionCheckResult = _result };
        }

        /// <summary>
        /// Takes the id from the object itself, so _baseObject must not be null.
        /// </summary>
        public static BaseObjectAccessibility CreateFromAquaBaseObject(aquaThinBaseObject _baseObject, PermissionCheckResult _result)
        {
            return new BaseObjectAccessibility { Id = _baseObject.Id, PermissionCheckResult = _result, BaseObject = _baseObject };
        }
    }
}
