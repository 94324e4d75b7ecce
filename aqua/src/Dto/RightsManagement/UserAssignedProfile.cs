using System;
using aqua.Dto;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// A license profile assigned to a user.
    /// </summary>
    [Serializable]
    public class UserAssignedProfile
    {
        public virtual User User { get; set; }

        public virtual UserStatus Status { get; set; }

        public virtual bool UseFloating { get; set; }

        public virtual int Id { get; set; }

        public virtual int Version { get; set; }

        public virtual string ProfileCode { get; set; }

        /// <summary>
        /// True if the other assignment gives the same profile the same way (code, floating, status).
        /// </summary>
        public virtual bool EqualsToProfile(UserAssignedProfile _other)
        {
            return _other != null && ProfileCode == _other.ProfileCode && UseFloating == _other.UseFloating && Status == _other.Status;
        }
    }
}
