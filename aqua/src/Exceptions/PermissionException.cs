using System;
using System.Runtime.Serialization;
using aqua.Dto;
using aqua.Dto.RightsManagement;

namespace aqua.Exceptions
{
    /// <summary>
    /// The caller is not allowed to do what it asked for, or its login/session failed.
    /// It crosses remoting, so its own fields are written in <see cref="GetObjectData"/>.
    /// </summary>
    [Serializable]
    public class PermissionException : Exception
    {
        #region Properties

        /// <summary>
        /// The kind of failure; <see cref="aqua.Exceptions.PermissionExceptionType.General"/> unless given.
        /// </summary>
        public PermissionExceptionType PermissionExceptionType { get; private set; }

        /// <summary>
        /// The result of the permission check that failed (if the exception comes from one).
        /// </summary>
        public PermissionCheckResult Result { get; private set; }

        /// <summary>
        /// Why a login failed (login exceptions only).
        /// </summary>
        public LoginIncidentReason LoginFailureReason { get; private set; }

        /// <summary>
        /// The licence usage at the time a login failed for want of a licence (may be null).
        /// </summary>
        public LicenseProfilesUtilizationInfo LicenseProfilesUtilizationInfo { get; private set; }

        #endregion

        #region Constructors

        public PermissionException() : this("Permission denied")
        {
        }

        public PermissionException(string message) : base(message)
        {
            PermissionExceptionType = PermissionExceptionType.General;
        }

        public PermissionException(PermissionCheckResult result) : this("Permission denied (" + result + ")", result)
        {
        }

        public PermissionException(string message, PermissionCheckResult result) : this(message)
        {
            Result = result;
        }

        public PermissionException(PermissionExceptionType type) : this("Permission denied (" + type + ")", type)
        {
        }

        /// <summary>
        /// A failure of the given type; login failures also give the reason and, if the licences were the reason,
        /// their usage.
        /// </summary>
        public PermissionException(string message, PermissionExceptionType type, LoginIncidentReason loginFailureReason = default(LoginIncidentReason),
            LicenseProfilesUtilizationInfo licenseProfilesUtilizationInfo = null)
            : base(message)
        {
            PermissionExceptionType = type;
            LoginFailureReason = loginFailureReason;
            LicenseProfilesUtilizationInfo = licenseProfilesUtilizationInfo;
        }

        protected PermissionException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            PermissionExceptionType = (PermissionExceptionType)info.GetValue(nameof(PermissionExceptionType), typeof(PermissionExceptionType));
            Result = (PermissionCheckResult)info.GetValue(nameof(Result), typeof(PermissionCheckResult));
            LoginFailureReason = (LoginIncidentReason)info.GetValue(nameof(LoginFailureReason), typeof(LoginIncidentReason));
            LicenseProfilesUtilizationInfo = (LicenseProfilesUtilizationInfo)info.GetValue(nameof(LicenseProfilesUtilizationInfo), typeof(LicenseProfilesUtilizationInfo));
        }

        #endregion

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(PermissionExceptionType), PermissionExceptionType);
            info.AddValue(nameof(Result), Result);
            info.AddValue(nameof(LoginFailureReason), LoginFailureReason);
            info.AddValue(nameof(LicenseProfilesUtilizationInfo), LicenseProfilesUtilizationInfo, typeof(LicenseProfilesUtilizationInfo));
        }
    }
}
