/*
 * Sets every item matched by a filter request to the given archived state, as one long-running
 * task. The constructor builds an archive worker and a filter-based item loader, and the shared
 * batch update base class gets them back through the two getter overrides.
 */
using aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker;
using aqua.Dto.BaseObject;
using aqua.Dto.Interfaces;
using aqua.LongRunningTask;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate
{
    public class ArchiveItemsByFilterTask : BatchItemUpdateTask
    {
        private IBatchItemUpdateTaskWorker _Worker;

        private ItemLoader _ItemLoader;

        public override LongRunningTaskType TaskType => LongRunningTaskType.ArchiveItemsByFilter;

        public ArchiveItemsByFilterTask(IUserRightsInCustomer initiatorUserRights, BatchOperationByFilterRequest request, bool archived)
            : base(initiatorUserRights.CustomerId, request.ProjectId, request.ObjectType)
        {
            // No id list is given, so there is nothing to count up front and the total starts at
            // zero.
            _Total = 0;
            _Worker = new ArchiveItemTaskWorker(initiatorUserRights, archived);
            // Items come from the request's folder, optionally its subfolders, narrowed by the
            // filter, and are loaded in chunks no larger than the default in-clause element limit.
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
        /// Left empty because archiving in place registers no folder with the delete-folder
        /// blocker, unlike the copy and move tasks.
        /// </summary>
        protected override void LockFolder()
        {
        }

        protected override void UnlockFolder()
        {
        }
    }
}
