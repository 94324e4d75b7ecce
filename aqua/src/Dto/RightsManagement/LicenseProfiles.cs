using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// The license profiles assigned to a user in a session.
    /// </summary>
    [Serializable]
    public class LicenseProfiles
    {
        public virtual List<LicenseProfile> Profiles { get; set; } = new List<LicenseProfile>();

        /// <summary>
        /// True if one of the profiles grants the permission.
        /// </summary>
        public virtual bool HasPermission(Permission _permission)
        {
            return Profiles != null && Profiles.Any(p => p != null && p.Permissions.HasPermission(_permission));
        }
    }
}
