using System;
using System.Globalization;
using System.Reflection;
using aqua.Dto;
using aqua.Dto.Agile;

namespace aqua.Fields.Update
{
    /// <summary>
    /// One change of a field in a batch update: the base object property and the new value. Users and sprints are
    /// given by their ids, enum values by name or number, time spans as "amount" or "amount unit" (unit a
    /// <see cref="TimeUnit"/> name).
    /// </summary>
    [Serializable]
    public class FieldUpdater
    {
        /// <summary>
        /// Prefix of the names of updates that change no template field (they are applied by their own handling).
        /// </summary>
        public const string SPECIAL_UPDATE_PREFIX = "$";

        public FieldUpdater()
        {
        }

        public FieldUpdater(string _fieldName, object _value, bool _updateOnlyIfEmpty = false)
        {
            FieldName = _fieldName;
            ValueAsObject = _value;
            UpdateOnlyIfEmpty = _updateOnlyIfEmpty;
        }

        /// <summary>
        /// The base object property to change.
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// The new value (null clears the field).
        /// </summary>
        public object ValueAsObject { get; set; }

        /// <summary>
        /// Change the field only where it is empty.
        /// </summary>
        public bool UpdateOnlyIfEmpty { get; set; }

        /// <summary>
        /// True if the update changes a field of the item template (not a special update).
        /// </summary>
        public bool UpdatesRegularField
        {
            get { return FieldName != null && !FieldName.StartsWith(SPECIAL_UPDATE_PREFIX, StringComparison.Ordinal); }
        }

        /// <summary>
        /// Sets the property of the item to the value, converted to the property's type.
        /// </summary>
        /// <exception cref="ArgumentException">if the item has no writable property of that name or the value does not fit</exception>
        public virtual void ApplyUpdate(aquaBaseObject _item, IFieldUpdaterItemResolver _resolver)
        {
            PropertyInfo property = _item.GetType().GetProperty(FieldName, BindingFlags.Public | BindingFlags.Instance);
            if (property == null || !property.CanWrite)
                throw new ArgumentException("Field " + FieldName + " cannot be set on " + _item.ObjectType);

            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object value = ValueAsObject;
            if (value is string text && text.Length == 0 && type != typeof(string))
                value = null;

            if (value == null)
            {
                property.SetValue(_item, null, null);
                return;
            }
            if (type == typeof(User))
            {
                property.SetValue(_item, _resolver.GetUserById(Convert.ToInt32(value, CultureInfo.InvariantCulture)), null);
                return;
            }
            if (type == typeof(Sprint))
            {
                property.SetValue(_item, _resolver.GetSprintById(Convert.ToInt32(value, CultureInfo.InvariantCulture)), null);
                return;
            }

            string unitName = null;
            if (value is string spanText && (type == typeof(decimal) || type == typeof(double)))
            {
                // "3 Days": amount and unit of a time span
                string[] parts = spanText.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 2)
                {
                    value = parts[0];
                    unitName = parts[1];
                }
            }

            property.SetValue(_item, ConvertValue(value, type), null);

            if (unitName != null)
            {
                string unitProperty = _resolver.GetTimeUnitValueNameByTimeSpanValueName(FieldName, _item.ObjectType);
                PropertyInfo unit = _item.GetType().GetProperty(unitProperty, BindingFlags.Public | BindingFlags.Instance);
                unit?.SetValue(_item, Enum.Parse(typeof(TimeUnit), unitName, true), null);
            }
        }

        private static object ConvertValue(object _value, Type _type)
        {
            if (_type.IsInstanceOfType(_value))
                return _value;
            if (_type.IsEnum)
            {
                return _value is string name
                    ? Enum.Parse(_type, name, true)
                    : Enum.ToObject(_type, Convert.ToInt64(_value, CultureInfo.InvariantCulture));
            }
            if (_type == typeof(DateTime) && _value is string dateText)
                return DateTime.Parse(dateText, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return Convert.ChangeType(_value, _type, CultureInfo.InvariantCulture);
        }
    }
}
