/*
 * Enumerates the reasons a login can fail. No value has an explicit number, so each value's number
 * is its position in the list.
 */
using System;

namespace aqua.Dto
{
    /// <summary>
    /// Why a login failed or was remarkable.
    /// </summary>
    [Serializable]
    public enum LoginIncidentReason
    {
        /// <summary>
        /// USERNAME_NOT_FOUND is 0, the value an unset field of this type holds.
        /// </summary>
        USERNAME_NOT_FOUND,
        GENERIC,
        WrongCredentials,
        TrialExpired,
        CustomerDisabled,
        TEMPORARY_LICENSE_ALREADY_EXISTS_FOR_CUSTOMER,
        MISSING_LOGIN_COMPONENT,
        NoLicenseProfilesAssigned,
        NoActiveLicenseProfilesAssigned,
        AvailableLicenseUnavailable,
        MissingLoginPermission,
        INVALID_USER_OR_PASSWORD,
        DELETED_USER,
        DEACTIVATED_USER,
    }
}
