namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// Like matching of a dialect, used by the filter HQL.
    /// </summary>
    public interface IDataFetchDialect
    {
        /// <summary>
        /// The value with the characters that like treats as wildcards escaped, so it matches
        /// literally.
        /// </summary>
        string GetEscapedForLikePattern(string value);

        /// <summary>
        /// The HQL that follows an operand to match it against the pattern expression, e.g.
        /// " like concat('%', :p, '%') escape '\'".
        /// </summary>
        string GetLikeExpression(string pattern);
    }
}
