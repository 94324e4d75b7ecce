/*
 * Works through the project plan synchronization queue for one customer in a single pass. The
 * queue items are read in a read-only scope, and each item is then synchronized in its own
 * read-write scope, so a failing item does not affect the others. Exceptions from synchronization
 * are logged and counted as failure. The outcome is recorded in a second scope: a synchronized
 * item is deleted, while a failed one has its RetryCount raised and its ValidFrom moved later.
 */
using System;
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto.ProjectPlan.Synchronization;
using Microsoft.Extensions.Logging;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
    internal class ProjectPlanSynchronizationJob : CustomerJobBase
    {
        private readonly ILogger<ProjectPlanSynchronizationJob> _logger;
        
        public ProjectPlanSynchronizationJob(IMultiCustomerDatabaseIterator databaseIterator, ILogger<ProjectPlanSynchronizationJob> logger)
            : base(databaseIterator, logger)
        {
            _logger = logger;
        }

        protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
        {
            IList<ProjectPlanSynchronizationQueueItem> queueItems = null;
            using (new ReadOnlySessionScope())
            {
                queueItems = ProjectPlanDataManager.FetchSynchronizationQueueItems();
            }
            foreach (var queueItem in queueItems)
            {
                var success = false;
                try
                {
                    using var rwSessionScope = new ReadWriteSessionScope();
                    success = ServerProjectPlanItemSynchronizationManager.SynchronizeItem(queueItem);
                    rwSessionScope.Commit();
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Error during synchronizing project plans for items");
                    success = false;
                }
                    
                // Kept separate from the synchronization scope so the retry bookkeeping is
                // committed even when that scope threw before its commit.
                using (var secondRwSessionScope = new ReadWriteSessionScope())
                {
                    if (success)
                    {
                        secondRwSessionScope.Session.Delete(queueItem);
                    }
                    else
                    {
                        queueItem.RetryCount++;
                        // The delay is 10 raised to the new RetryCount, in seconds: 10 s after the
                        // first failure, 100 s after the second, 1000 s after the third.
                        queueItem.ValidFrom = DateTime.Now.AddSeconds(Math.Pow(10, queueItem.RetryCount));
                        secondRwSessionScope.SaveOrUpdate(queueItem);
                    }
                    
                    secondRwSessionScope.Commit();
                }
            }

            return true; // do not run the job again for the same customer
        }
    }
}
