using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using aqua.Dto;
using aqua.Dto.Customization;

namespace aqua.DataAccess.Filtering.HQLGenerators
{
    /// <summary>
    /// Splits full text search input and finds the properties and ids it is matched against.
    /// </summary>
    public static class FullTextSearchHelper
    {
        /// <summary>The text properties of every item that the full text search covers (the description is searched in its plain-text twin).</summary>
        public static readonly string[] StandardSearchableProperties = { "Name", "Description" };

        private static readonly Regex FormattedIdPattern = new Regex(@"^([A-Za-z]+)0*(\d{1,9})$", RegexOptions.Compiled);

        /// <summary>
        /// The words of the search input; text in double quotes stays one token (a phrase).
        /// E.g. <c>login "error page" 42</c> gives "login", "error page", "42".
        /// </summary>
        public static string[] ExtractSearchTokens(string _searchTerm)
        {
            var tokens = new List<string>();
            if (string.IsNullOrWhiteSpace(_searchTerm))
            {
                return tokens.ToArray();
            }
            var current = new StringBuilder();
            bool inQuotes = false;
            foreach (char c in _searchTerm)
            {
                if (c == '"')
                {
                    AddToken(tokens, current);
                    inQuotes = !inQuotes;
                }
                else if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    AddToken(tokens, current);
                }
                else
                {
                    current.Append(c);
                }
            }
            AddToken(tokens, current);
            return tokens.ToArray();
        }

        private static void AddToken(List<string> _tokens, StringBuilder _current)
        {
            string token = _current.ToString().Trim();
            if (token.Length > 0)
            {
                _tokens.Add(token);
            }
            _current.Clear();
        }

        /// <summary>
        /// The property names searched for an item type: the name and the plain text
        /// description, and the custom fields of the template (only when a template is known).
        /// </summary>
        public static List<string> SearchablePropertiesByTemplate(BaseObjectTemplate _template, bool _includeName, bool _includeDescription, bool _includeCustomFields)
        {
            var result = new List<string>();
            if (_includeName)
            {
                result.Add(StandardSearchableProperties[0]);
            }
            if (_includeDescription)
            {
                result.Add(StandardSearchableProperties[1]);
            }
            if (_includeCustomFields && _template != null && _template.CustomFields != null)
            {
                result.AddRange(_template.CustomFields
                    .Where(cf => !string.IsNullOrEmpty(cf.CustomProperty))
                    .Select(cf => cf.CustomProperty)
                    .Where(p => !result.Contains(p)));
            }
            return result;
        }

        /// <summary>
        /// The ids in the search input: plain numbers (e.g. "42"), and formatted ids with their
        /// item type (e.g. "TC000042" or "tc42"). With _objectTypes given, only formatted ids of
        /// those types are taken.
        /// </summary>
        public static void ExtractIds(string _searchTerm, ICollection<ObjectType> _objectTypes, out int[] _numbers, out IdTypeHolder[] _formattedIds)
        {
            var numbers = new List<int>();
            var formattedIds = new List<IdTypeHolder>();
            foreach (string token in ExtractSearchTokens(_searchTerm))
            {
                int number;
                if (int.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out number))
                {
                    if (!numbers.Contains(number))
                    {
                        numbers.Add(number);
                    }
                    continue;
                }
                Match match = FormattedIdPattern.Match(token);
                if (!match.Success)
                {
                    continue;
                }
                ObjectType? objectType = GetObjectTypeForPrefix(match.Groups[1].Value);
                int id;
                if (objectType == null || (_objectTypes != null && !_objectTypes.Contains(objectType.Value))
                    || !int.TryParse(match.Groups[2].Value, NumberStyles.None, CultureInfo.InvariantCulture, out id))
                {
                    continue;
                }
                if (!formattedIds.Any(h => h.Id == id && h.ObjectType == objectType.Value))
                {
                    formattedIds.Add(new IdTypeHolder(id, objectType.Value));
                }
            }
            _numbers = numbers.ToArray();
            _formattedIds = formattedIds.ToArray();
        }

        private static ObjectType? GetObjectTypeForPrefix(string _prefix)
        {
            foreach (ObjectType objectType in Enum.GetValues(typeof(ObjectType)))
            {
                string prefix = aquaThinBaseObject.GetObjectTypePrefix(objectType);
                if (!string.IsNullOrEmpty(prefix) && string.Equals(prefix, _prefix, StringComparison.OrdinalIgnoreCase))
                {
                    return objectType;
                }
            }
            return null;
        }
    }
}
