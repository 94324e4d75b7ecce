/*
 * Copies a given list of items from one project into a folder of another project, as one
 * long-running task. The constructor validates a nonzero target folder against the target
 * project's cached tree. It then builds a copy worker that knows both projects and a list loader
 * that reads the ids from the source project. The batch update base class pulls worker and loader
 * through the getter overrides, and the lock overrides keep the target folder from being deleted
 * while the task holds its Guid entry.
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
    public class CopyItemsToProjectByItemListTask : BatchItemUpdateTask
    {
        private const int _ChunkSize = 200;
        private readonly IBatchItemUpdateTaskWorker _Worker;
        private readonly ItemLoader _ItemLoader;
        /// <summary>
        /// Kept so locking targets the destination project instead of the source project kept by
        /// the base class.
        /// </summary>
        private readonly int _TargetProjectId;
        private readonly int _TargetFolderId;

        public override LongRunningTaskType TaskType => LongRunningTaskType.CopyItemsInProjectByItemList;

        public CopyItemsToProjectByItemListTask(
            IDataAccessCachesAccessor cachesAccessor,
            IUserRightsInCustomer initiatorUserRights, 
            BatchOperationByItemListRequest request,
            int targetFolderId,
            int targetProjectId,
            string copySuffix
        )
            : base(initiatorUserRights.CustomerId, request.ProjectId, request.ObjectType)
        {
            // The target project's tree is used since the destination folder belongs to it.
            var targetProjectTree = cachesAccessor.ProjectTrees.GetCachedProjectTree(targetProjectId);
            // Zero skips validation; a nonzero id missing from the target tree throws, for example
            // folder 57 in project 9 yields a message naming both.
            if (targetFolderId != 0 && targetProjectTree.GetFolderById(targetFolderId) == null)
            {
                throw new ArgumentException($"Folder {targetFolderId} not found in project {targetProjectId}");
            }

            _TargetProjectId = targetProjectId;
            _TargetFolderId = targetFolderId;
            // The total is the number of requested ids, for example 75 ids give 75.
            _Total = request.ItemIds.Count;
            _Worker = new CopyItemToProjectTaskWorker(initiatorUserRights, request.ProjectId, targetProjectId, targetFolderId, copySuffix);
            // Ids are resolved in the source project, 200 per chunk.
            _ItemLoader = new ListItemLoader(_ChunkSize, initiatorUserRights, request.ObjectType, request.ProjectId, request.ItemIds);
        }
        
        /// <summary>
        /// Resolves the caches accessor from the global service locator, which throws if none is
        /// registered, before delegating.
        /// </summary>
        public CopyItemsToProjectByItemListTask(
            IUserRightsInCustomer initiatorUserRights, 
            BatchOperationByItemListRequest request,
            int targetFolderId,
            int targetProjectId,
            string copySuffix
        ) 
            : this(
                ServiceLocator.ServiceProvider.GetRequiredService<IDataAccessCachesAccessor>(),
                initiatorUserRights,
                request,
                targetFolderId,
                targetProjectId,
                copySuffix
            )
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
            // Blocks deletion of the destination folder in the target project under this task's
            // Guid.
            LongRunningTaskDeleteFolderBlocker.Instance.AddFolder(_TargetProjectId, _TargetFolderId, Guid);
        }

        protected override void UnlockFolder()
        {
            // Removes the entry added under this task's Guid.
            LongRunningTaskDeleteFolderBlocker.Instance.RemoveFolder(Guid);
        }
    }
}
