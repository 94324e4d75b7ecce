using System;
using System.Security.Cryptography;
using System.Text;

namespace aqua.Utils
{
    /// <summary>
    /// MD5 checksums of attachments/screenshots and unique hash codes.
    /// </summary>
    public static class HashUtil
    {
        /// <summary>
        /// MD5 of the data as 32 lower-case hex digits.
        /// </summary>
        public static string GetCorrectMD5Hash(byte[] _data)
        {
            return ToHex(ComputeMD5(_data), "x2");
        }

        /// <summary>
        /// MD5 of the UTF-8 bytes of the text as 32 lower-case hex digits.
        /// </summary>
        public static string GetCorrectMD5Hash(string _text)
        {
            return GetCorrectMD5Hash(_text == null ? new byte[0] : Encoding.UTF8.GetBytes(_text));
        }

        /// <summary>
        /// The legacy screenshot checksum: each MD5 byte as hex without leading zero, so the result can be shorter
        /// than 32 digits. Checksums stored this way are compared with it, so it must stay as it is.
        /// </summary>
        public static string GetIncorrectMD5Hash(byte[] _data)
        {
            return ToHex(ComputeMD5(_data), "x");
        }

        /// <summary>
        /// A new hash code that is unique (32 hex digits of a new GUID).
        /// </summary>
        public static string GetUniqueHash()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// The bytes as lower-case hex, two digits per byte (with leading zero, unlike the legacy checksum).
        /// </summary>
        public static string ToHexCorrect(this byte[] _data)
        {
            return ToHex(_data ?? new byte[0], "x2");
        }

        private static byte[] ComputeMD5(byte[] _data)
        {
            using (MD5 md5 = MD5.Create())
            {
                return md5.ComputeHash(_data ?? new byte[0]);
            }
        }

        private static string ToHex(byte[] _hash, string _format)
        {
            StringBuilder sb = new StringBuilder(_hash.Length * 2);
            foreach (byte b in _hash)
                sb.Append(b.ToString(_format));
            return sb.ToString();
        }
    }
}
