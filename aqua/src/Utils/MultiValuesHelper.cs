using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace aqua.Utils
{
    /// <summary>
    /// Multi-choice field values (user ids, field value ids) are stored as one string, the values joined by "; ",
    /// e.g. "12; 34; 56". The filter code relies on that separator.
    /// </summary>
    public static class MultiValuesHelper
    {
        public const string SEPARATOR = "; ";

        /// <summary>
        /// "12; 34" -> [12, 34]. Empty parts are skipped; null or empty text gives an empty list.
        /// </summary>
        public static List<int> ParseMultiValues(this string _value)
        {
            if (string.IsNullOrEmpty(_value))
                return new List<int>();
            return _value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(part => part.Trim())
                .Where(part => part.Length > 0)
                .Select(part => int.Parse(part, CultureInfo.InvariantCulture))
                .ToList();
        }

        /// <summary>
        /// [12, 34] -> "12; 34".
        /// </summary>
        public static string FormatMultiValues<T>(this IEnumerable<T> _values)
        {
            return string.Join(SEPARATOR, _values.Select(v => Convert.ToString(v, CultureInfo.InvariantCulture)));
        }
    }
}
