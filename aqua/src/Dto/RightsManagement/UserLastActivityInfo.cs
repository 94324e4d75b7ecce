using System;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// When and with which client a user was last active, and his license use.
    /// </summary>
    [Serializable]
    public class UserLastActivityInfo
    {
        public virtual DateTime? LastActivity { get; set; }

        public virtual LicenseProfilesUtilizationInfo LicenseUsage { get; set; }

        public virtual UserSessionState State { get; set; }

        public virtual int UserId { get; set; }

        public virtual string ClientId { get; set; }
    }
}
