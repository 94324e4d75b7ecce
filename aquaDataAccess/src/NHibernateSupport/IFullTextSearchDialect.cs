using aqua.DataAccess.Filtering;
using aqua.DataAccess.Filtering.HQLGenerators;

namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// A dialect with full text search.
    /// </summary>
    public interface IFullTextSearchDialect
    {
        /// <summary>The HQL condition of a full text search over the operator's properties.</summary>
        string GetQueryStringFullTextSearch(FullTextSearchOperator _operator, OperatorHQLContext _context);

        /// <summary>Joins the search tokens into the search term of the dialect.</summary>
        string FullTextSearchCreateSearchTerm(string[] _searchTerms);

        /// <summary>The HQL condition that the column contains the search term given as parameter.</summary>
        string GetQueryStringFullTextSearchContains(string _column, string _searchTermParameter);
    }
}
