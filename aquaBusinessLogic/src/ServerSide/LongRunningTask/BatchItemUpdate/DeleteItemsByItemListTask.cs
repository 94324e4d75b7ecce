/*
 * Deletes a given list of items as one long-running task. The constructor pairs a delete worker
 * with a list loader over the request's ids, and the batch update base class takes both through
 * the getter overrides.
 */
using aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker;
using aqua.Dto.BaseObject;
using aqua.Dto.Interfaces;
using aqua.LongRunningTask;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate
{
    public class DeleteItemsByItemListTask : BatchItemUpdateTask
    {
        private IBatchItemUpdateTaskWorker _Worker;

        private ItemLoader _ItemLoader;
        public override LongRunningTaskType TaskType => LongRunningTaskType.DeleteItemsByItemList;

        public DeleteItemsByItemListTask(IUserRightsInCustomer initiatorUserRights, BatchOperationByItemListRequest request)
            : base(initiatorUserRights.CustomerId, request.ProjectId, request.ObjectType)
        {
            // Total is the count of ids in the request, for example 500 ids give 500.
            _Total = request.ItemIds.Count;
            _Worker = new DeleteItemTaskWorker(initiatorUserRights);
            // The ids are split into loads no larger than the default in-clause element limit.
            _ItemLoader = new ListItemLoader(aqua.DataAccess.Util.SafeInClauseWrapper.DefaultMaxElementCountInClause, initiatorUserRights, request.ObjectType, request.ProjectId, request.ItemIds);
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
        /// No folder is blocked, since deletion writes into no target folder.
        /// </summary>
        protected override void LockFolder()
        {
        }

        protected override void UnlockFolder()
        {
        }
    }
}
