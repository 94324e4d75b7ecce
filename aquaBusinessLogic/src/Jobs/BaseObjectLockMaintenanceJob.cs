/*
 * Creates a new BaseObjectLockingManager on each run and calls MaintainSessionLocks on it, in the
 * customer database that CustomerJobBase selected. The job reports true unless that call throws.
 */
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;

using Microsoft.Extensions.Logging;

using NHibernate;

using Quartz;


namespace aqua.BusinessLogic.Jobs
{
	[DisallowConcurrentExecution]
	internal class BaseObjectLockMaintenanceJob : CustomerJobBase
	{
		public BaseObjectLockMaintenanceJob(IMultiCustomerDatabaseIterator databaseIterator, ILogger<BaseObjectLockMaintenanceJob> logger) : base(databaseIterator, logger) 
		{
		}

		protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
		{
            new BaseObjectLockingManager().MaintainSessionLocks();
            return true;
		}
	}
}
