// Small stand-in for the DevExpress.Data library, written from the project's callers.
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Data.Filtering;

namespace DevExpress.Data.Linq.Helpers
{
    /// <summary>Applies criteria to a queryable as a Where clause.</summary>
    public static class CriteriaToQueryableExtender
    {
        /// <summary>Null criteria leave the query unchanged.</summary>
        public static IQueryable AppendWhere(this IQueryable queryable, ICriteriaToExpressionConverter converter, CriteriaOperator criteria)
        {
            if (ReferenceEquals(criteria, null)) return queryable;
            ParameterExpression element = Expression.Parameter(queryable.ElementType, "x");
            Expression body = converter.Convert(element, criteria);
            LambdaExpression predicate = Expression.Lambda(body, element);
            Expression call = Expression.Call(typeof(Queryable), "Where", new[] { queryable.ElementType }, queryable.Expression, Expression.Quote(predicate));
            return queryable.Provider.CreateQuery(call);
        }
    }
}
