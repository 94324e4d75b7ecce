using System.Collections.Generic;
using aqua.Dto;
using aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.ServerSide.Objects
{
    /// <summary>
    /// The rights of a session's user in one project: the customer rights plus the project's
    /// folder permissions (see <see cref="UserRightsProjectFolderAware"/>).
    /// </summary>
    public class UserRightsInProject : UserRightsProjectFolderAware, IUserRightsInProject
    {
        public UserRightsInProject(
            int _userId,
            string _sessionId,
            int _projectId,
            CustomerUserAssignment _customerAssignment,
            LicenseProfiles _licensedProfiles,
            IList<ProjectUserAssignment> _projectAssignments)
            : base(_userId, _sessionId, _projectId, _customerAssignment, _licensedProfiles, _projectAssignments)
        {
        }

        /// <summary>
        /// The project the rights were taken for.
        /// </summary>
        public int ProjectId
        {
            get { return RightsProjectId; }
        }

        #region Project-wide permissions

        public PermissionCheckResult AllowConfigureProject()
        {
            return AllowConfigureProject(ProjectId);
        }

        public PermissionCheckResult AllowUseReporting()
        {
            return AllowUseReporting(ProjectId);
        }

        public PermissionCheckResult AllowManageReportTemplates()
        {
            return AllowManageReportTemplates(ProjectId);
        }

        public PermissionCheckResult AllowPPCreateEditDelete()
        {
            return AllowPPCreateEditDelete(ProjectId);
        }

        public PermissionCheckResult AllowPPViewContent()
        {
            return ToResult(HasPermission(ProjectId, 0, Permission.PPViewContent));
        }

        public PermissionCheckResult AllowDAChartPublish()
        {
            return ToResult(HasPermission(ProjectId, 0, Permission.DAChartPublish));
        }

        public PermissionCheckResult AllowDAChartEditPublic()
        {
            return ToResult(HasPermission(ProjectId, 0, Permission.DAChartEditPublic));
        }

        public PermissionCheckResult AllowPublishUserView()
        {
            return ToResult(HasPermission(ProjectId, 0, Permission.PublishUserView));
        }

        public PermissionCheckResult AllowEditPublicUserView()
        {
            return ToResult(HasPermission(ProjectId, 0, Permission.EditPublicUserView));
        }

        #endregion

        #region Folder permissions

        /// <summary>
        /// Items of the type may be created in the folder of this project.
        /// </summary>
        public PermissionCheckResult AllowCreateItem(ObjectType _objectType, int _folderId)
        {
            return AllowCreateItem(ProjectId, _folderId, _objectType);
        }

        /// <summary>
        /// Items of the type may be seen in the folder of this project.
        /// </summary>
        public PermissionCheckResult AllowViewContent(ObjectType _objectType, int _folderId)
        {
            return AllowViewContent(ProjectId, _folderId, _objectType);
        }

        /// <summary>
        /// Items of the type may be moved within this project from the folder.
        /// </summary>
        public PermissionCheckResult AllowMoveItemInProject(ObjectType _objectType, int _folderId)
        {
            return AllowMove(_objectType, _folderId);
        }

        /// <summary>
        /// Creating, renaming, moving and deleting folders below the folder.
        /// </summary>
        public PermissionCheckResult AllowTreeManagement(int _folderId)
        {
            return ToResult(HasPermission(ProjectId, _folderId, Permission.TreeManagement));
        }

        /// <summary>
        /// Items of the type may be moved out of the folder (a folder move within the project).
        /// </summary>
        public PermissionCheckResult PreConditionToMoveItemInProject(ObjectType _objectType, int _folderId)
        {
            return AllowMove(_objectType, _folderId);
        }

        /// <summary>
        /// Items of the type may be moved out of the folder into another project.
        /// </summary>
        public PermissionCheckResult AllowMoveItemBetweenProjects(ObjectType _objectType, int _folderId)
        {
            return AllowMove(_objectType, _folderId);
        }

        private PermissionCheckResult AllowMove(ObjectType _objectType, int _folderId)
        {
            if (System.Array.IndexOf(UserRightsContainer.ItemTypes, _objectType) < 0)
            {
                return PermissionCheckResult.Denied;
            }
            return ToResult(HasPermission(ProjectId, _folderId, ItemPermission(_objectType, UserRightsContainer.Operation.Move)));
        }

        #endregion

        #region Item permissions

        /// <summary>
        /// The item may be moved out of its folder into another project.
        /// </summary>
        public PermissionCheckResult AllowMoveItemBetweenProjects(aquaThinBaseObject _item)
        {
            if (_item.ProjectId != ProjectId)
            {
                return PermissionCheckResult.Denied;
            }
            return AllowMove(_item.ObjectType, _item.ProjectFolderId);
        }

        /// <summary>
        /// Same rule as saving: EditAll, or EditOwn for an own or assigned item.
        /// </summary>
        public PermissionCheckResult AllowEditItem(aquaThinBaseObject _item)
        {
            return AllowSaveItem(_item);
        }

        /// <summary>
        /// An enclosure the user wrote may always be changed; another's needs DefectEditEnclosures
        /// in the defect's folder.
        /// </summary>
        public PermissionCheckResult AllowDFEditEnclosures(aquaThinBaseObject _defect, int _enclosureEditorId)
        {
            return ToResult(_enclosureEditorId == UserId || HasPermission(_defect.ProjectId, _defect.ProjectFolderId, Permission.DefectEditEnclosures));
        }

        /// <summary>
        /// An enclosure the user wrote may always be removed; another's needs
        /// DefectDeleteEnclosures in the defect's folder.
        /// </summary>
        public PermissionCheckResult AllowDFDeleteEnclosures(aquaThinBaseObject _defect, int _enclosureEditorId)
        {
            return ToResult(_enclosureEditorId == UserId || HasPermission(_defect.ProjectId, _defect.ProjectFolderId, Permission.DefectDeleteEnclosures));
        }

        /// <summary>
        /// Changing the test data (variables) of a test case needs TestCaseEditVariables in its
        /// folder.
        /// </summary>
        public PermissionCheckResult AllowTCEditVariables(aquaThinBaseObject _testCase)
        {
            return ToResult(HasPermission(_testCase.ProjectId, _testCase.ProjectFolderId, Permission.TestCaseEditVariables));
        }

        #endregion
    }
}
