/*
 * Splits a list of parameters into chunks no larger than
 * SafeInClauseWrapper.DefaultMaxElementCountInClause and runs the caller's query once per chunk.
 * The partial results are merged into one list or one dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using aqua.Dto;
using aqua.Dto.Workflow;
using aqua.DataAccess;
using NHibernate.Criterion.Lambda;
using aqua.Utils;
using System.Linq.Expressions;

namespace aqua.DataAccess.Util
{
	public static class InClauseHelper
	{
		public static IList<TResult> RetrieveWithInClause<TParameter, TResult>(this IList<TParameter> parameters, Func<IList<TParameter>, IList<TResult>> partialResultsRetriever)
		{
			// A null list is not chunked; it goes straight to the retriever in a single call, and
			// whatever that returns is passed back.
			if (parameters == null)
			{
				return partialResultsRetriever(null);
			}

			var maxCount = SafeInClauseWrapper.DefaultMaxElementCountInClause;
			var parametersEnumerator = parameters.ToList();

			var allResult = new List<TResult>();
			// Example with a limit of 1000 and 2500 ids: the retriever runs three times, with
			// 1000, 1000 and 500 ids. An empty list runs it zero times and returns an empty
			// result.
			while (parametersEnumerator.Count > 0)
			{
				var partialParametersEnumerator = parametersEnumerator.Take(maxCount).ToList();
				parametersEnumerator = parametersEnumerator.Skip(maxCount).ToList();

				var partialResult = partialResultsRetriever(partialParametersEnumerator);

				allResult.AddRange(partialResult);
			}

			return allResult;
		}

		public static IDictionary<int, T> RetrieveDictionaryWithInClause<T>(IList<int> ids, Func<IList<int>, IDictionary<int, T>> partialResultsRetriever)
		{
			if (ids == null)
			{
				return partialResultsRetriever(null);
			}

			var maxCount = SafeInClauseWrapper.DefaultMaxElementCountInClause;
			var parametersEnumerator = ids.ToList();
			var ret = new Dictionary<int, T>();
			while (parametersEnumerator.Count > 0)
			{
				var partialParametersEnumerator = parametersEnumerator.Take(maxCount).ToList();
				parametersEnumerator = parametersEnumerator.Skip(maxCount).ToList();

				foreach (var kvp in partialResultsRetriever(partialParametersEnumerator))
				{
					// Dictionary.Add throws on a duplicate key, so no key may be returned by more
					// than one chunk; duplicate ids in the input can cause that.
					ret.Add(kvp.Key, kvp.Value);
				}
			}

			return ret;
		}

	}
}
