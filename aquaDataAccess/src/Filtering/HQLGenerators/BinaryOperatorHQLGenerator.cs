/*
 * Renders a DevExpress BinaryOperator as query text, sending both operands through the shared
 * OperatorHQLContext. An array constant turns Equal and NotEqual into IN and NOT IN. A
 * NaturalSortingStringWrapper constant, when the current session's dialect supports natural string
 * sorting, replaces the plain comparison with the dialect's function compared against zero.
 * Operands that render as null give null, and so do operator types other than the six comparisons.
 */
using System;
using DevExpress.Data.Filtering;

using aqua.DataAccess.NHibernateSupport;
using aqua.Utils;

namespace aqua.DataAccess.Filtering.HQLGenerators {
	public class BinaryOperatorHQLGenerator : IOperatorHQLGenerator {
		private BinaryOperator _Operator;
		private OperatorHQLContext _Context;

		public BinaryOperatorHQLGenerator(BinaryOperator _operator, OperatorHQLContext _context) {
			_Operator = _operator;
			_Context = _context;
		}

		public String GetQueryString() {
			// Whether to truncate dates is decided from the right operand. It is applied to the
			// left operand only when that operand is a property.
			bool truncateDateTimes = _Context.AreDateTimesTruncated(_Operator.RightOperand);

			String left = (_Operator.LeftOperand is OperandProperty) ? _Context.GetQueryString((OperandProperty)_Operator.LeftOperand, truncateDateTimes) : _Context.GetQueryString(_Operator.LeftOperand);
			String right = _Context.GetQueryString(_Operator.RightOperand);

			if (left == null) return null;
			if (right == null) return null;

			// For example, Equal with a constant new[] {1, 2} yields "left IN (right)", where
			// right is whatever text the context produced for the array.
			bool isList = (_Operator.RightOperand is OperandValue && ((OperandValue)_Operator.RightOperand).Value is Array);
			// The dialect is read from the session NHibernateHelper reports as current, on every
			// call. A dialect that does not implement INaturalStringSortingDialect turns natural
			// ordering off.
			var naturalOrderDialect = NHibernateHelper.GetCurrentSession().GetSessionImplementation().Factory.Dialect as INaturalStringSortingDialect;

			bool isNaturalOrdered = _Operator.RightOperand is OperandValue && ((OperandValue)_Operator.RightOperand).Value is NaturalSortingStringWrapper && naturalOrderDialect != null;

			// Only Equal and NotEqual have a list form; in the ordering comparisons below, an
			// array constant is rendered as a plain comparison.
			if (_Operator.OperatorType == BinaryOperatorType.Equal) {
				if (isList) return left + " IN (" + right + ")";
				else if (isNaturalOrdered) return naturalOrderDialect.GetFunctionStringForNaturalSorting(_Operator, _Context) + "=0";
				else return left + "=" + right;
			}

			if (_Operator.OperatorType == BinaryOperatorType.NotEqual) {
				if (isList) return left + " NOT IN (" + right + ")";
				else if (isNaturalOrdered) return naturalOrderDialect.GetFunctionStringForNaturalSorting(_Operator, _Context) + "!=0";
				else return left + "!=" + right;
			}

			if (_Operator.OperatorType == BinaryOperatorType.GreaterOrEqual) {
				// The original operator is applied to the dialect function's result against zero:
				// GreaterOrEqual gives "function>=0".
				if (isNaturalOrdered) return naturalOrderDialect.GetFunctionStringForNaturalSorting(_Operator, _Context) + ">=0";
				else return left + ">=" + right;
			}

			if (_Operator.OperatorType == BinaryOperatorType.Greater) {
				if (isNaturalOrdered) return naturalOrderDialect.GetFunctionStringForNaturalSorting(_Operator, _Context) + ">0";
				else return left + ">" + right;
			}

			if (_Operator.OperatorType == BinaryOperatorType.Less) {
				if (isNaturalOrdered) return naturalOrderDialect.GetFunctionStringForNaturalSorting(_Operator, _Context) + "<0";
				else return left + "<" + right;
			}

			if (_Operator.OperatorType == BinaryOperatorType.LessOrEqual) {
				if (isNaturalOrdered) return naturalOrderDialect.GetFunctionStringForNaturalSorting(_Operator, _Context) + "<=0";
				else return left + "<=" + right;
			}

			// Other operator types, such as arithmetic or Like, yield null, the same result as an
			// operand that could not be rendered.
			return null;
		}

		private bool CheckLikeAllowedOnProperty(String _propertyName, String _query) {
			if (_Context.IsStringProperty(_propertyName)) return true;
			return false;
		}
	}
}
