using System.Collections.Generic;
using System.Linq;
using aqua.Dto;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.Dto.Workflow;
using aqua.Exceptions;
using aqua.Fields;
using aqua.Fields.Edit;
using aqua.Fields.Update;
using aqua.LongRunningTask;
using aqua.Workflow;
using aqua.Workflow.Engine;
using log4net;
using NHibernate;
using aqua.Dto.Customization;
using aqua.LazyLoadSupport;
using aqua.Utils;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker
{
	public partial class UpdateItemPropertiesWorker : BaseBatchItemUpdateTaskWorker
	{
		private static readonly ILog _Log = LogManager.GetLogger(typeof(UpdateItemPropertiesWorker));
		private readonly IUserRightsInCustomer _InitiatorUserRights;
		private int _ProjectId;
		private readonly ObjectType[] _ObjectTypes;
		private readonly IList<FieldUpdater> _Updates;

		private readonly Dictionary<ObjectType, IWorkflowFieldSetInfo> _WorkflowFieldSetInfos = new Dictionary<ObjectType, IWorkflowFieldSetInfo>();
		private readonly Dictionary<ObjectType, WorkflowDefinition> _WorkflowDefinitions = new Dictionary<ObjectType, WorkflowDefinition>();
		private readonly Dictionary<ObjectType, WorkflowConfig> _WorkflowConfigs = new Dictionary<ObjectType, WorkflowConfig>();

		private IList<aquaBaseObject> _ChunkItems;
		private IDictionary<int, aquaBaseObject> _ChunkItemsDict;

		private User _InitiatorUser;
		private ProjectTemplate _ProjectTemplate;
		private ReferenceFieldSet _ReferenceFieldSet;
		private IFieldUpdaterItemResolver _ItemResolver;
		private AbstractFieldEditContext _AbstractFieldEditContext;

		/// <summary>
		/// Stores the arguments only; the project template, workflows and user are loaded in
		/// BeforeProcessing, which must run before any chunk or item is processed.
		/// </summary>
		public UpdateItemPropertiesWorker(IUserRightsInCustomer initiatorUserRights, int projectId, ObjectType[] objectTypes, IList<FieldUpdater> updates)
		{
			_InitiatorUserRights = initiatorUserRights;
			_ProjectId = projectId;
			_ObjectTypes = objectTypes;
			_Updates = updates;
		}

		/// <summary>
		/// This method is called after the Task object has acquired its item list.
		/// It gives the Worker a chance to do any initial set up, for example loading data
		/// that will be needed for the entire processing cycle.
		/// </summary>
		/// <param name="expectedItemCount">The number of items to be processed. Is null if this number is not known or if another mechanism (e.g. an Oracle Global Temp Table) is used to store the item data.</param>
		public override void BeforeProcessing(int? expectedItemCount)
		{
			base.BeforeProcessing(expectedItemCount);
			// Lookups made during setup run as the initiating user; the wrapper is disposed at the
			// end of the block.
			using (new ServerSideLookupService.ThreadStaticUserWrapper(_InitiatorUserRights))
			{
				_InitiatorUser = NHibernateHelper.GetCurrentSession().Get<User>(_InitiatorUserRights.UserId);
				_ProjectTemplate = ProjectCache.Instance.GetCompleteProjectTemplateByProject(_ProjectId);
				_ReferenceFieldSet = new ReferenceFieldSet(_ProjectTemplate);
				_ItemResolver = new ServerFieldUpdaterItemResolver(_ProjectId);
				_AbstractFieldEditContext = new AbstractFieldEditContext();

				foreach (ObjectType objectType in _ObjectTypes)
				{
					BaseObjectTemplate baseObjectTemplate = _ProjectTemplate.GetBaseObjectTemplateByType(objectType);

					_WorkflowFieldSetInfos[objectType] = new WorkflowBaseObjectFieldSetInfo(objectType, _ProjectTemplate);

                    // Fetch active workflow (if any) and ensure that only default rules are used
                    _WorkflowDefinitions[objectType] = WorkflowDataManager.GetWorkflowsForObjectType(_ProjectTemplate.Id, (int)objectType)
                        .FirstOrDefault(wd => wd.Active);
					// Only object types with an active workflow get a config entry, so ProcessItem
					// passes a null config for the others.
					if (_WorkflowDefinitions[objectType] != null && _WorkflowDefinitions[objectType].Active)
					{
						_WorkflowConfigs[objectType] = new DoWorkflowDefinition(_WorkflowDefinitions[objectType])
							.GetCopyWithDefaultRulesBaseObject(_ReferenceFieldSet, objectType, baseObjectTemplate).WorkflowConfig;
					}

					// Every updater must resolve to a field on every object type; one unknown
					// field stops the whole task before any item is touched.
					FieldUpdater unknownFieldUpdater = _Updates.FirstOrDefault(updater => _ReferenceFieldSet.GetFieldByBaseObjectPropertyName(updater.FieldName, objectType) == null);
					if (unknownFieldUpdater != null)
					{
						throw new ArgumentConsistencyException("Field not recognized: " + unknownFieldUpdater.FieldName, unknownFieldUpdater.FieldName);
					}
				}

				// A single update set may change the status at most once, so two status updaters
				// are rejected up front.
				List<FieldUpdater> statusUpdaters = _Updates.Where(updater => updater.FieldName == ReferenceFieldSet.DoPropertyStatusValue).ToList();
				if (statusUpdaters.Count > 1)
				{
					throw new ArgumentConsistencyException("Status field cannot be updated more than once in a single update set",
						"Status");
				}
			}
		}

		/// <summary>
		/// This method should be used to do any work that needs to be done on a whole chunk of items before processing the individual items
		/// (e.g. fetch workflow state for all chunk items).
		/// </summary>
		/// <param name="chunk">A list of item objects.</param>
		public override void PrepareProcessingChunk(IList<aquaThinBaseObject> chunk)
		{
			base.PrepareProcessingChunk(chunk);
			// Loads the full objects for the whole chunk in one call; ids that come back without
			// an object are reported in ProcessItem as being in the recycle bin.
			_ChunkItems = BaseObjectDataManager.GetBaseObjects(chunk.Select(tbo => tbo.Id).ToList());
			_ChunkItemsDict = _ChunkItems.ToDictionary(bo => bo.Id);
			_ChunkItems.ToList().ForEach(bo => MindMapDataManager.InitializeMindMaps(bo));
		}

		/// <summary>
		/// This is the main method that processes a single item. All processing logic of the task needs to be implemented here.
		/// This method is called once for each item. The number of calls is defined by the number of items in the item list.
		/// It is advised that calls to this method should be enough in duration to have a meaningful impact on the processing time. Calls that do not change the state of any objects should be avoided since the task engine will check for cancellation only between two calls of this method.
		/// </summary>
		/// <param name="item">The item for one bunch of work has to be done.</param>
		/// <returns>
		/// An ICollection containing any issues that might have occured while processing the item. Of no issues occured, this methode should return an empty Collecetion.
		/// </returns>
		public override ICollection<BatchItemUpdateIssueDetails> ProcessItem(aquaThinBaseObject item)
		{
		    using (new ServerSideLookupService.ThreadStaticUserWrapper(_InitiatorUserRights))
		    {
		        // No need to check permission if 1 item
		        if (!_ExpectedItemCount.HasValue || _ExpectedItemCount.Value > 1)
		        {
		            // Only the batch-edit check is skipped for a single item; the field-level
		            // permission check further down still applies.
		            if (_InitiatorUserRights.AllowBatchEdit(item) != PermissionCheckResult.Allowed)
                    {
                        return new[] { new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.PermissionDenied) };
                    }
		        }

				if (item.InRecycleBin)
				{
					return new[] { new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.ObjectInRecycleBin) };
				}

				ISession session = NHibernateHelper.GetCurrentSession();

				aquaBaseObject itemBeingUpdated;
				if (!_ChunkItemsDict.TryGetValue(item.Id, out itemBeingUpdated))
				{
					return new[] { new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.ObjectInRecycleBin) };
				}
				// This instance is the before-state for the history entry, notifications and
				// simple history.
				aquaBaseObject oldBaseObject = session.Get<aquaBaseObject>(item.Id);
				// An uninitialized proxy is evicted and loaded again so the before-state holds
				// real values to compare.
				if (!LazyLoadHelper.IsInitialized(oldBaseObject))
				{
					oldBaseObject = NHibernateHelper.EvictAndReGet(session, oldBaseObject, oldBaseObject.Id);
				}

				WorkflowConfig workflowConfig;
				// Leaves workflowConfig null when the object type has no active workflow.
				_WorkflowConfigs.TryGetValue(item.ObjectType, out workflowConfig);
				WorkflowBaseObjectProcessor workflowBaseObjectProcessor = new WorkflowBaseObjectProcessor(new[] { item }, workflowConfig, _ProjectTemplate, _InitiatorUserRights);
				List<FieldUpdater> actualUpdates = GetActualUpdates(item, itemBeingUpdated, workflowBaseObjectProcessor);

				// Permissions are checked against the filtered updates, so an update dropped
				// because its field is not empty needs no permission.
				if (!IsFieldUpdateAllowed(item, actualUpdates))
				{
					return new[] { new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.PermissionDenied) };
				}

				// All checks finish before any update is applied, so an item that fails one check
				// is left unchanged, and only the first failure is reported.
				BatchItemUpdateIssueDetails updateIssueDetails = VerifyUpdates(actualUpdates, itemBeingUpdated, item);
				if (updateIssueDetails != null)
				{
					return new[] { updateIssueDetails };
				}

				foreach (FieldUpdater updater in actualUpdates)
				{
					updater.ApplyUpdate(itemBeingUpdated, _ItemResolver);
				}

				// OnSave runs before the history entry is built, so values it sets are part of the
				// recorded change.
				itemBeingUpdated.OnSave(_InitiatorUser);

				var historyEntry = ServerHistoryManager.CreateHistoryEntryForModifiedBaseObject(_InitiatorUser.Id, itemBeingUpdated, oldBaseObject);
				ServerNotificationManager.NotifyBaseObjectChangedProperties(oldBaseObject, itemBeingUpdated, historyEntry, _InitiatorUser.Id);

				ServerSimpleHistoryManager.SaveItemSimpleHistory(oldBaseObject, itemBeingUpdated);

				// Merge comes last, after history and notifications have been built from the old
				// and new state.
				session.Merge(itemBeingUpdated);
			}
			// An empty array marks the item as updated without issues.
			return new BatchItemUpdateIssueDetails[0];
		}

		private BatchItemUpdateIssueDetails VerifyUpdates(IEnumerable<FieldUpdater> actualUpdates, aquaBaseObject itemBeingUpdated, aquaThinBaseObject item)
		{
			// The status is read once before any update, so every field is judged against the
			// current status even if the same set changes it.
			int itemStatus = itemBeingUpdated.Status;
			foreach (FieldUpdater updater in actualUpdates)
			{
				// Updaters that do not change a regular field skip the allowed-value and
				// differential checks.
				if (updater.UpdatesRegularField)
				{
					// We use tbo.Status here instead of bo.Status
					AbstractField targetAbstractField = _ReferenceFieldSet.GetFieldByBaseObjectPropertyName(updater.FieldName, itemBeingUpdated.ObjectType);
					// Every object type passed to the constructor has an entry here, null when it
					// has no active workflow; an item of any other type throws
					// KeyNotFoundException.
					WorkflowBaseObjectModificationSupport workflowSupport = WorkflowBaseObjectModificationSupport.CreateForItem(_ProjectTemplate, _WorkflowDefinitions[item.ObjectType], itemBeingUpdated, itemStatus);
					AbstractFieldEdit fieldEdit = AbstractFieldEdit.CreateByPropertyName(itemBeingUpdated, targetAbstractField.PropertyName, workflowSupport, _AbstractFieldEditContext);

					if (!fieldEdit.IsValueAllowed(updater.ValueAsObject))
					{
						return new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.DialogFilterCheckFailed);
					}
					BatchItemUpdateIssueDetails details = CheckDifferentialUpdater(updater, fieldEdit);
					if (details != null)
					{
						return details;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Runs the dictionary, user and extended checks in that order and returns the first issue
		/// found, or null.
		/// </summary>
		private BatchItemUpdateIssueDetails CheckDifferentialUpdater(FieldUpdater updater, AbstractFieldEdit fieldEdit)
		{
			BatchItemUpdateIssueDetails result;
			result = CheckFieldDictionaryMultiChoiceDifferentialUpdater(updater, fieldEdit);
			if (result != null)
			{
				return result;
			}
			result = CheckFieldUserMultiChoiceDifferentialUpdater(updater, fieldEdit);
			if (result != null)
			{
				return result;
			}
			result = CheckFieldMultiChoiceExtendedDifferentialUpdater(updater, fieldEdit);
			return result;
		}

		/// <summary>
		/// Delegates to the edit that matches the field type; other edit types accept any
		/// add/remove lists.
		/// </summary>
		private BatchItemUpdateIssueDetails CheckFieldMultiChoiceExtendedDifferentialUpdater(FieldUpdater updater, AbstractFieldEdit fieldEdit)
		{
			if (updater is FieldMultiChoiceExtendedDifferentialUpdater)
			{
				FieldMultiChoiceExtendedDifferentialUpdater differentialUpdater = updater as FieldMultiChoiceExtendedDifferentialUpdater;
				IList<int> add = differentialUpdater.Add;
				IList<int> remove = differentialUpdater.Remove;
				if (fieldEdit is FieldUserMultiChoiceEdit)
				{
					if (!(fieldEdit as FieldUserMultiChoiceEdit).IsDifferentialUpdateAllowed(add, remove))
					{
						return new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.DialogFilterCheckFailed);
					}
				}
				else if (fieldEdit is FieldDictionaryMultiChoiceEdit)
				{
					if (!(fieldEdit as FieldDictionaryMultiChoiceEdit).IsDifferentialUpdateAllowed(add, remove))
					{
						return new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.DialogFilterCheckFailed);
					}
				}
			}
			return null;
		}

		private List<FieldUpdater> GetActualUpdates(aquaThinBaseObject item, aquaBaseObject itemBeingUpdated, WorkflowBaseObjectProcessor workflowBaseObjectProcessor)
		{
			// Fetch actual updates:
			// We have to do some processing to check which updates are actually done
			// because some of the updates might not be possible due
			// to configurations in the workflow or the like. The actual types are not implemented
			// the same way. Some update by merging a single value or a version
			// number (or merging nothing due to restrictions). Others might
			// update only a part of their data set. This data will
			// be collected and put into the summary later.
			return _Updates.Select(updater => GetEffectiveUpdaters(updater, item, itemBeingUpdated, workflowBaseObjectProcessor))
				.SelectMany(updaters => updaters)
				.Where(updater =>
				{
					AbstractField field = _ReferenceFieldSet.GetFieldByBaseObjectPropertyName(updater.FieldName, itemBeingUpdated.ObjectType);
					// An update marked UpdateOnlyIfEmpty is dropped when the field already holds a
					// value, using the workflow's rules for what counts as empty.
					if (updater.UpdateOnlyIfEmpty && !WorkflowProcessor.CheckFieldIsEmpty(field.PropertyName, ReflectionHelper.SafeGetPropertyValue<object>(itemBeingUpdated, updater.FieldName), _WorkflowFieldSetInfos[item.ObjectType]))
					{
						return false;
					}
					return true;
				}).ToList();
		}

		private bool IsFieldUpdateAllowed(aquaThinBaseObject _bo, IList<FieldUpdater> _updates)
		{
			// Status changes need status permission, and any other field needs field permission,
			// so a mixed set needs both; an empty list is allowed.
			if (_updates.Any(fu => fu.FieldName == ReferenceFieldSet.BaseObjectPropertyStatus) && _InitiatorUserRights.AllowEditStatus(_bo) != PermissionCheckResult.Allowed)
			{
				return false;
			}
			if (_updates.Any(fu => fu.FieldName != ReferenceFieldSet.BaseObjectPropertyStatus) && _InitiatorUserRights.AllowEditFields(_bo) != PermissionCheckResult.Allowed)
			{
				return false;
			}
			// Adding an enclosure needs field permission whatever field name the updater carries.
			if (_updates.Any(fu => fu is NewEnclosureUpdater) && _InitiatorUserRights.AllowEditFields(_bo) != PermissionCheckResult.Allowed)
			{
				return false;
			}
			return true;
		}
	}
}
