/*
 * Deletes every item matched by a filter request, as one long-running task. The constructor pairs
 * a delete worker with a filter-based loader, and the batch update base class fetches both through
 * the getter overrides.
 */
using aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker;
using aqua.Dto.BaseObject;
using aqua.Dto.Interfaces;
using aqua.LongRunningTask;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate
{
    public class DeleteItemsByFilterTask : BatchItemUpdateTask
    {
        private IBatchItemUpdateTaskWorker _Worker;

        private ItemLoader _ItemLoader;
        public override LongRunningTaskType TaskType => LongRunningTaskType.DeleteItemsByFilter;

        public DeleteItemsByFilterTask(IUserRightsInCustomer initiatorUserRights, BatchOperationByFilterRequest request)
            : base(initiatorUserRights.CustomerId, request.ProjectId, request.ObjectType)
        {
            // There is no id list to count, so the total starts at zero.
            _Total = 0;
            _Worker = new DeleteItemTaskWorker(initiatorUserRights);
            // Loads items from the request's folder, optionally recursing, narrowed by filter and
            // archived option, in chunks capped at the default in-clause element limit.
            _ItemLoader = new FilterBasedItemLoader(aqua.DataAccess.Util.SafeInClauseWrapper.DefaultMaxElementCountInClause, initiatorUserRights, request.ObjectType, request.ProjectId, request.FolderId, request.Recursive, request.Filter, request.IncludeArchived);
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
        /// Left empty because deletion has no target folder to protect from removal.
        /// </summary>
        protected override void LockFolder()
        {
        }

        protected override void UnlockFolder()
        {
        }
    }
}
