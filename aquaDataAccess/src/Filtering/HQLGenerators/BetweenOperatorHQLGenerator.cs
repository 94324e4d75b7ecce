/*
 * Renders a DevExpress BetweenOperator as query text through the shared OperatorHQLContext. When a
 * bound renders as null, it falls back to a one-sided comparison.
 */
using System;
using DevExpress.Data.Filtering;

namespace aqua.DataAccess.Filtering.HQLGenerators {
	public class BetweenOperatorHQLGenerator : IOperatorHQLGenerator {
		private BetweenOperator _Operator;
		private OperatorHQLContext _Context;

		public BetweenOperatorHQLGenerator(BetweenOperator _operator, OperatorHQLContext _context) {
			_Operator = _operator;
			_Context = _context;
		}

		public String GetQueryString() {
			// Date truncation is applied to the tested property only when both bounds call for it.
			// The non-short-circuiting & evaluates both checks.
			bool truncateDateTimes = _Context.AreDateTimesTruncated(_Operator.BeginExpression) & _Context.AreDateTimesTruncated(_Operator.EndExpression);

			String test = (_Operator.TestExpression is OperandProperty) ? _Context.GetQueryString((OperandProperty)_Operator.TestExpression, truncateDateTimes) : _Context.GetQueryString(_Operator.TestExpression);
			String begin = _Context.GetQueryString(_Operator.BeginExpression);
			String end = _Context.GetQueryString(_Operator.EndExpression);

			if (test == null) return null;
			// With test "d", begin "b" and end null the result is "d>=b". If both bounds are null,
			// or the test is null, the result is null.
			if (begin == null && end == null) return null;
			if (end == null) return test + ">=" + begin;
			if (begin == null) return test + "<=" + end;

			return test + " BETWEEN " + begin + " AND " + end;
		}
	}
}
