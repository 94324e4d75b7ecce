using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.Dto.Notification;

namespace aqua.Utils
{
    /// <summary>
    /// Folder notification scopes: one per base object type (named like the <see cref="ObjectType"/>) and the others
    /// (e.g. project plans).
    /// </summary>
    public static class NotificationHelper
    {
        public static IList<FolderNotificationScope> GetAllFolderNotificationScopes()
        {
            return Enum.GetValues(typeof(FolderNotificationScope)).Cast<FolderNotificationScope>().Distinct().ToList();
        }

        /// <summary>
        /// True if the scope is the one of a base object type.
        /// </summary>
        public static bool IsBaseObjectNotificationScope(FolderNotificationScope _scope)
        {
            ObjectType objectType;
            return Enum.TryParse(_scope.ToString(), out objectType) && ObjectTypeHelper.GetRegularObjectTypes().Contains(objectType);
        }

        /// <summary>
        /// The scope of the folder notification rules for items of the object type.
        /// </summary>
        /// <exception cref="ArgumentException">for object types without a scope</exception>
        public static FolderNotificationScope GetFolderNotificationScopeForType(ObjectType _objectType)
        {
            FolderNotificationScope scope;
            if (!Enum.TryParse(_objectType.ToString(), out scope))
                throw new ArgumentException("No folder notification scope for object type " + _objectType);
            return scope;
        }
    }
}
