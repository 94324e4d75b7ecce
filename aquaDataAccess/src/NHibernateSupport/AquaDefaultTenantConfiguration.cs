/*
 * Holds the main connection string for the tenant identified as "default", used when no customer
 * database applies.
 */
using NHibernate.Cfg;
using NHibernate.MultiTenancy;

namespace aqua.DataAccess.NHibernateSupport
{
	internal class AquaDefaultTenantConfiguration : TenantConfiguration
	{
		public AquaDefaultTenantConfiguration(string connectionString) : base("default")
		{
			ConnectionString = connectionString;
		}

		public string ConnectionString { get; }
	}
}
