/*
 * Filters base objects down to those a user may view within one project.
 */
using aqua.Dto;
using aqua.Dto.RightsManagement;
using aqua.BusinessLogic.ServerSide.Objects;

using System.Collections.Generic;


namespace aqua.BusinessLogic.ServerSide.Util
{
  public static class RightsManagementBackEndUtils
  {
    public static IList<T> FilterBaseObjectsByUserRights<T>(
      IUserRightsInProject _rights, IList<T> _baseObjects) where T : aquaThinBaseObject
    {

      // Null objects or null rights give null, not an empty list.
      if (_baseObjects == null || _rights == null)
      {
        return null;
      }

      IList<T> result = new List<T>();
      foreach (var bo in _baseObjects)
      {
        // Objects of another project are dropped regardless of permissions; the original order is
        // kept.
        if (bo.ProjectId == _rights.ProjectId &&
          _rights.AllowViewContent(bo.ObjectType, bo.ProjectFolderId) == PermissionCheckResult.Allowed)
        {
          result.Add(bo);
        }
      }

      return result;
    }
  }
}
