using System;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// Whether a user (or a license profile assignment) is active. The code names the states in
    /// several ways; those names are aliases.
    /// </summary>
    [Serializable]
    public enum UserStatus
    {
        Active = 0,
        Inactive = 1,
        /// <summary>Active, but no license profile could be assigned.</summary>
        USER_STATUS_UNLICENSED = 2,

        ACTIVE = Active,
        Aktiv = Active,
        Deactivated = Inactive,
        Locked = Inactive,
        USER_STATUS_DEACTIVATED = Inactive,
    }
}
