/*
 * Answers whether a user may do something in one folder of one project, given the permissions of
 * that folder. The project id is fixed at construction, and GetPermissionsForFolderId looks up a
 * folder's permissions within it. Each protected _Allow method then takes those permissions and
 * reduces them to a PermissionCheckResult. Item operations go through CheckItem, which first
 * limits them to the object types in UserRightsContainer.ItemTypes. Save and delete also accept
 * the "own" variant of a permission when the user owns or is assigned to the item.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// The rights of a user in one project, checked against the permissions of a folder. The
    /// _Allow... checks take the permissions of the folder concerned (see
    /// <see cref="GetPermissionsForFolderId"/>).
    /// </summary>
    [Serializable]
    public class UserRightsProjectFolderAware : UserRightsInCustomer
    {
        /// <summary>
        /// Set once in the constructor; every folder lookup of this instance is scoped to this
        /// project.
        /// </summary>
        private readonly int _ProjectId;

        /// <summary>
        /// Only the project id is kept here; the remaining arguments go unchanged to the base
        /// class.
        /// </summary>
        public UserRightsProjectFolderAware(int _userId, string _sessionId, int _projectId, CustomerUserAssignment _customerAssignment, LicenseProfiles _licenseProfiles, IList<ProjectUserAssignment> _projectAssignments)
            : base(_userId, _sessionId, _customerAssignment, _licenseProfiles, _projectAssignments)
        {
            _ProjectId = _projectId;
        }

        /// <summary>
        /// The project the rights are checked in.
        /// </summary>
        public int RightsProjectId
        {
            get { return _ProjectId; }
        }

        /// <summary>
        /// The permissions of the user in a folder of the project.
        /// </summary>
        public Permissions GetPermissionsForFolderId(int _folderId)
        {
            // The result is passed on as-is to the _Allow checks, which treat a null result as
            // denial.
            return GetPermissionsForProjectIdAndFolderId(_ProjectId, _folderId);
        }

        #region Checks on folder permissions

        /// <summary>
        /// A null permissions set is denied without calling HasPermission, so a missing lookup
        /// result never throws here. The bool is turned into a result by ToResult.
        /// </summary>
        private static PermissionCheckResult Check(Permissions _permissions, Permission _permission)
        {
            return ToResult(_permissions != null && _permissions.HasPermission(_permission));
        }

        private static PermissionCheckResult CheckItem(Permissions _permissions, ObjectType _objectType, UserRightsContainer.Operation _operation)
        {
            // Object types outside UserRightsContainer.ItemTypes are denied before ItemPermission
            // is asked to map them. Such a type stays denied even when the permissions hold every
            // item right.
            if (Array.IndexOf(UserRightsContainer.ItemTypes, _objectType) < 0)
            {
                return PermissionCheckResult.Denied;
            }
            return Check(_permissions, ItemPermission(_objectType, _operation));
        }

        /// <summary>
        /// Matching either the owner or the assignee is enough.
        /// </summary>
        private bool IsOwn(int _ownerId, int _assignedId)
        {
            return _ownerId == UserId || _assignedId == UserId;
        }

        protected PermissionCheckResult _AllowViewContent(Permissions _permissions, ObjectType _objectType)
        {
            return CheckItem(_permissions, _objectType, UserRightsContainer.Operation.View);
        }

        protected PermissionCheckResult _AllowCreateItem(Permissions _permissions, ObjectType _objectType)
        {
            return CheckItem(_permissions, _objectType, UserRightsContainer.Operation.Create);
        }

        /// <summary>
        /// EditAll, or EditOwn for an item the user owns or is assigned to.
        /// </summary>
        protected PermissionCheckResult _AllowSaveItem(Permissions _permissions, ObjectType _objectType, int _ownerId, int _assignedId)
        {
            // EditAll is checked first and decides alone, so the ownership test runs only when the
            // user lacks EditAll.
            if (CheckItem(_permissions, _objectType, UserRightsContainer.Operation.EditAll) == PermissionCheckResult.Allowed)
            {
                return PermissionCheckResult.Allowed;
            }
            // Example: with only EditOwn, owner 7 and assignee 9, user 9 is allowed and user 5 is
            // denied.
            return ToResult(CheckItem(_permissions, _objectType, UserRightsContainer.Operation.EditOwn) == PermissionCheckResult.Allowed && IsOwn(_ownerId, _assignedId));
        }

        /// <summary>
        /// BatchEdit together with the right to edit all items of the type.
        /// </summary>
        protected PermissionCheckResult _AllowBatchEditItem(Permissions _permissions, ObjectType _objectType)
        {
            // Both rights are required. The && skips the item check when BatchEdit is missing, and
            // EditOwn never counts, so a user who may edit only their own items cannot batch edit.
            return ToResult(Check(_permissions, Permission.BatchEdit) == PermissionCheckResult.Allowed
                && CheckItem(_permissions, _objectType, UserRightsContainer.Operation.EditAll) == PermissionCheckResult.Allowed);
        }

        /// <summary>
        /// DeleteAll, or DeleteOwn for an item the user owns or is assigned to.
        /// </summary>
        protected PermissionCheckResult _AllowDeleteItem(Permissions _permissions, ObjectType _objectType, int _ownerId, int _assignedId)
        {
            // Same order as _AllowSaveItem: DeleteAll wins outright, and DeleteOwn is then limited
            // to items the user owns or is assigned to.
            if (CheckItem(_permissions, _objectType, UserRightsContainer.Operation.DeleteAll) == PermissionCheckResult.Allowed)
            {
                return PermissionCheckResult.Allowed;
            }
            return ToResult(CheckItem(_permissions, _objectType, UserRightsContainer.Operation.DeleteOwn) == PermissionCheckResult.Allowed && IsOwn(_ownerId, _assignedId));
        }

        protected PermissionCheckResult _AllowCreateDependency(Permissions _permissions, ObjectType _objectType)
        {
            // Like the other dependency checks, this is filtered by ItemTypes through CheckItem.
            return CheckItem(_permissions, _objectType, UserRightsContainer.Operation.CreateDependency);
        }

        protected PermissionCheckResult _AllowDeleteDependency(Permissions _permissions, ObjectType _objectType)
        {
            return CheckItem(_permissions, _objectType, UserRightsContainer.Operation.DeleteDependency);
        }

        /// <summary>
        /// The execution rights do not depend on an object type, so they skip the ItemTypes filter
        /// and go straight to Check. Null permissions are still denied.
        /// </summary>
        protected PermissionCheckResult _AllowExecuteTestCaseManual(Permissions _permissions)
        {
            return Check(_permissions, Permission.ExecuteTestCaseManual);
        }

        protected PermissionCheckResult _AllowExecuteTestScenarioManual(Permissions _permissions)
        {
            return Check(_permissions, Permission.ExecuteTestScenarioManual);
        }

        protected PermissionCheckResult _AllowExecuteTestCaseAutomated(Permissions _permissions)
        {
            return Check(_permissions, Permission.ExecuteTestCaseAutomated);
        }

        protected PermissionCheckResult _AllowExecuteTestScenarioAutomated(Permissions _permissions)
        {
            return Check(_permissions, Permission.ExecuteTestScenarioAutomated);
        }

        protected PermissionCheckResult _AllowFinalizeTestExecution(Permissions _permissions)
        {
            return Check(_permissions, Permission.FinalizeTestExecution);
        }

        protected PermissionCheckResult _AllowSetRelevanceTestExecution(Permissions _permissions)
        {
            return Check(_permissions, Permission.SetRelevanceTestExecution);
        }

        /// <summary>
        /// Each item kind has its own discussion permission, so these checks are not combined
        /// through CheckItem.
        /// </summary>
        protected PermissionCheckResult _AllowRQViewDiscussions(Permissions _permissions)
        {
            return Check(_permissions, Permission.RequirementViewDiscussions);
        }

        protected PermissionCheckResult _AllowTCViewDiscussions(Permissions _permissions)
        {
            return Check(_permissions, Permission.TestCaseViewDiscussions);
        }

        protected PermissionCheckResult _AllowTSViewDiscussions(Permissions _permissions)
        {
            return Check(_permissions, Permission.TestScenarioViewDiscussions);
        }

        protected PermissionCheckResult _AllowDFViewDiscussions(Permissions _permissions)
        {
            return Check(_permissions, Permission.DataFileViewDiscussions);
        }

        #endregion
    }
}
