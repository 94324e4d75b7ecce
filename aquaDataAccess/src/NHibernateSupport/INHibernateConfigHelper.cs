using NHibernate.MultiTenancy;

namespace aqua.DataAccess.NHibernateSupport
{
    /// <summary>
    /// Reads the NHibernate configuration of the database type and gives the tenant
    /// configuration of the default database and of each customer database.
    /// </summary>
    internal interface INHibernateConfigHelper
    {
        TenantConfiguration GetDefaultTenantConfiguration();

        TenantConfiguration GetTenantConfiguration(int customerId, string customerDbSuffix);

        INHibernateConfig PrepareConfiguration();
    }
}
