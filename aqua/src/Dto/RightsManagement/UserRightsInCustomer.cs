using System;
using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Interfaces;
using aqua.Dto.Requirements;
using aqua.Services.FolderTree;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// The rights of a user within his customer: the customer role, the role assignments in
    /// project folders and the license profiles of the session. A permission counts only where a
    /// role grants it and a license profile covers it. A role assigned to a folder applies to the
    /// folder and all its subfolders; an assignment to folder 0 applies to the whole project.
    /// </summary>
    [Serializable]
    public class UserRightsInCustomer : UserRightsContainer, IUserRightsInCustomer
    {
        private readonly LicenseProfiles _LicenseProfiles;

        #region Constructors

        /// <summary>
        /// Rights with the user's project assignments; the customer is the one of the customer
        /// assignment.
        /// </summary>
        public UserRightsInCustomer(int _userId, string _sessionId, CustomerUserAssignment _customerAssignment, LicenseProfiles _licenseProfiles, IList<ProjectUserAssignment> _projectAssignments)
            : this(_userId, _sessionId, _customerAssignment != null ? _customerAssignment.CustomerId : 0, _customerAssignment, _licenseProfiles)
        {
            ProjectAssignments = _projectAssignments != null ? _projectAssignments.ToList() : new List<ProjectUserAssignment>();
        }

        /// <summary>
        /// Rights without project assignments: only the customer-level checks can allow anything.
        /// </summary>
        public UserRightsInCustomer(int _userId, string _sessionId, int _customerId, CustomerUserAssignment _customerAssignment, LicenseProfiles _licenseProfiles)
        {
            UserId = _userId;
            SessionId = _sessionId;
            CustomerId = _customerId;
            CustomerRole = _customerAssignment != null ? _customerAssignment.Role : null;
            _LicenseProfiles = _licenseProfiles;
            ProjectAssignments = new List<ProjectUserAssignment>();
        }

        #endregion

        #region Properties

        public string SessionId { get; private set; }

        public int CustomerId { get; private set; }

        /// <summary>
        /// The role of the user in the customer; null if he has none.
        /// </summary>
        public Role CustomerRole { get; private set; }

        public List<ProjectUserAssignment> ProjectAssignments { get; private set; }

        /// <summary>
        /// True if the license profiles of the session allow to log in with some client.
        /// </summary>
        public bool LoginAbility
        {
            get
            {
                return IsLicensed(Permission.LoginDesktop) || IsLicensed(Permission.LoginWeb)
                    || IsLicensed(Permission.LoginAgent) || IsLicensed(Permission.LoginSync);
            }
        }

        #endregion

        #region Combining results

        protected static PermissionCheckResult ToResult(bool _allowed)
        {
            return _allowed ? PermissionCheckResult.Allowed : PermissionCheckResult.Denied;
        }

        #endregion

        #region Permission lookup

        /// <summary>
        /// True if a license profile of the session covers the permission.
        /// </summary>
        protected bool IsLicensed(Permission _permission)
        {
            return _LicenseProfiles != null && _LicenseProfiles.HasPermission(_permission);
        }

        /// <summary>
        /// True if the customer role grants the permission and a license profile covers it.
        /// </summary>
        protected bool HasCustomerPermission(Permission _permission)
        {
            return CustomerRole != null && CustomerRole.Permissions != null && CustomerRole.Permissions.HasPermission(_permission) && IsLicensed(_permission);
        }

        /// <summary>
        /// The folders whose assignments apply to a folder: the folder itself, its parents and 0
        /// (the whole project).
        /// </summary>
        protected virtual ISet<int> GetApplyingFolderIds(int _projectId, int _folderId)
        {
            HashSet<int> folders = new HashSet<int> { 0, _folderId };
            if (_folderId != 0)
            {
                foreach (int parent in GetParentFolderIds(_projectId, _folderId))
                {
                    folders.Add(parent);
                }
            }
            return folders;
        }

        /// <summary>
        /// The parent folders of a folder, from the folder tree service; none if no service is set up.
        /// </summary>
        protected static IList<int> GetParentFolderIds(int _projectId, int _folderId)
        {
            IServiceProvider provider = aqua.DI.ServiceLocator.ServiceProvider;
            IFolderTreeService folderTree = provider != null ? provider.GetService<IFolderTreeService>() : null;
            return folderTree != null ? (folderTree.GetParentFolderIds(_projectId, _folderId) ?? new List<int>()) : new List<int>();
        }

        /// <summary>
        /// The permissions the user has in a folder: those of the roles assigned to the folder,
        /// its parents or the whole project, as far as the license profiles cover them.
        /// </summary>
        public Permissions GetPermissionsForProjectIdAndFolderId(int _projectId, int _folderId)
        {
            ISet<int> folders = GetApplyingFolderIds(_projectId, _folderId);
            IEnumerable<Permission> granted = ProjectAssignments
                .Where(a => a.ProjectId == _projectId && folders.Contains(a.FolderId) && a.Role != null && a.Role.Permissions != null)
                .SelectMany(a => a.Role.Permissions);
            return new Permissions(granted.Where(IsLicensed));
        }

        protected bool HasPermission(int _projectId, int _folderId, Permission _permission)
        {
            return GetPermissionsForProjectIdAndFolderId(_projectId, _folderId).HasPermission(_permission);
        }

        /// <summary>
        /// True if the permission holds in the folder or in one of its subfolders (through an
        /// assignment below the folder).
        /// </summary>
        protected bool HasPermissionInAnySubfolder(int _projectId, int _folderId, Func<Permissions, bool> _check)
        {
            if (_check(GetPermissionsForProjectIdAndFolderId(_projectId, _folderId)))
            {
                return true;
            }
            foreach (ProjectUserAssignment assignment in ProjectAssignments.Where(a => a.ProjectId == _projectId && a.FolderId != _folderId))
            {
                if ((_folderId == 0 || GetParentFolderIds(_projectId, assignment.FolderId).Contains(_folderId))
                    && _check(GetPermissionsForProjectIdAndFolderId(_projectId, assignment.FolderId)))
                {
                    return true;
                }
            }
            return false;
        }

        protected static Permission ItemPermission(ObjectType _objectType, UserRightsContainer.Operation _operation)
        {
            return UserRightsContainer.PermissionByObjectType(_objectType, _operation);
        }

        private static bool HasItemPermissions(ObjectType _objectType)
        {
            return UserRightsContainer.ItemTypes.Contains(_objectType);
        }

        #endregion

        #region Customer

        public PermissionCheckResult AllowConfigureCustomerRoles()
        {
            return ToResult(HasCustomerPermission(Permission.ConfigureCustomerRoles));
        }

        public PermissionCheckResult AllowConfigureAnyProject()
        {
            return ToResult(HasCustomerPermission(Permission.ConfigureAnyProject));
        }

        public PermissionCheckResult AllowConfigureRoles()
        {
            return ToResult(HasCustomerPermission(Permission.ConfigureRoles));
        }

        public PermissionCheckResult AllowViewAllCustomerUsers()
        {
            return ToResult(HasCustomerPermission(Permission.ViewAllCustomerUsers));
        }

        public PermissionCheckResult AllowEditAnyUser()
        {
            return ToResult(HasCustomerPermission(Permission.EditAnyUser));
        }

        public PermissionCheckResult AllowConfigureAnyUsers()
        {
            return ToResult(HasCustomerPermission(Permission.ConfigureAnyUsers));
        }

        public PermissionCheckResult AllowCreateProject()
        {
            return ToResult(HasCustomerPermission(Permission.CreateProject));
        }

        public PermissionCheckResult AllowDAViewAnyProject()
        {
            return ToResult(HasCustomerPermission(Permission.DAViewAnyProject));
        }

        /// <summary>
        /// A user may edit himself; other users of his customer only with EditAnyUser or
        /// ConfigureAnyUsers.
        /// </summary>
        public PermissionCheckResult AllowEditUser(int _userId, int _customerId)
        {
            if (_customerId != CustomerId)
            {
                return PermissionCheckResult.Denied;
            }
            if (_userId == UserId)
            {
                return PermissionCheckResult.Allowed;
            }
            return ToResult(HasCustomerPermission(Permission.EditAnyUser) || HasCustomerPermission(Permission.ConfigureAnyUsers));
        }

        #endregion

        #region Project

        /// <summary>
        /// True if the user has a role in the project, or may configure any project of the customer.
        /// </summary>
        public bool AllowProjectAccess(int _projectId)
        {
            return ProjectAssignments.Any(a => a.ProjectId == _projectId && a.Role != null && a.Role.Id != Role.NotAssignedRole.Id)
                || HasCustomerPermission(Permission.ConfigureAnyProject);
        }

        public PermissionCheckResult AllowConfigureProject(int _projectId)
        {
            return ToResult(HasPermission(_projectId, 0, Permission.ConfigureProject) || HasCustomerPermission(Permission.ConfigureAnyProject));
        }

        /// <summary>
        /// Without a project this is the right to configure any project of the customer.
        /// </summary>
        public PermissionCheckResult AllowConfigureProject(int? _projectId)
        {
            return _projectId.HasValue ? AllowConfigureProject(_projectId.Value) : AllowConfigureAnyProject();
        }

        /// <summary>
        /// Only projects of the user's own customer can be configured.
        /// </summary>
        public PermissionCheckResult AllowConfigureProject(int _customerId, int _projectId)
        {
            return _customerId != CustomerId ? PermissionCheckResult.Denied : AllowConfigureProject(_projectId);
        }

        public PermissionCheckResult AllowConfigureUsers(int _projectId)
        {
            return ToResult(HasPermission(_projectId, 0, Permission.ConfigureUsers) || HasCustomerPermission(Permission.ConfigureAnyUsers));
        }

        public PermissionCheckResult AllowConfigureSubtemplate(int _projectId, int _folderId)
        {
            return ToResult(HasPermission(_projectId, _folderId, Permission.ConfigureSubtemplate));
        }

        public PermissionCheckResult AllowImportItems(int _projectId, int _folderId)
        {
            return ToResult(HasPermission(_projectId, _folderId, Permission.ImportItems));
        }

        public PermissionCheckResult AllowExportItems(int _projectId, int _folderId)
        {
            return ToResult(HasPermission(_projectId, _folderId, Permission.ExportItems));
        }

        public PermissionCheckResult AllowUseReporting(int _projectId)
        {
            return ToResult(HasPermission(_projectId, 0, Permission.UseReporting));
        }

        public PermissionCheckResult AllowManageReportTemplates(int _projectId)
        {
            return ToResult(HasPermission(_projectId, 0, Permission.ManageReportTemplates));
        }

        public PermissionCheckResult AllowViewAgentServer(int _projectId)
        {
            return ToResult(HasPermission(_projectId, 0, Permission.ViewAgentServer));
        }

        public PermissionCheckResult AllowEditAgentServer(int _projectId)
        {
            return ToResult(HasPermission(_projectId, 0, Permission.EditAgentServer));
        }

        public PermissionCheckResult AllowAGViewAll(int _projectId)
        {
            return ToResult(HasPermission(_projectId, 0, Permission.AGViewAll));
        }

        public PermissionCheckResult AllowAGSprintCreateEditAll(int _projectId)
        {
            return ToResult(HasPermission(_projectId, 0, Permission.AGSprintCreateEditAll));
        }

        public PermissionCheckResult AllowAGSprintDeleteAll(int _projectId)
        {
            return ToResult(HasPermission(_projectId, 0, Permission.AGSprintDeleteAll));
        }

        public PermissionCheckResult AllowAGSprintPlanningAll(int _projectId)
        {
            return ToResult(HasPermission(_projectId, 0, Permission.AGSprintPlanningAll));
        }

        public PermissionCheckResult AllowPPCreateEditDelete(int _projectId)
        {
            return ToResult(HasPermission(_projectId, 0, Permission.PPCreateEditDelete));
        }

        public PermissionCheckResult AllowArchiveItems(int _projectId)
        {
            return ToResult(HasPermission(_projectId, 0, Permission.ArchiveItems));
        }

        public PermissionCheckResult AllowFinalizeTestExecution(int _projectId, int _folderId)
        {
            return ToResult(HasPermission(_projectId, _folderId, Permission.FinalizeTestExecution));
        }

        #endregion

        #region Items in folders

        public PermissionCheckResult AllowCreateItem(int _projectId, int _folderId, ObjectType _objectType)
        {
            return ToResult(HasItemPermissions(_objectType) && HasPermission(_projectId, _folderId, ItemPermission(_objectType, UserRightsContainer.Operation.Create)));
        }

        public PermissionCheckResult AllowViewContent(int _projectId, int _folderId, ObjectType _objectType)
        {
            return ToResult(HasItemPermissions(_objectType) && HasPermission(_projectId, _folderId, ItemPermission(_objectType, UserRightsContainer.Operation.View)));
        }

        /// <summary>
        /// Allowed if items of some type may be seen in the folder.
        /// </summary>
        public PermissionCheckResult AllowViewContentAnyType(int _projectId, int _folderId)
        {
            Permissions permissions = GetPermissionsForProjectIdAndFolderId(_projectId, _folderId);
            return ToResult(UserRightsContainer.ItemTypes.Any(t => permissions.HasPermission(ItemPermission(t, UserRightsContainer.Operation.View))));
        }

        /// <summary>
        /// Allowed if items of the type may be seen in the folder or one of its subfolders.
        /// </summary>
        public PermissionCheckResult AllowViewContentAnySubfolder(int _projectId, int _folderId, ObjectType _objectType)
        {
            if (!HasItemPermissions(_objectType))
            {
                return PermissionCheckResult.Denied;
            }
            Permission view = ItemPermission(_objectType, UserRightsContainer.Operation.View);
            return ToResult(HasPermissionInAnySubfolder(_projectId, _folderId, p => p.HasPermission(view)));
        }

        public PermissionCheckResult AllowViewContentAnySubfolderAnyType(int _projectId, int _folderId)
        {
            return ToResult(HasPermissionInAnySubfolder(_projectId, _folderId,
                p => UserRightsContainer.ItemTypes.Any(t => p.HasPermission(ItemPermission(t, UserRightsContainer.Operation.View)))));
        }

        /// <summary>
        /// Allowed if items of the type may be deleted (own or all) in the folder or one of its
        /// subfolders.
        /// </summary>
        public PermissionCheckResult AllowDeleteItemAnySubfolderGenerous(int _projectId, int _folderId, ObjectType _objectType)
        {
            if (!HasItemPermissions(_objectType))
            {
                return PermissionCheckResult.Denied;
            }
            Permission deleteOwn = ItemPermission(_objectType, UserRightsContainer.Operation.DeleteOwn);
            Permission deleteAll = ItemPermission(_objectType, UserRightsContainer.Operation.DeleteAll);
            return ToResult(HasPermissionInAnySubfolder(_projectId, _folderId, p => p.HasPermission(deleteOwn) || p.HasPermission(deleteAll)));
        }

        /// <summary>
        /// The folders of the project to whose assignments the user owes the right to see items
        /// of the type (of any type for <see cref="ObjectType.Undefined"/>).
        /// </summary>
        public IList<int> GetFoldersViewContentPermission(int _projectId, ObjectType _objectType)
        {
            if (_objectType != ObjectType.Undefined && !HasItemPermissions(_objectType))
            {
                return new List<int>();
            }
            return ProjectAssignments
                .Where(a => a.ProjectId == _projectId)
                .Select(a => a.FolderId)
                .Distinct()
                .Where(f => _objectType == ObjectType.Undefined ? AllowViewContentAnyType(_projectId, f) == PermissionCheckResult.Allowed
                    : HasPermission(_projectId, f, ItemPermission(_objectType, UserRightsContainer.Operation.View)))
                .ToList();
        }

        #endregion

        #region Single items

        private bool HasItemPermission(IaquaThinBaseObject _item, UserRightsContainer.Operation _operation)
        {
            return _item != null && HasItemPermissions(_item.ObjectType)
                && HasPermission(_item.ProjectId, _item.ProjectFolderId, ItemPermission(_item.ObjectType, _operation));
        }

        private bool IsOwnItem(IaquaThinBaseObject _item)
        {
            return (_item.Owner != null && _item.Owner.Id == UserId) || (_item.AssignedTo != null && _item.AssignedTo.Id == UserId);
        }

        /// <summary>
        /// The view right on the item the rights were taken for; rights that are not bound to an
        /// item (this class) allow nothing. Rights for an item override it.
        /// </summary>
        public virtual PermissionCheckResult AllowViewContent()
        {
            return PermissionCheckResult.Denied;
        }

        public PermissionCheckResult AllowViewContent(aquaThinBaseObject _item)
        {
            return ToResult(HasItemPermission(_item, UserRightsContainer.Operation.View));
        }

        /// <summary>
        /// Allowed with EditAll, or with EditOwn for an item the user owns or is assigned to.
        /// </summary>
        public PermissionCheckResult AllowSaveItem(aquaThinBaseObject _item)
        {
            return ToResult(HasItemPermission(_item, UserRightsContainer.Operation.EditAll)
                || (HasItemPermission(_item, UserRightsContainer.Operation.EditOwn) && IsOwnItem(_item)));
        }

        public PermissionCheckResult AllowSaveItem(Requirement _requirement)
        {
            return AllowSaveItem((aquaThinBaseObject)_requirement);
        }

        public PermissionCheckResult AllowEditFields(aquaThinBaseObject _item)
        {
            return AllowSaveItem(_item);
        }

        public PermissionCheckResult AllowEditStatus(aquaThinBaseObject _item)
        {
            return ToResult(HasItemPermission(_item, UserRightsContainer.Operation.EditStatus));
        }

        public PermissionCheckResult AllowBatchEdit(aquaThinBaseObject _item)
        {
            return ToResult(_item != null && HasPermission(_item.ProjectId, _item.ProjectFolderId, Permission.BatchEdit) && AllowSaveItem(_item) == PermissionCheckResult.Allowed);
        }

        /// <summary>
        /// Allowed with DeleteAll, or with DeleteOwn for an item the user owns or is assigned to.
        /// </summary>
        public PermissionCheckResult AllowDeleteItem(aquaThinBaseObject _item)
        {
            return ToResult(HasItemPermission(_item, UserRightsContainer.Operation.DeleteAll)
                || (HasItemPermission(_item, UserRightsContainer.Operation.DeleteOwn) && IsOwnItem(_item)));
        }

        public PermissionCheckResult AllowMoveItemInProject(aquaThinBaseObject _item)
        {
            return ToResult(HasItemPermission(_item, UserRightsContainer.Operation.Move));
        }

        public PermissionCheckResult AllowCreateDependency(aquaThinBaseObject _item)
        {
            return ToResult(HasItemPermission(_item, UserRightsContainer.Operation.CreateDependency));
        }

        public PermissionCheckResult AllowDeleteDependency(aquaThinBaseObject _item)
        {
            return ToResult(HasItemPermission(_item, UserRightsContainer.Operation.DeleteDependency));
        }

        public PermissionCheckResult AllowExecuteTestCaseManual(IaquaThinBaseObject _item)
        {
            return ToResult(_item != null && HasPermission(_item.ProjectId, _item.ProjectFolderId, Permission.ExecuteTestCaseManual));
        }

        #endregion
    }
}
