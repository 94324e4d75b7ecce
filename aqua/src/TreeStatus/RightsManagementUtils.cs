using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.Dto.RightsManagement;

namespace aqua.TreeStatus
{
    public static class RightsManagementUtils
    {
        /// <summary>
        /// The items whose content the user may view (in their order).
        /// </summary>
        public static IList<T> FilterBaseObjectsByUserRights<T>(UserRightsInCustomer _rights, IEnumerable<T> _items) where T : aquaThinBaseObject
        {
            return _items.Where(item => item != null && _rights.AllowViewContent(item) == PermissionCheckResult.Allowed).ToList();
        }
    }
}
