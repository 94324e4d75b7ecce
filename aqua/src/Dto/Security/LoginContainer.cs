using System;

namespace aqua.Dto.Security
{
    /// <summary>
    /// User name and password of a login, prepared with the same time for the transport to the
    /// server (see <see cref="EncryptionContainer"/>).
    /// </summary>
    [Serializable]
    public class LoginContainer
    {
        private readonly EncryptionContainer _UserName;
        private readonly EncryptionContainer _Password;

        public LoginContainer(string _userName, string _password)
        {
            long ticks = DateTime.Now.Ticks;
            _UserName = new EncryptionContainer(_userName, ticks);
            _Password = new EncryptionContainer(_password, ticks);
        }

        public byte[] EncryptedUsername()
        {
            return _UserName.EncryptedValue();
        }

        /// <summary>
        /// The prepared password.
        /// </summary>
        public byte[] EncryptedValue()
        {
            return _Password.EncryptedValue();
        }
    }
}
