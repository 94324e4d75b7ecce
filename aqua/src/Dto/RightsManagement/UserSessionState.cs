using System;

namespace aqua.Dto.RightsManagement
{
    /// <summary>
    /// State of a user session.
    /// </summary>
    [Serializable]
    public enum UserSessionState
    {
        ACTIVE = 0,
        Inactive = 1,
        /// <summary>The session was left without logging out and is kept until it times out.</summary>
        ZOMBIE = 2,
        Active = ACTIVE,
        LoggedIn = ACTIVE,
    }
}
