using System;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// A login session of a user.
    /// </summary>
    [Serializable]
    public class UserSession
    {
        public virtual int Id { get; set; }

        public virtual DateTime FirstTouch { get; set; }

        public virtual DateTime LastTouch { get; set; }

        public virtual UserSessionState State { get; set; }

        public virtual int CustomerId { get; set; }

        public virtual int UserId { get; set; }

        /// <summary>
        /// The license profiles of the session as JSON (<see cref="LicenseProfilesUtilizationInfo.ToJSON"/>).
        /// </summary>
        public virtual string LicenseInfo { get; set; }

        public virtual string ClientId { get; set; }

        public virtual string SessionKey { get; set; }
    }
}
