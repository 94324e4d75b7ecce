/*
 * Answers permission questions for one user within one customer. Project access comes back as a
 * plain bool, and most actions as a PermissionCheckResult. Lookups return the folders the user may
 * view for a type and the combined Permissions for one folder. Checks come in two shapes: by
 * project id, folder id and ObjectType, or by an item passed in, so callers holding only ids can
 * check without loading the item.
 */
using System.Collections.Generic;
using aqua.Dto.RightsManagement;

namespace aqua.Dto.Interfaces
{
    /// <summary>
    /// The rights of a user within his customer and its projects.
    /// </summary>
    public interface IUserRightsInCustomer
    {
        int UserId { get; }

        int CustomerId { get; }

        Role CustomerRole { get; }

        bool AllowProjectAccess(int _projectId);

        PermissionCheckResult AllowConfigureCustomerRoles();

        PermissionCheckResult AllowConfigureRoles();

        PermissionCheckResult AllowConfigureAnyUsers();

        PermissionCheckResult AllowConfigureUsers(int _projectId);

        PermissionCheckResult AllowEditUser(int _userId, int _customerId);

        PermissionCheckResult AllowArchiveItems(int _projectId);

        PermissionCheckResult AllowAGViewAll(int _projectId);

        PermissionCheckResult AllowAGSprintPlanningAll(int _projectId);

        PermissionCheckResult AllowFinalizeTestExecution(int _projectId, int _folderId);

        PermissionCheckResult AllowCreateItem(int _projectId, int _folderId, ObjectType _objectType);

        PermissionCheckResult AllowViewContent(int _projectId, int _folderId, ObjectType _objectType);

        /// <summary>
        /// Item overload of the check above; the item supplies its own project, folder and type.
        /// </summary>
        PermissionCheckResult AllowViewContent(aquaThinBaseObject _item);

        PermissionCheckResult AllowViewContentAnyType(int _projectId, int _folderId);

        PermissionCheckResult AllowViewContentAnySubfolder(int _projectId, int _folderId, ObjectType _objectType);

        PermissionCheckResult AllowViewContentAnySubfolderAnyType(int _projectId, int _folderId);

        PermissionCheckResult AllowDeleteItemAnySubfolderGenerous(int _projectId, int _folderId, ObjectType _objectType);

        PermissionCheckResult AllowDeleteItem(aquaThinBaseObject _item);

        PermissionCheckResult AllowBatchEdit(aquaThinBaseObject _item);

        PermissionCheckResult AllowEditFields(aquaThinBaseObject _item);

        PermissionCheckResult AllowEditStatus(aquaThinBaseObject _item);

        PermissionCheckResult AllowMoveItemInProject(aquaThinBaseObject _item);

        /// <summary>
        /// Takes the interface IaquaThinBaseObject, whereas the other item checks take the class
        /// aquaThinBaseObject.
        /// </summary>
        PermissionCheckResult AllowExecuteTestCaseManual(IaquaThinBaseObject _item);

        IList<int> GetFoldersViewContentPermission(int _projectId, ObjectType _objectType);

        Permissions GetPermissionsForProjectIdAndFolderId(int _projectId, int _folderId);
    }
}
