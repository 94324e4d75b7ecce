using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using aqua.CrossProject.Converter;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Utils;
using log4net;

namespace aqua.BusinessLogic.ServerSide.CrossProject
{
    /// <summary>
    /// Converts an item of one project for use in another project whose template differs: the
    /// values of value-set fields (status, priority, custom lists, ...) are ids of the source
    /// template and are replaced by the ids of the equally named values of the target template;
    /// custom fields are carried over to the target custom field they match. A value without
    /// match is reported as a <see cref="CrossProjectConverterError"/> (source field, target
    /// field) and the field falls back to the target's first value (single choice) or loses the
    /// value (multiple choice). Subclasses decide which target field and which value match.
    /// </summary>
    public abstract class AbstractBaseObjectCrossProjectConverter
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(AbstractBaseObjectCrossProjectConverter));

        protected readonly ProjectTemplate SourceProjectTemplate;
        protected readonly ProjectTemplate TargetProjectTemplate;
        protected readonly IList<User> Users;

        protected CultureInfo CultureForFormats = CultureInfo.InvariantCulture;
        protected CultureInfo CultureForTexts = CultureInfo.InvariantCulture;

        protected AbstractBaseObjectCrossProjectConverter(ProjectTemplate _sourceProjectTemplate, ProjectTemplate _targetProjectTemplate, IList<User> _users)
        {
            SourceProjectTemplate = _sourceProjectTemplate;
            TargetProjectTemplate = _targetProjectTemplate;
            Users = _users ?? new List<User>();
        }

        /// <summary>
        /// Cultures for converting formatted values and for comparing texts; an empty or unknown
        /// name keeps the invariant culture.
        /// </summary>
        public void SetCultures(string _cultureForFormats, string _cultureForTexts)
        {
            CultureForFormats = GetCulture(_cultureForFormats);
            CultureForTexts = GetCulture(_cultureForTexts);
        }

        /// <summary>
        /// Converts the item in place and returns the fields that could not be converted.
        /// </summary>
        public IEnumerable<CrossProjectConverterError> ConvertCrossProject(aquaBaseObject _item)
        {
            var errors = new List<CrossProjectConverterError>();
            BaseObjectTemplate source = SourceProjectTemplate.GetBaseObjectTemplateByType(_item.ObjectType);
            BaseObjectTemplate target = TargetProjectTemplate.GetBaseObjectTemplateByType(_item.ObjectType);
            if (source == null || target == null)
            {
                return errors;
            }

            var values = new Dictionary<string, object>();
            var handled = new HashSet<string>();

            // Custom fields first: their property in the target may differ.
            foreach (CustomField sourceField in source.CustomFields ?? new List<CustomField>())
            {
                if (string.IsNullOrEmpty(sourceField.CustomProperty) || GetProperty(_item, sourceField.CustomProperty) == null)
                {
                    continue;
                }
                handled.Add(sourceField.CustomProperty);
                object value = GetProperty(_item, sourceField.CustomProperty).GetValue(_item, null);
                CustomField targetField = FindTargetCustomField(sourceField, target);
                if (targetField == null || GetProperty(_item, targetField.CustomProperty) == null)
                {
                    if (!IsEmpty(value))
                    {
                        errors.Add(CreateError(sourceField.Name, null));
                    }
                    continue;
                }
                FieldValueSet sourceSet = source.GetFieldValueSetByPropertyName(sourceField.CustomProperty);
                FieldValueSet targetSet = target.GetFieldValueSetByPropertyName(targetField.CustomProperty);
                values[targetField.CustomProperty] = sourceSet != null
                    ? ConvertValueSetValue(_item, targetField.CustomProperty, value, sourceSet, targetSet, sourceField.Name, targetField.Name, errors)
                    : value;
            }

            // Value-set fields of the item itself (status, priority, ...): same property.
            foreach (FieldValueSet sourceSet in AllValueSets(source))
            {
                string property = sourceSet.PropertyName;
                if (string.IsNullOrEmpty(property) || handled.Contains(property) || GetProperty(_item, property) == null)
                {
                    continue;
                }
                handled.Add(property);
                object value = GetProperty(_item, property).GetValue(_item, null);
                FieldValueSet targetSet = target.GetFieldValueSetByPropertyName(property);
                string title = source.FieldPropertyNameToTitle(property) ?? property;
                values[property] = ConvertValueSetValue(_item, property, value, sourceSet, targetSet, title, target.FieldPropertyNameToTitle(property) ?? property, errors);
            }

            // Custom fields without a counterpart lose their value; the others get theirs.
            foreach (CustomField sourceField in source.CustomFields ?? new List<CustomField>())
            {
                PropertyInfo property = GetProperty(_item, sourceField.CustomProperty);
                if (property != null && property.CanWrite && !values.ContainsKey(sourceField.CustomProperty))
                {
                    property.SetValue(_item, DefaultOf(property.PropertyType), null);
                }
            }
            foreach (KeyValuePair<string, object> entry in values)
            {
                PropertyInfo property = GetProperty(_item, entry.Key);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(_item, ConvertType(entry.Value, property.PropertyType), null);
                }
            }

            ConvertUsers(_item);

            if (errors.Count > 0)
            {
                _Log.DebugFormat("Conversion of item {0} to template {1}: {2} field(s) not converted", _item.Id, TargetProjectTemplate.Id, errors.Count);
            }
            return errors;
        }

        #region Matching (subclasses)

        /// <summary>
        /// The custom field of the target template that takes the value of the source field, or
        /// null.
        /// </summary>
        protected abstract CustomField FindTargetCustomField(CustomField _sourceField, BaseObjectTemplate _target);

        /// <summary>
        /// The value of the target set that stands for the source value, or null.
        /// </summary>
        protected abstract FieldValue FindTargetValue(FieldValue _sourceValue, FieldValueSet _targetSet);

        #endregion

        #region Helpers

        /// <summary>
        /// The error reported for a field that could not be converted.
        /// </summary>
        private static CrossProjectConverterError CreateError(string _sourceField, string _targetField)
        {
            return new CrossProjectConverterError(_sourceField, _targetField);
        }

        private object ConvertValueSetValue(aquaBaseObject _item, string _targetProperty, object _value, FieldValueSet _sourceSet, FieldValueSet _targetSet, string _sourceTitle, string _targetTitle, List<CrossProjectConverterError> _errors)
        {
            if (_value is string multi)
            {
                var converted = new List<int>();
                foreach (int id in MultiValuesHelper.ParseMultiValues(multi))
                {
                    int? targetId = ConvertId(id, _sourceSet, _targetSet);
                    if (targetId.HasValue)
                    {
                        converted.Add(targetId.Value);
                    }
                    else
                    {
                        _errors.Add(CreateError(_sourceTitle, _targetTitle));
                    }
                }
                return MultiValuesHelper.FormatMultiValues(converted);
            }
            if (_value == null)
            {
                return null;
            }
            int sourceId = Convert.ToInt32(_value, CultureInfo.InvariantCulture);
            if (sourceId == 0)
            {
                return _value;
            }
            int? result = ConvertId(sourceId, _sourceSet, _targetSet);
            if (result.HasValue)
            {
                return result.Value;
            }
            _errors.Add(CreateError(_sourceTitle, _targetTitle));
            FieldValue fallback = _targetSet?.FieldValues?.Where(v => !v.Deleted).OrderBy(v => v.Position).FirstOrDefault();
            return fallback != null ? (object)fallback.Id : null;
        }

        private int? ConvertId(int _sourceId, FieldValueSet _sourceSet, FieldValueSet _targetSet)
        {
            FieldValue sourceValue = _sourceSet.GetValueByIdIncludeDeleted(_sourceId);
            if (sourceValue == null || _targetSet == null)
            {
                return null;
            }
            FieldValue targetValue = FindTargetValue(sourceValue, _targetSet);
            return targetValue?.Id;
        }

        /// <summary>
        /// Owner and assignee must be users known in the target; unknown ones are dropped.
        /// </summary>
        private void ConvertUsers(aquaThinBaseObject _item)
        {
            if (Users.Count == 0)
            {
                return;
            }
            var known = new HashSet<int>(Users.Select(u => u.Id));
            if (_item.AssignedTo != null && !known.Contains(_item.AssignedTo.Id))
            {
                _item.AssignedTo = null;
            }
            if (_item.Owner != null && !known.Contains(_item.Owner.Id))
            {
                _item.Owner = null;
            }
        }

        private static IEnumerable<FieldValueSet> AllValueSets(BaseObjectTemplate _template)
        {
            var sets = new List<FieldValueSet>();
            if (_template.StatusFieldValueSet != null)
            {
                sets.Add(_template.StatusFieldValueSet);
            }
            if (_template.ItemVersionFieldValueSet != null)
            {
                sets.Add(_template.ItemVersionFieldValueSet);
            }
            sets.AddRange(_template.GetFieldValueSets() ?? Enumerable.Empty<FieldValueSet>());
            return sets.Distinct();
        }

        private static PropertyInfo GetProperty(object _item, string _name)
        {
            return string.IsNullOrEmpty(_name) ? null : _item.GetType().GetProperty(_name, BindingFlags.Public | BindingFlags.Instance);
        }

        private static bool IsEmpty(object _value)
        {
            return _value == null || (_value is string s && s.Length == 0) || (_value is int i && i == 0);
        }

        private static object DefaultOf(Type _type)
        {
            return _type.IsValueType ? Activator.CreateInstance(_type) : null;
        }

        private object ConvertType(object _value, Type _type)
        {
            if (_value == null)
            {
                return DefaultOf(_type);
            }
            Type type = Nullable.GetUnderlyingType(_type) ?? _type;
            if (type.IsInstanceOfType(_value))
            {
                return _value;
            }
            if (type == typeof(string))
            {
                return Convert.ToString(_value, CultureForFormats);
            }
            return Convert.ChangeType(_value, type, CultureForFormats);
        }

        private static CultureInfo GetCulture(string _name)
        {
            if (string.IsNullOrEmpty(_name))
            {
                return CultureInfo.InvariantCulture;
            }
            try
            {
                return CultureInfo.GetCultureInfo(_name);
            }
            catch (CultureNotFoundException)
            {
                return CultureInfo.InvariantCulture;
            }
        }

        #endregion
    }
}
