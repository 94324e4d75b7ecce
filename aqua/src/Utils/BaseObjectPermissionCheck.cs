/*
 * Signature for checks that rate customer rights against a project, folder and object type.
 */
using aqua.Dto.RightsManagement;
using aqua.Dto;

namespace aqua.Utils
{
    public delegate PermissionCheckResult BaseObjectPermissionCheck(UserRightsInCustomer _rights, int _projectId, int _folderId, ObjectType _objectType);
}
