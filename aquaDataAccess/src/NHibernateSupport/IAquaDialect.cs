namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// Implemented by the dialect class named in the NHibernate configuration.
    /// </summary>
    public interface IAquaDialect
    {
        /// <summary>
        /// The value for "hibernate.query.substitutions" (e.g. "true 1, false 0"); null or empty
        /// keeps the configured value.
        /// </summary>
        string GetQuerySubstitutions();
    }
}
