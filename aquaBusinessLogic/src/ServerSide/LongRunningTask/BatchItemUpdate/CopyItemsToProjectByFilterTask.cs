/*
 * Copies every item matched by a filter in one project into a folder of another project, as one
 * long-running task. The constructor validates a nonzero target folder against the target
 * project's cached tree, then gives the copy worker both the source and target project, while the
 * filter-based loader reads only from the source project. The batch update base class fetches
 * worker and loader through the getter overrides, and the lock overrides protect the target folder
 * in the target project from deletion under the task's Guid.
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
    public class CopyItemsToProjectByFilterTask : BatchItemUpdateTask
    {
        /// <summary>
        /// Loader chunk size, fixed at 200.
        /// </summary>
        private const int _ChunkSize = 200;
        private readonly IBatchItemUpdateTaskWorker _Worker;
        private readonly ItemLoader _ItemLoader;
        /// <summary>
        /// Stored so the lock override blocks the folder in the target project rather than in the
        /// source project held by the base class.
        /// </summary>
        private readonly int _TargetProjectId;
        private readonly int _TargetFolderId;

        public override LongRunningTaskType TaskType => LongRunningTaskType.CopyItemsInProjectByFilter;

        public CopyItemsToProjectByFilterTask(
            IDataAccessCachesAccessor cachesAccessor,
            IUserRightsInCustomer initiatorUserRights, 
            BatchOperationByFilterRequest request,
            int targetFolderId,
            int targetProjectId,
            string copySuffix
        )
            : base(initiatorUserRights.CustomerId, request.ProjectId, request.ObjectType)
        {
            // The tree is looked up for the target project, because the target folder lives there
            // rather than in the source project.
            var targetProjectTree = cachesAccessor.ProjectTrees.GetCachedProjectTree(targetProjectId);
            // A target of zero bypasses the check; a nonzero id absent from the target tree throws
            // with the folder and target project in the message.
            if (targetFolderId != 0 && targetProjectTree.GetFolderById(targetFolderId) == null)
            {
                throw new ArgumentException($"Folder {targetFolderId} not found in project {targetProjectId}");
            }

            _TargetProjectId = targetProjectId;
            _TargetFolderId = targetFolderId;
            _Total = 0;
            _Worker = new CopyItemToProjectTaskWorker(initiatorUserRights, request.ProjectId, targetProjectId, targetFolderId, copySuffix);
            // The loader works on the source project, its folder, recursion flag, filter and
            // archived option from the request.
            _ItemLoader = new FilterBasedItemLoader(_ChunkSize, initiatorUserRights, request.ObjectType, request.ProjectId, request.FolderId, request.Recursive, request.Filter, request.IncludeArchived);
        }

        /// <summary>
        /// Resolves the caches accessor from the global service locator, which throws if none is
        /// registered, then calls the main constructor.
        /// </summary>
        public CopyItemsToProjectByFilterTask(
            IUserRightsInCustomer initiatorUserRights, 
            BatchOperationByFilterRequest request,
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
        {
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
            // Registers the target folder of the target project with the delete-folder blocker,
            // keyed by this task's Guid.
            LongRunningTaskDeleteFolderBlocker.Instance.AddFolder(_TargetProjectId, _TargetFolderId, Guid);
        }

        protected override void UnlockFolder()
        {
            // Clears the blocker entry for this task's Guid.
            LongRunningTaskDeleteFolderBlocker.Instance.RemoveFolder(Guid);
        }
    }
}
