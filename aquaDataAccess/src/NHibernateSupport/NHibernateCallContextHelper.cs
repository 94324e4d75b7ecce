/*
 * Keeps the current session scope and a use-default-database flag in the remoting CallContext
 * under two fixed keys, so later code on the same logical call reads what earlier code stored.
 * Removing the scope is done by storing null.
 */
using System.Runtime.Remoting.Messaging;
using aqua.DataAccess.Databases;

namespace aqua.DataAccess.NHibernateSupport
{
	internal class NHibernateCallContextHelper : INHibernateCallContextHelper
	{
		private const string _sessionScopeCallContextKey = "NHibernateSessionScope";
		private const string _useDefaultDatabaseCallContextKey = "NHibernateUseDefaultDatabase";

		private readonly ICustomerDatabaseManager _customerDatabaseManager;

		public NHibernateCallContextHelper(ICustomerDatabaseManager customerDatabaseManager)
		{
			_customerDatabaseManager = customerDatabaseManager;
		}

		public ISessionScope GetSessionScope()
		{
            var useDefaultDatabase = GetUseDefaultDatabase();
			if (!useDefaultDatabase)
			{
				var currentCustomerId = _customerDatabaseManager.CustomerIdInCallContext;
			}
			// Returns null when no scope has been stored in this call context.
			return (ISessionScope) CallContext.GetData(_sessionScopeCallContextKey);
		}

        public bool GetUseDefaultDatabase()
        {
            // An unset flag comes back as null and GetValueOrDefault turns it into false, so
            // callers that never set it get false.
            return
                ((bool?) CallContext.GetData(_useDefaultDatabaseCallContextKey)).GetValueOrDefault();
        }

		public void RemoveSessionScope()
		{
			SetSessionScope(null);
		}

		public void SetSessionScope(ISessionScope sessionScope)
		{
			CallContext.SetData(_sessionScopeCallContextKey, sessionScope);
		}

		public void SetUseDefaultDatabase(bool useDefaultDatabase)
		{
			// The bool is stored boxed; GetUseDefaultDatabase reads it back through a bool? cast.
			CallContext.SetData(_useDefaultDatabaseCallContextKey, useDefaultDatabase);
		}
	}
}
