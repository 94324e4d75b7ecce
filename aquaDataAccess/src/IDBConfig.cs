namespace aqua.DataAccess
{
    /// <summary>
    /// Type and connection string of the default database.
    /// </summary>
    public interface IDBConfig
    {
        DBType DatabaseType { get; set; }
        string ConnectionString { get; set; }
    }
}
