using System;

namespace aqua.Dto.Notification
{
    /// <summary>
    /// Kind of an account e-mail.
    /// </summary>
    [Serializable]
    public enum NotificationType
    {
        NewAccount,
        NewPassword,
        Login,
        PasswordReset,
    }
}
