/*
 * Copies a given list of items into a folder of the same project, as one long-running task. The
 * constructor checks that a nonzero target folder exists in the cached project tree, then builds
 * the copy worker and a list-based loader over the request's ids for the batch update base class.
 * The lock overrides keep the target folder registered with the delete-folder blocker under the
 * task's Guid while items are copied.
 */
using aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker;
using aqua.DataAccess.Caching;
using aqua.Dto.BaseObject;
using aqua.Dto.Interfaces;
using aqua.Exceptions;
using aqua.LongRunningTask;
using System;
using aqua.DI;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate
{
    public class CopyItemsInProjectByItemListTask : BatchItemUpdateTask
    {
        private readonly IBatchItemUpdateTaskWorker _Worker;
        private readonly ItemLoader _ItemLoader;
        /// <summary>
        /// Needed later by the lock override to name the folder being protected.
        /// </summary>
        private readonly int _TargetFolderId;

        public override LongRunningTaskType TaskType => LongRunningTaskType.CopyItemsInProjectByItemList;

        public CopyItemsInProjectByItemListTask(
            IDataAccessCachesAccessor cachesAccessor,
            IUserRightsInCustomer initiatorUserRights, 
            BatchOperationByItemListRequest request,
            int targetFolderId,
            string copySuffix
        )
            : base(initiatorUserRights.CustomerId, request.ProjectId, request.ObjectType)
        {
            // The source project's cached tree is used because target and source are the same
            // project here.
            var targetProjectTree = cachesAccessor.ProjectTrees.GetCachedProjectTree(request.ProjectId);
            // Zero skips validation; any other id missing from the tree, for example 57, throws an
            // ArgumentException naming the folder and project.
            if (targetFolderId != 0 && targetProjectTree.GetFolderById(targetFolderId) == null)
            {
                throw new ArgumentException($"Folder {targetFolderId} not found in project {request.ProjectId}");
            }

            _TargetFolderId = targetFolderId;
            // The total is the id count, for example 120 ids give 120.
            _Total = request.ItemIds.Count;
            _Worker = new CopyItemInProjectTaskWorker(initiatorUserRights, request.ProjectId, targetFolderId, copySuffix);
            _ItemLoader = new ListItemLoader(200, initiatorUserRights, request.ObjectType, request.ProjectId, request.ItemIds);
        }

        /// <summary>
        /// Resolves the caches accessor from the global service locator and delegates;
        /// GetRequiredService throws if none is registered.
        /// </summary>
        public CopyItemsInProjectByItemListTask(
            IUserRightsInCustomer initiatorUserRights, 
            BatchOperationByItemListRequest request,
            int targetFolderId,
            string copySuffix
        ) 
            : this(
                ServiceLocator.ServiceProvider.GetRequiredService<IDataAccessCachesAccessor>(),
                initiatorUserRights,
                request,
                targetFolderId,
                copySuffix)
        { }
        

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
            // Adds the target folder, even zero, to the delete-folder blocker under this task's
            // Guid.
            LongRunningTaskDeleteFolderBlocker.Instance.AddFolder(_ProjectId, _TargetFolderId, Guid);
        }

        protected override void UnlockFolder()
        {
            // Removes this task's entry by Guid, undoing the add in the lock override.
            LongRunningTaskDeleteFolderBlocker.Instance.RemoveFolder(Guid);
        }
    }
}
