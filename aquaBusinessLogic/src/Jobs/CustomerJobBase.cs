/*
 * Serves as the base for jobs that run per customer. The Quartz entry point reads the integer
 * customerId from the merged job data map, switches into that customer's database through
 * IMultiCustomerDatabaseIterator, and calls the subclass's ExecuteInternal(customerId, context)
 * there. Exceptions are logged with the job key and rethrown unchanged, and the subclass's result
 * is passed back through the iterator call.
 */
using aqua.DataAccess.Util;
using Microsoft.Extensions.Logging;
using Quartz;
using System;

namespace aqua.BusinessLogic.Jobs
{
	[DisallowConcurrentExecution]
    internal abstract class CustomerJobBase : JobBase
    {
        private readonly IMultiCustomerDatabaseIterator _databaseIterator;
        private readonly ILogger<CustomerJobBase> _logger;

		protected CustomerJobBase(IMultiCustomerDatabaseIterator databaseIterator, ILogger<CustomerJobBase> logger)
        {
            _databaseIterator = databaseIterator;
            _logger = logger;
        }


		protected override bool ExecuteInternal(IJobExecutionContext context)
		{
			var customerId = context.MergedJobDataMap.GetIntValue("customerId");
			return _databaseIterator.ExecuteForGivenCustomerDatabase(
				customerId, () =>
				{
					try
					{
						return ExecuteInternal(customerId, context);
					}
					catch (Exception e)
					{
						_logger.LogError(e, "Exception occurred while executing job {jobKey}", context.JobDetail.Key);
						throw;
					}
				});
		}

        protected abstract bool ExecuteInternal(int customerId, IJobExecutionContext context);
	}
}
