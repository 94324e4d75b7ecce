/*
 * Base for batch-update workers: subclasses implement only ProcessItem, and the hooks around the
 * whole run and around each chunk do nothing by default.
 */
using System.Collections.Generic;
using System.Security.Principal;

using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.DataAccess;
using aqua.LongRunningTask;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker
{
    public abstract class BaseBatchItemUpdateTaskWorker : IBatchItemUpdateTaskWorker
    {
        protected int? _ExpectedItemCount;

        public abstract ICollection<BatchItemUpdateIssueDetails> ProcessItem(aquaThinBaseObject item);

        /// <summary>
        /// Stores the expected count, which may be null, for subclasses to read.
        /// </summary>
        public virtual void BeforeProcessing(int? expectedItemCount)
        {
            _ExpectedItemCount = expectedItemCount;
        }

        public virtual void PrepareProcessingChunk(IList<aquaThinBaseObject> chunk) { }
        public virtual void BeforeProcessingChunk(IList<aquaThinBaseObject> chunk) { }
        public virtual void AfterProcessItems(IList<aquaThinBaseObject> chunk) { }

        public virtual void AfterProcessing() { }
    }
}
