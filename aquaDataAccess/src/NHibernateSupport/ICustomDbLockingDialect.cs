namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// A dialect that can lock one row of a table for the rest of the transaction.
    /// </summary>
    public interface ICustomDbLockingDialect
    {
        /// <summary>
        /// SQL that selects and locks the row of the table whose identifier column equals the
        /// parameter ":id".
        /// </summary>
        string CreateDbLockingQuery(string tableName, string identifierColumnName);
    }
}
