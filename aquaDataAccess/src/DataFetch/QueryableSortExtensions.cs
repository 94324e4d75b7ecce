using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace aqua.DataAccess.DataFetch
{
    /// <summary>
    /// Sorting of queries by property names given at run time.
    /// </summary>
    internal static class QueryableSortExtensions
    {
        /// <summary>
        /// Orders by each (property, ascending) in turn: the first entry with OrderBy, the others
        /// with ThenBy. A property path "A.B" follows the members. No entries leave the query as
        /// it is.
        /// </summary>
        public static IQueryable<T> OrderBy<T>(this IQueryable<T> _query, IList<(string, bool)> _sort)
        {
            IQueryable<T> result = _query;
            bool first = true;
            foreach ((string propertyName, bool ascending) in _sort)
            {
                ParameterExpression item = Expression.Parameter(typeof(T), "x");
                Expression member = item;
                foreach (string part in propertyName.Split('.'))
                {
                    member = Expression.PropertyOrField(member, part);
                }
                LambdaExpression key = Expression.Lambda(member, item);
                string method = first ? (ascending ? "OrderBy" : "OrderByDescending") : (ascending ? "ThenBy" : "ThenByDescending");
                result = result.Provider.CreateQuery<T>(Expression.Call(typeof(Queryable), method,
                    new[] { typeof(T), member.Type }, result.Expression, Expression.Quote(key)));
                first = false;
            }
            return result;
        }
    }
}
