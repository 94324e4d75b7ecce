using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Customization;
using aqua.Dto.Utils;
using aqua.Utils;

namespace aqua.Fields
{
    /// <summary>
    /// The fields of the item types of one project template. The standard fields come from the properties of the
    /// item classes; custom fields (CustomTextNN) exist only where the template names them, and int properties are
    /// drop-down fields where the template has a field value set for them.
    /// </summary>
    public class ReferenceFieldSet
    {
        #region Well-known property names

        public const string BaseObjectPropertyStatus = "Status";
        public const string BaseObjectPropertySprint = "Sprint";
        public const string BaseObjectPropertyOwner = "Owner";

        /// <summary>
        /// Status of a test job execution (data object property), named as on base objects.
        /// </summary>
        public const string DoPropertyStatusValue = "Status";

        /// <summary>
        /// Tested version of a test job execution (data object property).
        /// </summary>
        public const string DoPropertyTestedVersion = "TestedVersion";

        internal const string CUSTOM_PROPERTY_PREFIX = "CustomText";
        private const string TIME_UNIT_SUFFIX = "TimeUnit";

        #endregion

        /// <summary>
        /// Property kinds of rich texts (shown as <see cref="SubTemplates.FieldText"/>).
        /// </summary>
        private static readonly HashSet<AquaElementPropertyType> _RichTextPropertyTypes = new HashSet<AquaElementPropertyType>
        {
            AquaElementPropertyType.Text, AquaElementPropertyType.LongText, AquaElementPropertyType.longText,
            AquaElementPropertyType.MemoBox, AquaElementPropertyType.BBCodeText, AquaElementPropertyType.wikiText
        };

        /// <summary>
        /// Item properties the user edits, whatever kind their PropertyAttribute names.
        /// </summary>
        private static readonly HashSet<string> _EditableStandardProperties = new HashSet<string>
        {
            "Name", "Description", BaseObjectPropertyOwner, "AssignedTo", BaseObjectPropertySprint
        };

        /// <summary>
        /// Item properties shown but not edited.
        /// </summary>
        private static readonly HashSet<string> _ReadOnlyStandardProperties = new HashSet<string>
        {
            "Id", "FormattedId", "LastModifiedDateTime", "DateCreatedDateTime"
        };

        private readonly ProjectTemplate _template;
        private readonly Dictionary<ObjectType, List<AbstractField>> _fieldsByObjectType = new Dictionary<ObjectType, List<AbstractField>>();

        public ReferenceFieldSet(ProjectTemplate _template)
        {
            this._template = _template;
        }

        #region Queries

        /// <summary>
        /// Every field of the object type, including custom fields the template does not use (their title is null).
        /// </summary>
        public IList<AbstractField> GetAllFieldsForObjectType(ObjectType _objectType)
        {
            return GetFields(_objectType).ToList();
        }

        /// <summary>
        /// The fields that are in use for the object type: those with a title, optionally only those the UI handles
        /// (<see cref="FieldVisibility.Visible"/>) and only those whose property is in <paramref name="_propertyNames"/>.
        /// </summary>
        public IList<AbstractField> GetCompactedFieldsForObjectType(ObjectType _objectType, FieldVisibility _visibility = FieldVisibility.All,
            ICollection<string> _propertyNames = null)
        {
            return GetFields(_objectType)
                .Where(f => f.Title != null)
                .Where(f => _visibility == FieldVisibility.All || f.HandleMode != HandleMode.None)
                .Where(f => _propertyNames == null || _propertyNames.Contains(f.PropertyName))
                .ToList();
        }

        /// <summary>
        /// The field whose value is held by the base object property (for time spans: the amount or the unit property).
        /// </summary>
        public AbstractField GetFieldByBaseObjectPropertyName(string _baseObjectPropertyName, ObjectType _objectType)
        {
            return GetFields(_objectType).FirstOrDefault(f => f.BaseObjectFieldMapping != null &&
                (f.BaseObjectFieldMapping.Name == _baseObjectPropertyName ||
                 (f.BaseObjectFieldMapping as BaseObjectTimeSpanWithUnitFieldMapping)?.UnitName == _baseObjectPropertyName));
        }

        public AbstractField GetFieldByPropertyName(string _propertyName, ObjectType _objectType)
        {
            return GetFields(_objectType).FirstOrDefault(f => f.PropertyName == _propertyName);
        }

        /// <summary>
        /// The field with the title (case-insensitive, surrounding blanks ignored); null if none.
        /// </summary>
        public AbstractField GetFieldForTitle(ObjectType _objectType, string _title)
        {
            if (_title == null)
                return null;
            string title = _title.Trim();
            return GetFields(_objectType).FirstOrDefault(f => f.Title != null && string.Equals(f.Title, title, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        #region Building the fields

        private List<AbstractField> GetFields(ObjectType _objectType)
        {
            List<AbstractField> fields;
            if (!_fieldsByObjectType.TryGetValue(_objectType, out fields))
            {
                fields = BuildFields(_objectType);
                _fieldsByObjectType.Add(_objectType, fields);
            }
            return fields;
        }

        private List<AbstractField> BuildFields(ObjectType _objectType)
        {
            List<AbstractField> result = new List<AbstractField>();
            Type itemType;
            try
            {
                itemType = ObjectTypeHelper.GetTypeForObjectType(_objectType);
            }
            catch (ArgumentException)
            {
                return result;
            }

            PropertyInfo[] properties = itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .ToArray();
            HashSet<string> names = new HashSet<string>(properties.Select(p => p.Name));

            foreach (PropertyInfo property in properties)
            {
                AbstractField field = CreateField(_objectType, property, names);
                if (field != null)
                {
                    field.Title = field.TitleMode.GetTitle(field, _template, _objectType);
                    result.Add(field);
                }
            }
            return result;
        }

        private AbstractField CreateField(ObjectType _objectType, PropertyInfo _property, HashSet<string> _allNames)
        {
            string name = _property.Name;
            Type type = Nullable.GetUnderlyingType(_property.PropertyType) ?? _property.PropertyType;
            AquaElementPropertyType propertyType = GetPropertyType(_property);
            bool isUserField = propertyType != AquaElementPropertyType.None || _EditableStandardProperties.Contains(name) ||
                               name.StartsWith(CUSTOM_PROPERTY_PREFIX, StringComparison.Ordinal) || _allNames.Contains(name + TIME_UNIT_SUFFIX) ||
                               (type == typeof(int) && GetFieldValueSet(_objectType, name) != null);
            // technical properties (flags, ids, ...) are fields the UI does not handle
            HandleMode handleMode = !isUserField ? (_ReadOnlyStandardProperties.Contains(name) ? HandleMode.ReadOnly : HandleMode.None)
                : _property.CanWrite ? HandleMode.Normal : HandleMode.ReadOnly;
            ITitleMode fixedTitle = new FixedTitleMode();
            BaseObjectFieldMapping mapping = new BaseObjectFieldMapping(name);
            ReportItemFieldMapping reportMapping = new ReportItemFieldMapping(name);
            DoObjectFieldMapping doMapping = new DoObjectFieldMapping(name);

            // plain-text twins of rich texts and the unit half of a time span are no fields of their own
            if (name.StartsWith("PlainText", StringComparison.Ordinal) || name.EndsWith("PlainText", StringComparison.Ordinal))
                return null;
            if (type == typeof(TimeUnit))
                return null;

            if (name == "Id")
                return new FieldId(name, FilterableType.Filterable, name, SearchTabSource.Standard, mapping, reportMapping, doMapping, HandleMode.ReadOnly, fixedTitle);

            if (_allNames.Contains(name + TIME_UNIT_SUFFIX))
            {
                return new FieldTimeSpanWithUnit(name, FilterableType.Filterable, null, SearchTabSource.Standard,
                    new BaseObjectTimeSpanWithUnitFieldMapping(name, name + TIME_UNIT_SUFFIX), reportMapping, doMapping, handleMode, fixedTitle);
            }

            if (type == typeof(User))
                return new FieldUser(name, FilterableType.Filterable, null, SearchTabSource.Standard, mapping, reportMapping, doMapping, handleMode, fixedTitle);
            if (type == typeof(Sprint))
                return new FieldSprint(name, FilterableType.Filterable, null, SearchTabSource.Standard, mapping, reportMapping, doMapping, handleMode, fixedTitle);
            if (type == typeof(DateTime))
                return new FieldDateTime(name, FilterableType.Filterable, null, SearchTabSource.Standard, mapping, reportMapping, doMapping, handleMode, fixedTitle);
            if (type == typeof(decimal) || type == typeof(double) || type == typeof(float))
                return new FieldDecimal(name, FilterableType.Filterable, null, SearchTabSource.Standard, mapping, reportMapping, doMapping, handleMode, fixedTitle);
            if (type == typeof(bool))
                return new FieldFlag(name, FilterableType.Filterable, null, SearchTabSource.Standard, mapping, reportMapping, doMapping, handleMode, fixedTitle);
            if (type == typeof(int))
            {
                FieldValueSet valueSet = GetFieldValueSet(_objectType, name);
                return valueSet == null ? null
                    : new FieldDictionary(name, FilterableType.Filterable, null, SearchTabSource.Standard, mapping, reportMapping, doMapping, handleMode, fixedTitle, valueSet.UniqueId);
            }
            if (type.IsEnum)
                return new Filter.FieldStaticDictionary(name, FilterableType.Filterable, null, SearchTabSource.Standard, mapping, reportMapping, doMapping, handleMode, fixedTitle, type);
            if (typeof(IEnumerable<string>).IsAssignableFrom(type) && type != typeof(string))
                return new FieldStringList(name, FilterableType.Filterable, name, SearchTabSource.Standard, mapping, reportMapping, doMapping, handleMode, fixedTitle);
            if (type == typeof(string))
            {
                bool isCustom = name.StartsWith(CUSTOM_PROPERTY_PREFIX, StringComparison.Ordinal);
                ITitleMode titleMode = isCustom ? (ITitleMode)new CustomFieldTitleMode() : fixedTitle;
                SearchTabSource searchTab = isCustom ? SearchTabSource.Custom : SearchTabSource.Standard;
                if (propertyType == AquaElementPropertyType.MultiUser || propertyType == AquaElementPropertyType.UserMultiList)
                    return new FieldUserMultiChoice(name, FilterableType.Filterable, null, searchTab, mapping, reportMapping, doMapping, handleMode, titleMode);
                if (propertyType == AquaElementPropertyType.DropDownMultiChoice)
                {
                    FieldValueSet valueSet = GetFieldValueSet(_objectType, name);
                    return new FieldDictionaryMultiChoice(name, FilterableType.Filterable, null, searchTab, mapping, reportMapping, doMapping, handleMode, titleMode, valueSet?.UniqueId);
                }
                // a rich text names its plain-text twin; the item name is searched as text but stays one line
                if (_RichTextPropertyTypes.Contains(propertyType) && Attribute.GetCustomAttributes(_property, typeof(PropertyAttribute)).Cast<PropertyAttribute>().Any(a => a.PlainTextProperty != null))
                    return new SubTemplates.FieldText(name, FilterableType.Filterable, name, searchTab, mapping, reportMapping, doMapping, handleMode, titleMode);
                return new FieldString(name, FilterableType.Filterable, name, searchTab, mapping, reportMapping, doMapping, handleMode, titleMode);
            }
            return null;
        }

        private static AquaElementPropertyType GetPropertyType(PropertyInfo _property)
        {
            // a property may carry several PropertyAttributes; the first one that names a kind counts
            return Attribute.GetCustomAttributes(_property, typeof(PropertyAttribute)).Cast<PropertyAttribute>()
                .Select(a => a.PropertyType).FirstOrDefault(t => t != AquaElementPropertyType.None);
        }

        private FieldValueSet GetFieldValueSet(ObjectType _objectType, string _propertyName)
        {
            return _template == null ? null : FieldValueHelper.GetFieldValueSetForObjectTypeAndPropertyName(_template, _objectType, _propertyName);
        }

        #endregion
    }
}
