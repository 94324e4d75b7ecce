using System;

namespace aqua.Dto
{
    /// <summary>
    /// A login token of a user, valid until it expires.
    /// </summary>
    [Serializable]
    public class AquaUserToken
    {
        public virtual int Id { get; set; }

        public virtual int UserId { get; set; }

        public virtual string Token { get; set; }

        public virtual DateTime ExpiresAt { get; set; }
    }
}
