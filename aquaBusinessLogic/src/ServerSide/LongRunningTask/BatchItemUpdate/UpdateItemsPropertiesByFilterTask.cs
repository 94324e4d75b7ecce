/*
 * Applies a list of field updates to every item matched by a filter, as one long-running task. The
 * constructor builds a property update worker limited to the request's single object type and a
 * filter-based loader, and the batch update base class fetches both through the getter overrides.
 */
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker;
using aqua.Dto;
using aqua.Dto.BaseObject;
using aqua.Dto.Interfaces;
using aqua.Fields.Update;
using aqua.LongRunningTask;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate
{
    public class UpdateItemsPropertiesByFilterTask : BatchItemUpdateTask
    {
        private IBatchItemUpdateTaskWorker _Worker;

        private ItemLoader _ItemLoader;
        public override LongRunningTaskType TaskType => LongRunningTaskType.UpdateItemsPropertiesByFilter;

        public UpdateItemsPropertiesByFilterTask(IUserRightsInCustomer initiatorUserRights, BatchOperationByFilterRequest request, IList<FieldUpdater> updates)
            : base(initiatorUserRights.CustomerId, request.ProjectId, request.ObjectType)
        {
            // No id list is supplied, so there is nothing to count beforehand and the total starts
            // at zero.
            _Total = 0;
            // The worker takes an array of object types; here it holds just the request's type, so
            // the updates apply to that one type.
            _Worker = new UpdateItemPropertiesWorker(
                initiatorUserRights, 
                request.ProjectId, 
                new []{ request.ObjectType }, 
                updates
                );
            // Items are loaded 200 per chunk from the request's folder, optionally recursing, by
            // filter and archived option.
            _ItemLoader = new FilterBasedItemLoader(200, initiatorUserRights, request.ObjectType, request.ProjectId, request.FolderId, request.Recursive, request.Filter, request.IncludeArchived);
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
        /// Left empty: updating fields moves nothing into a folder, so no folder is registered with
        /// the blocker.
        /// </summary>
        protected override void LockFolder()
        {
        }

        protected override void UnlockFolder()
        {
        }
    }
}
