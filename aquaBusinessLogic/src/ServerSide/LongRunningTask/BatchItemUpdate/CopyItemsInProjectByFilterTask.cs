/*
 * Copies every item matched by a filter into a folder of the same project, as one long-running
 * task. The constructor rejects a nonzero target folder that is missing from the cached project
 * tree, then builds the copy worker and a filter-based loader for the batch update base class.
 * While the task runs, the lock overrides register the target folder with the delete-folder
 * blocker under the task's Guid and remove it again afterwards.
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
    public class CopyItemsInProjectByFilterTask : BatchItemUpdateTask
    {
        private readonly IBatchItemUpdateTaskWorker _Worker;
        private readonly ItemLoader _ItemLoader;
        /// <summary>
        /// Kept so the lock override can name the folder to protect.
        /// </summary>
        private readonly int _TargetFolderId;

        public override LongRunningTaskType TaskType => LongRunningTaskType.CopyItemsInProjectByFilter;

        public CopyItemsInProjectByFilterTask(
            IDataAccessCachesAccessor cachesAccessor,
            IUserRightsInCustomer initiatorUserRights, 
            BatchOperationByFilterRequest request,
            int targetFolderId,
            string copySuffix
        )
            : base(initiatorUserRights.CustomerId, request.ProjectId, request.ObjectType)
        {
            // The tree is read from the cache of the source project, since the copy stays inside
            // that project.
            var targetProjectTree = cachesAccessor.ProjectTrees.GetCachedProjectTree(request.ProjectId);
            // A target of zero skips the check; for example, a target folder 57 that the tree does
            // not contain throws an ArgumentException naming folder 57 and the project.
            if (targetFolderId != 0 && targetProjectTree.GetFolderById(targetFolderId) == null)
            {
                throw new ArgumentException($"Folder {targetFolderId} not found in project {request.ProjectId}");
            }

            _TargetFolderId = targetFolderId;
            _Total = 0;
            _Worker = new CopyItemInProjectTaskWorker(initiatorUserRights, request.ProjectId, targetFolderId, copySuffix);
            // Loader chunk size is fixed at 200.
            _ItemLoader = new FilterBasedItemLoader(200, initiatorUserRights, request.ObjectType, request.ProjectId, request.FolderId, request.Recursive, request.Filter, request.IncludeArchived);
        }

        /// <summary>
        /// Resolves the caches accessor from the global service locator; GetRequiredService throws
        /// if none is registered.
        /// </summary>
        public CopyItemsInProjectByFilterTask(
            IUserRightsInCustomer initiatorUserRights, 
            BatchOperationByFilterRequest request,
            int targetFolderId,
            string copySuffix
        ) 
            : this(ServiceLocator.ServiceProvider.GetRequiredService<IDataAccessCachesAccessor>(), initiatorUserRights, request, targetFolderId, copySuffix)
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
            // Blocks deletion of the target folder in this project for as long as the entry keyed
            // by this task's Guid exists, which also happens when the target is zero.
            LongRunningTaskDeleteFolderBlocker.Instance.AddFolder(_ProjectId, _TargetFolderId, Guid);
        }

        protected override void UnlockFolder()
        {
            // Removal goes by Guid alone, so it drops whatever folder entry this task added.
            LongRunningTaskDeleteFolderBlocker.Instance.RemoveFolder(Guid);
        }
    }
}
