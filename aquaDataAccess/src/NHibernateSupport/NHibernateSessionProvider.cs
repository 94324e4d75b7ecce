/*
 * Chooses which database each NHibernate session connects to by attaching a tenant configuration
 * when the session opens. The default configuration is read once at construction. Per-customer
 * configurations sit in a thread-safe dictionary that RegisterCustomer fills and
 * UnregisterCustomer empties. CreateSession consults the call context, so a customer must be
 * registered before a session is created for it.
 */
using System.Collections.Concurrent;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.DataAccess.Databases;
using NHibernate;
using NHibernate.MultiTenancy;


namespace aqua.DataAccess.NHibernateSupport
{
    internal class NHibernateSessionProvider : INHibernateSessionProvider
    {
        private readonly INHibernateConfigHelper _configHelper;
        private readonly ICustomerDatabaseManager _customerDatabaseManager;
        private readonly INHibernateCallContextHelper _callContextHelper;
        private readonly INHibernateSessionFactoryProvider _sessionFactoryProvider;
        private readonly TenantConfiguration _defaultTenantConfiguration;
        /// <summary>
        /// Keyed by customer id; an entry is added only after a probe query against that customer's
        /// database succeeds.
        /// </summary>
        private readonly ConcurrentDictionary<int, TenantConfiguration> _tenantConfigurationsById = new ConcurrentDictionary<int, TenantConfiguration>();

        public NHibernateSessionProvider(INHibernateConfigHelper configHelper,
                ICustomerDatabaseManager customerDatabaseManager,
                INHibernateCallContextHelper callContextHelper,
                INHibernateSessionFactoryProvider sessionFactoryProvider)
        {
            _customerDatabaseManager = customerDatabaseManager;
            _callContextHelper = callContextHelper;
            _sessionFactoryProvider = sessionFactoryProvider;
            _configHelper = configHelper;
            _defaultTenantConfiguration = _configHelper.GetDefaultTenantConfiguration();
        }

        public ISession CreateSession()
        {
            TenantConfiguration tenantConfiguration = _defaultTenantConfiguration;
            // The customer's database is used only when the call context does not ask for the
            // default one and separate customer databases are supported; otherwise the default
            // configuration is kept.
            if (!_callContextHelper.GetUseDefaultDatabase() && _customerDatabaseManager.SupportsSeparateCustomerDatabases)
            {
                int customerId = _customerDatabaseManager.CustomerIdInCallContext;
                // An id that was never registered, or was unregistered, is not mapped to the
                // default database but raises an exception.
                if (!_tenantConfigurationsById.TryGetValue(customerId, out TenantConfiguration tenantConfig))
                {
                    throw new DataAccessException($"Could not get the tenant configuration for Customer {customerId}");
                }

                tenantConfiguration = tenantConfig;
            }

            return _sessionFactoryProvider.GetSessionFactory().WithOptions().Tenant(tenantConfiguration).OpenSession();
        }

        public void RegisterCustomer(Customer customer)
        {
            //We open up a test session that checks the connection to the database and that it exists, before we add the tenantConfig to the list of tenantConfigurations
            TenantConfiguration tenantConfig = _configHelper.GetTenantConfiguration(customer.Id, customer.DatabaseSuffix);

            using (ISession sess = _sessionFactoryProvider.GetSessionFactory().WithOptions().Tenant(tenantConfig).OpenSession())
            {
                // The row count is discarded; the query only runs so that an unreachable or
                // missing database throws here and the customer stays unregistered.
                sess.QueryOver<Customer>().RowCount();
                // TryAdd keeps an existing entry, so registering the same customer id twice leaves
                // the first configuration in place.
                _tenantConfigurationsById.TryAdd(customer.Id, tenantConfig);
            }
        }

        public void UnregisterCustomer(Customer customer)
        {
            _tenantConfigurationsById.TryRemove(customer.Id, out _);
        }
    }
}
