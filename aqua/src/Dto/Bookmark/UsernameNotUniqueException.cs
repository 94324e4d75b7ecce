/*
 * Exception that carries the taken name in UserName beside its message. The name crosses binary
 * serialization: GetObjectData adds it under the key "UserName" after the base data, and the
 * protected constructor reads it back from that key.
 */
using System;
using System.Runtime.Serialization;

namespace aqua.Dto.Bookmark
{
    /// <summary>
    /// Another user already has the user name.
    /// </summary>
    [Serializable]
    public class UsernameNotUniqueException : Exception
    {

        /// <summary>
        /// The user name that is taken.
        /// </summary>
        public string UserName { get; private set; }

        public UsernameNotUniqueException()
        {
        }

        public UsernameNotUniqueException(string _message)
            : base(_message)
        {
        }

        public UsernameNotUniqueException(string _message, Exception _innerException)
            : base(_message, _innerException)
        {
        }

        /// <summary>
        /// For a null user, the message shows empty quotes ("The user name '' is already used.")
        /// and UserName stays null.
        /// </summary>
        public UsernameNotUniqueException(User _user)
            : base("The user name '" + (_user != null ? _user.UserName : null) + "' is already used.")
        {
            UserName = _user != null ? _user.UserName : null;
        }

        protected UsernameNotUniqueException(SerializationInfo _info, StreamingContext _context)
            : base(_info, _context)
        {
            // Reads the key GetObjectData writes; renaming one side alone loses the name.
            UserName = _info.GetString("UserName");
        }

        public override void GetObjectData(SerializationInfo _info, StreamingContext _context)
        {
            base.GetObjectData(_info, _context);
            _info.AddValue("UserName", UserName);
        }
    }
}
