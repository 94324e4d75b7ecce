/*
 * Builds the NHibernate configuration from an XML file chosen by database type, and derives tenant
 * configurations for the default database and for customer databases. PrepareConfiguration loads
 * the file, applies the main connection string and database-per-tenant multi-tenancy through
 * TenantConnectionProvider, enables performance logging, applies dialect query substitutions and
 * installs the merge listener, in that order. Customer tenants reuse the main connection string
 * with the database name extended by the customer's database suffix.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using NHibernate.Cfg;
using NHibernate.Cfg.Loquacious;
using NHibernate.MultiTenancy;
using aqua.DataAccess.NHibernateSupport.PerformanceLogging;

namespace aqua.DataAccess.NHibernateSupport
{
	internal class NHibernateConfigHelper : INHibernateConfigHelper
	{
		private readonly IDBConfig _dbConfig;

		private static ILog _Log = LogManager.GetLogger(typeof (NHibernateConfigHelper));

		public NHibernateConfigHelper(IDBConfig dbConfig)
		{
			_dbConfig = dbConfig;
		}

		public TenantConfiguration GetDefaultTenantConfiguration()
		{
			return new AquaDefaultTenantConfiguration(_dbConfig.ConnectionString);
		}

		/// <summary>
		/// Throws ArgumentException through GetConnectionStringForSeparateCustomer when the suffix
		/// is empty or the database type is not MSSQL or Postgres.
		/// </summary>
		public TenantConfiguration GetTenantConfiguration(int customerId, string customerDbSuffix)
		{
			var connectionString =
				GetConnectionStringForSeparateCustomer(_dbConfig.DatabaseType, _dbConfig.ConnectionString,
					customerDbSuffix);
			return new AquaTenantConfiguration(customerId, connectionString);
		}

		public INHibernateConfig PrepareConfiguration()
		{
            _Log.InfoFormat("DBConfig has been found, using database type: {0}", _dbConfig.DatabaseType);

			// The enum name is lowercased into the file name, so DBType.MSSQL gives
			// hibernate.cfg-mssql.xml.
			var fileName = string.Format("hibernate.cfg-{0}.xml", _dbConfig.DatabaseType.ToString().ToLower());
			var location = AppDomain.CurrentDomain.BaseDirectory;
			// Only the first entry of a semicolon-separated relative search path is used; with
			// none, the file is looked up directly in the base directory.
			var relativeSearchPath =
				(AppDomain.CurrentDomain.RelativeSearchPath ?? string.Empty).Split(';').First();
			var hibernateFileLocation = Path.Combine(Path.Combine(location, relativeSearchPath), fileName);
			_Log.InfoFormat("Building nhibernate configuration using: {0}", hibernateFileLocation);

			var config = new Configuration().Configure(hibernateFileLocation);

			config.DataBaseIntegration(x =>
			{
				// The connection string from DBConfig replaces any given in the XML file and
				// serves as the default tenant's connection.
				x.ConnectionString = _dbConfig.ConnectionString;
				x.MultiTenancy = MultiTenancyStrategy.Database;
				x.MultiTenancyConnectionProvider<TenantConnectionProvider>();
			});


			var nhibernateConfig = new NHibernateConfig(config);

			DbPerformanceLogger.Instance.EnableDbPerformanceLogging(nhibernateConfig.Configuration);

			AddDialectQuerySubstitutions(nhibernateConfig);

			ConfigureEventListeners(nhibernateConfig);

			return nhibernateConfig;
		}

		internal static void AddDialectQuerySubstitutions(INHibernateConfig config)
		{
			var dialectClass = config.GetProperty("dialect");
			_Log.InfoFormat("DB Dialect class: {0}, dialect", dialectClass);
			// Passing true makes startup fail with an exception when the dialect class named in
			// the configuration cannot be resolved.
			var dialectType = Type.GetType(dialectClass, true);
			var dialectInstance = Activator.CreateInstance(dialectType) as IAquaDialect;
			var querySubstitutions = dialectInstance.GetQuerySubstitutions();
			// A null or empty result leaves any existing substitutions property untouched.
			if (!String.IsNullOrEmpty(querySubstitutions))
			{
				_Log.InfoFormat("Setting NHibernate query substitutions (dialect: {0}): {1}", dialectClass, querySubstitutions);
				config.SetProperty("hibernate.query.substitutions", querySubstitutions);
			}
		}

		internal static void ConfigureEventListeners(INHibernateConfig config)
		{
			// Replaces all configured merge listeners, including NHibernate's default one, with a
			// single ImmediateIdMergeEventListener.
			config.EventListeners.MergeEventListeners = new[] { new ImmediateIdMergeEventListener() };
		}

		internal static string GetConnectionStringForSeparateCustomer(DBType dbType, string mainConnectionString, string databaseSuffix)
		{
			if (string.IsNullOrEmpty(databaseSuffix))
			{
				throw new ArgumentException("The databaseSuffix must be a nonempty string", nameof(databaseSuffix));
			}
			switch (dbType)
			{
				case DBType.MSSQL:
					// The main string must contain Initial Catalog, since the builder's indexer
					// throws for an absent key. Example: Initial Catalog=maindb with suffix c7
					// becomes Initial Catalog=maindb_c7, other keys kept.
					var odbcConnectionStringBuilder = new DbConnectionStringBuilder { ConnectionString = mainConnectionString };

					var initialCatalog = odbcConnectionStringBuilder["Initial Catalog"].ToString();
					initialCatalog = $"{initialCatalog}_{databaseSuffix}";

					odbcConnectionStringBuilder["Initial Catalog"] = initialCatalog;

					return odbcConnectionStringBuilder.ToString();
				case DBType.Postgres:
					// Same rule on the Database keyword: Database=maindb with suffix 12 gives
					// Database=maindb_12.
					var npgsqlConnectionStrigBuilder = new Npgsql.NpgsqlConnectionStringBuilder { ConnectionString = mainConnectionString };

					var database = npgsqlConnectionStrigBuilder["Database"].ToString();
					database = $"{database}_{databaseSuffix}";

					npgsqlConnectionStrigBuilder["Database"] = database;

					return npgsqlConnectionStrigBuilder.ToString();
				default:
					throw new ArgumentException(
						$"The database type '{dbType}' is not supported for database-per-customer setups", nameof(dbType));
			}
		}


	}
}
