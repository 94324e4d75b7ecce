using System;

namespace aqua.Dto
{
    /// <summary>
    /// The stored password of a user (by user id).
    /// </summary>
    [Serializable]
    public class UserPassword
    {
        /// <summary>
        /// The id of the user.
        /// </summary>
        public virtual int Id { get; set; }

        public virtual string Password { get; set; }

        /// <summary>
        /// True while the password is stored unencrypted (before the encryption job ran).
        /// </summary>
        public virtual bool ClearTextPassword { get; set; }
    }
}
