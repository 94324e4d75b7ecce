using System;
using System.Security.Cryptography;
using System.Text;

namespace aqua.Dto.ConfigCache
{
    /// <summary>
    /// A long text with its content. Setting the content renews the hash.
    /// </summary>
    [Serializable]
    public class LongStringData : LongStringDataInfo
    {
        private string _Data;

        public LongStringData()
        {
        }

        /// <summary>
        /// New content for the text the reference points to (same id).
        /// </summary>
        public LongStringData(LongStringDataInfo _info)
        {
            Id = _info.Id;
            UniqueHashcode = _info.UniqueHashcode;
        }

        public virtual string Data
        {
            get { return _Data; }
            set
            {
                _Data = value;
                UniqueHashcode = ComputeHash(value);
            }
        }

        /// <summary>
        /// Hex MD5 of the UTF-8 text; null for null.
        /// </summary>
        public static string ComputeHash(string _text)
        {
            if (_text == null)
            {
                return null;
            }
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(_text));
                StringBuilder result = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    result.Append(b.ToString("x2"));
                }
                return result.ToString();
            }
        }
    }
}
