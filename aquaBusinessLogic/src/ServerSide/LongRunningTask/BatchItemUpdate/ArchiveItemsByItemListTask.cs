/*
 * Sets a given list of items to the requested archived state, as one long-running task. The
 * constructor pairs an archive worker with a list-based loader over the request's item ids, and
 * the batch update base class fetches both through the getter overrides.
 */
using aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker;
using aqua.Dto.BaseObject;
using aqua.Dto.Interfaces;
using aqua.LongRunningTask;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate
{
    public class ArchiveItemsByItemListTask : BatchItemUpdateTask
    {
        private IBatchItemUpdateTaskWorker _Worker;

        private ItemLoader _ItemLoader;

        public override LongRunningTaskType TaskType => LongRunningTaskType.ArchiveItemsByItemList;

        public ArchiveItemsByItemListTask(IUserRightsInCustomer initiatorUserRights, BatchOperationByItemListRequest request, bool archived)
            : base(initiatorUserRights.CustomerId, request.ProjectId, request.ObjectType)
        {
            // The total is known in advance from the id list; for example, a request with 350 ids
            // gives a total of 350, duplicates included.
            _Total = request.ItemIds.Count;
            _Worker = new ArchiveItemTaskWorker(initiatorUserRights, archived);
            // Ids are loaded in chunks capped at the default in-clause element limit.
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
        /// Nothing is locked, since no target folder is involved.
        /// </summary>
        protected override void LockFolder()
        {
        }

        protected override void UnlockFolder()
        {
        }
    }
}
