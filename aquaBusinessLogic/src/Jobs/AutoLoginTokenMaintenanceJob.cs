/*
 * Deletes, in one HQL bulk statement, every AquaUserToken whose ExpiresAt is earlier than the
 * current UTC time, in the customer database selected by CustomerJobBase. The customer id itself
 * is not used. The run reports true after committing, and any exception propagates to
 * CustomerJobBase.
 */
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;

using Microsoft.Extensions.Logging;

using NHibernate;

using Quartz;

using System;

namespace aqua.BusinessLogic.Jobs
{
	[DisallowConcurrentExecution]
	internal class AutoLoginTokenMaintenanceJob : CustomerJobBase
	{
        private readonly ISessionScopeProvider _sessionScopeProvider;

		public AutoLoginTokenMaintenanceJob(IMultiCustomerDatabaseIterator databaseIterator, ISessionScopeProvider sessionScopeProvider, ILogger<AutoLoginTokenMaintenanceJob> logger) : base(databaseIterator, logger) 
        {
            _sessionScopeProvider = sessionScopeProvider;
        }

		protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
		{
            using (var scope = _sessionScopeProvider.CreateReadWriteSessionScope())
			{
				var query = scope.Session.CreateQuery("DELETE FROM AquaUserToken WHERE ExpiresAt < :currentDt");
				// The cutoff is UTC, so ExpiresAt values have to be stored in UTC for tokens to
				// expire at the intended moment.
				query.SetDateTime("currentDt", DateTime.UtcNow);

				query.ExecuteUpdate();
				scope.Commit();

				return true;
			}
		}
	}
}
