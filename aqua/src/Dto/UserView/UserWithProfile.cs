using System;
using aqua.Dto.RightsManagement;
using aqua.Dto;
using System.Collections.Generic;

namespace aqua.Dto.UserView
{
    /// <summary>
    /// A user with the license profiles assigned to him.
    /// </summary>
    [Serializable]
    public class UserWithProfile
    {
        public virtual IList<UserAssignedProfile> AssignedProfiles { get; set; }

        public virtual User User { get; set; }
    }
}
