/*
 * Describes one customer's tenant, identified as "tenant-" plus the customer id (customer 42 gives
 * "tenant-42"), together with that customer's own connection string.
 */
using NHibernate.Cfg;
using NHibernate.MultiTenancy;

namespace aqua.DataAccess.NHibernateSupport
{
	internal class AquaTenantConfiguration : TenantConfiguration
	{
		public AquaTenantConfiguration(int customerId, string connectionString) : base($"tenant-{customerId}")
		{
			CustomerId = customerId;
			ConnectionString = connectionString;
		}

		public int CustomerId { get; }

		public string ConnectionString { get; }
	}
}
