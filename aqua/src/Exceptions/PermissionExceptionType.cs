/*
 * Names the kinds of permission failure: general refusals, login and session loss, customer and
 * user-account problems, and license limits; it holds no logic.
 */
namespace aqua.Exceptions
{
    /// <summary>
    /// Why a <see cref="PermissionException"/> was thrown. Clients switch on it (session lost, login failed, ...).
    /// </summary>
    public enum PermissionExceptionType
    {
        /// <summary>
        /// No member has an explicit value, so each takes its position from zero: General is 0 and
        /// the default of an unset field, and inserting a member renumbers every later one.
        /// </summary>
        General,
        Other,
        NotAllowed,
        NOT_AUTHORIZED,
        ACCESS_DENIED,
        PermissionError,
        PermissionDenied,
        ActionNotPermitted,
        NoRightAtAll,
        LoginFailed,
        AuthenticationFailed,
        NoPermissionToLogin,
        REQUIRES_LOGOUT,
        Session,
        InvalidSession,
        LicenseSessionLost,
        NO_CUSTOMER,
        CUSTOMER_GONE,
        CustomerNotFound,
        CustomerError,
        USER_NOT_MEMBER_OF_CUSTOMER,
        USER_NOT_MEMBER_OF_PROJECT,
        USER_DELETED,
        USER_DEACTIVATED,
        USER_UNLICENSED,
        AccountInactive,
        AccountDeleted,
        MULTIPLE_USERS_WITH_SAME_NAME,
        MultipleAccountsForOneUsername,
        NoDomainName,
        NoLicenseProfiles,
        NoLicenseAssigned,
        NoAvailableLicense,
        LicenseLimitExceeded,
        LicenseInactive,
        LicenseForbidsAction
    }
}
