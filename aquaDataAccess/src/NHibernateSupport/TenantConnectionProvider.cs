/*
 * Gives NHibernate the connection string for the tenant configuration attached to a session,
 * accepting only the two aqua configuration types.
 */
using System;
using NHibernate.MultiTenancy;
using NHibernate.Engine;

namespace aqua.DataAccess.NHibernateSupport
{
    internal class TenantConnectionProvider : AbstractMultiTenancyConnectionProvider
    {
        protected override string GetTenantConnectionString(TenantConfiguration tenantConfiguration, ISessionFactoryImplementor sessionFactory)
        {
            if (tenantConfiguration is AquaDefaultTenantConfiguration defaultTenantConfig)
            {
                return defaultTenantConfig.ConnectionString;
            }

            if (tenantConfiguration is AquaTenantConfiguration aquaTenantConfig)
            {
                return aquaTenantConfig.ConnectionString;
            }

            // Any other tenant configuration type, or a null configuration, ends here.
            throw new InvalidOperationException("Connection string not found for tenant.");
        }
    }
}
