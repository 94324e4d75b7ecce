/*
 * Checks that the connection string for a customer with its own database keeps the server settings
 * and appends "_" plus the customer suffix to the database name. It covers Postgres and MS SQL
 * Server, and it checks that an empty suffix and other database types are refused.
 */
using System;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using Xunit;

namespace aqua.Tests
{
    /// <summary>
    /// The connection string of a customer's own database: the main database name with the
    /// customer's suffix.
    /// </summary>
    public class TenantConnectionStringTest
    {
        [Fact]
        public void PostgresDatabaseGetsTheSuffix()
        {
            string result = NHibernateConfigHelper.GetConnectionStringForSeparateCustomer(DBType.Postgres,
                "Host=localhost;Port=5432;Database=aqua;Username=aqua;Password=secret", "7");

            // The result is parsed again with Npgsql's builder, so the checks do not depend on key
            // order or spelling. Database aqua with suffix 7 becomes aqua_7, while host and login
            // stay the same.
            var builder = new Npgsql.NpgsqlConnectionStringBuilder(result);
            Assert.Equal("aqua_7", builder.Database);
            Assert.Equal("localhost", builder.Host);
            Assert.Equal("aqua", builder.Username);
            Assert.Equal("secret", builder.Password);
        }

        [Fact]
        public void MsSqlInitialCatalogGetsTheSuffix()
        {
            string result = NHibernateConfigHelper.GetConnectionStringForSeparateCustomer(DBType.MSSQL,
                "Data Source=db;Initial Catalog=Shop;Integrated Security=True", "12");

            // The generic builder reads the MS SQL keys, and Initial Catalog Shop with suffix 12
            // becomes Shop_12.
            var builder = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = result };
            Assert.Equal("Shop_12", builder["Initial Catalog"]);
            Assert.Equal("db", builder["Data Source"]);
        }

        [Fact]
        public void EmptySuffixAndOtherDatabasesAreRefused()
        {
            Assert.Throws<ArgumentException>(() => NHibernateConfigHelper.GetConnectionStringForSeparateCustomer(DBType.Postgres, "Host=h;Database=aqua", ""));
            // An Oracle connection string is refused even with a valid suffix.
            Assert.Throws<ArgumentException>(() => NHibernateConfigHelper.GetConnectionStringForSeparateCustomer(DBType.OracleManaged, "Data Source=x", "1"));
        }
    }
}
