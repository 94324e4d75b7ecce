using System;

namespace aqua.Dto.Welcome
{
    /// <summary>
    /// The logged-in user with the settings the clients keep for him.
    /// </summary>
    [Serializable]
    public class UserOnLogin : User
    {
        public virtual string UserData { get; set; }

        public virtual string UserDataWeb { get; set; }
    }
}
