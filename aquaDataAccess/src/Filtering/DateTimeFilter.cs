/*
 * Compares a nullable date against a filter value in memory, either with a binary comparison
 * operator or as a range. FilterCriteria calls it when it tests loaded objects. A missing date
 * never matches.
 */
using System;
using DevExpress.Data.Filtering;

using log4net;

namespace aqua.DataAccess.Filtering {
	public class DateTimeFilter {
		private static ILog _Log = LogManager.GetLogger(typeof(DateTimeFilter));

		/// <summary>
		/// The comparison reads value-operator-query: with Greater, a value of 5 March and a query
		/// of 1 March return true. Any operator type other than these six falls through to false.
		/// </summary>
		public static bool Matches(DateTime? _toFilter, BinaryOperator _op, DateTime _query) {
			if (!_toFilter.HasValue) return false;
			if (_op.OperatorType == BinaryOperatorType.Equal) return _query.Equals(_toFilter);
			if (_op.OperatorType == BinaryOperatorType.NotEqual) return !_query.Equals(_toFilter);
			if (_op.OperatorType == BinaryOperatorType.GreaterOrEqual) return _toFilter.Value.CompareTo(_query) >= 0;
			if (_op.OperatorType == BinaryOperatorType.Greater) return _toFilter.Value.CompareTo(_query) > 0;
			if (_op.OperatorType == BinaryOperatorType.Less) return _toFilter.Value.CompareTo(_query) < 0;
			if (_op.OperatorType == BinaryOperatorType.LessOrEqual) return _toFilter.Value.CompareTo(_query) <= 0;

			return false;
		}

		public static bool Matches(DateTime? _toFilter, DateTime _start, DateTime _end) {
			if (!_toFilter.HasValue) return false;
			// Both bounds are inclusive, so a value equal to _start or to _end matches.
			return _toFilter.Value.CompareTo(_start) >= 0 && _toFilter.Value.CompareTo(_end) <= 0;
		}

	}
}
