/*
 * Runs pending server copy jobs for the customer database that CustomerJobBase selected, by
 * calling IServerCopyJobManager.ExecuteCopyJobs. The job reports true unless that call throws.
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
	internal class CopyWorkerJob : CustomerJobBase
	{
		/// <summary>
		/// Passed unchanged to ExecuteCopyJobs on every run.
		/// </summary>
		private const int _chunkSize = 20;

        private readonly IServerCopyJobManager _serverCopyJobManager;

		public CopyWorkerJob(IMultiCustomerDatabaseIterator databaseIterator, ILogger<CopyWorkerJob> logger, IServerCopyJobManager serverCopyJobManager) : base(databaseIterator, logger)
		{
            _serverCopyJobManager = serverCopyJobManager;
		}

		protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
		{
            _serverCopyJobManager.ExecuteCopyJobs(_chunkSize);
            return true;
		}
	}
}
