using System;
using aqua.Dto.RightsManagement;

namespace aqua.Dto.Welcome
{
    /// <summary>
    /// The last activity of a user (session state, client, license use) together with the user.
    /// </summary>
    [Serializable]
    public class UserLastActivityInfoWithUser
    {
        public virtual int UserId { get; set; }

        public virtual User User { get; set; }

        public virtual UserSessionState State { get; set; }

        /// <summary>
        /// Time of the last activity; null if the user was never active.
        /// </summary>
        public virtual DateTime? LastActivity { get; set; }

        public virtual string ClientId { get; set; }

        public virtual AquaClientType ClientType { get; set; }

        public virtual LicenseProfilesUtilizationInfo LicenseUsage { get; set; }
    }
}
