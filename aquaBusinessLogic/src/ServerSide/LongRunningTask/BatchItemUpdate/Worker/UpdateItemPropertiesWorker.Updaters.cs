using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using aqua.DataAccess.Caching;
using aqua.Dto;
using aqua.Dto.Customization;
using aqua.Dto.Utils;
using aqua.Fields;
using aqua.Fields.Edit;
using aqua.Fields.Update;
using aqua.Utils;
using aqua.Workflow;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask.BatchItemUpdate.Worker
{
	/// <summary>
	/// The per-item side of the updaters: which of the requested updaters really change an item, and the checks of
	/// differential multi-choice updates against the field they change.
	/// </summary>
	public partial class UpdateItemPropertiesWorker
	{
		#region Effective updaters

		/// <summary>
		/// The updaters that are really applied to the item for one requested updater:
		/// <list type="bullet">
		/// <item>a differential multi-choice update keeps only the part that changes the item (ids to add that the item
		/// does not hold yet, ids to remove that it holds and that are not added again), and nothing if no id changes;</item>
		/// <item>a status update to the status the item already has is no transition and is dropped;</item>
		/// <item>every other updater is applied as it is.</item>
		/// </list>
		/// The workflow processor carries the item's workflow config (null without an active workflow); the
		/// workflow's rules for the values are checked later for the updaters returned here.
		/// </summary>
		private IEnumerable<FieldUpdater> GetEffectiveUpdaters(FieldUpdater updater, aquaThinBaseObject item, aquaBaseObject itemBeingUpdated, WorkflowBaseObjectProcessor workflowBaseObjectProcessor)
		{
			FieldMultiChoiceExtendedDifferentialUpdater differentialUpdater = updater as FieldMultiChoiceExtendedDifferentialUpdater;
			if (differentialUpdater != null)
			{
				return GetEffectiveDifferentialUpdaters(differentialUpdater, itemBeingUpdated);
			}
			if (updater.FieldName == ReferenceFieldSet.BaseObjectPropertyStatus && IsCurrentStatus(updater, itemBeingUpdated))
			{
				_Log.DebugFormat("Item {0} already has status {1}; the status update is skipped", item.Id, updater.ValueAsObject);
				return new FieldUpdater[0];
			}
			return new[] { updater };
		}

		/// <summary>
		/// The part of a differential update that changes the item; empty if the item already holds every id to add and
		/// none to remove. An updater on a field that is no multi-choice field is returned as it is.
		/// </summary>
		private IEnumerable<FieldUpdater> GetEffectiveDifferentialUpdaters(FieldMultiChoiceExtendedDifferentialUpdater updater, aquaBaseObject itemBeingUpdated)
		{
			AbstractField field = _ReferenceFieldSet.GetFieldByBaseObjectPropertyName(updater.FieldName, itemBeingUpdated.ObjectType);
			if (field == null || !field.IsMultiChoice)
			{
				return new FieldUpdater[] { updater };
			}

			List<int> currentIds = ReflectionHelper.SafeGetPropertyValue<string>(itemBeingUpdated, updater.FieldName).ParseMultiValues();
			List<int> add = (updater.Add ?? new List<int>()).Distinct().Where(id => !currentIds.Contains(id)).ToList();
			// An id both removed and added stays on the item, so removing it changes nothing.
			List<int> remove = (updater.Remove ?? new List<int>()).Distinct()
				.Where(id => currentIds.Contains(id) && (updater.Add == null || !updater.Add.Contains(id))).ToList();
			if (add.Count == 0 && remove.Count == 0)
			{
				return new FieldUpdater[0];
			}
			return new FieldUpdater[]
			{
				new FieldMultiChoiceExtendedDifferentialUpdater(updater.FieldName, add, remove) { UpdateOnlyIfEmpty = updater.UpdateOnlyIfEmpty }
			};
		}

		/// <summary>
		/// True if the status update sets the status (field value id) the item has now.
		/// </summary>
		private static bool IsCurrentStatus(FieldUpdater updater, aquaBaseObject itemBeingUpdated)
		{
			if (updater.ValueAsObject == null)
			{
				return false;
			}
			string newStatus = System.Convert.ToString(updater.ValueAsObject, CultureInfo.InvariantCulture).Trim();
			return newStatus == itemBeingUpdated.Status.ToString(CultureInfo.InvariantCulture);
		}

		#endregion

		#region Differential multi-choice checks

		/// <summary>
		/// A differential update of a multi-choice field value (dictionary) field may add only values of the field's
		/// value set that are not deleted. Other updaters and fields pass.
		/// </summary>
		private BatchItemUpdateIssueDetails CheckFieldDictionaryMultiChoiceDifferentialUpdater(FieldUpdater updater, AbstractFieldEdit fieldEdit)
		{
			FieldMultiChoiceExtendedDifferentialUpdater differentialUpdater = updater as FieldMultiChoiceExtendedDifferentialUpdater;
			if (differentialUpdater == null || !(fieldEdit is FieldDictionaryMultiChoiceEdit) || differentialUpdater.Add == null || differentialUpdater.Add.Count == 0)
			{
				return null;
			}

			FieldValueSet valueSet = FieldValueHelper.GetFieldValueSetForObjectTypeAndPropertyName(_ProjectTemplate, fieldEdit.Item.ObjectType, fieldEdit.PropertyName);
			foreach (int id in differentialUpdater.Add)
			{
				FieldValue value = valueSet != null ? valueSet.GetValueByIdIncludeDeleted(id) : null;
				if (value == null || value.Deleted)
				{
					_Log.DebugFormat("Value {0} is no value of field {1} of item {2}", id, fieldEdit.PropertyName, fieldEdit.Item.Id);
					return new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.DialogFilterCheckFailed);
				}
			}
			return null;
		}

		/// <summary>
		/// A differential update of a multi-choice user field may add only users assigned to the project (the users a
		/// single user field can be set to, see <see cref="ServerFieldUpdaterItemResolver.GetUserById"/>). Other
		/// updaters and fields pass.
		/// </summary>
		private BatchItemUpdateIssueDetails CheckFieldUserMultiChoiceDifferentialUpdater(FieldUpdater updater, AbstractFieldEdit fieldEdit)
		{
			FieldMultiChoiceExtendedDifferentialUpdater differentialUpdater = updater as FieldMultiChoiceExtendedDifferentialUpdater;
			if (differentialUpdater == null || !(fieldEdit is FieldUserMultiChoiceEdit) || differentialUpdater.Add == null || differentialUpdater.Add.Count == 0)
			{
				return null;
			}

			HashSet<int> projectUserIds = new HashSet<int>(ProjectCache.Instance.GetProjectUsers(_ProjectId).ProjectUserAssignments.Select(assignment => assignment.User.Id));
			foreach (int id in differentialUpdater.Add)
			{
				if (!projectUserIds.Contains(id))
				{
					_Log.DebugFormat("User {0} is not assigned to project {1}; field {2} of item {3} is not changed", id, _ProjectId, fieldEdit.PropertyName, fieldEdit.Item.Id);
					return new BatchItemUpdateIssueDetails(BatchItemUpdateIssueDetailsType.DialogFilterCheckFailed);
				}
			}
			return null;
		}

		#endregion
	}
}
