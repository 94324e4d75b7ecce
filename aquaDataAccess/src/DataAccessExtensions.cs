using System.Collections.Generic;
using System.Linq;
using aqua.Dto.Label;
using Newtonsoft.Json;

namespace aqua.DataAccess
{
    /// <summary>
    /// Text forms of values the data managers store in single columns.
    /// </summary>
    internal static class DataAccessExtensions
    {
        /// <summary>
        /// The enum values as a comma-separated list of their names, e.g. "Ranorex,Shell" (the
        /// form TestCase reads back for its required agents); empty for no values.
        /// </summary>
        public static string EnumListToCommaSeparatedString<T>(this IEnumerable<T> _values) where T : struct
        {
            return _values == null ? string.Empty : string.Join(",", _values.Select(v => v.ToString()));
        }

        /// <summary>
        /// The labels as JSON, the form in which executions keep their attached labels
        /// (AttachedLabelsJSON); used for the last execution labels of a test case.
        /// </summary>
        public static string FormatToString(this IEnumerable<LabelAttached> _labels)
        {
            return _labels == null ? null : JsonConvert.SerializeObject(_labels.ToList());
        }
    }
}
