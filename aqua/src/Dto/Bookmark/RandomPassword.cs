using System;
using System.Security.Cryptography;
using System.Text;

namespace aqua.Dto.Bookmark
{
    /// <summary>
    /// Generates passwords for new or reset accounts.
    /// </summary>
    public static class RandomPassword
    {
        private const string LOWER = "abcdefghijkmnopqrstuvwxyz";
        private const string UPPER = "ABCDEFGHJKLMNPQRSTUVWXYZ";
        private const string DIGITS = "23456789";
        private const string SPECIAL = "!$%&*+-=?@#";

        /// <summary>
        /// A password of the given length (at least 4) with at least one lower-case and one
        /// upper-case letter, one digit and one special character, from a cryptographic random
        /// source. Easily confused characters (l, 1, O, 0, I) are left out.
        /// </summary>
        public static string Generate(int _length)
        {
            if (_length < 4)
            {
                throw new ArgumentOutOfRangeException(nameof(_length), _length, "A password needs at least 4 characters.");
            }
            string all = LOWER + UPPER + DIGITS + SPECIAL;
            char[] password = new char[_length];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                password[0] = Pick(random, LOWER);
                password[1] = Pick(random, UPPER);
                password[2] = Pick(random, DIGITS);
                password[3] = Pick(random, SPECIAL);
                for (int i = 4; i < _length; i++)
                {
                    password[i] = Pick(random, all);
                }
                // shuffle so the character classes are not at fixed places
                for (int i = _length - 1; i > 0; i--)
                {
                    int j = Next(random, i + 1);
                    char swap = password[i];
                    password[i] = password[j];
                    password[j] = swap;
                }
            }
            return new string(password);
        }

        private static char Pick(RandomNumberGenerator _random, string _chars)
        {
            return _chars[Next(_random, _chars.Length)];
        }

        /// <summary>
        /// A uniform random number from 0 to below <paramref name="_max"/>.
        /// </summary>
        private static int Next(RandomNumberGenerator _random, int _max)
        {
            byte[] buffer = new byte[4];
            uint limit = uint.MaxValue - (uint.MaxValue % (uint)_max);
            uint value;
            do
            {
                _random.GetBytes(buffer);
                value = BitConverter.ToUInt32(buffer, 0);
            }
            while (value >= limit);
            return (int)(value % (uint)_max);
        }
    }
}
