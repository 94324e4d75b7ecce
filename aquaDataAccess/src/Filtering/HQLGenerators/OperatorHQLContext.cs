/*
 * Holds the state that every generator shares while one criteria tree is turned into HQL: the
 * alias used as prefix, the type checked by reflection, the included filter targets, the project
 * id and the named parameters. Generators call GetQueryString recursively for their sub-operators,
 * and GetParameterKey records each value operand reached that way under a fresh key. Once the
 * string is built, SetParameters has to be called with this same context on the query created from
 * it. Nothing here removes recorded parameters, so one context serves one query.
 */
using aqua.Dto;
using aqua.Dto.Reports;
using DevExpress.Data.Filtering;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using NHibernate;

namespace aqua.DataAccess.Filtering.HQLGenerators
{
    public class OperatorHQLContext
    {
        /// <summary>
        /// _projectId may be null. In that case project-specific lookups, such as multi-choice
        /// detection and template-based full-text columns, are skipped.
        /// </summary>
        public OperatorHQLContext(string _objectPrefix, string _customParameterPrefix, Type _objectType, ISet<FilterTarget> _includeObjects, int? _projectId)
        {
            _ObjectPrefix = _objectPrefix;
            _ObjectType = _objectType;
            _CustomParameterPrefix = _customParameterPrefix;
            _IncludedObjectsToConsider = _includeObjects;
            _ProjectId = _projectId;
        }

        private string _ObjectPrefix;
        private Type _ObjectType;
        private string _CustomParameterPrefix;
        // List the parameters here so they can be substituted later, hibernate would escape their stringified forms
        List<KeyValuePair<OperandValue, String>> _ParameterKeys = new List<KeyValuePair<OperandValue, String>>();
        /// <summary>
        /// The counter keeps each key unique within this context, even when the same value operand
        /// is rendered twice.
        /// </summary>
        int _ParameterCounter = 0;

        ISet<FilterTarget> _IncludedObjectsToConsider;

        public string ObjectPrefix
        {
            get { return _ObjectPrefix; }
        }

        public Type ObjectType
        {
            get { return _ObjectType; }
        }

        public ISet<FilterTarget> IncludedObjectsToConsider
        {
            get { return _IncludedObjectsToConsider; }
        }

        private int? _ProjectId;
        public int? ProjectId
        {
            get { return _ProjectId; }
        }

        // Get the HQL query string for each different operator type
        public string GetQueryString(CriteriaOperator _operator)
        {
            // Each check is a separate if, so when an operator matches several checks, the last
            // matching one wins. A ConstantValue is an OperandValue and gets the value generator.
            // Types without a check produce null, which enclosing groups leave out.
            IOperatorHQLGenerator generator = null;
            if (_operator is GroupOperator)
            {
                generator = new GroupOperatorHQLGenerator(_operator as GroupOperator, this);
            }
            if (_operator is BinaryOperator)
            {
                generator = new BinaryOperatorHQLGenerator(_operator as BinaryOperator, this);
            }
            if (_operator is UnaryOperator)
            {
                generator = new UnaryOperatorHQLGenerator(_operator as UnaryOperator, this);
            }
            if (_operator is BetweenOperator)
            {
                generator = new BetweenOperatorHQLGenerator(_operator as BetweenOperator, this);
            }
            if (_operator is InOperator)
            {
                generator = new InOperatorHQLGenerator(_operator as InOperator, this);
            }
            if (_operator is FullTextSearchOperator)
            {
                generator = new FullTextOperatorHQLGenerator(_operator as FullTextSearchOperator, this);
            }
            if (_operator is OperandProperty)
            {
                generator = new OperandPropertyHQLGenerator(_operator as OperandProperty, this);
            }
            if (_operator is OperandValue)
            {
                generator = new OperandValueHQLGenerator(_operator as OperandValue, this);
            }
            if (_operator is FunctionOperator)
            {
                generator = new FunctionOperatorHQLGenerator(_operator as FunctionOperator, this);
            }
            if (_operator is FormatIdOperator)
            {
                generator = new FormatIdOperatorHQLGenerator(_operator as FormatIdOperator, this);
            }
            if (_operator is TimeSpanWithUnitOperator)
            {
                generator = new TimeSpanWithUnitOperatorHQLGenerator(_operator as TimeSpanWithUnitOperator, this);
            }
            if (generator != null)
            {
                return generator.GetQueryString();
            }
            else
            {
                return null;
            }
        }

        public string GetQueryString(OperandProperty _operandProperty, bool _truncateDateTimes)
        {
            // A null property gives null, which the IN generator treats as a missing left operand.
            if (_operandProperty == null)
            {
                return null;
            }
            var generator = new OperandPropertyHQLGenerator(_operandProperty, this);
            return generator.GetQueryString(_truncateDateTimes);
        }

        // Check whether a property is of type string
        // This is important to build the right filters
        public bool IsStringProperty(string _propertyName)
        {
            // Only direct properties of the object type are looked up; dotted paths are not
            // resolved.
            return _ObjectType.GetProperty(_propertyName).PropertyType.Equals(typeof(string));
        }

        // If datetime properties are not truncated to date the query returns different results
        public bool AreDateTimesTruncated(CriteriaOperator _criteria)
        {
            // An array of two midnight DateTimes gives true, and a single 14:30 entry makes it
            // false. An empty array, null, a non-DateTime value or a non-value operand gives
            // false.
            if (_criteria == null)
            {
                return false;
            }
            if (!(_criteria is OperandValue))
            {
                return false;
            }
            OperandValue opValue = (OperandValue)_criteria;
            if (opValue.Value == null)
            {
                return false;
            }
            if (opValue.Value is Array)
            {
                Array values = (Array)opValue.Value;
                if (values == null || values.Length == 0)
                {
                    return false;
                }
                bool truncated = true;
                foreach (var value in values)
                {
                    truncated &= IsDateTimeTruncated(value);
                }
                return truncated;
            }
            return IsDateTimeTruncated((object)opValue.Value);
        }

        private bool IsDateTimeTruncated(object value)
        {
            if (value == null)
            {
                return false;
            }
            if (!(value is DateTime))
            {
                return false;
            }
            // The value has to be exactly midnight; one tick later gives false.
            return ((DateTime)value).TimeOfDay == TimeSpan.Zero;
        }

        public bool IsAquaElementProperty(string _operandName, AquaElementPropertyType _propertyType)
        {
            // Remove the object prefix from property names
            // if necessary
            string propertyName = _operandName.Replace(_ObjectPrefix + ".", "");

            // Replace removes every "prefix." occurrence, so "o.StorageId" with prefix o becomes
            // StorageId. A name that still contains dots finds no property and gives false.
            PropertyInfo property = _ObjectType.GetProperty(propertyName);
            if (property == null)
            {
                return false;
            }

            aqua.Dto.Customization.PropertyAttribute[] zeroNullRules = (aqua.Dto.Customization.PropertyAttribute[])property.GetCustomAttributes(typeof(aqua.Dto.Customization.PropertyAttribute), false);
            if (zeroNullRules.Length == 0)
            {
                return false;
            }
            else
            {
                // Only the first PropertyAttribute declared directly on the property decides the
                // result, because inherited attributes are not searched.
                aqua.Dto.Customization.PropertyAttribute attribute = zeroNullRules.First();
                if (attribute.PropertyType == _propertyType)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The operand text has to be a plain prefix.Property. A wrapped form such as dateonly(...)
        /// finds no property and gives false.
        /// </summary>
        public bool IsNullZeroProperty(string _operandName)
        {
            // Some column reference types need to check for nulls and zero values as both are possible
            return IsAquaElementProperty(_operandName, AquaElementPropertyType.CONTAINER_ID)
                || IsAquaElementProperty(_operandName, AquaElementPropertyType.STORAGE_ID)
                || IsAquaElementProperty(_operandName, AquaElementPropertyType.USER_ID);
        }

        /// <summary>
        /// Binds the value of every parameter key handed out by GetParameterKey: arrays as
        /// parameter lists (the IN / NOT IN form), natural sorting wrappers as their text,
        /// anything else by its type.
        /// </summary>
        public void SetParameters(IQuery _query)
        {
            foreach (KeyValuePair<OperandValue, String> parameter in _ParameterKeys)
            {
                // Wrapped natural-sorting strings are bound as their inner Value, not as the
                // wrapper object.
                object value = parameter.Key.Value;
                if (value is NaturalSortingStringWrapper)
                {
                    value = ((NaturalSortingStringWrapper)value).Value;
                }
                // byte[] is also an Array, but it is bound as one binary value rather than
                // expanded into a list.
                if (value is Array && !(value is byte[]))
                {
                    _query.SetParameterList(parameter.Value, ((Array)value).Cast<object>().ToList());
                }
                else if (value == null)
                {
                    // A null here, for example from a wrapper holding null, is bound with the
                    // String type because a bare null carries no type of its own.
                    _query.SetParameter(parameter.Value, null, NHibernate.NHibernateUtil.String);
                }
                else
                {
                    _query.SetParameter(parameter.Value, value);
                }
            }
        }

        public string GetParameterKey(OperandValue _Operator)
        {
            // A key is the custom prefix (empty when null), a fixed text and the counter. Distinct
            // prefixes keep the keys apart when several contexts feed parameters into one query,
            // since each counter starts at 0.
            string key = (_CustomParameterPrefix == null ? "" : _CustomParameterPrefix) + "fcp_673" + _ParameterCounter.ToString();
            _ParameterKeys.Add(new KeyValuePair<OperandValue, string>(_Operator, key));
            _ParameterCounter++;
            return key;
        }
    }
}
