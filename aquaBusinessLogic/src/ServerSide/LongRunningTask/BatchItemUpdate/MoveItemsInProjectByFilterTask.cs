/*
 * Moves every item matched by a filter into another folder of the same project, as one
 * long-running task. The constructor rejects a nonzero target folder missing from the project's
 * cached tree, then builds the move worker and a filter-based loader for the batch update base
 * class. While the task runs, the lock overrides register the target folder with the delete-folder
 * blocker under the task's Guid.
 */
using aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker;
using aqua.Dto.BaseObject;
using aqua.Dto.Interfaces;
using aqua.Exceptions;
using aqua.LongRunningTask;
using aqua.Dto;
using System;
using aqua.Auth;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate
{
    public class MoveItemsInProjectByFilterTask : BatchItemUpdateTask
    {
        private IBatchItemUpdateTaskWorker _Worker;
        private ItemLoader _ItemLoader;
        private int _TargetFolderId;

        public override LongRunningTaskType TaskType => LongRunningTaskType.MoveItemsInProjectByFilter;

        public MoveItemsInProjectByFilterTask(
            IUserRightsInCustomer initiatorUserRights, 
            BatchOperationByFilterRequest request,
            int targetFolderId
        )
            : base(initiatorUserRights.CustomerId, request.ProjectId, request.ObjectType)
        {
            // The tree comes straight from the project tree cache singleton rather than from an
            // injected accessor.
            var targetProjectTree = aqua.DataAccess.Caching.ProjectTreeCache.Instance.GetCachedProjectTree(request.ProjectId);
            // A target of zero skips the check; any other id not in the tree, for example 57,
            // throws an ArgumentException naming folder and project.
            if (targetFolderId != 0 && targetProjectTree.GetFolderById(targetFolderId) == null)
            {
                throw new ArgumentException($"Folder {targetFolderId} not found in project {request.ProjectId}");
            }

            _TargetFolderId = targetFolderId;
            // No id list exists to count, so the total starts at zero.
            _Total = 0;
            _Worker = new MoveItemInProjectTaskWorker(initiatorUserRights, request.ProjectId, targetFolderId);
            // Items are selected from the request's folder, optionally recursively, by filter and
            // archived option, in chunks capped at the in-clause element limit.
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

        protected override void LockFolder()
        {
            // Keeps the target folder in this project from deletion while the entry under this
            // task's Guid exists.
            LongRunningTaskDeleteFolderBlocker.Instance.AddFolder(_ProjectId, _TargetFolderId, Guid);
        }

        protected override void UnlockFolder()
        {
            // Drops this task's blocker entry by Guid.
            LongRunningTaskDeleteFolderBlocker.Instance.RemoveFolder(Guid);
        }
    }
}
