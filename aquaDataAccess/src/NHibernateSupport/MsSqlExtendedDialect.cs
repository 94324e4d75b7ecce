/*
 * Two SQL Server dialects share the static MsSqlDialectSupport helper: each constructor registers
 * the same query functions, and each interface method forwards to that helper or to
 * ExtendedDialectSupport. Full text conditions come out as calls of the registered fts_match
 * function, so a dialect only produces valid SQL for these conditions after its constructor has
 * registered the functions. The two dialect classes differ only in the NHibernate base dialect
 * they extend.
 */
using System.Linq;
using aqua.DataAccess.DbHealthCheck;
using aqua.DataAccess.Filtering;
using aqua.DataAccess.Filtering.HQLGenerators;
using NHibernate;
using NHibernate.Dialect;
using NHibernate.Dialect.Function;

namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// SQL Server dialect of the server (SQL Server 2008 and later): the query functions of the
    /// filter HQL, row locking with UPDLOCK, like with escaping and full text search with
    /// CONTAINS.
    /// </summary>
    public class MsSqlExtendedDialect : MsSql2008Dialect, IAquaDialect, ICustomDbLockingDialect, IDataFetchDialect,
        IFullTextSearchDialect, IDbHealthCheckerProvider
    {
        public MsSqlExtendedDialect()
        {
            // RegisterFunction is protected in the NHibernate Dialect class, so it is passed in as
            // a lambda for the static helper to call.
            MsSqlDialectSupport.RegisterFunctions((name, function) => RegisterFunction(name, function));
        }

        public string GetQuerySubstitutions() { return MsSqlDialectSupport.QuerySubstitutions; }

        public string CreateDbLockingQuery(string tableName, string identifierColumnName) { return MsSqlDialectSupport.CreateDbLockingQuery(tableName, identifierColumnName); }

        public string GetEscapedForLikePattern(string value) { return ExtendedDialectSupport.EscapeForLike(value); }

        public string GetLikeExpression(string pattern) { return MsSqlDialectSupport.GetLikeExpression(pattern); }

        public string FullTextSearchCreateSearchTerm(string[] _searchTerms) { return MsSqlDialectSupport.CreateSearchTerm(_searchTerms); }

        public string GetQueryStringFullTextSearch(FullTextSearchOperator _operator, OperatorHQLContext _context) { return MsSqlDialectSupport.GetFullTextCondition(this, _operator, _context); }

        public string GetQueryStringFullTextSearchContains(string _column, string _searchTermParameter) { return MsSqlDialectSupport.GetContainsCondition(_column, _searchTermParameter); }

        public IDbHealthChecker GetDbHealthChecker() { return new MsSqlDbHealthChecker(); }
    }

    /// <summary>
    /// SQL Server 2012 and later (the health check refuses older servers with this dialect).
    /// </summary>
    public class MsSql2012ExtendedDialect : MsSql2012Dialect, IAquaDialect, ICustomDbLockingDialect, IDataFetchDialect,
        IFullTextSearchDialect, IDbHealthCheckerProvider
    {
        public MsSql2012ExtendedDialect()
        {
            MsSqlDialectSupport.RegisterFunctions((name, function) => RegisterFunction(name, function));
        }

        public string GetQuerySubstitutions() { return MsSqlDialectSupport.QuerySubstitutions; }

        public string CreateDbLockingQuery(string tableName, string identifierColumnName) { return MsSqlDialectSupport.CreateDbLockingQuery(tableName, identifierColumnName); }

        public string GetEscapedForLikePattern(string value) { return ExtendedDialectSupport.EscapeForLike(value); }

        public string GetLikeExpression(string pattern) { return MsSqlDialectSupport.GetLikeExpression(pattern); }

        public string FullTextSearchCreateSearchTerm(string[] _searchTerms) { return MsSqlDialectSupport.CreateSearchTerm(_searchTerms); }

        public string GetQueryStringFullTextSearch(FullTextSearchOperator _operator, OperatorHQLContext _context) { return MsSqlDialectSupport.GetFullTextCondition(this, _operator, _context); }

        public string GetQueryStringFullTextSearchContains(string _column, string _searchTermParameter) { return MsSqlDialectSupport.GetContainsCondition(_column, _searchTermParameter); }

        public IDbHealthChecker GetDbHealthChecker() { return new MsSqlDbHealthChecker(); }
    }

    internal static class MsSqlDialectSupport
    {
        /// <summary>
        /// SQL Server has no boolean literals, so HQL true and false are written as 1 and 0.
        /// </summary>
        public const string QuerySubstitutions = "true 1, false 0";

        public static void RegisterFunctions(System.Action<string, ISQLFunction> register)
        {
            // Drops the time of day: it counts the whole days from day 0 and adds them back to day
            // 0, which gives midnight of the same day.
            register("dateonly", new SQLFunctionTemplate(NHibernateUtil.Date, "dateadd(dd, 0, datediff(dd, 0, ?1))"));
            register("datalength", new StandardSQLFunction("datalength", NHibernateUtil.Int32));
            // isowk numbers ISO weeks: weeks start on Monday, and week 1 holds the first Thursday
            // of the year.
            register("week", new SQLFunctionTemplate(NHibernateUtil.Int32, "datepart(isowk, ?1)"));
            // Same trick as dateonly, but counting months, so the result is the first day of the
            // value's month.
            register("monthonly", new SQLFunctionTemplate(NHibernateUtil.Date, "dateadd(mm, datediff(mm, 0, ?1), 0)"));
            // CONTAINS is a predicate, not a value, so the case expression turns it into 1 or 0,
            // which HQL can then compare.
            register("fts_match", new SQLFunctionTemplate(NHibernateUtil.Int32, "(case when contains(?1, ?2) then 1 else 0 end)"));
        }

        public static string CreateDbLockingQuery(string tableName, string identifierColumnName)
        {
            // The update lock is held on the one matching row until the transaction ends, so a
            // second transaction locking the same id waits. {0} is the table, {1} the id column,
            // and the caller binds :id.
            return string.Format("select {1} from {0} with (updlock, rowlock) where {1} = :id", tableName, identifierColumnName);
        }

        public static string GetLikeExpression(string pattern)
        {
            // The escape character named here must be the one EscapeForLike puts before backslash,
            // %, _ and [. For example, the pattern ":p" gives " like :p escape '\'".
            return " like " + pattern + " escape '" + ExtendedDialectSupport.LikeEscapeCharacter + "'";
        }

        /// <summary>Each word as a prefix term, all required: "log err" gives "\"log*\" AND \"err*\"".</summary>
        public static string CreateSearchTerm(string[] tokens)
        {
            // Words lowercases the tokens and drops repeats, so "Log log" gives "\"log*\"". Tokens
            // with no words give an empty string.
            return string.Join(" AND ", ExtendedDialectSupport.Words(tokens).Select(w => "\"" + w + "*\""));
        }

        public static string GetContainsCondition(string column, string searchTermParameter)
        {
            return "fts_match(" + column + ", " + searchTermParameter + ") = 1";
        }

        public static string GetFullTextCondition(IFullTextSearchDialect dialect, FullTextSearchOperator _operator, OperatorHQLContext _context)
        {
            // A null term or a property without a query string is left out of the condition.
            string term = _context.GetQueryString(_operator.SearchTerm);
            var conditions = _operator.Properties
                .Select(p => _context.GetQueryString(p))
                .Where(c => c != null)
                .Select(c => dialect.GetQueryStringFullTextSearchContains(c, term))
                .ToList();
            // Null means there is no condition to add.
            if (term == null || conditions.Count == 0)
            {
                return null;
            }
            // A match in any one property is enough. With the properties Title and Body and the
            // term :t, the result is "(fts_match(Title, :t) = 1 OR fts_match(Body, :t) = 1)".
            return "(" + string.Join(" OR ", conditions) + ")";
        }
    }
}
