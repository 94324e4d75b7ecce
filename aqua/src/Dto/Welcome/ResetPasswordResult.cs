using System;

namespace aqua.Dto.Welcome
{
    /// <summary>
    /// Outcome of a request to reset a password.
    /// </summary>
    [Serializable]
    public enum ResetPasswordResult
    {
        CustomerNotFound,
        UserNotFound,
        DuplicatedUser,
        Success,
        Other,
    }
}
