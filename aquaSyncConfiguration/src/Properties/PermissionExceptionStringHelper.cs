/*
 * Turns the reason code of a refused login into one sentence for the user. Upper-case and
 * mixed-case members of PermissionExceptionType that mean the same thing are grouped under one
 * text.
 */
using aqua.Exceptions;

namespace aquaSyncConfiguration.Properties
{
    /// <summary>
    /// Texts shown to the user when the server refuses a login.
    /// </summary>
    internal static class PermissionExceptionStringHelper
    {
        /// <summary>
        /// The message for the reason the server gave for refusing the login.
        /// </summary>
        public static string GetLoginErrorMessageForUser(PermissionExceptionType _type)
        {
            // Each group of case labels falls through to a shared message, so adding a member to
            // an existing group needs only one more case label there.
            switch (_type)
            {
                case PermissionExceptionType.LoginFailed:
                case PermissionExceptionType.AuthenticationFailed:
                    return "Incorrect user name or password.";
                case PermissionExceptionType.NoPermissionToLogin:
                case PermissionExceptionType.NOT_AUTHORIZED:
                case PermissionExceptionType.ACCESS_DENIED:
                case PermissionExceptionType.NoRightAtAll:
                    return "You are not allowed to log in.";
                case PermissionExceptionType.USER_DELETED:
                case PermissionExceptionType.AccountDeleted:
                    return "This user account has been deleted.";
                case PermissionExceptionType.USER_DEACTIVATED:
                case PermissionExceptionType.AccountInactive:
                    return "This user account is deactivated.";
                case PermissionExceptionType.MULTIPLE_USERS_WITH_SAME_NAME:
                case PermissionExceptionType.MultipleAccountsForOneUsername:
                    return "More than one user account has this user name. Please contact your administrator.";
                // The only code with a text of its own: the user name was entered without its
                // domain.
                case PermissionExceptionType.NoDomainName:
                    return "Please enter the user name with its domain.";
                // All customer codes share one membership message, whether the user is not a
                // member or the customer cannot be found.
                case PermissionExceptionType.USER_NOT_MEMBER_OF_CUSTOMER:
                case PermissionExceptionType.NO_CUSTOMER:
                case PermissionExceptionType.CUSTOMER_GONE:
                case PermissionExceptionType.CustomerNotFound:
                case PermissionExceptionType.CustomerError:
                    return "This user does not belong to a customer on this server.";
                // Every license problem, from no license assigned to an exceeded limit, sends the
                // user to the administrator.
                case PermissionExceptionType.USER_UNLICENSED:
                case PermissionExceptionType.NoLicenseProfiles:
                case PermissionExceptionType.NoLicenseAssigned:
                case PermissionExceptionType.NoAvailableLicense:
                case PermissionExceptionType.LicenseLimitExceeded:
                case PermissionExceptionType.LicenseInactive:
                case PermissionExceptionType.LicenseForbidsAction:
                    return "No valid license is available for this user. Please contact your administrator.";
                // Session codes ask for a new login rather than blaming the credentials.
                case PermissionExceptionType.REQUIRES_LOGOUT:
                case PermissionExceptionType.Session:
                case PermissionExceptionType.InvalidSession:
                case PermissionExceptionType.LicenseSessionLost:
                    return "The session is no longer valid. Please log in again.";
                default:
                    // Concatenation calls the enum's ToString, which gives the member name, or the
                    // number for a value with no name. Unmapped reasons therefore still show which
                    // code came back.
                    return "The login was refused by the server (" + _type + ").";
            }
        }
    }
}
