using System;
using System.Globalization;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Services.Lookup;
using aqua.Utils;
using DevExpress.Data.Filtering;

namespace aqua.Fields.Filter
{
    /// <summary>
    /// Builds the filter criteria that select the items with a given raw value of a field. The criteria use the
    /// field's title and display values (user full names, field value names, enum display names), as the filters
    /// the user edits do.
    /// </summary>
    public class AbstractFieldFilter
    {
        private readonly AbstractField _field;
        private readonly ILookupService _lookupService;

        protected AbstractFieldFilter(AbstractField _field, ILookupService _lookupService)
        {
            this._field = _field;
            this._lookupService = _lookupService;
        }

        /// <summary>
        /// The filter for the field with the property name of the object type.
        /// </summary>
        /// <exception cref="ArgumentException">if the object type has no such field</exception>
        public static AbstractFieldFilter CreateByAbstractField(ReferenceFieldSet _fieldSet, string _propertyName, ObjectType _objectType, ILookupService _lookupService)
        {
            AbstractField field = _fieldSet.GetFieldByPropertyName(_propertyName, _objectType);
            if (field == null)
                throw new ArgumentException("No field " + _propertyName + " for " + _objectType);
            return new AbstractFieldFilter(field, _lookupService);
        }

        /// <summary>
        /// Criteria that match the items whose field has the raw value (a date matches the whole day; null matches
        /// empty fields).
        /// </summary>
        public CriteriaOperator ConvertToMatchingCriteriaOperator(object _rawValue)
        {
            string property = _field.Title ?? _field.PropertyName;
            if (_rawValue == null || (_rawValue is string s && s.Length == 0))
                return new UnaryOperator(UnaryOperatorType.IsNull, property);

            if (_field is FieldDateTime && _rawValue is DateTime date)
                return new BetweenOperator(property, date.Date, date.Date.AddDays(1).AddTicks(-1));

            return new BinaryOperator(property, ToDisplayValue(_rawValue), BinaryOperatorType.Equal);
        }

        private object ToDisplayValue(object _rawValue)
        {
            if (_field is FieldUser && !(_field is FieldUserMultiChoice) && _lookupService != null)
            {
                User user = _lookupService.GetUserById(Convert.ToInt32(_rawValue, CultureInfo.InvariantCulture));
                return user == null ? _rawValue : user.FullName;
            }
            if (_field is FieldDictionary && !(_field is FieldDictionaryMultiChoice) && _lookupService != null)
            {
                FieldValue value = _lookupService.GetFieldValueById(Convert.ToInt32(_rawValue, CultureInfo.InvariantCulture));
                return value == null ? _rawValue : value.Name;
            }
            if (_field is FieldStaticDictionary && _rawValue is Enum enumValue)
                return TypeStringHelper.GetName(enumValue);
            return _rawValue;
        }
    }
}
