using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace aqua.Utils
{
    /// <summary>
    /// Small string helpers used across all parts.
    /// </summary>
    public static class StringUtils
    {
        /// <summary>
        /// Length to which <see cref="TruncatePlainTextContent"/> cuts texts (the ellipsis included).
        /// </summary>
        public const int TRUNCATED_CONTENT_LENGTH = 200;

        private const string ELLIPSIS = "...";

        private static readonly Regex _EmailRegex = new Regex(
            @"^[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+(\.[A-Za-z0-9!#$%&'*+/=?^_`{|}~-]+)*@([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?$",
            RegexOptions.Compiled);

        /// <summary>
        /// True if the text is an RTF document (starts, after leading white space, with "{\rtf").
        /// </summary>
        public static bool IsTextRtf(this string _text)
        {
            return _text != null && _text.TrimStart().StartsWith(@"{\rtf", StringComparison.Ordinal);
        }

        /// <summary>
        /// The value as string, "" for null; white space is kept.
        /// </summary>
        public static string NullSafeStringNoTrim(this string _value)
        {
            return _value ?? "";
        }

        /// <summary>
        /// HTML-encodes the text (null stays null).
        /// </summary>
        public static string HtmlEncode(string _text)
        {
            return HttpUtility.HtmlEncode(_text);
        }

        /// <summary>
        /// Puts the prefix in front of every line of the text.
        /// </summary>
        public static string PrependLines(this string _text, string _prefix)
        {
            if (_text == null)
                return null;
            string[] lines = _text.Replace("\r\n", "\n").Split('\n');
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < lines.Length; i++)
            {
                if (i > 0)
                    sb.Append(Environment.NewLine);
                sb.Append(_prefix).Append(lines[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// True if the address has the form local-part@domain.tld.
        /// </summary>
        public static bool IsValidEmail(string _email)
        {
            return !string.IsNullOrWhiteSpace(_email) && _EmailRegex.IsMatch(_email.Trim());
        }

        /// <summary>
        /// Cuts a plain text to <see cref="TRUNCATED_CONTENT_LENGTH"/> characters, ending it with "..." if it was longer.
        /// Line breaks become spaces, so the result fits on one line.
        /// </summary>
        public static string TruncatePlainTextContent(string _text)
        {
            if (_text == null)
                return null;
            string oneLine = Regex.Replace(_text, @"\s+", " ").Trim();
            if (oneLine.Length <= TRUNCATED_CONTENT_LENGTH)
                return oneLine;
            return oneLine.Substring(0, TRUNCATED_CONTENT_LENGTH - ELLIPSIS.Length) + ELLIPSIS;
        }
    }
}
