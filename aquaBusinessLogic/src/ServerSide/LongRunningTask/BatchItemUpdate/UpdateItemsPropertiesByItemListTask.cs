/*
 * Runs a long-running batch update of field values over an explicit list of item ids within one
 * project. The base BatchItemUpdateTask drives the run and gets its two collaborators through the
 * overrides here. A ListItemLoader yields the listed items in chunks of 200, and an
 * UpdateItemPropertiesWorker applies the given FieldUpdater list to each item. Both are built once
 * in the constructor, and every later call returns those same instances.
 */
using System.Collections.Generic;

using aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker;
using aqua.DI;
using aqua.Dto;
using aqua.Dto.BaseObject;
using aqua.Dto.Interfaces;
using aqua.Fields.Update;
using aqua.LongRunningTask;

using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate
{
    public class UpdateItemsPropertiesByItemListTask : BatchItemUpdateTask
    {
        private readonly int LoaderChunkSize = 200;

        private IBatchItemUpdateTaskWorker _Worker;
        private ItemLoader _ItemLoader;

        public UpdateItemsPropertiesByItemListTask(IUserRightsInCustomer initiatorUserRights, BatchOperationByItemListRequest request,
            IList<FieldUpdater> updates) : base(initiatorUserRights.CustomerId, request.ProjectId, request.ObjectType)
        {
            // The total is the number of requested ids, so duplicate ids and ids that fail to load
            // still count toward it.
            _Total = request.ItemIds.Count;
            _Worker = new UpdateItemPropertiesWorker(initiatorUserRights, request.ProjectId, new[] {request.ObjectType}, updates);
            _ItemLoader = new ListItemLoader(LoaderChunkSize, initiatorUserRights, request.ObjectType, request.ProjectId, request.ItemIds);
        }

        /// <summary>
        /// Variant for an untyped request: the caller supplies the allowed object types, and the
        /// worker and the loader both receive that whole array instead of a single type.
        /// </summary>
        public UpdateItemsPropertiesByItemListTask(IUserRightsInCustomer initiatorUserRights, BatchOperationByItemListRequestUntyped request,
            ObjectType[] objectTypes, IList<FieldUpdater> updates) 
            : base(initiatorUserRights.CustomerId, request.ProjectId, objectTypes)
        {
            _Total = request.ItemIds.Count;
            _Worker = new UpdateItemPropertiesWorker(initiatorUserRights, request.ProjectId, objectTypes, updates);
            _ItemLoader = new ListItemLoader(LoaderChunkSize, initiatorUserRights, objectTypes, request.ProjectId, request.ItemIds);
        }

        public override LongRunningTaskType TaskType => LongRunningTaskType.UpdateItemsPropertiesByItemList;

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
            //No need
        }

        protected override void UnlockFolder()
        {
            //No need
        }
    }
}
