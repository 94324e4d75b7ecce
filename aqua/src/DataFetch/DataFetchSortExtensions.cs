using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace aqua.DataFetch
{
    /// <summary>
    /// Sorting of queries by the sort levels of a data fetch.
    /// </summary>
    public static class DataFetchSortExtensions
    {
        /// <summary>
        /// The query ordered by the sort levels, first level first. A level names a property of the element
        /// (<see cref="DataFetchSortInfo.PropertyTitle"/>), a path through properties with dots ("User.Name") or
        /// not; names are matched ignoring case.
        /// </summary>
        /// <exception cref="ArgumentException">if a level names no property of the element</exception>
        public static IQueryable<T> OrderBy<T>(this IQueryable<T> _query, IList<DataFetchSortInfo> _sort)
        {
            if (_sort == null || _sort.Count == 0)
            {
                return _query;
            }
            Expression expression = _query.Expression;
            bool first = true;
            foreach (DataFetchSortInfo level in _sort)
            {
                ParameterExpression element = Expression.Parameter(typeof(T), "x");
                Expression body = element;
                foreach (string name in (level.PropertyTitle ?? "").Split('.'))
                {
                    PropertyInfo property = body.Type.GetProperty(name.Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                    if (property == null)
                    {
                        throw new ArgumentException("Cannot sort by " + level.PropertyTitle + ": " + typeof(T).Name + " has no such property", nameof(_sort));
                    }
                    body = Expression.Property(body, property);
                }
                string method = first ? (level.Ascending ? "OrderBy" : "OrderByDescending") : (level.Ascending ? "ThenBy" : "ThenByDescending");
                expression = Expression.Call(typeof(Queryable), method, new[] { typeof(T), body.Type }, expression, Expression.Quote(Expression.Lambda(body, element)));
                first = false;
            }
            return _query.Provider.CreateQuery<T>(expression);
        }
    }
}
