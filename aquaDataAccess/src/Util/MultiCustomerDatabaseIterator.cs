/*
 * Runs actions against the default database, one customer database or every cached customer's
 * database. It sets the customer ID in the call context for the duration of the call and restores
 * the previous value afterwards, even when the action throws. The static methods resolve the
 * registered IMultiCustomerDatabaseIterator from the service locator and delegate to it. Action
 * overloads are wrapped into Func<int> so that each kind of call shares one try/finally
 * implementation.
 */
using System;
using System.Linq;
using aqua.DataAccess.Caching;
using aqua.DataAccess.Databases;
using aqua.DataAccess.NHibernateSupport;
using aqua.DI;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;

namespace aqua.DataAccess.Util
{
	public class MultiCustomerDatabaseIterator : IMultiCustomerDatabaseIterator
	{
		private readonly ICustomerCache _customerCache;
		private readonly ICustomerDatabaseManager _customerDatabaseManager;
		private readonly INHibernateCallContextHelper _callContextHelper;

		internal MultiCustomerDatabaseIterator(ICustomerCache customerCache,
			ICustomerDatabaseManager customerDatabaseManager,
			INHibernateCallContextHelper callContextHelper)
		{
			_customerCache = customerCache;
			_customerDatabaseManager = customerDatabaseManager;
			_callContextHelper = callContextHelper;
		}

		public void ExecuteForAllCustomerDatabases(Action action)
		{
			var customerIds = _customerCache.GetCustomers().Select(c => c.Id);

			foreach (var customerId in customerIds)
			{
				// Each ID is looked up again in the cache, and customers for which that lookup
				// returns null are skipped.
				var customer = _customerCache.GetCustomerById(customerId);
				if (customer == null)
				{
					continue;
				}

				((IMultiCustomerDatabaseIterator) this).ExecuteForGivenCustomerDatabase(customerId, action);
			}
		}

		/// <summary>
		/// Static entry point that resolves the iterator from the service provider and runs the
		/// action for every customer database; with _includeDefaultDatabase it runs on the
		/// default database first.
		/// </summary>
		public static void ExecuteForAllCustomerDatabases(bool _includeDefaultDatabase, Action _action)
		{
			var iterator = ServiceLocator.ServiceProvider.GetRequiredService<IMultiCustomerDatabaseIterator>();
			if (_includeDefaultDatabase)
			{
				iterator.ExecuteForDefaultCustomerDatabase(_action);
			}
			iterator.ExecuteForAllCustomerDatabases(_action);
		}

		public static void ExecuteForGivenCustomerDatabase(int _customerId, Action _action)
		{
			ServiceLocator.ServiceProvider.GetRequiredService<IMultiCustomerDatabaseIterator>().ExecuteForGivenCustomerDatabase(_customerId, _action);
		}

		public void ExecuteForDefaultCustomerDatabase(Action action)
		{
			ExecuteForDefaultCustomerDatabase(() =>
			{
				action();

				return 0;
			});
		}

		public T ExecuteForDefaultCustomerDatabase<T>(Func<T> func)
		{
			// Both the customer ID and the default-database flag are captured before being
			// overwritten, so a nested call puts back exactly the outer context rather than a
			// fixed value.
			var originalCustomerId = _customerDatabaseManager.CustomerIdInCallContextNoCheck;
			var originalUseDefaultDatabase = _callContextHelper.GetUseDefaultDatabase();

			try
			{
				// The customer ID is cleared and the default database flag is set while func runs.
				// Afterwards the flag is restored to its previous value.
				_customerDatabaseManager.CustomerIdInCallContextNoCheck = null;
				_callContextHelper.SetUseDefaultDatabase(true);

				return func();
			}
			finally
			{
				_callContextHelper.SetUseDefaultDatabase(originalUseDefaultDatabase);
				_customerDatabaseManager.CustomerIdInCallContextNoCheck = originalCustomerId;
			}
		}

		void IMultiCustomerDatabaseIterator.ExecuteForGivenCustomerDatabase(int customerId, Action action)
		{
			((IMultiCustomerDatabaseIterator) this).ExecuteForGivenCustomerDatabase(customerId, () =>
			{
				action();
				return 0;
			});
		}

		/// <summary>
		/// Only the customer ID is switched here; the default-database flag keeps whatever value
		/// the caller had.
		/// </summary>
		T IMultiCustomerDatabaseIterator.ExecuteForGivenCustomerDatabase<T>(int customerId, Func<T> func)
		{
			var originalCustomerId = _customerDatabaseManager.CustomerIdInCallContextNoCheck;

			try
			{
				_customerDatabaseManager.CustomerIdInCallContextNoCheck = customerId;
				return func();
			}
			finally
			{
				// Restored in finally so an exception from func does not leave this customer
				// selected for the rest of the call.
				_customerDatabaseManager.CustomerIdInCallContextNoCheck = originalCustomerId;
			}
		}
	}
}
