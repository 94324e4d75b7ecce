/*
 * Runs server-side background jobs: batch updates of project items, deletion of a project folder,
 * export to a file, and finalizing test job executions. In a batch update, the task gets an
 * ItemLoader that hands out items in chunks. Each item is checked against its edit lock, its
 * project and its object type, then passed to a worker that the subclass supplies, and the shared
 * _Done and _Failed counters are reported as progress. The worker is called in a fixed order:
 * BeforeProcessing once; then, for each chunk, PrepareProcessingChunk in a read-only session and
 * BeforeProcessingChunk, ProcessItem for each item and AfterProcessItems in one read-write
 * session; finally AfterProcessing. The other tasks either do a single transaction or use one
 * transaction per item, and all of them report a final status through the task info.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.DataAccess.DataFetch;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.DataFetch;
using aqua.DI;
using aqua.Dto;
using aqua.Dto.Export;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.Dto.TestScenarios;
using aqua.Exceptions;
using aqua.LongRunningTask;
using aqua.Services.Lookup;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using UserRightsInCustomer = aqua.Dto.RightsManagement.UserRightsInCustomer;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask
{
	/// <summary>
	/// Subclasses provide the worker, the item loader and folder locking. PreventsFromStarting uses
	/// the loaders to stop two tasks that may touch the same items from running at once.
	/// </summary>
	public abstract class BatchItemUpdateTask : LongRunningTask, IControlledLongRunningTask, ICustomerAwareLongRunningTask
	{
		private static readonly ILog _Log = LogManager.GetLogger(typeof(BatchItemUpdateTask));

		/// <summary>
		/// _Done counts every item visited, including rejected ones. _Failed counts issues, so one
		/// item can add several failures and _Failed can exceed _Done. _Total is reported as it
		/// stands and is not changed in this class.
		/// </summary>
		protected int _Done;
		protected int _Failed;
		protected int _Total;

		protected int _CustomerId;
		protected int _ProjectId;
		protected ObjectType[] _ObjectTypes; //This is a bit redundant vlaue in existing tasks, because all item loaders provide this information
											 //However, logical checks probably would be a bit inefficient to work where all item loaders would need to be loaded, so it's store here
		protected interface ItemLoader
		{
			int ProjectId { get; }
			ObjectType[] ObjectTypes { get; }

			string GetDescription(); //Description of loaded items, for logging purposes

			/// <summary>
			/// Returns null when the count cannot be known in advance; the value is passed as is to
			/// the worker's BeforeProcessing.
			/// </summary>
			int? GetExpectedItemCount(); //Item count might not be known
			IList<aquaThinBaseObject> GetNextChunk();

			bool MayOverlapWith(ItemLoader otherLoader);
		}

		/// <summary>
		/// Pages through the result of a filter query by offset, sorted by Id ascending, so that
		/// consecutive offsets give consecutive pages.
		/// </summary>
		protected class FilterBasedItemLoader : ItemLoader
		{
			private readonly IUserRightsInCustomer _InitiatorUserRights;

			private ObjectType _ObjectType;
			public int ProjectId => _ProjectId;
			public ObjectType[] ObjectTypes => new ObjectType[] { _ObjectType };

			private int _ProjectId;
			private int _FolderId;
			private bool _Recursive;
			private string _Filter;
			private bool _IncludeArchived;

			/// <summary>
			/// Paging state; a loader can be consumed only once, and after _Finished is set it
			/// returns null.
			/// </summary>
			private int _Offset;
			private bool _Finished;

			private int _ChunkSize = SafeInClauseWrapper.DefaultMaxElementCountInClause;
			private System.Globalization.CultureInfo _CultureInfo = System.Globalization.CultureInfo.CurrentUICulture;

			public FilterBasedItemLoader(int chunkSize, IUserRightsInCustomer initiatorUserRights, ObjectType objectType, int projectId, int folderId, bool recursive, string filter, bool includeArchived)
			{
				_ChunkSize = chunkSize;
				_InitiatorUserRights = initiatorUserRights;

				_ObjectType = objectType;
				_ProjectId = projectId;
				_FolderId = folderId;
				_Recursive = recursive;
				_Filter = filter;
				_IncludeArchived = includeArchived;
			}

			/// <summary>
			/// A page shorter than _ChunkSize marks the loader finished, but that page is still
			/// returned. With chunk size 100 and 250 matches, calls return 100, 100 and 50 items,
			/// then null. With exactly 200 matches, the third call fetches 0 items, passes an empty
			/// id list on, and marks the loader finished.
			/// </summary>
			public IList<aquaThinBaseObject> GetNextChunk()
			{
				if (_Finished) return null;

				var sortInfos = new[]
				{
					new DataFetchSortInfo()
					{
						Ascending = true,
						PropertyTitle = nameof(aquaBaseObject.Id)
					}
				};
				var dataFetchResult = BaseObjectDataFetchManagerAccessor.GetItemsInProject(_ObjectType,
					_CultureInfo, _InitiatorUserRights, _ProjectId, _FolderId, _Recursive, _IncludeArchived, _Filter, sortInfos, _Offset, _ChunkSize);

				if (dataFetchResult.Items.Count < _ChunkSize) _Finished = true;
				_Offset += dataFetchResult.Items.Count;

				// The query result is reduced to ids and reloaded as thin objects, which is the
				// type the worker and the checks in Execute expect.
				return BaseObjectDataManager.GetThinBaseObjects(dataFetchResult.Items.Select(bo => bo.Id).ToList());
			}

			public string GetDescription()
			{
				return $"Filter '{_Filter}' in ProjectId:{_ProjectId}, FolderId:{_FolderId}, Recursive:{_Recursive}, IncludeArchived:{_IncludeArchived}";
			}

			public int? GetExpectedItemCount()
			{
				return null; //With current mechanism of filtering, this is not yet supported
			}

			/// <summary>
			/// The filter result is unknown in advance, so any loader in the same project that
			/// shares an object type counts as a possible overlap.
			/// </summary>
			public bool MayOverlapWith(ItemLoader otherLoader)
			{
				if (otherLoader.ProjectId != ProjectId) return false;
				if (!otherLoader.ObjectTypes.Any(p => ObjectTypes.Contains(p))) return false;
				return true;
			}
		}

		/// <summary>
		/// Walks a given list of ids in slices of _ChunkSize, in list order.
		/// </summary>
		protected class ListItemLoader : ItemLoader
		{
			private int _ProjectId;
			private readonly ObjectType[] _ObjectTypes;
			private IList<int> _ItemIds;


			public int ProjectId => _ProjectId;
			public ObjectType[] ObjectTypes => _ObjectTypes;

			private int _Offset;
			private bool _Finished;

			private int _ChunkSize = SafeInClauseWrapper.DefaultMaxElementCountInClause;

			/// <summary>
			/// Ids from the latest chunk that GetThinBaseObjects did not return. The list is
			/// replaced on each call, so Execute must read it right after GetNextChunk.
			/// </summary>
			private IList<int> _FailedToLoadItemsInChunk;
			public IList<int> FailedToLoadItemsInChunk => _FailedToLoadItemsInChunk;

			public ListItemLoader(int chunkSize, IUserRightsInCustomer rights, ObjectType objectType, int projectId, IList<int> itemIds)
			{
				_ChunkSize = chunkSize;
				_ProjectId = projectId;
				_ObjectTypes = new ObjectType[] { objectType };
				_ItemIds = itemIds;

				_FailedToLoadItemsInChunk = new List<int>();
			}

			public ListItemLoader(int chunkSize, IUserRightsInCustomer rights, ObjectType[] objectTypes, int projectId, IList<int> itemIds)
			{
				_ChunkSize = chunkSize;
				_ProjectId = projectId;
				_ObjectTypes = objectTypes;
				_ItemIds = itemIds;

				_FailedToLoadItemsInChunk = new List<int>();
			}

			/// <summary>
			/// With 250 ids and chunk size 100, calls return 100, 100 and 50 objects, then null.
			/// With 200 ids, the third slice is empty, so the loader finishes and returns null
			/// without a database call. An empty id list returns null on the first call.
			/// </summary>
			public IList<aquaThinBaseObject> GetNextChunk()
			{
				if (_Finished) return null;

				var itemSublist = _ItemIds.Skip(_Offset).Take(_ChunkSize).ToList();

				_Offset += itemSublist.Count;
				if (itemSublist.Count < _ChunkSize) _Finished = true;

				if (itemSublist.Count == 0) return null;

				var tbos = BaseObjectDataManager.GetThinBaseObjects(itemSublist);

				_FailedToLoadItemsInChunk = new List<int>();
				// Missing ids are worked out only when the counts differ; otherwise the list stays
				// empty.
				if (itemSublist.Count != tbos.Count) //Assign failed ids
				{
					_FailedToLoadItemsInChunk = itemSublist.Where(id => !tbos.Any(tbo => tbo.Id == id)).ToList();
				}

				return tbos;
			}

			public string GetDescription()
			{
				return $"{_ItemIds.Count} Items in ProjectId:{_ProjectId}";
			}

			public int? GetExpectedItemCount()
			{
				return _ItemIds.Count;
			}

			/// <summary>
			/// Two list loaders overlap only if their id lists share at least one id. Against any
			/// other loader type, the result is true once project and type match.
			/// </summary>
			public bool MayOverlapWith(ItemLoader otherLoader)
			{
				if (otherLoader.ProjectId != ProjectId) return false;
				if (!otherLoader.ObjectTypes.Any(p => ObjectTypes.Contains(p))) return false;
				if (otherLoader is ListItemLoader loader)
				{
					return loader._ItemIds.Intersect(_ItemIds).Count() > 0;
				}

				return true;
			}
		}

		protected abstract IBatchItemUpdateTaskWorker GetBatchItemUpdateTaskWorker();

		protected abstract ItemLoader GetItemLoader();

		protected abstract void LockFolder();

		protected abstract void UnlockFolder();

		protected BatchItemUpdateLongRunningTaskInfo GetBatchItemUpdateLongRunningTaskInfo()
		{
			return GetTaskInfo() as BatchItemUpdateLongRunningTaskInfo;
		}

		public int CustomerId => _CustomerId;

		protected BatchItemUpdateTask(int _customerId, int _projectId, ObjectType[] _objectTypes)
		{
			_CustomerId = _customerId;
			_ProjectId = _projectId;
			_ObjectTypes = _objectTypes;
		}

		public BatchItemUpdateTask(int _customerId, int _projectId, ObjectType _objectType)
		{
			_CustomerId = _customerId;
			_ProjectId = _projectId;
			_ObjectTypes = new ObjectType[] { _objectType };
		}

		protected override LongRunningTaskInfo PrepareLongRunningTaskInfo()
		{
			return new BatchItemUpdateLongRunningTaskInfo(Guid, TaskType);
		}

		/// <summary>
		/// A task for a different customer, or a task that is not a batch item update, is never
		/// blocked. Otherwise the decision rests on the loaders that GetItemLoader returns for both
		/// tasks.
		/// </summary>
		public bool PreventsFromStarting(LongRunningTask otherTask)
		{
			if (otherTask is BatchItemUpdateTask task)
			{
				if (task.CustomerId != CustomerId) return false; //Don't block tasks from different customers

				//If tasks can overlay (they edit the same items), prohibit starting of the same task
				return GetItemLoader().MayOverlapWith(task.GetItemLoader());
			}
			return false;
		}

		public override void Execute()
		{
			Stopwatch sw = Stopwatch.StartNew();

			GetTaskInfo().UpdateProgress(_Done, _Total, _Failed, null);

			IBatchItemUpdateTaskWorker worker = GetBatchItemUpdateTaskWorker();

			ItemLoader itemLoader = GetItemLoader();

			BaseObjectLockingManager lockingManager = new BaseObjectLockingManager();

			_Log.DebugFormat("Going to process items using loader: {0}", itemLoader.GetDescription());

			try
			{
				// The folder is locked before any work starts. The abort path, the normal end and
				// the catch block each call UnlockFolder, so an exception thrown by LockFolder
				// itself also leads to UnlockFolder.
				LockFolder();

				using (var session = new ReadWriteSessionScope())
				{
					// The expected count is null for filter loaders. This setup step is committed
					// in its own transaction before the first chunk is loaded.
					worker.BeforeProcessing(itemLoader.GetExpectedItemCount());

					session.Commit();
				}

				while (true)
				{
					IList<aquaThinBaseObject> items;
					// Loading and PrepareProcessingChunk run in a read-only scope; a null chunk
					// ends the loop.
					using (new ReadOnlySessionScope())
					{
						items = itemLoader.GetNextChunk();

						if (items == null) break;

						// Ids not found in the database are counted as failures under the task's
						// first object type, because the loader keeps no type per id. They are not
						// added to _Done.
						if (itemLoader is ListItemLoader loader)
						{
							foreach (var failedId in loader.FailedToLoadItemsInChunk)
							{
								_Failed++;
								GetBatchItemUpdateLongRunningTaskInfo().RegisterFailure(_ObjectTypes[0], failedId, BatchItemUpdateLongRunningTaskIssueType.Error, new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.NotPresentInDb));
							}
						}

						worker.PrepareProcessingChunk(items);
					}

					// A whole chunk is processed in one read-write session, and its changes are
					// committed together only after AfterProcessItems.
					using (var session = new ReadWriteSessionScope())
					{
						worker.BeforeProcessingChunk(items);

						foreach (aquaThinBaseObject o in items)
						{
							// An item is rejected without calling the worker if another lock
							// exists, it lies outside _ProjectId, or its type is not in
							// _ObjectTypes. A lock takes precedence when choosing the reason
							// recorded.
							var lockInfo = lockingManager.GetExistingLock(o.Id);

							bool inProject = o.ProjectId == _ProjectId;
							bool forObjectType = _ObjectTypes.Contains(o.ObjectType);

							if (lockInfo != null || !inProject || !forObjectType)
							{
								_Failed++;
								GetBatchItemUpdateLongRunningTaskInfo().RegisterFailure(
									o.ObjectType,
									o.Id,
									BatchItemUpdateLongRunningTaskIssueType.Error,
									lockInfo != null 
										? new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.AlreadyLocked)
										: new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.ItemMismatchesUpdateSpecifications)
								);
							}
							else
							{
								var issues = worker.ProcessItem(o);

								// Each issue the worker returns is registered as a separate
								// failure for the same item.
								foreach (var issue in issues)
								{
									_Failed++;

									GetBatchItemUpdateLongRunningTaskInfo().RegisterFailure(
										o.ObjectType,
										o.Id,
										BatchItemUpdateLongRunningTaskIssueType.Error,
										issue);
								}
							}

							// Counted whether or not the item failed, and progress is pushed after
							// every item.
							_Done++;

							GetTaskInfo().UpdateProgress(_Done, _Total, _Failed, null);
						}

						worker.AfterProcessItems(items);

						session.Commit();
					}

					//Check abort here - after every batch it is not a problem from database locking perspective
					if (IsAbortRequested()) //Commit all the work that has been done, so far
					{
						_Log.DebugFormat("{0}: Aborting as abort has been requested", Guid);
						GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Aborted, _Done, _Total, _Failed, null, null);
						UnlockFolder();
						return;
					}
				}

				//Everything was processed
				using (var session = new ReadWriteSessionScope())
				{
					worker.AfterProcessing();

					session.Commit();
				}


				GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Finished, _Done, _Total, _Failed, null, null);

				_Log.DebugFormat("Successfully processed {0} items in {1} ms. Total: {2}, Failed: {3}",
					_Done, sw.ElapsedMilliseconds, _Total, _Failed);

				UnlockFolder();
			}
			catch (Exception ex)
			{
				GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Failed, _Done, _Total, _Failed, LongRunningTaskMessageId.requestingArchiveFileFailed, ex);
				_Log.Error("Failed to process items asynchronously", ex);
				UnlockFolder();
			}
		}
	}

	/// <summary>
	/// Deletes one project folder in a single transaction, reporting progress as 0 of 1 and then 1
	/// of 1.
	/// </summary>
	public class DeleteFolderTask : LongRunningTask, ICustomerAwareLongRunningTask
	{
		private static readonly ILog _Log = LogManager.GetLogger(typeof(DeleteFolderTask));

		private int _CustomerId;
		private int _InitiatorUserId;
		private UserRightsInProject _InitiatorUserRights;
		private int _ProjectId;
		private int _FolderId;
		private bool _DeleteOnlyIfEmpty;

		public override LongRunningTaskType TaskType
		{
			get
			{
				return LongRunningTaskType.DeleteProjectFolder;
			}
		}

		public DeleteFolderTask(int _customerId, int _initiatorUserId, UserRightsInProject _initiatorUserRights, int _projectId, int _folderId, bool _deleteOnlyIfEmpty)
		{
			_CustomerId = _customerId;
			_InitiatorUserId = _initiatorUserId;
			_InitiatorUserRights = _initiatorUserRights;
			_ProjectId = _projectId;
			_FolderId = _folderId;
			_DeleteOnlyIfEmpty = _deleteOnlyIfEmpty;
		}

		public int CustomerId => _CustomerId;

		public override void Execute()
		{
			_Log.DebugFormat("{0}: Going to delete folder {1} (and subfolderS) in project {2}", Guid, _FolderId, _ProjectId);

			GetTaskInfo().UpdateProgress(0, 1, 0, null);

			try
			{
				using (var session = new ReadWriteSessionScope())
				{
					// In the empty-only mode, null rights and true are passed; otherwise, the
					// initiator's rights and false are passed.
					if (_DeleteOnlyIfEmpty)
					{
						ServerProjectManager.DeleteProjectFolder(_FolderId, _CustomerId, null, true);
					}
					else
					{
						ServerProjectManager.DeleteProjectFolder(_FolderId, _CustomerId, _InitiatorUserRights, false);

					}

					session.Commit();
				}

				GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Finished, 1, 1, 0, null, null);
			}
			catch (Exception ex)
			{
				// A locked folder is reported as NotStartedForBusyFolder rather than Failed. Both
				// cases record 0 done and 1 failed out of 1.
				if (ex is FolderLockedException)
				{
					GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.NotStartedForBusyFolder, 0, 1, 1, LongRunningTaskMessageId.requestingArchiveFileFailed, ex);
				}
				else
				{
					GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Failed, 0, 1, 1, LongRunningTaskMessageId.requestingArchiveFileFailed, ex);
				}

				var message = $"{Guid}: Failed to delete folder {_FolderId} in project {_ProjectId}";
				_Log.Error(message, ex);
			}
		}
	}

	/// <summary>
	/// Runs an export through IServerExportManagerNG, resolved from the service locator, and stores
	/// the returned file URL in the final status.
	/// </summary>
	public class ExportToFileTask : ProjectAwareLongRunningTask
	{
		private static readonly ILog _Log = LogManager.GetLogger(typeof(ExportToFileTask));

		private UserRightsInCustomer _InitiatorUserRights;
		private ImportExportOptions _ExportOptions;

		public override LongRunningTaskType TaskType { get { return LongRunningTaskType.Export; } }
		public int ProjectId { get { return _ExportOptions.ProjectId; } }

		public ExportToFileTask(UserRightsInCustomer _initiatorUserRights, ImportExportOptions _exportOptions)
		{
			_InitiatorUserRights = _initiatorUserRights;
			_ExportOptions = _exportOptions;
		}

		public override void Execute()
		{
			GetExportLongRunningTaskInfo().UpdateProgress(0, 0, 0, null);

			try
			{
				CultureInfoHelper.GetCulture(_ExportOptions.CultureName);

				using (new ReadWriteSessionScope())
				{
					var fileUrl = ServiceLocator.ServiceProvider.GetRequiredService<IServerExportManagerNG>().ExportToFileNG(_ExportOptions, _InitiatorUserRights);

					// Only ExportLongRunningTaskInfo takes the file URL argument;
					// PrepareLongRunningTaskInfo creates that type, so the cast in
					// GetExportLongRunningTaskInfo finds it.
					GetExportLongRunningTaskInfo().SetFinalStatus(LongRunningTaskStatus.Finished, 1, 1, 0, null, null, fileUrl);
				}
			}
			catch (Exception exc)
			{
				GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Failed, 1, 1, 1, LongRunningTaskMessageId.requestingArchiveFileFailed, exc);

				var message = $"{Guid}: Failed to export items from folder {_ExportOptions.FolderId} in project {_ExportOptions.ProjectId}";
				_Log.Error(message, exc);
			}
		}

		/// <summary>
		/// Overrides the base creation so that the task info has the export-specific type.
		/// </summary>
		protected override LongRunningTaskInfo PrepareLongRunningTaskInfo()
		{
			return new ExportLongRunningTaskInfo(Guid, TaskType);
		}
		protected ExportLongRunningTaskInfo GetExportLongRunningTaskInfo()
		{
			return GetTaskInfo() as ExportLongRunningTaskInfo;
		}
	}
	/// <summary>
	/// Marks test job executions as finalized, using one read-write session per id; its services
	/// are resolved from the service locator when the task is constructed.
	/// </summary>
	public class FinalizeTestJobExecutionsTask : LongRunningTask, ICustomerAwareLongRunningTask
	{
		private static readonly ILog _Log = LogManager.GetLogger(typeof(FinalizeTestJobExecutionsTask));

		private int _CustomerId;
		private readonly int _userId;

		private IList<int> _TestJobexecutionIds;
		private bool _FinalizeIncomplete;

		public override LongRunningTaskType TaskType
		{
			get { return LongRunningTaskType.FinalizeTestJobExecutions; }
		}

		private readonly ILookupService _lookupService;

		private readonly ISessionScopeProvider _sessionScopeProvider;

		private readonly ITestScenarioDataManager _testScenarioDataManager;
		private readonly ITestCaseDataManager _testCaseDataManager;


		public FinalizeTestJobExecutionsTask(int userId, int _customerId, IList<int> _testJobExecutionIds, bool _finalizeIncomplete)
		{
			_userId = userId;
			_CustomerId = _customerId;
			_TestJobexecutionIds = _testJobExecutionIds;
			_FinalizeIncomplete = _finalizeIncomplete;

			_lookupService = ServiceLocator.ServiceProvider.GetRequiredService<ILookupService>();

			_sessionScopeProvider = ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>();

			_testScenarioDataManager = ServiceLocator.ServiceProvider.GetRequiredService<ITestScenarioDataManager>();
			_testCaseDataManager = ServiceLocator.ServiceProvider.GetRequiredService<ITestCaseDataManager>();
		}

		public int CustomerId => _CustomerId;

		public override void Execute()
		{
			Stopwatch sw = Stopwatch.StartNew();

			int total = _TestJobexecutionIds.Count;
			int done = 0;
			int failed = 0;

			GetTaskInfo().UpdateProgress(done, total, 0, null);

			_Log.DebugFormat("Going to finalize {0} TestJobExecutions asynchronously", _TestJobexecutionIds.Count);

			try
			{
				var editLockingManager = new TestJobExecutionLockingManager();

				// An id counts as failed if it is in edit mode, or if its status is not finished
				// and _FinalizeIncomplete is false. An execution that is already finalized is left
				// unchanged and not counted as failed. The session is committed in every case.
				foreach (int id in _TestJobexecutionIds)
				{
					using (var session = _sessionScopeProvider.CreateReadWriteSessionScope())
					{
						var testJobExecution = _testScenarioDataManager.GetTestJobExecutionById(id, true, false, false);

						if (editLockingManager.IsObjectInEditMode(id))
						{
							_Log.InfoFormat("Cannot finalize test execution TJE.Id:{0}: edit lock present", testJobExecution.Id);
							failed++;
						}
						else if (!testJobExecution.IsFinishedStatus && !_FinalizeIncomplete)
						{
							_Log.InfoFormat("Cannot finalize test execution TJE.Id:{0}: invalid step statuses", testJobExecution.Id);
							failed++;
						}
						else if (!testJobExecution.IsFinalized)
						{
							// Sets the finalized flag and last editor, then lets the test case
							// data manager update its last-execution fields from this execution.
							testJobExecution.IsFinalized = true;
							testJobExecution.LastEditor = _lookupService.GetUserById(_userId);

							_testCaseDataManager.UpdateLastExecutionFields(testJobExecution);
						}

						session.Commit();
					}

					// done counts every id, failed ones included, which is why the log reports
					// done minus failed as successes.
					done++;

					GetTaskInfo().UpdateProgress(done, total, failed, null);

					//Check abort here - after every TJE this is safe for all tasks
					if (IsAbortRequested()) //Commit all the work that has been done, so far
					{
						_Log.DebugFormat("{0}: Aborting as abort has been requested", Guid);
						GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Aborted, done, total, failed, null, null);
						return;
					}
				}

				//Everything was processed
				GetTaskInfo().SetFinalStatus(failed > 0 ? LongRunningTaskStatus.FinishedWithErrors : LongRunningTaskStatus.Finished, done, total, failed, null, null);
				_Log.DebugFormat("Successfully finalized {0} (out of {1}) TestJobExecutions in {2}ms", done - failed, total, sw.ElapsedMilliseconds);
			}
			catch (Exception ex)
			{
				GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Failed, done, total, failed, LongRunningTaskMessageId.requestingArchiveFileFailed, ex);
				_Log.Error("Failed to finalize TestJobExecutions asynchronously", ex);
			}
		}
	}
}
