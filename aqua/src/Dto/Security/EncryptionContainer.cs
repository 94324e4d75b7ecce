using System;
using System.IO;
using System.Security.Cryptography;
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

        private const int AES_KEY_SIZE = 32;
        private const int AES_IV_SIZE = 16;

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
        /// Lets a client encrypt with the server's public key (RSA key XML, see
        /// <see cref="AquaServerDescriptor.CredentialPublicKey"/>).
        /// </summary>
        public static void UseServerKey(string _publicKeyXml)
        {
            var rsa = new RSACryptoServiceProvider();
            rsa.FromXmlString(_publicKeyXml);
            Encryptor = _plain => Encrypt(rsa, _plain);
        }

        /// <summary>
        /// Hybrid encryption, so values of any length fit: a fresh AES-256 key and IV, wrapped with
        /// RSA-OAEP (length as 4 bytes little endian, then the wrapped key), followed by the
        /// AES-CBC cipher text.
        /// </summary>
        public static byte[] Encrypt(RSACryptoServiceProvider _rsa, byte[] _plain)
        {
            if (_plain == null)
                throw new ArgumentNullException("_plain");

            using (var aes = Aes.Create())
            {
                aes.KeySize = AES_KEY_SIZE * 8;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.GenerateKey();
                aes.GenerateIV();

                byte[] keyAndIv = new byte[AES_KEY_SIZE + AES_IV_SIZE];
                Array.Copy(aes.Key, 0, keyAndIv, 0, AES_KEY_SIZE);
                Array.Copy(aes.IV, 0, keyAndIv, AES_KEY_SIZE, AES_IV_SIZE);
                byte[] wrappedKey = _rsa.Encrypt(keyAndIv, true);

                byte[] cipher;
                using (var encryptor = aes.CreateEncryptor())
                {
                    cipher = encryptor.TransformFinalBlock(_plain, 0, _plain.Length);
                }

                byte[] wrappedLength = BitConverter.GetBytes(wrappedKey.Length);
                if (!BitConverter.IsLittleEndian)
                {
                    Array.Reverse(wrappedLength);
                }
                using (var ms = new MemoryStream())
                {
                    ms.Write(wrappedLength, 0, 4);
                    ms.Write(wrappedKey, 0, wrappedKey.Length);
                    ms.Write(cipher, 0, cipher.Length);
                    return ms.ToArray();
                }
            }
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
