/*
 * Wraps a DevExpress criteria tree and uses it in two ways: as a query fragment for NHibernate and
 * as an in-memory test on objects. GetQuery stores the prefix and type and builds an
 * OperatorHQLContext that turns the tree into text. It returns that text as a suffix to append.
 * SetParameters must come after GetQuery on the IQuery built from that text, because the context
 * that gathered the parameters only exists once GetQuery has run with non-null criteria.
 * IsObjectMatching walks the tree recursively. It checks only date comparisons on names of the
 * form "Target.Property" whose target is in the included set; every other node counts as matching.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using DevExpress.Data.Filtering;
using NHibernate;

using aqua.DataAccess.Filtering.HQLGenerators;
using aqua.Dto.Reports;
using aqua.Exceptions;


namespace aqua.DataAccess.Filtering {
	public class FilterCriteria {
		private CriteriaOperator _Criteria;

		private String _ObjectPrefix;
		private Type _ObjectType;
		/// <summary>
		/// IsObjectMatching evaluates only those properties whose prefix parses to a member of this
		/// set. GetQuery passes the set on to the context.
		/// </summary>
		private ISet<FilterTarget> _IncludedObjectsToConsider;

		private OperatorHQLContext _HQLContext;

		public FilterCriteria() {
		}


		public FilterCriteria(CriteriaOperator _criteria) : this(_criteria, null) {

		}

		public FilterCriteria(CriteriaOperator _criteria, ISet<FilterTarget> _includedObjects) {
			_Criteria = _criteria;
			_IncludedObjectsToConsider = _includedObjects;
		}

		#region query part

		/// <summary>
		/// Returns "" when there are no criteria or when the context yields null or empty text, so
		/// callers can always append the result. For example, a context result of "a=b" becomes "
		/// AND (a=b)". Each call replaces the context used by SetParameters.
		/// </summary>
		public String GetQuery(string _objectPrefix, Type _objectType, String _customParameterPrefix, int? _projectId) {
			_ObjectPrefix = _objectPrefix;
			_ObjectType = _objectType;

			// With no criteria no context is created, so a later SetParameters binds nothing.
			if (_Criteria == null) return "";

			_HQLContext = new OperatorHQLContext(_ObjectPrefix, _customParameterPrefix, _ObjectType, _IncludedObjectsToConsider, _projectId);

			String queryResult = _HQLContext.GetQueryString(_Criteria);

			if (queryResult == null) return "";
			if (queryResult != "") return " AND (" + queryResult + ")";

			return "";
		}

		/// <summary>
		/// Binds the parameters that the context gathered during the last GetQuery. Before any
		/// GetQuery has run it does nothing.
		/// </summary>
		public void SetParameters(IQuery _query) {
			if (_HQLContext != null) _HQLContext.SetParameters(_query);
		}
		#endregion

		#region filtering part

		/// <summary>
		/// Null criteria fall through every type test in the overload below and match every object.
		/// </summary>
		public bool IsObjectMatching(object _obj) {
			return IsObjectMatching(_obj, _Criteria);
		}

		private bool IsObjectMatching(object _obj, CriteriaOperator _operator) {
			// An And group returns false at its first operand that fails; an Or group returns true
			// at its first operand that matches. After the loop an And group is true, which
			// includes an empty one. An Or group with no match, or no operands, is false.
			if (_operator is GroupOperator) {
				var onGroup = _operator as GroupOperator;

				foreach (var op in onGroup.Operands) {
					if (!IsObjectMatching(_obj, op) && onGroup.OperatorType == GroupOperatorType.And) return false;
					if (IsObjectMatching(_obj, op) && onGroup.OperatorType == GroupOperatorType.Or) return true;
				}

				if (onGroup.OperatorType == GroupOperatorType.And) return true;
				return false;
			} else if (_operator is BinaryOperator) {
				var asBinary = _operator as BinaryOperator;

				var leftProperty = asBinary.LeftOperand as OperandProperty;
				var rightValue = asBinary.RightOperand as OperandValue;

				// Only comparisons of a property with a constant are evaluated; any other operand
				// shape makes this operator fail to match.
				if (leftProperty == null || rightValue == null) return false;

				// A name without a dot yields no target, and the comparison then counts as
				// matching. If the text before the first dot does not parse as a FilterTarget,
				// GetFilterTargetForProperty throws.
				FilterTarget? target = GetFilterTargetForProperty(leftProperty.PropertyName);

				// No target is considered if _IncludedObjectsToConsider is null, for example when
				// the criteria were built with the single-argument constructor.
				if (target.HasValue && _IncludedObjectsToConsider != null && _IncludedObjectsToConsider.Contains(target.Value)) {
					string propertyToFind = GetPropertyNameWithoutFilterTarget(leftProperty.PropertyName);

					// The property is looked up on the object's runtime type using the name after
					// the first dot. A missing property throws FilterPropertyNotFoundException.
					PropertyInfo info = _obj.GetType().GetProperty(propertyToFind);
					if (info == null) throw new FilterPropertyNotFoundException(propertyToFind);
					// Both DateTime and DateTime? properties pass this check, since a nullable
					// type is assignable from its underlying type.
					if (!typeof(DateTime?).IsAssignableFrom(info.PropertyType)) throw new NotImplementedException("not supported for non-datetime properties");

					// The constant must be a boxed DateTime; otherwise the cast throws.
					return DateTimeFilter.Matches((DateTime?)info.GetValue(_obj, null), asBinary, (DateTime)rightValue.Value);
				}
				// Comparisons on targets outside the set are treated as satisfied, so they never
				// exclude an object.
				return true;
			} else if (_operator is BetweenOperator) {
				var asBetween = _operator as BetweenOperator;

				var testExpression = asBetween.TestExpression as OperandProperty;
				var beginExpression = asBetween.BeginExpression as OperandValue;
				var endExpression = asBetween.EndExpression as OperandValue;

				// Same rules as the binary case, except that both bounds must be constants and the
				// range is inclusive.
				if (testExpression == null || beginExpression == null || endExpression == null) return false;

				FilterTarget? target = GetFilterTargetForProperty(testExpression.PropertyName);

				if (target.HasValue && _IncludedObjectsToConsider != null && _IncludedObjectsToConsider.Contains(target.Value)) {
					string propertyToFind = GetPropertyNameWithoutFilterTarget(testExpression.PropertyName);

					PropertyInfo info = _obj.GetType().GetProperty(propertyToFind);
					if (info == null) throw new FilterPropertyNotFoundException(propertyToFind);
					if (!typeof(DateTime?).IsAssignableFrom(info.PropertyType)) throw new NotImplementedException("not supported for non-datetime properties");

					return DateTimeFilter.Matches((DateTime?)info.GetValue(_obj, null), (DateTime)beginExpression.Value, (DateTime)endExpression.Value);
				}
				return true;
			}
			// Any other operator kind, such as unary or function operators, counts as matching.
			return true;
		}

		/// <summary>
		/// The text before the first dot is parsed case-sensitively with Enum.Parse. A parse
		/// failure is rethrown as FilterPropertyNotFoundException carrying the full name.
		/// </summary>
		private FilterTarget? GetFilterTargetForProperty(String _property) {
			if (!(_property.Contains("."))) return null;

			FilterTarget? target;

			try {
				target = (FilterTarget)Enum.Parse(typeof(FilterTarget), _property.Substring(0, _property.IndexOf(".")));
			} catch (ArgumentException) {
				throw new FilterPropertyNotFoundException(_property);
			}
			return target;
		}

		/// <summary>
		/// Removes everything up to and including the first dot: "A.B.C" gives "B.C".
		/// </summary>
		private String GetPropertyNameWithoutFilterTarget(String _property) {
			if (!(_property.Contains("."))) return _property;

			return _property.Substring(_property.IndexOf(".") + 1);
		}

		#endregion
	}
}
