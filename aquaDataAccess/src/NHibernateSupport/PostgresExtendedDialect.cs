using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using aqua.DataAccess.DbHealthCheck;
using aqua.DataAccess.Filtering;
using aqua.DataAccess.Filtering.HQLGenerators;
using DevExpress.Data.Filtering;
using NHibernate;
using NHibernate.Dialect;
using NHibernate.Dialect.Function;

namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// PostgreSQL dialect of the server ("aqua.DataAccess.NHibernateSupport.PostgresExtendedDialect,
    /// aquaDataAccess" in hibernate.cfg-postgres.xml). It registers the query functions the filter
    /// and data fetch HQL uses (dateonly, datalength, year, month, day, week, monthonly, str, fts_match),
    /// builds the row locking query, like matching with escaping and the full text search
    /// (to_tsvector / to_tsquery with the 'simple' configuration and prefix matching).
    /// </summary>
    public class PostgresExtendedDialect : PostgreSQL83Dialect, IAquaDialect, ICustomDbLockingDialect, IDataFetchDialect,
        IFullTextSearchDialect, IDbHealthCheckerProvider
    {
        public PostgresExtendedDialect()
        {
            RegisterFunction("dateonly", new SQLFunctionTemplate(NHibernateUtil.Date, "cast(?1 as date)"));
            RegisterFunction("datalength", new SQLFunctionTemplate(NHibernateUtil.Int32, "octet_length(cast(?1 as text))"));
            RegisterFunction("year", new SQLFunctionTemplate(NHibernateUtil.Int32, "cast(extract(year from ?1) as integer)"));
            RegisterFunction("month", new SQLFunctionTemplate(NHibernateUtil.Int32, "cast(extract(month from ?1) as integer)"));
            RegisterFunction("day", new SQLFunctionTemplate(NHibernateUtil.Int32, "cast(extract(day from ?1) as integer)"));
            // ISO weeks: Monday first, week 1 holds the first Thursday (the numbering the filter code uses).
            RegisterFunction("week", new SQLFunctionTemplate(NHibernateUtil.Int32, "cast(extract(week from ?1) as integer)"));
            // The month of a date as its first day (the month scale of the charts).
            RegisterFunction("monthonly", new SQLFunctionTemplate(NHibernateUtil.Date, "cast(date_trunc('month', ?1) as date)"));
            RegisterFunction("str", new SQLFunctionTemplate(NHibernateUtil.String, "cast(?1 as varchar)"));
            RegisterFunction("fts_match", new SQLFunctionTemplate(NHibernateUtil.Int32,
                "(case when to_tsvector('simple', coalesce(cast(?1 as text), '')) @@ to_tsquery('simple', ?2) then 1 else 0 end)"));
        }

        /// <summary>PostgreSQL has real booleans; no substitutions are needed.</summary>
        public string GetQuerySubstitutions()
        {
            return null;
        }

        public string CreateDbLockingQuery(string tableName, string identifierColumnName)
        {
            return string.Format("select {1} from {0} where {1} = :id for update", tableName, identifierColumnName);
        }

        public string GetEscapedForLikePattern(string value)
        {
            return ExtendedDialectSupport.EscapeForLike(value);
        }

        public string GetLikeExpression(string pattern)
        {
            return " like " + pattern + " escape '" + ExtendedDialectSupport.LikeEscapeCharacter + "'";
        }

        /// <summary>
        /// Each word of each token must occur as a word prefix: "log err" gives "log:* &amp; err:*".
        /// Empty when the tokens hold no words.
        /// </summary>
        public string FullTextSearchCreateSearchTerm(string[] _searchTerms)
        {
            return string.Join(" & ", ExtendedDialectSupport.Words(_searchTerms).Select(w => w + ":*"));
        }

        public string GetQueryStringFullTextSearch(FullTextSearchOperator _operator, OperatorHQLContext _context)
        {
            string term = _context.GetQueryString(_operator.SearchTerm);
            var conditions = _operator.Properties
                .Select(p => _context.GetQueryString(p))
                .Where(c => c != null)
                .Select(c => GetQueryStringFullTextSearchContains(c, term))
                .ToList();
            if (term == null || conditions.Count == 0)
            {
                return null;
            }
            return "(" + string.Join(" OR ", conditions) + ")";
        }

        public string GetQueryStringFullTextSearchContains(string _column, string _searchTermParameter)
        {
            return "fts_match(" + _column + ", " + _searchTermParameter + ") = 1";
        }

        public IDbHealthChecker GetDbHealthChecker()
        {
            return new PostgresDbHealthChecker();
        }
    }

    /// <summary>
    /// Parts shared by the dialects of the server.
    /// </summary>
    internal static class ExtendedDialectSupport
    {
        public const char LikeEscapeCharacter = '\\';

        /// <summary>The value with the escape character, % and _ escaped, so like matches it literally.</summary>
        public static string EscapeForLike(string value)
        {
            if (value == null)
            {
                return null;
            }
            var result = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (c == LikeEscapeCharacter || c == '%' || c == '_' || c == '[')
                {
                    result.Append(LikeEscapeCharacter);
                }
                result.Append(c);
            }
            return result.ToString();
        }

        /// <summary>The words (letters and digits) of the search tokens, in order, without repeats.</summary>
        public static IList<string> Words(string[] tokens)
        {
            var words = new List<string>();
            if (tokens == null)
            {
                return words;
            }
            foreach (string token in tokens)
            {
                var word = new StringBuilder();
                foreach (char c in (token ?? string.Empty) + " ")
                {
                    if (char.IsLetterOrDigit(c))
                    {
                        word.Append(char.ToLowerInvariant(c));
                    }
                    else if (word.Length > 0)
                    {
                        if (!words.Contains(word.ToString()))
                        {
                            words.Add(word.ToString());
                        }
                        word.Clear();
                    }
                }
            }
            return words;
        }
    }
}
