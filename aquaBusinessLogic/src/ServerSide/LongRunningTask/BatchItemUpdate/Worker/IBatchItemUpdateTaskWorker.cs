/*
 * Hooks for a batch item update: around the whole run, which receives an optional expected item
 * count, around each chunk of thin objects, and for each item, which returns a collection of issue
 * details.
 */
using System.Collections.Generic;
using aqua.Dto;
using aqua.LongRunningTask;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker
{
	public interface IBatchItemUpdateTaskWorker
	{
		void BeforeProcessing(int? expectedItemCount);
		void PrepareProcessingChunk(IList<aquaThinBaseObject> chunk);
		void BeforeProcessingChunk(IList<aquaThinBaseObject> chunk);
		ICollection<BatchItemUpdateIssueDetails> ProcessItem(aquaThinBaseObject item);
		void AfterProcessItems(IList<aquaThinBaseObject> chunk);
		void AfterProcessing();
	}
}
