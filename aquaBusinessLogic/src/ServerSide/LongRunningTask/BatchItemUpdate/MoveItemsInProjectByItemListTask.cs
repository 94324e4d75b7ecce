/*
 * Moves a given list of items into a folder of the same project, as one long-running task. The
 * constructor validates a nonzero target folder against the project tree from the cache singleton.
 * It then builds the move worker and a list loader over the request's ids for the batch update
 * base class. The lock overrides hold the target folder in the delete-folder blocker under the
 * task's Guid while items move.
 */
using aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker;
using aqua.Dto.BaseObject;
using aqua.Dto.Interfaces;
using aqua.Exceptions;
using aqua.LongRunningTask;
using aqua.Dto;
using System;
using aqua.Auth;
using Newtonsoft.Json.Linq;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate
{
    public class MoveItemsInProjectByItemListTask : BatchItemUpdateTask
    {
        private IBatchItemUpdateTaskWorker _Worker;
        private ItemLoader _ItemLoader;
        private int _TargetFolderId;

        public override LongRunningTaskType TaskType => LongRunningTaskType.MoveItemsInProjectByItemList;

        public MoveItemsInProjectByItemListTask(
            IUserRightsInCustomer initiatorUserRights, 
            BatchOperationByItemListRequest request,
            int targetFolderId
        )
            : base(initiatorUserRights.CustomerId, request.ProjectId, request.ObjectType)
        {
            // The tree is read from the project tree cache singleton for the request's project,
            // because the move stays inside it.
            var targetProjectTree = aqua.DataAccess.Caching.ProjectTreeCache.Instance.GetCachedProjectTree(request.ProjectId);
            // Zero bypasses validation; a nonzero id missing from the tree throws with folder and
            // project in the message.
            if (targetFolderId != 0 && targetProjectTree.GetFolderById(targetFolderId) == null)
            {
                throw new ArgumentException($"Folder {targetFolderId} not found in project {request.ProjectId}");
            }

            _TargetFolderId = targetFolderId;
            // Total is the number of requested ids, for example 30 ids give 30.
            _Total = request.ItemIds.Count;
            _Worker = new MoveItemInProjectTaskWorker(initiatorUserRights, request.ProjectId, targetFolderId);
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

        protected override void LockFolder()
        {
            // Registers the target folder, including zero, under this task's Guid.
            LongRunningTaskDeleteFolderBlocker.Instance.AddFolder(_ProjectId, _TargetFolderId, Guid);
        }

        protected override void UnlockFolder()
        {
            // Removes this task's entry by Guid.
            LongRunningTaskDeleteFolderBlocker.Instance.RemoveFolder(Guid);
        }
    }
}
