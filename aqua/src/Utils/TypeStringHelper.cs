using System;
using System.Globalization;
using System.Text.RegularExpressions;
using aqua.Dto;
using aqua.Dto.History.Elements;

namespace aqua.Utils
{
    /// <summary>
    /// Display names of enum values (object types, statuses, time units, dependency types, ...). A name is taken from
    /// UtilStrings as "EnumType_Value" for the culture; without such a text it is made from the value's name
    /// ("TestCase" -> "Test Case", "REQ_CHILD_OF" -> "REQ CHILD OF").
    /// </summary>
    public static class TypeStringHelper
    {
        private static readonly Regex _WordBoundary = new Regex("(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])|(?<=[a-zA-Z])(?=[0-9])", RegexOptions.Compiled);

        /// <summary>
        /// The display name of the enum value (current UI culture if none is given).
        /// </summary>
        public static string GetName(Enum _value, CultureInfo _culture = null)
        {
            if (_value == null)
                return "";
            string text = UtilStrings.ResourceManager.GetString(_value.GetType().Name + "_" + _value, _culture ?? CultureInfo.CurrentUICulture);
            return text ?? MakeName(_value.ToString());
        }

        /// <summary>
        /// The display name of a value that may be an enum value (otherwise its text).
        /// </summary>
        public static string GetNameByEnum(this object _value, CultureInfo _culture = null)
        {
            Enum enumValue = _value as Enum;
            if (enumValue != null)
                return GetName(enumValue, _culture);
            return _value == null ? "" : Convert.ToString(_value, _culture ?? CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// The name of a dependency type seen from one of its two ends: reversed, the text "DependencyType_Value_Reverse"
        /// (or the name with " (reverse)"). With <paramref name="_short"/> the text "..._Short" is preferred.
        /// </summary>
        public static string GetName(this DependencyType _type, bool _reverse, bool _short, CultureInfo _culture = null)
        {
            CultureInfo culture = _culture ?? CultureInfo.CurrentUICulture;
            string key = "DependencyType_" + _type + (_reverse ? "_Reverse" : "");
            string text = (_short ? UtilStrings.ResourceManager.GetString(key + "_Short", culture) : null)
                          ?? UtilStrings.ResourceManager.GetString(key, culture);
            if (text != null)
                return text;
            string name = GetName((Enum)_type, culture);
            return _reverse ? name + " (reverse)" : name;
        }

        /// <summary>
        /// The format text of a history list change for the notification mails: {0} takes the changed values;
        /// for the filter and option changes {0} takes the attribute title and {1} the values.
        /// Taken from UtilStrings ("HistoryListValuesChangedType_Value"), otherwise made from the value's name.
        /// </summary>
        public static string GetName(this HistoryListValuesChangedType _type, CultureInfo _culture)
        {
            string text = UtilStrings.ResourceManager.GetString("HistoryListValuesChangedType_" + _type, _culture ?? CultureInfo.CurrentUICulture);
            if (text != null)
                return text;
            if (_type == HistoryListValuesChangedType.FilterChanged || _type == HistoryListValuesChangedType.CreateTestCaseOptionValueChanged
                || _type == HistoryListValuesChangedType.CreateTestCasesFilterChanged)
                return MakeName(_type.ToString()) + " ({0}): {1}";
            return MakeName(_type.ToString()) + ": {0}";
        }

        /// <summary>
        /// The format text that heads the changes of an inner element (test step, test job, ...): {0} takes the element's name.
        /// Taken from UtilStrings ("HistoryInnerElementType_Value"), otherwise made from the value's name.
        /// </summary>
        public static string GetName(this HistoryInnerElementType _type, CultureInfo _culture)
        {
            string text = UtilStrings.ResourceManager.GetString("HistoryInnerElementType_" + _type, _culture ?? CultureInfo.CurrentUICulture);
            return text ?? MakeName(_type.ToString()) + ": {0}";
        }

        private static string MakeName(string _valueName)
        {
            return _WordBoundary.Replace(_valueName.Replace('_', ' '), " ").Replace("  ", " ").Trim();
        }
    }
}
