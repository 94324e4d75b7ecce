using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using aqua.Dto.Customization;

namespace aqua
{
    /// <summary>
    /// Replaces item-name placeholders such as "[AQUA]" or "[PROTOCOL]" in texts by the names
    /// configured in the <see cref="ItemNameDict"/>s of the customer. Placeholders without a configured name stay as they are.
    /// </summary>
    [Serializable]
    public class ItemNameSubstitution
    {
        private static readonly Regex _PlaceholderRegex = new Regex(@"\[[A-Za-z_][A-Za-z0-9_]*\]", RegexOptions.Compiled);

        private static ItemNameSubstitution _Current = new ItemNameSubstitution(new List<ItemNameDict>());

        private readonly Dictionary<string, string> _substitutions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Combines the given dictionaries; where two define the same placeholder, the later one wins.
        /// </summary>
        public ItemNameSubstitution(IEnumerable<ItemNameDict> dicts)
        {
            if (dicts == null)
                return;
            foreach (ItemNameDict dict in dicts.Where(d => d != null && d.Dict != null))
            {
                foreach (KeyValuePair<string, string> entry in dict.Dict)
                {
                    _substitutions[entry.Key] = entry.Value;
                }
            }
        }

        #region Static access

        /// <summary>
        /// The substitution set by the last <see cref="Initialize(ItemNameDict)"/> (client side)
        /// or the one of customer 0 (single-tenant server).
        /// </summary>
        public static ItemNameSubstitution Current
        {
            get { return _Current; }
        }

        /// <summary>
        /// Client side: one dictionary for the whole process.
        /// </summary>
        public static void Initialize(ItemNameDict dict)
        {
            _Current = new ItemNameSubstitution(new List<ItemNameDict> { dict });
        }

        /// <summary>
        /// Server side: the dictionaries of every customer database, by customer id (0 without multi-tenancy).
        /// </summary>
        public static void Initialize(Dictionary<int, List<ItemNameDict>> dictsByCustomer)
        {
            var byCustomer = new Dictionary<int, ItemNameSubstitution>();
            foreach (KeyValuePair<int, List<ItemNameDict>> entry in dictsByCustomer)
            {
                byCustomer[entry.Key] = new ItemNameSubstitution(entry.Value);
            }
            ItemNameSubstitution first;
            if (byCustomer.TryGetValue(0, out first) || (first = byCustomer.Values.FirstOrDefault()) != null)
            {
                _Current = first;
            }
        }

        #endregion

        /// <summary>
        /// Returns the text with every known placeholder replaced (placeholders are matched case-insensitively).
        /// </summary>
        public string Substitute(string text)
        {
            if (string.IsNullOrEmpty(text) || _substitutions.Count == 0)
                return text;
            return _PlaceholderRegex.Replace(text, m =>
            {
                string replacement;
                return _substitutions.TryGetValue(m.Value, out replacement) ? replacement : m.Value;
            });
        }
    }
}
