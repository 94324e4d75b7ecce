/*
 * Declares permission checks for a session's user in one project. Folder-dependent checks take the
 * folder id, and enclosure and variable checks take the item.
 */
using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;

namespace aqua.BusinessLogic.ServerSide.Objects
{
    /// <summary>
    /// The rights of a session's user in one project.
    /// </summary>
    public interface IUserRightsInProject : IUserRightsInCustomer
    {
        string SessionId { get; }

        int ProjectId { get; }

        /// <summary>
        /// The folder is a parameter because these rights cover the whole project, not one folder.
        /// </summary>
        PermissionCheckResult AllowCreateItem(ObjectType _objectType, int _folderId);

        PermissionCheckResult AllowViewContent(ObjectType _objectType, int _folderId);

        /// <summary>
        /// Takes the defect and the id of the enclosure's editor.
        /// </summary>
        PermissionCheckResult AllowDFEditEnclosures(aquaThinBaseObject _defect, int _enclosureEditorId);

        PermissionCheckResult AllowDFDeleteEnclosures(aquaThinBaseObject _defect, int _enclosureEditorId);

        PermissionCheckResult AllowTCEditVariables(aquaThinBaseObject _testCase);
    }
}
