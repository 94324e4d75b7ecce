/*
 * Keeps one lazily created value per customer ID read from the call context, building each with
 * the supplied factory on first access for that customer.
 */
using System;
using System.Collections.Generic;
using aqua.DataAccess.Databases;

namespace aqua.DataAccess.Util
{
	public class DbSpecificSingleton<T>
	{
		private readonly IDictionary<int, T> _ValueDictionary;
		private readonly Func<T> _Init;

		public DbSpecificSingleton(Func<T> _init)
		{
			_Init = _init;
			_ValueDictionary = new Dictionary<int, T>();
		}

		public T Instance
		{
			get
			{
				// The lock covers the check and the insert, so concurrent readers for the same
				// customer cannot both run the factory.
				lock (_ValueDictionary)
				{
					var customerId = CustomerDatabaseManager.CustomerIdInCallContext;
					if (!_ValueDictionary.ContainsKey(customerId))
					{
						_ValueDictionary[customerId] = _Init();
					}

					return _ValueDictionary[customerId];
				}
			}
		}
	}
}
