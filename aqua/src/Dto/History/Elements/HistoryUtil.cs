using System;
using System.Globalization;
using System.Text.RegularExpressions;
using aqua.Dto.Customization;
using aqua.Fields;

namespace aqua.Dto.History.Elements
{
    /// <summary>
    /// Names and titles of the attributes history changes are recorded under.
    /// </summary>
    public static class HistoryUtil
    {
        private const string ENCLOSURE = "Enclosure";

        private static readonly Regex _EnclosureAttributeName = new Regex(@"Enclosure(\[(?<id>\d+)\])?:(?<type>.*)$", RegexOptions.Compiled);

        /// <summary>
        /// The attribute name of a change of a defect enclosure: prefix, "Enclosure[id]:" and the type.
        /// </summary>
        public static string FormatAttributeNameForEnclosure(string _attributeNamePrefix, int _enclosureId, string _enclosureType)
        {
            return (_attributeNamePrefix ?? string.Empty) + ENCLOSURE + "[" + _enclosureId.ToString(CultureInfo.InvariantCulture) + "]:" + _enclosureType;
        }

        /// <summary>
        /// True if the attribute name is one of an enclosure change; gives its id (null if the name
        /// has none) and type.
        /// </summary>
        public static bool IsAttributeNameForEnclosure(string _attributeName, out int? _enclosureId, out string _enclosureType)
        {
            _enclosureId = null;
            _enclosureType = null;
            if (string.IsNullOrEmpty(_attributeName))
            {
                return false;
            }
            Match match = _EnclosureAttributeName.Match(_attributeName);
            if (!match.Success)
            {
                return false;
            }
            if (match.Groups["id"].Success)
            {
                _enclosureId = int.Parse(match.Groups["id"].Value, CultureInfo.InvariantCulture);
            }
            _enclosureType = match.Groups["type"].Value;
            return true;
        }

        /// <summary>
        /// The title a changed attribute is shown with: the type of an enclosure, the title the
        /// project template gives the property, else the attribute name itself.
        /// </summary>
        public static string GetTitleForProperty(ProjectTemplate _projectTemplate, ReferenceFieldSet _referenceFieldSet, ObjectType _objectType, string _attributeName, CultureInfo _culture)
        {
            int? enclosureId;
            string enclosureType;
            if (IsAttributeNameForEnclosure(_attributeName, out enclosureId, out enclosureType))
            {
                return enclosureType;
            }
            BaseObjectTemplate template = _projectTemplate != null ? _projectTemplate.GetBaseObjectTemplateByType(_objectType) : null;
            string title = template != null ? template.FieldPropertyNameToTitle(_attributeName) : null;
            return title ?? _attributeName;
        }
    }
}
