using System;

namespace aqua.Dto.Welcome
{
    /// <summary>
    /// What a user may change about himself.
    /// </summary>
    [Serializable]
    public class UserInfo
    {
        public virtual string Position { get; set; }
    }
}
