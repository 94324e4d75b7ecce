/*
 * Renders a property operand as "prefix.PropertyPath" after checking the path by reflection
 * against the context's object type. A dotted path has to start with a FilterTarget name, and it
 * yields null unless that target is among the context's included objects; names without a dot are
 * always considered. Each segment is resolved on the type of the one before, and a missing segment
 * throws FilterPropertyNotFoundException. DateTime and nullable DateTime properties are wrapped in
 * dateonly(...) unless the caller turns truncation off.
 */
using System;
using System.Linq;
using DevExpress.Data.Filtering;
using NHibernate;
using aqua.Exceptions;
using aqua.Dto.Reports;
using aqua.Dto;

namespace aqua.DataAccess.Filtering.HQLGenerators
{
    public class OperandPropertyHQLGenerator : IOperatorHQLGenerator
    {
        #region Properties
        private OperandProperty _Operator;
        private OperatorHQLContext _Context;
        #endregion

        public OperandPropertyHQLGenerator(OperandProperty _operator, OperatorHQLContext _context)
        {
            _Operator = _operator;
            _Context = _context;
        }

        public string GetQueryString()
        {
            // The context's general dispatch calls this form, which always truncates. Only the
            // context's overload with a flag, used by the IN generator, can turn truncation off.
            return GetQueryString(true);
        }

        public string GetQueryString(bool _truncateDateTimes)
        {
            if (_Operator.PropertyName == null)
            {
                return null;
            }
            // In the code, target is null only for names without a dot. A dotted name whose first
            // segment is not a FilterTarget name throws rather than returning null.
            FilterTarget? target = GetFilterTargetForProperty(_Operator.PropertyName);
            // Target might be null if operator is in a custom report and the path is not to a direct subproperty of the report type object
            if ((target == null || _Context.IncludedObjectsToConsider.Contains((FilterTarget)target)))
            {
                var typeToCheck = GetTypeToCheck(_Operator.PropertyName);
                string propertyToCheck = GetPropertyNameWithoutFilterTarget(_Operator.PropertyName);
                // Trace for Experiments.Sample.Name: typeToCheck starts as the type of the
                // Experiments property and propertyToCheck is Sample.Name. One loop pass moves to
                // Sample's type and leaves Name, which the check below must find.
                while (propertyToCheck.Contains("."))
                {
                    var segmentProperty = typeToCheck.GetProperty(propertyToCheck.Substring(0, propertyToCheck.IndexOf('.')));
                    if (segmentProperty == null)
                    {
                        throw new FilterPropertyNotFoundException(propertyToCheck);
                    }
                    typeToCheck = segmentProperty.PropertyType;
                    propertyToCheck = GetPropertyNameWithoutFilterTarget(propertyToCheck);
                }
                if (typeToCheck.GetProperty(propertyToCheck) == null)
                {
                    throw new FilterPropertyNotFoundException(propertyToCheck);
                }

                if (typeToCheck.GetProperty(propertyToCheck).PropertyType == typeof(DateTime) || typeToCheck.GetProperty(propertyToCheck).PropertyType == typeof(DateTime?))
                {
                    if (_truncateDateTimes)
                    {
                        // Only the date part of date times is relevant, because the user does not have control over the time of day part anyway
                        return "dateonly(" + _Context.ObjectPrefix + "." + _Operator.PropertyName + ")";
                    }
                    return _Context.ObjectPrefix + "." + _Operator.PropertyName;
                }
                // The full dotted name is emitted, so HQL navigates the associations itself.
                return _Context.ObjectPrefix + "." + _Operator.PropertyName;
            }
            return null;
        }

        private FilterTarget? GetFilterTargetForProperty(string _property)
        {
            // Property names like "Experiments.ExperimentName.SubName"
            if (_property == null || !_property.Contains("."))
            {
                return null;
            }
            FilterTarget target;
            try
            {
                // Enum.Parse throws ArgumentException for an unknown name here. That is rethrown
                // as the filter exception carrying the whole path.
                target = (FilterTarget)Enum.Parse(typeof(FilterTarget), _property.Substring(0, _property.IndexOf(".")));
            }
            catch (ArgumentException)
            {
                throw new FilterPropertyNotFoundException(_property);
            }
            return target;
        }

        private string GetPropertyNameWithoutFilterTarget(string _property)
        {
            if (!_property.Contains("."))
            {
                return _property;
            }
            // Only the first segment is removed: "A.B.C" becomes "B.C".
            return _property.Substring(_property.IndexOf(".") + 1);
        }

        private Type GetTypeToCheck(string _property)
        {
            if (!_property.Contains("."))
            {
                return _Context.ObjectType;
            }
            // The first segment also has to be a property of the object type, because the target
            // name doubles as the property name.
            return _Context.ObjectType.GetProperty(_property.Substring(0, _property.IndexOf('.'))).PropertyType;
        }
    }
}
