/*
 * Adds an IN restriction for an arbitrarily long value list to a QueryOver. The values are split
 * into chunks of at most DefaultMaxElementCountInClause, and one IN per chunk is OR-ed inside a
 * single disjunction that is ANDed onto the query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Criterion.Lambda;

namespace aqua.DataAccess.Util
{
	public static class SafeInClauseExtensions
	{
		public static IQueryOver<TRoot, TSubType> IsInGLongList<TRoot, TSubType, T>(this IQueryOver<TRoot, TSubType> _queryOver, System.Linq.Expressions.Expression<Func<TSubType, object>> _expression, IEnumerable<T> _values)
		{
			return _queryOver.IsInGLongList<TRoot, TSubType, T>(() => Restrictions.On(_expression), _values);
		}

		private static IQueryOver<TRoot, TSubType> IsInGLongList<TRoot, TSubType, T>(this IQueryOver<TRoot, TSubType> _queryOver, Func<LambdaRestrictionBuilder> createRestriction, IEnumerable<T> _values)
		{
			Disjunction disjunction = Restrictions.Disjunction();
			var maxCount = SafeInClauseWrapper.DefaultMaxElementCountInClause;

			var parametersEnumerator = _values.ToList();
			// Example with a limit of 1000 and 2300 values: (p IN 1000 values OR p IN 1000 values
			// OR p IN 300 values).
			while (parametersEnumerator.Count > 0)
			{
				var partialParametersEnumerator = parametersEnumerator.Take(maxCount).ToList();
				parametersEnumerator = parametersEnumerator.Skip(maxCount).ToList();

				// createRestriction is invoked once per chunk, so each IsInG gets its own
				// restriction builder.
				disjunction.Add(createRestriction().IsInG(partialParametersEnumerator));
			}
			return _queryOver.And(disjunction);
		}
	}
}
