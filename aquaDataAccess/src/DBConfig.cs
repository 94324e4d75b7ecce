/*
 * Holds the database type and connection string, filled from configuration.
 */
namespace aqua.DataAccess
{
    public class DBConfig : IDBConfig
    {
        public DBType DatabaseType { get; set; }

        public string ConnectionString { get; set; }
    }
}
