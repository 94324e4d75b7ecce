using System;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// What became of a license profile a user asked for at login.
    /// </summary>
    [Serializable]
    public enum LicenseProfileUtilization
    {
        Assigned = 0,
        /// <summary>The assignment of the profile to the user is not active.</summary>
        NotActive = 1,
        /// <summary>The customer's license has no such profile (any more).</summary>
        NotFound = 2,
        /// <summary>All floating licenses of the profile are in use.</summary>
        NotAvailable = 3,
    }
}
