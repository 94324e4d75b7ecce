using System;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// Outcome of a permission check. The code names the two main outcomes in several ways; those
    /// names are aliases of <see cref="Allowed"/> and <see cref="Denied"/>.
    /// </summary>
    [Serializable]
    public enum PermissionCheckResult
    {
        Denied = 0,
        Allowed = 1,
        /// <summary>No rule decides (e.g. data that does not fit together).</summary>
        Undefined = 2,
        /// <summary>The license does not cover the operation.</summary>
        NoLicense = 3,
        /// <summary>The object of the check does not exist.</summary>
        NotFound = 4,
        /// <summary>No user is logged in.</summary>
        NotLoggedIn = 5,

        NotDefined = Undefined,

        Granted = Allowed,
        GRANTED = Allowed,
        allowed = Allowed,
        Allow = Allowed,
        AllowAccess = Allowed,
        AccessGranted = Allowed,
        PermissionGranted = Allowed,
        GrantTransparent = Allowed,
        Authorised = Allowed,
        Success = Allowed,
        Successful = Allowed,
        Ok = Allowed,
        Self = Allowed,

        DENIED = Denied,
        DeniedPermissions = Denied,
        PermissionDenied = Denied,
        NotAllowed = Denied,
        NotPermitted = Denied,
        NoGrant = Denied,
        forbidden = Denied,
    }

    /// <summary>
    /// Helpers on <see cref="PermissionCheckResult"/>.
    /// </summary>
    public static class PermissionCheckResultExtensions
    {
        /// <summary>
        /// True if the check allowed the operation.
        /// </summary>
        public static bool IsOK(this PermissionCheckResult _result)
        {
            return _result == PermissionCheckResult.Allowed;
        }
    }
}
