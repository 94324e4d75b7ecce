using System;
using System.Text;

namespace aqua.Dto.Security
{
    /// <summary>
    /// A secret (password, token) prepared for the transport to the server: the current time in
    /// ticks (8 bytes), a 2-byte prefix of zeros and the text as UTF-16, encrypted with
    /// <see cref="Encryptor"/>. The server checks the time against that of the user name, so a
    /// captured value cannot be replayed later.
    /// </summary>
    [Serializable]
    public class EncryptionContainer
    {
        /// <summary>
        /// Length of the prefix that follows the time.
        /// </summary>
        public const int PREFIX_LENGTH = 2;

        /// <summary>
        /// Encrypts a prepared value with the server's public key. The host sets it when it starts
        /// (the server to its own encryption, a client to the encryption with the server's public
        /// key); until then values are passed unencrypted.
        /// </summary>
        public static Func<byte[], byte[]> Encryptor { get; set; } = _plain => _plain;

        private readonly string _Secret;
        private readonly long _Ticks;

        public EncryptionContainer(string _secret)
            : this(_secret, DateTime.Now.Ticks)
        {
        }

        public EncryptionContainer(string _secret, long _ticks)
        {
            _Secret = _secret ?? string.Empty;
            _Ticks = _ticks;
        }

        /// <summary>
        /// The time-stamped, encrypted secret.
        /// </summary>
        public byte[] EncryptedValue()
        {
            return Encryptor(BuildPlain(_Secret, _Ticks));
        }

        /// <summary>
        /// Time (8 bytes, little endian), prefix and UTF-16 text.
        /// </summary>
        public static byte[] BuildPlain(string _text, long _ticks)
        {
            byte[] time = BitConverter.GetBytes(_ticks);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(time);
            }
            byte[] text = Encoding.Unicode.GetBytes(_text ?? string.Empty);
            byte[] result = new byte[time.Length + PREFIX_LENGTH + text.Length];
            Array.Copy(time, 0, result, 0, time.Length);
            Array.Copy(text, 0, result, time.Length + PREFIX_LENGTH, text.Length);
            return result;
        }
    }
}
