/*
 * Keeps the in-memory customer cache in step with the customer list of the default customer
 * database, making at most one change per run. Each run reads all customers into a dictionary
 * keyed by Id, then tries removal, status update and addition in that order. The first step that
 * acts ends the run with false, which JobBase answers by triggering the job again at once. Runs
 * repeat this way until no step finds work and the run returns true.
 */
using System.Collections.Generic;
using System.Linq;
using aqua.BusinessLogic.Lifecycle;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto.RightsManagement;
using aqua.Utils;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
	internal class CustomerMaintenanceJob : JobBase
	{
		private readonly ICustomerCache _customerCache;
		private readonly IMultiCustomerDatabaseIterator _databaseIterator;
		private readonly IRightsManagementDataManager _rightsDataManager;
		private readonly ISessionScopeProvider _sessionScopeProvider;
		private readonly ICustomerLifecycleService _customerLifecycleService;

		public CustomerMaintenanceJob(ICustomerCache customerCache,
			IMultiCustomerDatabaseIterator databaseIterator,
			IRightsManagementDataManager rightsDataManager,
			ISessionScopeProvider sessionScopeProvider,
			ICustomerLifecycleService customerLifecycleService)
		{
			_customerCache = customerCache;
			_databaseIterator = databaseIterator;
			_rightsDataManager = rightsDataManager;
			_sessionScopeProvider = sessionScopeProvider;
			_customerLifecycleService = customerLifecycleService;
		}

		protected override bool ExecuteInternal(IJobExecutionContext context)
		{
			// ToDictionary throws if two customers share an Id, which fails the whole run before
			// any step runs.
			var dbCustomers = _databaseIterator.ExecuteForDefaultCustomerDatabase(() =>
			{
				using (_sessionScopeProvider.CreateReadOnlySessionScope())
				{
					return _rightsDataManager.GetAllCustomers();
				}
			}).ToDictionary(c => c.Id);

			// Removal must come first. A cached customer whose key fields changed is removed here,
			// and the add step can re-initialize it on a later run once it is no longer in the
			// cache.
			if (RemoveSingleCustomerIfNecessary(dbCustomers)) return false;
			if (UpdateSingleCustomerIfNecessary(dbCustomers)) return false;
			if (AddSingleCustomerIfNecessary(dbCustomers)) return false;
			return true;
		}

		private bool AddSingleCustomerIfNecessary(IDictionary<int, Customer> dbCustomers)
		{
			// Dictionary order is unspecified, so when several loaded customers are missing from
			// the cache, which one is initialized first is not defined.
			var newCustomer = dbCustomers.Values.FirstOrDefault(dbCustomer => dbCustomer.CustomerStatus.IsLoaded() && _customerCache.GetCustomerById(dbCustomer.Id) == null);
			if (newCustomer == null)
				return false;

			_customerLifecycleService.Initialize(newCustomer);

			return true;
		}

		private bool RemoveSingleCustomerIfNecessary(IDictionary<int, Customer> dbCustomers)
		{
			// A cached customer is selected when it is absent from the database, no longer loaded,
			// or differs in a field that needs re-initialization.
			var customerToRemove = _customerCache.GetCustomers().FirstOrDefault(customer =>
			{
				if (!dbCustomers.TryGetValue(customer.Id, out var dbCustomer))
					return true;

				if (!dbCustomer.CustomerStatus.IsLoaded())
					return true;

				if (IsReinitializationRequired(customer, dbCustomer))
					return true;

				return false;
			});

			if (customerToRemove == null)
				return false;

			_customerLifecycleService.Remove(customerToRemove);

			return true;
		}

		private bool UpdateSingleCustomerIfNecessary(IDictionary<int, Customer> dbCustomers)
		{
			var customerToUpdate = dbCustomers.Values.FirstOrDefault(dbCustomer =>
			{
				if (!dbCustomer.CustomerStatus.IsLoaded())
					return false;

				var customerInCache = _customerCache.GetCustomerById(dbCustomer.Id);
				if (customerInCache == null)
					return false;

				// Only the status is compared here; other field changes have already been handled
				// by the removal step.
				if (customerInCache.CustomerStatus == dbCustomer.CustomerStatus)
					return false;

				return true;
			});

			if (customerToUpdate == null)
				return false;

			if (_customerCache.GetCustomerById(customerToUpdate.Id) == null)
				return false;

			// Any status change is written to the cache, but the lifecycle service is told to
			// disable only when the new status is not active.
			_customerCache.UpdateCustomerStatus(customerToUpdate.Id, customerToUpdate.CustomerStatus);
			if (!customerToUpdate.CustomerStatus.IsActive())
				_customerLifecycleService.Disable(customerToUpdate);

			return true;
		}

		/// <summary>
		/// A difference in any one of these four fields makes the removal step drop the customer,
		/// so it is re-initialized rather than patched in place.
		/// </summary>
		private bool IsReinitializationRequired(Customer oldCustomer, Customer newCustomer)
		{
			return oldCustomer.Account != newCustomer.Account
			       || oldCustomer.DatabaseSuffix != newCustomer.DatabaseSuffix
			       || oldCustomer.Name != newCustomer.Name
			       || oldCustomer.UseExternalAttachmentStorage != newCustomer.UseExternalAttachmentStorage;
		}
	}
}
