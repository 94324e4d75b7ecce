/*
 * Creates executions for a list of test cases as one long-running task. The constructor hands the
 * full request and the service provider to an execution worker and feeds it the test case ids
 * through a list loader, which the batch update base class fetches through the getter overrides.
 */
using System;
using aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker;
using aqua.DI;
using aqua.Dto;
using aqua.Dto.BaseObject;
using aqua.Dto.Interfaces;
using aqua.LongRunningTask;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate
{
    public class BulkExecutionsTask : BatchItemUpdateTask
    {
        private readonly IBatchItemUpdateTaskWorker _Worker;

        private readonly BatchItemUpdateTask.ItemLoader _ItemLoader;

        /// <summary>
        /// Chunk size for the loader, fixed at 200 instead of the in-clause element limit used by
        /// the archive and delete tasks.
        /// </summary>
        private readonly int LoaderChunkSize = 200;

        public override LongRunningTaskType TaskType => LongRunningTaskType.BulkExecutions;

        /// <summary>
        /// The object type passed to the base class is always test case, whatever the request
        /// holds, because only test case ids are read from it.
        /// </summary>
        public BulkExecutionsTask(
            IUserRightsInCustomer initiatorUserRights,
            BatchOperationBulkExecutionsRequest request,
            IServiceProvider serviceProvider
            )
            : base(initiatorUserRights.CustomerId, request.ProjectId, ObjectType.TestCase)
        {
            // Total equals the number of test case ids in the request, for example 40 ids give 40.
            _Total = request.TestCaseIds.Count;
            // The worker gets the whole request, not only the ids, together with the service
            // provider.
            _Worker = new BulkExecutionsWorker(request, initiatorUserRights, serviceProvider);
            _ItemLoader = new ListItemLoader(
                LoaderChunkSize,
                initiatorUserRights, 
                ObjectType.TestCase,
                request.ProjectId, 
                request.TestCaseIds
            );

        }

        protected override IBatchItemUpdateTaskWorker GetBatchItemUpdateTaskWorker()
        {
            return _Worker;
        }

        protected override ItemLoader GetItemLoader()
        {
            return _ItemLoader;
        }

        /// <summary>
        /// No folder is blocked, since this task writes into no target folder.
        /// </summary>
        protected override void LockFolder()
        {
        }

        protected override void UnlockFolder()
        {
        }
    }
}
