/*
 * Builds audit history entries for requirements, test cases, scripts, test scenarios, project
 * plans and other base objects, and stores many of them. Most public Create methods get an entry
 * from a private Calculate method, save it through HistoryDataManager, and several then pass any
 * entry that received a non-zero Id to ServerProjectPlanItemSynchronizationManager.ItemChanged.
 * Property changes are found by reflection over properties that carry a HistoryAttribute.
 * CalculateHistoryDiff compares old and new values, and CalculateAbsoluteHistory records the
 * current values of a newly created object. Each compared pair is pushed on a
 * HistoryCalculatingStack that is handed on to nested comparisons. Requirement saves use two
 * passes: one runs against the stored state before saving, and the other fills in ids that exist
 * only after the save.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data;
using System.Reflection;
using NHibernate.Criterion;
using NHibernate.Type;
using NHibernate;
using NHibernate.Collection;
using NHibernate.Mapping;
using static aqua.BusinessLogic.ServerSide.Util.HistoryManagerHelper;
using aqua.BusinessLogic.ProcessEngine;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DI;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Attachments;
using aqua.Dto.Customization;
using aqua.Dto.Discussions;
using aqua.Dto.History;
using aqua.Dto.History.Elements;
using aqua.Dto.MindMaps;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProjectPlan;
using aqua.Dto.ProjectPlan.Synchronization;
using aqua.Dto.Requirements;
using aqua.Dto.TestCases;
using aqua.Dto.TestData;
using aqua.Dto.TestScenarios;
using aqua.Fields;
using aqua.Utils;
using Microsoft.Extensions.DependencyInjection;
using NHibernate.Collection.Generic;

namespace aqua.BusinessLogic.ServerSide
{
    public class ServerHistoryManager : IServerHistoryManager
    {
        /// <summary>
        /// Attribute name given to every parent-change element that the requirement methods build.
        /// The after-save pass searches for this name when it replaces the placeholder value.
        /// </summary>
        private static readonly string SUPER_REQUIREMENT_PROPERTY_NAME = "SuperRequirement";
        /// <summary>
        /// Placeholder put in ValueAfter when a requirement's new parent has not been saved yet (Id
        /// 0). CalculateHistoryEntriesAfterSaveRequirementWithSubrequirements replaces it with the
        /// saved parent's formatted id.
        /// </summary>
        private static readonly string NEWLY_CREATED_SUPER_REQUIREMENT_ID = "New";

        /// <summary>
        /// Diffs the two objects, saves the entry and notifies synchronization. The entry is saved
        /// even when ChangedElements is empty; this method does not check for that.
        /// </summary>
        public static HistoryEntry CreateHistoryEntryForModifiedBaseObject(int _editorId, aquaThinBaseObject _new, aquaThinBaseObject _old)
        {
            var baseObjectHistoryEntry = CalculateHistoryEntryForModifiedBaseObject(_editorId, _new, _old);

            DataAccess.HistoryDataManager.SaveHistoryEntry(baseObjectHistoryEntry);
            // An Id of 0 after SaveHistoryEntry means the entry did not get persisted, so only
            // persisted entries are passed on to project-plan synchronization.
            if (baseObjectHistoryEntry.Id != 0)
            {
                ServerProjectPlanItemSynchronizationManager.ItemChanged(baseObjectHistoryEntry);
            }
            return baseObjectHistoryEntry;
        }

        /// <summary>
        /// Returns null without saving when the diff found nothing and saveEvenIfNoChanges is
        /// false. For example, if only an activity's gate check comment changed, ChangedElements
        /// holds one inner element and the entry is saved and returned.
        /// </summary>
        public static HistoryEntry CreateHistoryEntryForModifiedProjectPlan(int _editorId, int _behalfEditorId, ProjectPlanWithActivities _new, ProjectPlanWithActivities _old, bool saveEvenIfNoChanges)
        {
            var historyEntry = CalculateHistoryEntryForModifiedProjectPlan(_editorId, _behalfEditorId, _new, _old);
            if ((historyEntry.ChangedElements.Count > 0) || saveEvenIfNoChanges)
            {
                DataAccess.HistoryDataManager.SaveHistoryEntry(historyEntry, true);
                return historyEntry;
            }
            return null;
        }

        /// <summary>
        /// Must run before the requirements are persisted, because the old state is read from
        /// storage by id and compared with the in-memory objects. The result is keyed by
        /// requirement id and holds at most one entry per id. Property diffs and hierarchy changes
        /// for the same id end up merged into that single entry.
        /// </summary>
        public static IDictionary<int, HistoryEntry> CalculateHistoryEntriesBeforeSaveRequirementWithSubrequirements(int _editorId, Requirement _requirement, IList<Requirement> _subrequirements, IList<Requirement> _subrequirementsToDelete)
        {
            var historyEntries = new Dictionary<int, HistoryEntry>();

            var requirementList = new List<Requirement>() {_requirement};
            if (null != _subrequirements)
                requirementList.AddRange(_subrequirements);

            foreach (Requirement req in requirementList)
            {
                // Requirements with Id 0 are new and have no stored state to diff against. The
                // after-save pass gives them their creation history instead.
                if (req.Id != 0)
                {
                    Requirement oldRequirement = RequirementDataManager.GetRequirementById(req.Id);

                    // Stops the whole calculation with InvalidOperationException when either side
                    // is a RequirementLazyLoadProxy, so the reflection diff is never run against a
                    // proxy.
                    if (oldRequirement is RequirementLazyLoadProxy)
                    {
                        throw new InvalidOperationException("oldRequirement is RequirementLazyLoadProxy: " + oldRequirement.Id);
                    }
                    if (req is RequirementLazyLoadProxy)
                    {
                        throw new InvalidOperationException("req is RequirementLazyLoadProxy: " + req.Id);
                    }

                    HistoryEntry historyEntry = CalculateHistoryEntryForModifiedBaseObject(_editorId, req, oldRequirement);
                    // Simple history is written here, once per existing requirement and before the
                    // main save, as a side effect of what is otherwise a calculation.
                    ServerSimpleHistoryManager.SaveItemSimpleHistory(oldRequirement, req);
                    // Dictionary.Add throws if the same requirement id appears twice, for example
                    // if the top requirement is also in _subrequirements.
                    historyEntries.Add(req.Id, historyEntry);
                }
            }

            // Merges the hierarchy entries into the property entries. A new id is added as it is,
            // and an existing id gets the hierarchy elements appended. If requirement 7 has a
            // changed name and also moved to a new parent, its single entry ends up with the name
            // change followed by the SuperRequirement change.
            foreach (var item in CalculateHistoryEntriesBeforeSaveForRequirementHierarchyChanges(_editorId, _requirement, _subrequirements, _subrequirementsToDelete))
            {
                if (!historyEntries.ContainsKey(item.Key))
                {
                    historyEntries.Add(item.Key, item.Value);
                }
                else
                {
                    historyEntries[item.Key].ChangedElements.AddRange(item.Value.ChangedElements);
                }
            }

            return historyEntries;
        }

        /// <summary>
        /// Compares each existing requirement's stored Parent and ChildPosition with the in-memory
        /// ones. It sorts the results into four groups: children leaving a parent, children joining
        /// a parent, parent changes on the child itself, and parents whose children were reordered.
        /// Each group then adds elements to one entry per affected id. Any entry that is missing is
        /// created from a requirement loaded from storage, with a DateTime.Now timestamp.
        /// </summary>
        public static IDictionary<int, HistoryEntry> CalculateHistoryEntriesBeforeSaveForRequirementHierarchyChanges(int _editorId, Requirement _requirement, IList<Requirement> _subrequirements, IList<Requirement> _subrequirementsToDelete)
        {
            var historyEntries = new Dictionary<int, HistoryEntry>();

            var requirementList = new List<Requirement>() {_requirement};
            if (null != _subrequirements)
                requirementList.AddRange(_subrequirements);

            // Old parent id mapped to the children that left it, including deleted
            // subrequirements. This group becomes a Removed "Subrequirements" element on the
            // parent.
            var parentChildParameters = new Dictionary<int, List<Requirement>>();
            // New parent id mapped to the children that joined it. This group becomes an Added
            // "Subrequirements" element on the parent.
            var superRequirementParameters = new Dictionary<int, List<Requirement>>();
            // Child id mapped to its single SuperRequirement element. It is keyed by the child,
            // not by the parent.
            var superRequirementChanges = new Dictionary<int, HistoryPropertyChanged>();
            // Parent ids whose children changed ChildPosition. The HashSet adds one rearrangement
            // element per parent, however many children moved.
            var rearrangedParentIds = new HashSet<int>();
            foreach (Requirement req in requirementList)
            {
                if (req.Id != 0)
                {
                    Requirement oldRequirement = RequirementDataManager.GetRequirementById(req.Id);

                    var superParentChanged = false;
                    // A child leaves a saved old parent when the new parent is null or has a
                    // different id. If requirement 7 moves from parent 3 to parent 4, then
                    // parentChildParameters[3] = [7].
                    if (oldRequirement.Parent != null && oldRequirement.Parent.Id != 0)
                    {
                        if (req.Parent == null || req.Parent.Id != oldRequirement.Parent.Id)
                        {
                            if (!parentChildParameters.ContainsKey(oldRequirement.Parent.Id))
                            {
                                parentChildParameters.Add(oldRequirement.Parent.Id, new List<Requirement>());
                            }
                            parentChildParameters[oldRequirement.Parent.Id].Add(req);
                        }
                    }
                    // A child joins a saved new parent when the old parent is absent, or is a
                    // different parent that was itself saved. In the move from 3 to 4,
                    // superRequirementParameters[4] = [7] and superParentChanged is set.
                    if (req.Parent != null && req.Parent.Id != 0)
                    {
                        if (oldRequirement.Parent == null || oldRequirement.Parent.Id != req.Parent.Id && oldRequirement.Parent.Id != 0)
                        {
                            if (!superRequirementParameters.ContainsKey(req.Parent.Id))
                            {
                                superRequirementParameters.Add(req.Parent.Id, new List<Requirement>());
                            }
                            superRequirementParameters[req.Parent.Id].Add(req);
                            superParentChanged = true;
                        }
                    }
                    // Reordering is only checked for subrequirements whose parent is unchanged.
                    // The top requirement passed in is excluded. A changed ChildPosition marks the
                    // shared parent.
                    if (req.Id != _requirement.Id && req.Parent != null && oldRequirement.Parent != null && req.Parent.Id == oldRequirement.Parent.Id)
                    {
                        if (req.ChildPosition != oldRequirement.ChildPosition)
                        {
                            rearrangedParentIds.Add(req.Parent.Id);
                        }
                    }

                    // This block and the next one exclude each other: one needs a non-zero new
                    // parent id and the other a zero one. So Add puts in at most one
                    // SuperRequirement element per child. ValueBefore is empty when there was no
                    // old parent.
                    if (superParentChanged)
                    {
                        var superRequirementHistoryElement = new HistoryPropertyChanged();
                        superRequirementHistoryElement.AttributeName = SUPER_REQUIREMENT_PROPERTY_NAME;
                        superRequirementHistoryElement.IsRtf = false;
                        superRequirementHistoryElement.ValueBefore = (oldRequirement.Parent != null) ? oldRequirement.Parent.FormatId() : "";
                        superRequirementHistoryElement.ValueAfter = req.Parent.FormatId();
                        superRequirementChanges.Add(req.Id, superRequirementHistoryElement);
                    }

                    // The new parent is not saved yet, so its id is unknown and ValueAfter gets
                    // the placeholder that the after-save pass replaces.
                    if (req.Parent != null && req.Parent.Id == 0)
                    {
                        var superRequirementHistoryElement = new HistoryPropertyChanged();
                        superRequirementHistoryElement.AttributeName = SUPER_REQUIREMENT_PROPERTY_NAME;
                        superRequirementHistoryElement.IsRtf = false;
                        superRequirementHistoryElement.ValueBefore = (oldRequirement.Parent != null) ? oldRequirement.Parent.FormatId() : "";
                        superRequirementHistoryElement.ValueAfter = NEWLY_CREATED_SUPER_REQUIREMENT_ID;
                        superRequirementChanges.Add(req.Id, superRequirementHistoryElement);
                    }
                }
            }

            // Deleted subrequirements count as removed from their parent. This applies only when
            // both the child and its parent have saved ids.
            if (null != _subrequirementsToDelete)
                foreach (var subreqToDelete in _subrequirementsToDelete)
                {
                    if (subreqToDelete.Id != 0 && subreqToDelete.Parent != null && subreqToDelete.Parent.Id != 0)
                    {
                        if (!parentChildParameters.ContainsKey(subreqToDelete.Parent.Id))
                        {
                            parentChildParameters.Add(subreqToDelete.Parent.Id, new List<Requirement>());
                        }
                        parentChildParameters[subreqToDelete.Parent.Id].Add(subreqToDelete);
                    }
                }

            // One Removed element per old parent, listing the formatted ids of every child that
            // left it. Continuing the example, parent 3's entry gets a Removed list with
            // requirement 7's formatted id.
            foreach (var key in parentChildParameters.Keys)
            {
                var childValuesChanged = new HistoryListValuesChanged(parentChildParameters[key].ConvertAll(value => value.FormatId()), HistoryListValuesChangedType.Removed, "Subrequirements");
                if (!historyEntries.ContainsKey(key))
                {
                    // Create History Entry for subrequirement
                    Requirement parentReq = RequirementDataManager.GetRequirementById(key);
                    HistoryEntry parentEntry = CreateEmptyHistoryEntryBaseObject(_editorId, parentReq, parentReq.Version, DateTime.Now);
                    historyEntries.Add(key, parentEntry);
                }
                historyEntries[key].ChangedElements.Add(childValuesChanged);
            }

            // One Added element per new parent, built the same way. Parent 4 gets an Added list
            // with requirement 7's formatted id.
            foreach (var key in superRequirementParameters.Keys)
            {
                var childValuesChanged = new HistoryListValuesChanged(superRequirementParameters[key].ConvertAll(value => value.FormatId()), HistoryListValuesChangedType.Added, "Subrequirements");
                if (!historyEntries.ContainsKey(key))
                {
                    // Create History Entry for subrequirement
                    Requirement parentReq = RequirementDataManager.GetRequirementById(key);
                    HistoryEntry parentEntry = CreateEmptyHistoryEntryBaseObject(_editorId, parentReq, parentReq.Version, DateTime.Now);
                    historyEntries.Add(key, parentEntry);
                }
                historyEntries[key].ChangedElements.Add(childValuesChanged);
            }

            // The SuperRequirement element goes into the child's own entry, which is created from
            // storage if no other group made one.
            foreach (var key in superRequirementChanges.Keys)
            {
                if (!historyEntries.ContainsKey(key))
                {
                    Requirement subReq = RequirementDataManager.GetRequirementById(key);
                    HistoryEntry subEntry = CreateEmptyHistoryEntryBaseObject(_editorId, subReq, subReq.Version, DateTime.Now);
                    historyEntries.Add(key, subEntry);
                }
                historyEntries[key].ChangedElements.Add(superRequirementChanges[key]);
            }

            // A reordered parent gets a single "Subrequirements" rearrangement marker on its
            // entry. The marker does not list which children moved.
            foreach (var id in rearrangedParentIds)
            {
                if (!historyEntries.ContainsKey(id))
                {
                    Requirement parentReq = RequirementDataManager.GetRequirementById(id);
                    HistoryEntry parentEntry = CreateEmptyHistoryEntryBaseObject(_editorId, parentReq, parentReq.Version, DateTime.Now);
                    historyEntries.Add(parentReq.Id, parentEntry);
                }
                HistoryManagerHelper.AddHistoryListValuesChangedEntryRearrangedElements<TestStep>(historyEntries[id], HistoryListValuesChangedType.Rearranged, "Subrequirements");
            }

            return historyEntries;
        }

        /// <summary>
        /// Runs after saving. Each key of mapOfSavedRequirements is the in-memory requirement as it
        /// was before the save, and each value is the saved result. A key with Id 0 therefore means
        /// the requirement was created in this save. The method adds parents' Added lists for new
        /// children, replaces parent placeholders, writes creation history for new requirements,
        /// and finally sends change notifications for the ids in _oldThinBaseObjects.
        /// </summary>
        public static void CalculateHistoryEntriesAfterSaveRequirementWithSubrequirements(int _editorId, IDictionary<Requirement, Requirement> mapOfSavedRequirements, IDictionary<int, HistoryEntry> historyEntries, IDictionary<int,aquaThinBaseObject> _oldThinBaseObjects, HashSet<string> visibleFields = null, Dictionary<string, string> customFieldNameMapping = null)
        {
            var parametersToChange = new Dictionary<int, List<Requirement>>();
            var nameChanges = new Dictionary<int, HistoryPropertyChanged>();
            foreach (Requirement req in mapOfSavedRequirements.Keys)
            {
                Requirement savedReq = mapOfSavedRequirements[req];

                // Add subrequirement changes
                if (req.Id == 0 && req.Parent != null && req.Parent.Id != 0)
                {
                    // A requirement created under an already saved parent is recorded against that
                    // parent, using the saved copy so that FormatId shows the new id.
                    int orderId = req.Parent.Id;
                    if (!parametersToChange.ContainsKey(orderId))
                    {
                        parametersToChange.Add(orderId, new List<Requirement>());
                    }
                    parametersToChange[orderId].Add(savedReq);
                }

                // Replace NewlyCreatedSuperRequirementId by the actual ID
                if (req.Id != 0 && req.Parent != null && req.Parent.Id == 0)
                {
                    // This applies to an existing child whose parent was created in this save. The
                    // before-save pass created an entry under this child's id when given the same
                    // requirement, so the indexer finds it. ValueAfter is replaced by the saved
                    // parent's formatted id.
                    foreach (var historyElement in historyEntries[req.Id].ChangedElements)
                    {
                        if (historyElement is HistoryPropertyChanged)
                        {
                            var historyProperty = historyElement as HistoryPropertyChanged;
                            if (historyProperty.AttributeName == SUPER_REQUIREMENT_PROPERTY_NAME && historyProperty.ValueAfter == NEWLY_CREATED_SUPER_REQUIREMENT_ID)
                            {
                                historyProperty.ValueAfter = savedReq.Parent.FormatId();
                            }
                        }
                    }
                }

                // Add absolute history for new requirements
                if (req.Id == 0)
                {
                    // A new requirement is keyed by its saved id and stamped with the pre-save
                    // Version. Insert at index 0 puts the creation element ahead of any element
                    // already recorded, and CalculateAbsoluteHistory then appends every visible
                    // property value.
                    if (!historyEntries.ContainsKey(savedReq.Id))
                    {
                        HistoryEntry entry = CreateEmptyHistoryEntryBaseObject(_editorId, savedReq, req.Version, DateTime.Now);
                        historyEntries.Add(savedReq.Id, entry);
                    }
                    var creationHistoryElement = new HistoryObjectCreated(savedReq.Id, savedReq.FullName);
                    historyEntries[savedReq.Id].ChangedElements.Insert(0, creationHistoryElement);

                    CalculateAbsoluteHistory(savedReq, null, historyEntries[savedReq.Id], visibleFields, customFieldNameMapping);
                }
            }

            foreach (var id in parametersToChange.Keys)
            {
                var valuesChanged = new HistoryListValuesChanged(parametersToChange[id].ConvertAll(value => value.FormatId()), HistoryListValuesChangedType.Added, "Subrequirements");
                // Create History Entry for subrequirement
                if (!historyEntries.ContainsKey(id))
                {
                    // The parent is looked up first among the requirements of this save, and only
                    // otherwise loaded as a thin base object from storage.
                    Func<Requirement, bool> findRequirement = _req => _req.Id == id;
                    aquaThinBaseObject parentReq = mapOfSavedRequirements.Keys.FirstOrDefault(findRequirement);
                    if (null == parentReq)
                        parentReq = BaseObjectDataManager.GetThinBaseObject(id);

                    HistoryEntry parentEntry = CreateEmptyHistoryEntryBaseObject(_editorId, parentReq, parentReq.Version, DateTime.Now);
                    historyEntries.Add(id, parentEntry);
                }
                historyEntries[id].ChangedElements.Add(valuesChanged);
            }

            foreach (var key in nameChanges.Keys)
            {
                if (!historyEntries.ContainsKey(key))
                {
                    Func<Requirement, bool> findRequirement = _req => _req.Id == key;
                    aquaThinBaseObject parentReq = mapOfSavedRequirements.Keys.FirstOrDefault(findRequirement);
                    if (null == parentReq)
                        parentReq = BaseObjectDataManager.GetThinBaseObject(key);

                    HistoryEntry parentEntry = CreateEmptyHistoryEntryBaseObject(_editorId, parentReq, parentReq.Version, DateTime.Now);
                    historyEntries.Add(key, parentEntry);
                }
                historyEntries[key].ChangedElements.Add(nameChanges[key]);
            }

            // Notifications are sent only for ids that have an entry. The current requirement is
            // read from the NHibernate session and compared with the old thin object captured by
            // the caller.
            foreach (var id in _oldThinBaseObjects.Keys)
            {
                var oldThinObj = _oldThinBaseObjects[id];
                var newReq = NHibernateHelper.GetCurrentSession().Get<Requirement>(id);
                if (historyEntries.ContainsKey(id))
                {
                    var histEntry = historyEntries[id];
                    ServerNotificationManager.NotifyBaseObjectChangedProperties(oldThinObj, newReq, histEntry, _editorId);
                }
            }
        }

        /// <summary>
        /// Builds one SuperRequirement element for a requirement that received a new parent, and
        /// notifies the change against the stored copy loaded by id. ValueBefore uses the old
        /// parent's FormattedId, or an empty string when there was none. The entry is returned
        /// unsaved, and its timestamp comes from the object's own dates.
        /// </summary>
        public static HistoryEntry CalculateHistoryEntryForNewParentForRequirement(int _editorId, Requirement _requirement, Requirement _oldParent)
        {
            HistoryEntry reqHistEntry = CreateEmptyHistoryEntryBaseObject(_editorId, _requirement, _requirement.Version);
            var superReqHistElem = new HistoryPropertyChanged();
            superReqHistElem.AttributeName = SUPER_REQUIREMENT_PROPERTY_NAME;
            superReqHistElem.IsRtf = false;
            if (_oldParent != null)
                superReqHistElem.ValueBefore = _oldParent.FormattedId;
            else
                superReqHistElem.ValueBefore = "";
            superReqHistElem.ValueAfter = _requirement.Parent.FormatId();
            reqHistEntry.ChangedElements.Add(superReqHistElem);

            ServerNotificationManager.NotifyBaseObjectChangedProperties(RequirementDataManager.GetRequirementById(_requirement.Id), _requirement, reqHistEntry, _editorId);
            return reqHistEntry;
        }

        /// <summary>
        /// Records that the requirement no longer has a parent. ValueBefore is the current Parent's
        /// formatted id, so _requirement.Parent must still be set when this is called. ValueAfter
        /// is empty. The entry is returned unsaved.
        /// </summary>
        public static HistoryEntry CalculateHistoryEntryForSeparatedRequirement(int _editorId, Requirement _requirement)
        {
            HistoryEntry reqHistEntry = CreateEmptyHistoryEntryBaseObject(_editorId, _requirement, _requirement.Version, DateTime.Now);
            var superReqHistElem = new HistoryPropertyChanged();
            superReqHistElem.AttributeName = SUPER_REQUIREMENT_PROPERTY_NAME;
            superReqHistElem.IsRtf = false;
            superReqHistElem.ValueBefore = _requirement.Parent.FormatId();
            superReqHistElem.ValueAfter = "";
            reqHistEntry.ChangedElements.Add(superReqHistElem);

            ServerNotificationManager.NotifyBaseObjectChangedProperties(RequirementDataManager.GetRequirementById(_requirement.Id), _requirement, reqHistEntry, _editorId);
            return reqHistEntry;
        }

        /// <summary>
        /// The creation element is added first and then every visible HistoryAttribute property, so
        /// the entry holds the object's full state. _version defaults to the object's own Version.
        /// </summary>
        private static HistoryEntry CalculateHistoryEntryForCreatedBaseObject(int _userId, aquaThinBaseObject _object, int? _version = null, DateTime? forceTimestamp = null, HashSet<string> visibleFields = null, Dictionary<string, string> customFieldNameMapping = null)
        {
            var objectHistoryEntry = CreateEmptyHistoryEntryBaseObject(_userId, _object, _version ?? _object.Version, forceTimestamp);

            var createdHistoryElement = new HistoryObjectCreated(_object.Id, _object.FullName);
            objectHistoryEntry.ChangedElements.Add(createdHistoryElement);

            CalculateAbsoluteHistory(_object, null, objectHistoryEntry, visibleFields, customFieldNameMapping);

            return objectHistoryEntry;
        }

        /// <summary>
        /// The parent's entry gets an Added list holding only the new child's formatted id, and the
        /// stored parent is then notified. No AttributeName is set on the list element, and the
        /// entry is not saved here.
        /// </summary>
        public static HistoryEntry CalculateHistoryEntryForParentRequirementGettingChild(int _editorId, Requirement _parentRequirement, Requirement _childToBeAdded)
        {
            HistoryEntry parentHistoryEntry = CreateEmptyHistoryEntryBaseObject(_editorId, _parentRequirement, _parentRequirement.Version, DateTime.Now);
            var listValuesChanged = new HistoryListValuesChanged();
            listValuesChanged.Type = HistoryListValuesChangedType.Added;
            listValuesChanged.NewValues = new List<string>();
            listValuesChanged.NewValues.Add(_childToBeAdded.FormatId());
            parentHistoryEntry.ChangedElements.Add(listValuesChanged);

            ServerNotificationManager.NotifyBaseObjectChangedProperties(RequirementDataManager.GetRequirementById(_parentRequirement.Id), _parentRequirement, parentHistoryEntry, _editorId);
            return parentHistoryEntry;
        }

        /// <summary>
        /// Holds only a creation element, with no property values. The editor id goes through
        /// CreateEmptyHistoryEntryProjectPlan with no behalf editor.
        /// </summary>
        private static HistoryEntry CalculateHistoryEntryForCreatedProjectPlan(int _userId, ProjectPlan _plan)
        {
            HistoryEntry projectPlanHistoryEntry = CreateEmptyHistoryEntryProjectPlan(_userId, 0, _plan, _plan.Version);

            var elements = new List<HistoryEntryElement>();

            var createdHistoryElement = new HistoryObjectCreated(_plan.Id, _plan.FullName);
            elements.Add(createdHistoryElement);

            projectPlanHistoryEntry.ChangedElements = elements;

            return projectPlanHistoryEntry;
        }

        /// <summary>
        /// Builds the same creation-only entry as CalculateHistoryEntryForCreatedProjectPlan, but
        /// is public and does not save.
        /// </summary>
        public static HistoryEntry CalculateNewProjectPlanHistoryEntry(int _userId, ProjectPlan _object)
        {
            HistoryEntry projectPlanHistoryEntry = CreateEmptyHistoryEntryProjectPlan(_userId, 0, _object, _object.Version);

            var elements = new List<HistoryEntryElement>();

            var createdHistoryElement = new HistoryObjectCreated(_object.Id, _object.FullName);
            elements.Add(createdHistoryElement);

            projectPlanHistoryEntry.ChangedElements = elements;

            return projectPlanHistoryEntry;
        }

        /// <summary>
        /// Same as the child-gaining method, but with type Removed. The removed child's id is still
        /// stored in NewValues.
        /// </summary>
        public static HistoryEntry CalculateHistoryEntryForParentRequirementLoosingChild(int _editorId, Requirement _parentRequirement, Requirement _childToBeRemoved)
        {
            HistoryEntry parentHistoryEntry = CreateEmptyHistoryEntryBaseObject(_editorId, _parentRequirement, _parentRequirement.Version, DateTime.Now);
            var listValuesChanged = new HistoryListValuesChanged();
            listValuesChanged.Type = HistoryListValuesChangedType.Removed;
            listValuesChanged.NewValues = new List<string>();
            listValuesChanged.NewValues.Add(_childToBeRemoved.FormatId());
            parentHistoryEntry.ChangedElements.Add(listValuesChanged);

            ServerNotificationManager.NotifyBaseObjectChangedProperties(RequirementDataManager.GetRequirementById(_parentRequirement.Id), _parentRequirement, parentHistoryEntry, _editorId);
            return parentHistoryEntry;
        }

        /// <summary>
        /// SourceObjectName is "FormattedId Name" of the source. The copy's full state is then
        /// recorded through CalculateAbsoluteHistory, without a visible-field set, so the project
        /// template decides which fields are visible.
        /// </summary>
        private static HistoryEntry CalculateHistoryEntryForCopiedBaseObject(int _editorId, aquaBaseObject _target, aquaBaseObject _source)
        {
            HistoryEntry targetHistoryEntry = CreateEmptyHistoryEntryBaseObject(_editorId, _target, _target.Version);

            var copiedHistoryElement = new HistoryObjectCopied();
            copiedHistoryElement.SourceObjectId = _source.Id;
            copiedHistoryElement.SourceObjectName = string.Format("{0} {1}", _source.FormattedId, _source.Name);
            targetHistoryEntry.ChangedElements.Add(copiedHistoryElement);

            CalculateAbsoluteHistory(_target, null, targetHistoryEntry);

            return targetHistoryEntry;
        }

        /// <summary>
        /// Records only the source object. Unlike the copy case, no property values are added.
        /// </summary>
        private static HistoryEntry CalculateHistoryEntryForNewVersionCreatedBaseObject(int _editorId, aquaBaseObject _target, aquaBaseObject _source)
        {
            var targetHistoryEntry = CreateEmptyHistoryEntryBaseObject(_editorId, _target, _target.Version);

            var copiedHistoryElement = new HistoryObjectNewVersionCreated();
            copiedHistoryElement.SourceObjectId = _source.Id;
            copiedHistoryElement.SourceObjectName = $"{_source.FormattedId} {_source.Name}";
            targetHistoryEntry.ChangedElements.Add(copiedHistoryElement);

            return targetHistoryEntry;
        }

        /// <summary>
        /// SourcePath is read from the item's current folder, so this must run while _item still
        /// holds its pre-move ProjectId and ProjectFolderId. TargetPath comes from _targetLocation.
        /// </summary>
        private static HistoryEntry CalculateHistoryEntryForMovedBaseObject(int _editorId, aquaBaseObject _item, ProjectFolderHolder _targetLocation)
        {
            var targetHistoryEntry = CreateEmptyHistoryEntryBaseObject(_editorId, _item, _item.Version);

            var movedHistoryElement = new HistoryObjectMoved();
            movedHistoryElement.SourcePath = ProjectDataManager.GetFolderPath(_item.ProjectId, _item.ProjectFolderId);
            movedHistoryElement.TargetPath = ProjectDataManager.GetFolderPath(_targetLocation.ProjectId, _targetLocation.FolderId);
            targetHistoryEntry.ChangedElements.Add(movedHistoryElement);

            return targetHistoryEntry;
        }

        /// <summary>
        /// Holds only the copied marker. Project-plan properties are not recorded for the target.
        /// </summary>
        private static HistoryEntry CalculateHistoryEntryForCopiedProjectPlan(int _editorId, ProjectPlan _target, ProjectPlan _source)
        {
            HistoryEntry targetHistoryEntry = CreateEmptyHistoryEntryProjectPlan(_editorId, 0, _target, _target.Version);

            var copiedHistoryElement = new HistoryObjectCopied();
            copiedHistoryElement.SourceObjectId = _source.Id;
            copiedHistoryElement.SourceObjectName = string.Format("{0} {1}", _source.FormattedId, _source.Name);
            targetHistoryEntry.ChangedElements.Add(copiedHistoryElement);

            return targetHistoryEntry;
        }

        /// <summary>
        /// Adds test step and test data changes to the base-object diff, then saves and notifies
        /// synchronization. _oldTestDataSet is the pre-change test data that the new list is
        /// compared with.
        /// </summary>
        public static HistoryEntry CreateHistoryEntryForModifiedTestCase(int _editorId, TestCase _new, TestCase _old, TestDataSet _oldTestDataSet)
        {
            var testCaseHistoryEntry = CalculateHistoryEntryForModifiedBaseObject(_editorId, _new, _old);

            // Calculate TestSteps changes
            using (var listComparer = new ListComparer<TestStep>(_old.TestSteps, _new.TestSteps, _step => _step.Id))
            {
                // Steps are matched by Id. Removed and added steps are listed by Name, and a
                // reorder adds one marker. Each matched pair that differs becomes a
                // TestStepChanged inner element, and its attribute names are prefixed with
                // "TestStep".
                ElementDescriptor<TestStep> element = _step => _step.Name;
                ElementIdentifier<TestStep> identifier = _step => _step.Id.ToString();
                if (listComparer.AnyRearrangedElements)
                    HistoryManagerHelper.AddHistoryListValuesChangedEntryRearrangedElements<TestStep>(testCaseHistoryEntry, HistoryListValuesChangedType.TestStepsRearranged, "TestSteps");
                testCaseHistoryEntry.AddHistoryListValuesChangedEntry(listComparer.RemovedElements, HistoryListValuesChangedType.TestStepsRemoved, element, "TestSteps");
                testCaseHistoryEntry.AddHistoryListValuesChangedEntry(listComparer.AddedElements, HistoryListValuesChangedType.TestStepsAdded, element, "TestSteps");
                var historyStack = new HistoryCalculatingStack();
                // The step lists are pushed first, so the per-step diffs run with the list pair on
                // the stack below each step pair.
                historyStack.Push(_old.TestSteps, _new.TestSteps);
                AddHistoryInnerElementDiff(historyStack, testCaseHistoryEntry, listComparer.ModifiedElements, element, identifier, HistoryInnerElementType.TestStepChanged, "TestStep");
            }

            // Calculate TestData changes.
            #region TestData
            if (!(_new.TestDataList is IPersistentCollection && !((IPersistentCollection) _new.TestDataList).WasInitialized))
            {
                // An NHibernate collection that was never initialised is skipped, so test data is
                // neither loaded nor compared here. When it was loaded and differs by
                // EqualsForHistory, only a "TestData" marker with null values is recorded.
                var afterTestDataSet = new TestDataSet {TestDataList = _new.TestDataList.ToList<TestDataInfo>(), Lightweight = false, TestCaseId = _new.Id};
                if (!_oldTestDataSet.EqualsForHistory(afterTestDataSet))
                {
                    var testDataHistoryElement = new HistoryPropertyChanged { AttributeName = "TestData", ValueBefore = null, ValueAfter = null};
                    testCaseHistoryEntry.ChangedElements.Add(testDataHistoryElement);
                }
            }
            #endregion

            DataAccess.HistoryDataManager.SaveHistoryEntry(testCaseHistoryEntry);
            if (testCaseHistoryEntry.Id != 0)
            {
                ServerProjectPlanItemSynchronizationManager.ItemChanged(testCaseHistoryEntry);
            }
            return testCaseHistoryEntry;
        }

        /// <summary>
        /// Records the base-object diff, attachment changes and the mind-map marker for a script,
        /// then saves it and notifies synchronization like the other modified-object methods.
        /// </summary>
        public static HistoryEntry CreateHistoryEntryForModifiedScript(int _editorId, Script _new, Script _old)
        {
            var testCaseHistoryEntry = CalculateHistoryEntryForModifiedBaseObject(_editorId, _new, _old);

            var generatorFactory = new ProcessElementHistoryGeneratorFactory();
            generatorFactory.CreateGenerator(_new.ProcessBuildingBlock);

            DataAccess.HistoryDataManager.SaveHistoryEntry(testCaseHistoryEntry);
            if (testCaseHistoryEntry.Id != 0)
            {
                ServerProjectPlanItemSynchronizationManager.ItemChanged(testCaseHistoryEntry);
            }
            return testCaseHistoryEntry;
        }

        public static HistoryEntry CreateHistoryEntryForModifiedTestScenario(int _editorId, TestScenario _new, TestScenario _old)
        {
            var testScenarioHistoryEntry = CalculateHistoryEntryForModifiedBaseObject(_editorId, _new, _old);

            // Jobs are sorted by IndexInTestScenario before comparison, so a rearrangement is
            // detected in scenario order and not in collection order. Jobs are matched by Id and
            // labelled by their test case's FormattedId.
            var oldTestJobs = _old.TestJobs.OrderBy(tj => tj.IndexInTestScenario).ToList();
            var newTestJobs = _new.TestJobs.OrderBy(tj => tj.IndexInTestScenario).ToList();

            using (var listComparer = new ListComparer<TestJob>(oldTestJobs, newTestJobs, _elem => _elem.Id))
            {
                ElementDescriptor<TestJob> formattedId = _tj => _tj.TestCase.FormattedId;
                ElementIdentifier<TestJob> identifier = _tj => _tj.Id.ToString();
                if (listComparer.AnyRearrangedElements)
                    HistoryManagerHelper.AddHistoryListValuesChangedEntryRearrangedElements<TestJob>(testScenarioHistoryEntry, HistoryListValuesChangedType.TestJobsRearranged, "TestJobs");
                testScenarioHistoryEntry.AddHistoryListValuesChangedEntry(listComparer.RemovedElements, HistoryListValuesChangedType.TestJobsRemoved, formattedId, "TestJobs");
                testScenarioHistoryEntry.AddHistoryListValuesChangedEntry(listComparer.AddedElements, HistoryListValuesChangedType.TestJobsAdded, formattedId, "TestJobs");
                var historyStack = new HistoryCalculatingStack();
                historyStack.Push(_old.TestJobs, _new.TestJobs);
                AddHistoryInnerElementDiff(historyStack, testScenarioHistoryEntry, listComparer.ModifiedElements, formattedId, identifier, HistoryInnerElementType.TestScenarioTestJobParameterChanged, "TestJob");
            }

            DataAccess.HistoryDataManager.SaveHistoryEntry(testScenarioHistoryEntry);
            if (testScenarioHistoryEntry.Id != 0)
            {
                ServerProjectPlanItemSynchronizationManager.ItemChanged(testScenarioHistoryEntry);
            }
            return testScenarioHistoryEntry;
        }

        /// <summary>
        /// The entry's Version is the old object's version, while its timestamp comes from the new
        /// object's dates. Attachments are matched by HostedFileInfo.Id and reported by FileName.
        /// </summary>
        private static HistoryEntry CalculateHistoryEntryForModifiedBaseObject(int _editorId, aquaThinBaseObject _new, aquaThinBaseObject _old)
        {
            var objectHistoryEntry = CreateEmptyHistoryEntryBaseObject(_editorId, _new, _old.Version);

            objectHistoryEntry.ChangedElements = CalculateHistoryDiff(_new, _old);

            if (_new is aquaBaseObject && _old is aquaBaseObject)
            {
                var newBaseObj = _old as aquaBaseObject;
                var baseObj = _new as aquaBaseObject;
                using (var hostedFilesListComparer = new ListComparer<HostedFileInfo>(newBaseObj.AttachedFiles, baseObj.AttachedFiles, _hostedFileInfo => _hostedFileInfo.Id))
                {
                    HistoryManagerHelper.ElementDescriptor<HostedFileInfo> element = _elem => _elem.FileName;
                    objectHistoryEntry.AddHistoryListValuesChangedEntry(hostedFilesListComparer.RemovedElements, HistoryListValuesChangedType.AttachedFileRemoved, element, "AttachedFiles");
                    objectHistoryEntry.AddHistoryListValuesChangedEntry(hostedFilesListComparer.AddedElements, HistoryListValuesChangedType.AttachedFileAdded, element, "AttachedFiles");
                }
            }

            if (_new is aquaBaseObject && _old is aquaBaseObject)
            {
                var oldBaseObject = _old as aquaBaseObject;
                var newBaseObject = _new as aquaBaseObject;
                
                // Mind maps of the old object are made available in the session before MindMaps is
                // read. Only the first mind map on each side is compared.
                MindMapDataManager.EnsureMindMapsAreInSession(oldBaseObject);
                MindMap oldMindMap = null;
                if (oldBaseObject.MindMaps != null && oldBaseObject.MindMaps.Count > 0)
                {
                    oldMindMap = oldBaseObject.MindMaps[0];
                }
                MindMap newMindMap = null;
                if (newBaseObject.MindMaps != null && newBaseObject.MindMaps.Count > 0)
                {
                    newMindMap = newBaseObject.MindMaps[0];
                }

                // Neither side has a map: no change. Both have one: DeepEqualsByContent decides.
                // Only one side has a map: changed. Any change adds a "MindMap" marker with null
                // values and no content diff.
                bool mindMapModified = false;
                if (oldMindMap == null && newMindMap == null)
                {
                    mindMapModified = false;
                }
                else if (oldMindMap != null && newMindMap != null)
                {
                    mindMapModified = !oldMindMap.DeepEqualsByContent(newMindMap);
                }
                else
                {
                    mindMapModified = true;
                }

                if (mindMapModified)
                {
                    var mindMapModifiedElement = new HistoryPropertyChanged { AttributeName = "MindMap", ValueBefore = null, ValueAfter = null};
                    objectHistoryEntry.ChangedElements.Add(mindMapModifiedElement);
                }
            }
            return objectHistoryEntry;
        }

        /// <summary>
        /// Builds a full-state entry with Version 0 and no creation element. Every attached file is
        /// listed as added, and a "MindMap" marker is added if the object has any mind map.
        /// </summary>
        private static HistoryEntry CreateHistoryEntryForNewBaseObject(int _editorId, aquaThinBaseObject _new)
        {
            var objectHistoryEntry = CreateEmptyHistoryEntryBaseObject(_editorId, _new, 0);
            CalculateAbsoluteHistory(_new, null, objectHistoryEntry);

            if (_new is aquaBaseObject)
            {
                var baseObj = _new as aquaBaseObject;
                HistoryManagerHelper.ElementDescriptor<HostedFileInfo> element = _elem => _elem.FileName;
                objectHistoryEntry.AddHistoryListValuesChangedEntry(baseObj.AttachedFiles, HistoryListValuesChangedType.AttachedFileAdded, element, "AttachedFiles");
            }

            if (_new is aquaBaseObject)
            {
                var baseObject = _new as aquaBaseObject;
                if (baseObject.MindMaps != null && baseObject.MindMaps.Count > 0)
                {
                    var mindMapModifiedElement = new HistoryPropertyChanged { AttributeName = "MindMap", ValueBefore = null, ValueAfter = null };
                    objectHistoryEntry.ChangedElements.Add(mindMapModifiedElement);
                }
            }

            return objectHistoryEntry;
        }

        /// <summary>
        /// Writes one element per HistoryAttribute property of a newly created element, with
        /// ValueBefore null. For a thin base object with no visibleFields given, the visible set is
        /// derived from the cached project template for its type. Elements that are not thin base
        /// objects, such as steps and jobs, have no visibility filter. After the properties, test
        /// cases list all steps and test scenarios list all jobs as added.
        /// </summary>
        private static void CalculateAbsoluteHistory(aquaElement _new, string _attributeNamePrefix, HistoryEntry historyEntry, HashSet<string> visibleFields = null, Dictionary<string, string> customFieldNameMapping = null)
        {
            HashSet<string> visibleFieldsFinal = null;
            var objAsThin = _new as aquaThinBaseObject;
            if (null != objAsThin)
            {
                if (null == visibleFields)
                {
                    var projTmpl = ProjectTemplateEagerCache.Instance.GetBareProjectTemplateByProjectId(objAsThin.ProjectId);
                    var fieldSet = new ReferenceFieldSet(projTmpl);
                    visibleFieldsFinal = ProjectTemplateHelper.GetVisibleFields(projTmpl.GetBaseObjectTemplateByType(objAsThin.ObjectType), fieldSet, objAsThin.ObjectType);
                }
                else
                    visibleFieldsFinal = visibleFields;
            }
            var propertyInfos = _new.GetType();
            PropertyInfo[] properties = propertyInfos.GetProperties();
            foreach (PropertyInfo info in properties)
            {
                // Each break that leaves this attribute loop moves on to the next property, so
                // only the first HistoryAttribute found on a property is used.
                foreach (var attr in Attribute.GetCustomAttributes(info))
                {
                    HistoryAttribute histAttr = attr as HistoryAttribute;
                    if (histAttr != null)
                    {
                        object objProperty = info.GetValue(_new, null);
                        // A script property is handed to a process-element history generator with
                        // no before value and a before id of 0. Nothing is recorded when the
                        // value, the generator or its output is null.
                        if (histAttr.PropertyType == HistoryPropertyType.Script)
                        {
                            int? secondObjectId = null;
                            if (histAttr.CorrelatedScriptId != null)
                            {
                                secondObjectId = propertyInfos.GetProperty(histAttr.CorrelatedScriptId).GetValue(_new, null) as int?;
                            }
                            if (objProperty == null)
                            {
                                break;
                            }
                            var generatorFactory = new ProcessElementHistoryGeneratorFactory();
                            var generator = generatorFactory.CreateGenerator(objProperty as ProcessElement);
                            if (generator == null)
                            {
                                break;
                            }
                            var generatedHistory = generator.GenerateHistory(null, objProperty as ProcessElement, 0, secondObjectId);
                            if (generatedHistory == null)
                            {
                                break;
                            }
                            historyEntry.ChangedElements.AddRange(generatedHistory);
                            break;
                        }

                        // Simple lists are not recorded in absolute history at all.
                        if (histAttr.IsSimpleList)
                        {
                            break;
                        }

                        string attributeName = info.Name;
                        string propertyName = attributeName;
                        // Custom properties are shown under their project-defined name. The
                        // mapping is loaded once on first need and reused for the remaining
                        // properties, while PropertyName keeps the code name.
                        if (histAttr.IsCustom)
                        {
                            if (customFieldNameMapping == null)
                            {
                                customFieldNameMapping = ProjectDataManager.GetCustomPropertyToNameMapping(objAsThin.ProjectId, objAsThin.ObjectType);
                            }
                            string attrName;
                            if (customFieldNameMapping.TryGetValue(attributeName, out attrName))
                            {
                                attributeName = attrName;
                            }
                        }

                        if (histAttr.PropertyType != HistoryPropertyType.MultiValuesField)
                        {
                            // When IncludeDiff is off, ValueAfter is null, so the history shows
                            // only that the property is set. OriginalValueAfter still carries the
                            // raw value.
                            if (!histAttr.IncludeDiff)
                            {
                                objProperty = null;
                            }
                            else
                            {
                                // Properties hidden by the template produce no element at all. The
                                // check uses the code name, not the custom display name.
                                if (objAsThin != null && !visibleFieldsFinal.Contains(propertyName))
                                {
                                    break;
                                }
                                var testCaseDataManager = ServiceLocator.ServiceProvider.GetRequiredService<ITestCaseDataManager>();
                                switch (histAttr.PropertyType)
                                {
                                    // Enum values are shown by their mapped name, falling back to
                                    // the value itself.
                                    case HistoryPropertyType.Enum:
                                        if (objProperty != null)
                                            objProperty = objProperty.GetNameByEnum() ?? objProperty;
                                        break;
                                    // The stored value is a value-set GUID string. It is resolved
                                    // against the first test data info of the step's nested test
                                    // case, and becomes "N/A" when the step has no nested test
                                    // case.
                                    case HistoryPropertyType.ExtensionList:
                                        var newStep = _new as TestStep;
                                        var nestedTestCaseIds = new List<int>();
                                        if (newStep.NestedTestCaseId.HasValue)
                                        {
                                            nestedTestCaseIds.Add(newStep.NestedTestCaseId.Value);
                                        }
                                        var testDataSetInfos = testCaseDataManager.GetTestDataSetsInfos(nestedTestCaseIds);
                                        if (objProperty != null)
                                        {
                                            var testInfo = newStep.NestedTestCaseId.HasValue ? testDataSetInfos[newStep.NestedTestCaseId.Value].FirstInfo : null;
                                            if (testInfo != null)
                                                objProperty = testInfo.FindValueSetNameByGuid(objProperty as string);
                                            else
                                                objProperty = "N/A";
                                        }
                                        break;
                                    // A job parameter GUID is resolved against the first test data
                                    // info of the job's test case.
                                    case HistoryPropertyType.TestJobParameter:
                                        var newJob = _new as TestJob;
                                        var testDataSetInfos2 = testCaseDataManager.GetTestDataSetsInfos(new[] { 0, newJob.TestCaseId }.Distinct().ToList());
                                        if (objProperty != null)
                                        {
                                            objProperty = testDataSetInfos2[newJob.TestCaseId].FirstInfo.FindValueSetNameByGuid(objProperty as string);
                                        }
                                        break;
                                    // A Sprint is reloaded by Id so that its current Name is
                                    // recorded.
                                    case HistoryPropertyType.Sprint:
                                        if (objProperty != null)
                                            objProperty = AgileDataManager.GetSprintById((objProperty as Sprint).Id).Name;
                                        break;
                                    // The property holds a field value id, which is unboxed to int
                                    // and replaced by that field value's Name, or by null if none
                                    // is found.
                                    case HistoryPropertyType.SingleValueField:
                                        var fieldValue = BaseObjectDataManager.GetFieldValue((int)objProperty);
                                        objProperty = fieldValue != null ? fieldValue.Name : null;
                                        break;
                                    // A multi-choice id string is turned into a "; "-joined list
                                    // of names by ConvertDictionaryMultiChoice.
                                    case HistoryPropertyType.MultiTest:
                                        objProperty = ConvertDictionaryMultiChoice(objProperty as string);
                                        break;
                                }
                            }

                            HistoryPropertyChanged histPropertyElement = null;
                            // Both multi-choice kinds use the HistoryMultiChoicePropertyChanged
                            // subclass, and all other kinds use the plain element.
                            if (histAttr.PropertyType == HistoryPropertyType.MultiChoiceList || histAttr.PropertyType == HistoryPropertyType.MultiTest)
                            {
                                histPropertyElement = new HistoryMultiChoicePropertyChanged();
                            }
                            else
                            {
                                histPropertyElement = new HistoryPropertyChanged();
                            }

                            histPropertyElement.AttributeName = _attributeNamePrefix + attributeName;
                            histPropertyElement.PropertyName = propertyName;
                            histPropertyElement.ValueBefore = null;
                            // ValueAfter holds the converted display value, while
                            // OriginalValueAfter re-reads the raw property so the unconverted
                            // value is kept as well.
                            histPropertyElement.ValueAfter = ChangedPropertyToString(objProperty, histAttr.StringFormat);
                            histPropertyElement.OriginalValueAfter = ChangedPropertyToString(info.GetValue(_new, null), histAttr.StringFormat);
                            histPropertyElement.OriginalValueBefore = null;
                            if (histAttr.IsRtf)
                            {
                                histPropertyElement.IsRtf = true;
                            }
                            historyEntry.ChangedElements.Add(histPropertyElement);
                        }
                        else
                        {
                            // A MultiValuesField holds an XML DataSet. Each row with an integer Id
                            // becomes an RTF element named from the prefix, the row id and its
                            // EnclosureType. Rows are written in descending Id order, so rows 1, 3
                            // and 2 are written as 3, 2, 1.
                            var rowIds = new List<int>();
                            DataTable table = GetTableFromStringFillIdsAndRows(objProperty, rowIds, out var rows);
                            rowIds.Sort();
                            rowIds.Reverse();
                            foreach (int key in rowIds)
                            {
                                DataRow row = null;
                                if (rows.TryGetValue(key, out row))
                                {
                                    var histPropertyElement = new HistoryPropertyChanged();
                                    histPropertyElement.AttributeName = HistoryUtil.FormatAttributeNameForEnclosure(_attributeNamePrefix, key, row["EnclosureType"].ToString());
                                    histPropertyElement.IsRtf = true;
                                    histPropertyElement.ValueBefore = null;
                                    histPropertyElement.ValueAfter = row["Text"].ToString();
                                    historyEntry.ChangedElements.Add(histPropertyElement);
                                }
                            }
                        }
                        break;
                    }
                }
            }
            // After the properties, a test case lists all its steps as added and adds a "TestData"
            // marker when its test data collection was loaded. A test scenario lists all its jobs
            // as added, by test case FormattedId.
            if (_new is aquaThinBaseObject)
            {
                var objAsThinBaseObject = _new as aquaThinBaseObject;
                if (objAsThinBaseObject.ObjectType == ObjectType.TestCase)
                {
                    var testCase = _new as TestCase;
                    HistoryManagerHelper.ElementDescriptor<TestStep> element = _step => _step.Name;
                    historyEntry.AddHistoryListValuesChangedEntry(testCase.TestSteps, HistoryListValuesChangedType.TestStepsAdded, element, "TestSteps");
                    if (!(testCase.TestDataList is IPersistentCollection && !((IPersistentCollection) testCase.TestDataList).WasInitialized))
                    {
                        var testDataHistoryElement = new HistoryPropertyChanged { AttributeName = "TestData", ValueBefore = null, ValueAfter = null};
                        historyEntry.ChangedElements.Add(testDataHistoryElement);
                    }
                }
                if (objAsThinBaseObject.ObjectType == ObjectType.TestScenario)
                {
                    var testScenario = _new as TestScenario;
                    ElementDescriptor<TestJob> formattedId = _tj => _tj.TestCase.FormattedId;
                    historyEntry.AddHistoryListValuesChangedEntry(testScenario.TestJobs, HistoryListValuesChangedType.TestJobsAdded, formattedId, "TestJobs");
                }
            }
        }

        /// <summary>
        /// The plan's own properties are diffed first. Activities are then matched by Id and listed
        /// by Name when removed or added, and each changed activity is appended as an inner
        /// element.
        /// </summary>
        private static HistoryEntry CalculateHistoryEntryForModifiedProjectPlan(int _editorId, int _behalfEditorId, ProjectPlanWithActivities _new, ProjectPlanWithActivities _old)
        {
            HistoryEntry projectPlanHistoryEntry = CreateEmptyHistoryEntryProjectPlan(_editorId, _behalfEditorId, _new.ProjectPlan, _old.ProjectPlan.Version);

            //Call the function that calculates all the diffs
            projectPlanHistoryEntry.ChangedElements = CalculateHistoryDiff(_new.ProjectPlan, _old.ProjectPlan);

            // Calculate Activities changes
            using (var listComparer = new ListComparer<ProjectPlanActivity>(_old.ProjectPlanActivities, _new.ProjectPlanActivities, _act => _act.Id))
            {
                ElementDescriptor<ProjectPlanActivity> element = _act => _act.Name;
                projectPlanHistoryEntry.AddHistoryListValuesChangedEntry(listComparer.RemovedElements, HistoryListValuesChangedType.ProjectPlanActivityRemoved, element, "ProjectPlanActivities");
                projectPlanHistoryEntry.AddHistoryListValuesChangedEntry(listComparer.AddedElements, HistoryListValuesChangedType.ProjectPlanActivityAdded, element, "ProjectPlanActivities");
                var historyStack = new HistoryCalculatingStack();
                historyStack.Push(_old.ProjectPlanActivities, _new.ProjectPlanActivities);
                foreach (var histEntry in CalculateHistoryEntriesForModifiedProjectPlanActivities(_new.ProjectPlan.LastModified, historyStack, _editorId, _behalfEditorId, listComparer.ModifiedElements))
                {
                    projectPlanHistoryEntry.ChangedElements.Add(histEntry);
                }
            }
            return projectPlanHistoryEntry;
        }

        /// <summary>
        /// Each matched activity pair yields one ProjectPlanActivityChanged inner element, labelled
        /// by the new activity's Name and Id. It holds the activity's property diff under the
        /// "Activity" prefix, plus its gate check changes. An activity is returned only when at
        /// least one element was collected, so the result is empty when no activity actually
        /// changed.
        /// </summary>
        private static List<HistoryInnerElement> CalculateHistoryEntriesForModifiedProjectPlanActivities(DateTime timestamp, HistoryCalculatingStack _historyStack, int _editorId, int _behalfEditorId, IList<KeyValuePair<ProjectPlanActivity, ProjectPlanActivity>> _elements)
        {
            ElementDescriptor<ProjectPlanActivity> element = _act => _act.Name;
            ElementIdentifier<ProjectPlanActivity> parameterId = _act => _act.Id.ToString();
            var activityInnerElements = new List<HistoryInnerElement>();

            if (_elements.Count > 0)
            {
                foreach (KeyValuePair<ProjectPlanActivity, ProjectPlanActivity> activityPair in _elements)
                {
                    ProjectPlanActivity _old = activityPair.Key;
                    ProjectPlanActivity _new = activityPair.Value;

                    var activityInnerElement = new HistoryInnerElement(HistoryInnerElementType.ProjectPlanActivityChanged, element(_new), parameterId(_new));

                    List<HistoryEntryElement> activityDiff = CalculateHistoryDiff(_historyStack, _new, _old, "Activity");
                    if (activityDiff != null && activityDiff.Count > 0)
                    {
                        activityInnerElement.ChangedElements.AddRange(activityDiff);
                    }

                    using (var gateCheckListComparer = new ListComparer<ProjectPlanActivityGateCheck>(_old.GateChecks, _new.GateChecks, _check => _check.Id))
                    {
                        // Gate checks are matched by Id and labelled by Comment. Removed and added
                        // lists are included only when the calculation returns an element.
                        ElementDescriptor<ProjectPlanActivityGateCheck> gateCheckElement = _check => _check.Comment;
                        ElementIdentifier<ProjectPlanActivityGateCheck> gateCheckParameterId = _check => _check.Id.ToString();
                        var removedHistoryElement = CalculateHistoryListValuesChangedEntry(gateCheckListComparer.RemovedElements, HistoryListValuesChangedType.ProjectPlanActivityGateCheckRemoved, gateCheckElement
                            , "ProjectPlanActivityGateChecks");
                        if (removedHistoryElement != null)
                        {
                            activityInnerElement.ChangedElements.Add(removedHistoryElement);
                        }
                        var addedHistoryElement = CalculateHistoryListValuesChangedEntry(gateCheckListComparer.AddedElements, HistoryListValuesChangedType.ProjectPlanActivityGateCheckAdded, gateCheckElement, "ProjectPlanActivityGateChecks");
                        if (addedHistoryElement != null)
                        {
                            activityInnerElement.ChangedElements.Add(addedHistoryElement);
                        }
                        var historyStack = new HistoryCalculatingStack();
                        historyStack.Push(_old.GateChecks, _new.GateChecks);

                        // This HistoryEntry serves only as a container for
                        // AddHistoryInnerElementDiff. Only its ChangedElements are copied into the
                        // activity, so its type and id have no effect.
                        var gateCheckInfoHistory = new HistoryEntry(timestamp, ObjectType.Requirement, 0);
                        AddHistoryInnerElementDiff(_historyStack, gateCheckInfoHistory, gateCheckListComparer.ModifiedElements, gateCheckElement, gateCheckParameterId, HistoryInnerElementType.ProjectPlanActivityGateCheckInfo, "ActivityGateCheck");
                        if (gateCheckInfoHistory.ChangedElements.Count > 0)
                        {
                            activityInnerElement.ChangedElements.AddRange(gateCheckInfoHistory.ChangedElements);
                        }
                    }

                    if (activityInnerElement.ChangedElements.Count > 0)
                    {
                        activityInnerElements.Add(activityInnerElement);
                    }
                }
            }

            return activityInnerElements;
        }

        private static List<HistoryEntryElement> CalculateHistoryDiff(aquaElement _new, aquaElement _old, string _attributeNamePrefix = null)
        {
            // Starts a diff with an empty stack, for top-level objects that have no enclosing
            // pair.
            return CalculateHistoryDiff(new HistoryCalculatingStack(), _new, _old, _attributeNamePrefix);
        }

        /// <summary>
        /// For each matched (old, new) pair, adds one inner element holding that pair's diff. Pairs
        /// with no differences add nothing. Label and identifier come from the new element.
        /// </summary>
        private static void AddHistoryInnerElementDiff<T>(HistoryCalculatingStack _historyStack, HistoryEntry _historyEntry, IList<KeyValuePair<T, T>> _elements, ElementDescriptor<T> _elementDescriptor, ElementIdentifier<T> _elementIdentifier, HistoryInnerElementType _historyInnerElementType, string _attributeNamePrefix = null) where T : aquaElement
        {
            if (_elements.Count > 0)
            {
                foreach (KeyValuePair<T, T> testStepPair in _elements)
                {
                    T _old = testStepPair.Key;
                    T _new = testStepPair.Value;

                    var historyEntryElements = CalculateHistoryDiff(_historyStack, _new, _old, _attributeNamePrefix);

                    if (historyEntryElements != null && historyEntryElements.Count > 0 )
                    {
                        var innerElement = new HistoryInnerElement(_historyInnerElementType, _elementDescriptor(_new), _elementIdentifier(_new));
                        innerElement.ChangedElements = historyEntryElements;
                        _historyEntry.ChangedElements.Add(innerElement);
                    }
                }
            }
        }

        /// <summary>
        /// Compares every HistoryAttribute property of two elements of the same kind and returns
        /// the changed ones as elements. The pair is pushed before the loop and popped after it, so
        /// nested comparisons run with this pair on the stack. Properties are skipped when both
        /// values are null or HistoryValuesDiffer reports no change. Script and simple-list
        /// properties have their own comparison paths.
        /// </summary>
        private static List<HistoryEntryElement> CalculateHistoryDiff(HistoryCalculatingStack _historyStack, aquaElement _new, aquaElement _old, string _attributeNamePrefix = null)
        {
            if (_attributeNamePrefix == null)
            {
                _attributeNamePrefix = "";
            }

            var historyInfoEntry = new List<HistoryEntryElement>();
            Dictionary<string, string> customFieldNameMapping = null;
            Type theType = _new.GetType();
            PropertyInfo[] properties = theType.GetProperties();

            _historyStack.Push(_old, _new);

            foreach (PropertyInfo info in properties)
            {
                foreach (var attr in System.Attribute.GetCustomAttributes(info))
                {
                    if (attr is HistoryAttribute)
                    {
                        HistoryAttribute histAttr = (HistoryAttribute)attr;
                        object valueBefore = info.GetValue(_old, null);
                        object valueAfter = info.GetValue(_new, null);

                        // When both values are null the property has nothing to record.
                        if (valueBefore == null && valueAfter == null)
                        {
                            break;
                        }

                        // Scripts are diffed by a generator chosen from the new value. The before
                        // and after ids of the correlated script property are passed along when
                        // CorrelatedScriptId names one.
                        if (histAttr.PropertyType == HistoryPropertyType.Script)
                        {
                            int? secondObjectIdBefore = null;
                            int? secondObjectIdAfter = null;
                            if (histAttr.CorrelatedScriptId != null)
                            {
                                secondObjectIdBefore = theType.GetProperty(histAttr.CorrelatedScriptId).GetValue(_old, null) as int?;
                                secondObjectIdAfter = theType.GetProperty(histAttr.CorrelatedScriptId).GetValue(_new, null) as int?;
                            }

                            if (valueAfter == null)
                            {
                                break;
                            }
                            var generatorFactory = new ProcessElementHistoryGeneratorFactory();
                            var generator = generatorFactory.CreateGenerator(valueAfter as ProcessElement);
                            if (generator == null)
                            {
                                break;
                            }
                            var generatedHistory = generator.GenerateHistory(valueBefore as ProcessElement, valueAfter as ProcessElement, secondObjectIdBefore, secondObjectIdAfter);
                            if (generatedHistory == null)
                            {
                                break;
                            }
                            historyInfoEntry.AddRange(generatedHistory);
                            break;
                        }
                        // Simple lists are compared as sets of HistorySimpleListElementInfo
                        // matched by Identity, with the elements built in Source and Target roles.
                        // Only removed and added entries are reported, labelled by Label and
                        // attributed to the property name. An element whose identity stays the
                        // same but whose content changed is not reported here.
                        if (histAttr.IsSimpleList)
                        {
                            IList<IHistorySimpleListElement>objListBefore = valueBefore == null? new List<IHistorySimpleListElement>() : ((IList)valueBefore).Cast<IHistorySimpleListElement>().ToList();
                            IList<IHistorySimpleListElement> objListAfter = valueAfter == null? new List<IHistorySimpleListElement>() : ((IList)valueAfter).Cast<IHistorySimpleListElement>().ToList();

                            var elemntInfosBefore = new List<HistorySimpleListElementInfo>();
                            elemntInfosBefore.AddRange(objListBefore.ToList().ConvertAll<HistorySimpleListElementInfo>(elem => elem.GetHistorySimpleListElement(_historyStack, HistoryElementRole.Source)));

                            var elemntInfosAfter = new List<HistorySimpleListElementInfo>();
                            elemntInfosAfter.AddRange(objListAfter.ToList().ConvertAll<HistorySimpleListElementInfo>(elem => elem.GetHistorySimpleListElement(_historyStack, HistoryElementRole.Target)));

                            using(var simpleListComparer = new ListComparer<HistorySimpleListElementInfo>(elemntInfosBefore, elemntInfosAfter, _element => _element.Identity))
                            {
                                ElementDescriptor<HistorySimpleListElementInfo> element = _info => _info.Label;
                                var removedHistElement = CalculateHistoryListValuesChangedEntry(simpleListComparer.RemovedElements, HistoryListValuesChangedType.SimpleListElementRemoved, element, info.Name);
                                if (null != removedHistElement)
                                    historyInfoEntry.Add(removedHistElement);
                                var addedHistElement = CalculateHistoryListValuesChangedEntry(simpleListComparer.AddedElements, HistoryListValuesChangedType.SimpleListElementAdded, element, info.Name);
                                if (null != addedHistElement)
                                    historyInfoEntry.Add(addedHistElement);
                            }

                            break;
                        }
                        // Unchanged values stop here. Null and the empty string count as equal, so
                        // clearing an already empty text does not produce an element.
                        if (!HistoryValuesDiffer(_historyStack, valueBefore, valueAfter))
                        {
                            break;
                        }

                        string propertyName = info.Name;
                        string attributeName = propertyName;

                        if (histAttr.IsCustom)
                        {
                            // The custom name mapping is taken from the old object's project and
                            // type. The cast assumes custom properties occur only on thin base
                            // objects.
                            aquaThinBaseObject oldThin = (aquaThinBaseObject) _old;
                            if (customFieldNameMapping == null)
                            {
                                customFieldNameMapping = ProjectDataManager.GetCustomPropertyToNameMapping(oldThin.ProjectId, oldThin.ObjectType);
                            }
                            string attrName;
                            if (customFieldNameMapping.TryGetValue(attributeName, out attrName))
                            {
                                attributeName = attrName;
                            }
                        }

                        if (histAttr.PropertyType != HistoryPropertyType.MultiValuesField)
                        {
                            // With IncludeDiff off, the element records only that the property
                            // changed, with both display values null. The Original values still
                            // hold the raw data.
                            if (!histAttr.IncludeDiff)
                            {
                                valueBefore = null;
                                valueAfter = null;
                            }
                            else
                            {
                                var testCaseDataManager = ServiceLocator.ServiceProvider.GetRequiredService<ITestCaseDataManager>();
                                switch (histAttr.PropertyType)
                                {
                                    case HistoryPropertyType.Enum:
                                        if (valueBefore != null)
                                            valueBefore = valueBefore.GetNameByEnum() ?? valueBefore;
                                        if (valueAfter != null)
                                            valueAfter = valueAfter.GetNameByEnum() ?? valueAfter;
                                        break;
                                    // Nested test case ids of the old and new step are collected
                                    // without repeats, so both lookups are served by one
                                    // GetTestDataSetsInfos call. A side with no nested test case
                                    // shows "N/A".
                                    case HistoryPropertyType.ExtensionList:
                                        var oldObj = _old as TestStep;
                                        var newObj = _new as TestStep;
                                        var nestedTestCaseIds = new List<int>();
                                        if (oldObj.NestedTestCaseId.HasValue)
                                        {
                                            nestedTestCaseIds.Add(oldObj.NestedTestCaseId.Value);
                                        }
                                        if (newObj.NestedTestCaseId.HasValue && !nestedTestCaseIds.Contains(newObj.NestedTestCaseId.Value))
                                        {
                                            nestedTestCaseIds.Add(newObj.NestedTestCaseId.Value);
                                        }
                                        var testDataSetInfos = testCaseDataManager.GetTestDataSetsInfos(nestedTestCaseIds);
                                        if (valueBefore != null)
                                        {
                                            var testInfo = oldObj.NestedTestCaseId.HasValue ? testDataSetInfos[oldObj.NestedTestCaseId.Value].FirstInfo : null;
                                            if (testInfo != null)
                                                valueBefore = testInfo.FindValueSetNameByGuid(valueBefore as string);
                                            else
                                                valueBefore = "N/A";
                                        }
                                        if (valueAfter != null)
                                        {
                                            var testInfo = newObj.NestedTestCaseId.HasValue ? testDataSetInfos[newObj.NestedTestCaseId.Value].FirstInfo : null;
                                            if (testInfo != null)
                                                valueAfter = testInfo.FindValueSetNameByGuid(valueAfter as string);
                                            else
                                                valueAfter = "N/A";
                                        }
                                        break;
                                    case HistoryPropertyType.TestJobParameter:
                                        var oldJob = _old as TestJob;
                                        var newJob = _new as TestJob;
                                        // Distinct avoids asking twice when the job keeps the same
                                        // test case. A missing first info becomes "N/A" only on
                                        // the before side.
                                        var testDataSetInfos2 = testCaseDataManager.GetTestDataSetsInfos(new[] { oldJob.TestCaseId, newJob.TestCaseId }.Distinct().ToList());
                                        if (valueBefore != null)
                                        {
                                            var testInfoBefore = testDataSetInfos2[oldJob.TestCaseId].FirstInfo;
                                            if (testInfoBefore != null)
                                                valueBefore = testInfoBefore.FindValueSetNameByGuid(valueBefore as string);
                                            else
                                                valueBefore = "N/A";
                                        }
                                        if (valueAfter != null)
                                        {
                                            valueAfter = testDataSetInfos2[newJob.TestCaseId].FirstInfo.FindValueSetNameByGuid(valueAfter as string);
                                        }
                                        break;
                                    case HistoryPropertyType.Sprint:
                                        if (valueBefore != null)
                                            valueBefore = AgileDataManager.GetSprintById((valueBefore as Sprint).Id).Name;
                                        if (valueAfter != null)
                                            valueAfter = AgileDataManager.GetSprintById((valueAfter as Sprint).Id).Name;
                                        break;
                                    // Both sides are unboxed to int. A field value id with no
                                    // match is shown as an empty string, not as null.
                                    case HistoryPropertyType.SingleValueField:
                                        var fieldValueBefore = BaseObjectDataManager.GetFieldValue((int) valueBefore);
                                        var fieldValueAfter = BaseObjectDataManager.GetFieldValue((int) valueAfter);
                                        if (fieldValueBefore != null)
                                        {
                                            valueBefore = fieldValueBefore.Name;
                                        }
                                        else
                                        {
                                            valueBefore = "";
                                        }
                                        if (fieldValueAfter != null)
                                        {
                                            valueAfter = fieldValueAfter.Name;
                                        }
                                        else
                                        {
                                            valueAfter = "";
                                        }
                                        break;
                                    case HistoryPropertyType.MultiTest:
                                        valueBefore = ConvertDictionaryMultiChoice(valueBefore as string);
                                        valueAfter = ConvertDictionaryMultiChoice(valueAfter as string);
                                        break;
                                }
                            }

                            // The element type is chosen the same way as in
                            // CalculateAbsoluteHistory, and the four values are filled in the same
                            // order: converted before and after, then raw after and before.
                            HistoryPropertyChanged histPropertyElement = null;
                            if (histAttr.PropertyType == HistoryPropertyType.MultiChoiceList || histAttr.PropertyType == HistoryPropertyType.MultiTest)
                            {
                                histPropertyElement = new HistoryMultiChoicePropertyChanged();
                            }
                            else
                            {
                                histPropertyElement = new HistoryPropertyChanged();
                            }
                            histPropertyElement.AttributeName = _attributeNamePrefix + attributeName;
                            histPropertyElement.PropertyName = propertyName;
                            histPropertyElement.ValueBefore = ChangedPropertyToString(valueBefore, histAttr.StringFormat);
                            histPropertyElement.ValueAfter = ChangedPropertyToString(valueAfter, histAttr.StringFormat);
                            histPropertyElement.OriginalValueAfter = ChangedPropertyToString(info.GetValue(_new, null), histAttr.StringFormat);
                            histPropertyElement.OriginalValueBefore = ChangedPropertyToString(info.GetValue(_old, null), histAttr.StringFormat);
                            if (histAttr.IsRtf)
                            {
                                histPropertyElement.IsRtf = true;
                            }
                            historyInfoEntry.Add(histPropertyElement);
                        }
                        else
                        {
                            // Both parses append to the same rowIds list, so it ends up as the
                            // union of row ids from both sides, visited in descending order. For
                            // example, row 2 only before gives a text element with ValueAfter
                            // null, and row 5 only after gives one with ValueBefore null. Row 3 in
                            // both, with a different EnclosureType but the same Text, gives only
                            // an "Enclosure Type" element.
                            List<int> rowIds = new List<int>();
                            DataTable tableBefore = GetTableFromStringFillIdsAndRows(valueBefore, rowIds, out var rowsBefore);
                            DataTable tableAfter = GetTableFromStringFillIdsAndRows(valueAfter, rowIds, out var rowsAfter);
                            rowIds.Sort();
                            rowIds.Reverse();
                            foreach (int key in rowIds)
                            {
                                DataRow rowBefore = null;
                                bool hasRowBefore = rowsBefore.TryGetValue(key, out rowBefore);
                                DataRow rowAfter = null;
                                bool hasRowAfter = rowsAfter.TryGetValue(key, out rowAfter);

                                if (!hasRowBefore || !hasRowAfter || !rowBefore["Text"].Equals(rowAfter["Text"]) || !rowBefore["EnclosureType"].Equals(rowAfter["EnclosureType"]))
                                {
                                    if (hasRowBefore)
                                    {
                                        // Compare enclosure types.
                                        if (hasRowAfter && !rowBefore["EnclosureType"].Equals(rowAfter["EnclosureType"]))
                                        {
                                            // An EnclosureType stored as an integer is rendered as
                                            // the EnclosureType name with the prefix in front. A
                                            // value that does not parse stays as the raw row text.
                                            var histEnclosureTypeElement = new HistoryPropertyChanged {AttributeName = _attributeNamePrefix + "Enclosure Type", ValueBefore = rowBefore["EnclosureType"].ToString()};
                                            int valueBeforeInt;
                                            if (Int32.TryParse(histEnclosureTypeElement.ValueBefore, out valueBeforeInt))
                                            {
                                                histEnclosureTypeElement.ValueBefore = _attributeNamePrefix + ((EnclosureType) valueBeforeInt).ToString();
                                            }
                                            histEnclosureTypeElement.ValueAfter = rowAfter["EnclosureType"].ToString();
                                            int valueAfterInt;
                                            if (Int32.TryParse(histEnclosureTypeElement.ValueAfter, out valueAfterInt))
                                            {
                                                histEnclosureTypeElement.ValueAfter = _attributeNamePrefix + ((EnclosureType) valueAfterInt).ToString();
                                            }
                                            historyInfoEntry.Add(histEnclosureTypeElement);
                                        }

                                        // Compare enclosure texts.
                                        if (!hasRowAfter || !rowBefore["Text"].Equals(rowAfter["Text"]))
                                        {
                                            // A text change is named after the before row's
                                            // enclosure type, and ValueAfter is null when the row
                                            // was removed.
                                            var histEnclosureTextElement = new HistoryPropertyChanged();
                                            histEnclosureTextElement.AttributeName = HistoryUtil.FormatAttributeNameForEnclosure(_attributeNamePrefix, key, rowBefore["EnclosureType"].ToString());
                                            histEnclosureTextElement.IsRtf = true;
                                            histEnclosureTextElement.ValueBefore = rowBefore["Text"].ToString();
                                            if (hasRowAfter)
                                                histEnclosureTextElement.ValueAfter = rowAfter["Text"].ToString();
                                            else
                                                histEnclosureTextElement.ValueAfter = null;
                                            historyInfoEntry.Add(histEnclosureTextElement);
                                        }
                                    }
                                    else if (hasRowAfter)
                                    {
                                        var histEnclosureTextElement = new HistoryPropertyChanged();
                                        histEnclosureTextElement.AttributeName = HistoryUtil.FormatAttributeNameForEnclosure(_attributeNamePrefix, key, rowAfter["EnclosureType"].ToString());
                                        histEnclosureTextElement.IsRtf = true;
                                        histEnclosureTextElement.ValueBefore = null;
                                        histEnclosureTextElement.ValueAfter = rowAfter["Text"].ToString();
                                        historyInfoEntry.Add(histEnclosureTextElement);
                                    }
                                }
                            }
                        }
                        break;
                    }
                }
            }
            // Pops the pair pushed at the start, so the stack is as it was before this call when
            // the list is returned.
            _historyStack.Pop();
            return historyInfoEntry;
        }

        /// <summary>
        /// Turns a multi-value id string into display names joined by "; ". Ids with no field value
        /// are left out, and a field value with an empty name is shown as two quote characters. For
        /// example, two ids whose names are "High" and empty give High; "". Null input returns
        /// null.
        /// </summary>
        private static string ConvertDictionaryMultiChoice(string _ids)
        {
            if (_ids == null)
            {
                return null;
            }
            IList<int> idList = MultiValuesHelper.ParseMultiValues(_ids);
            var values = new List<string>();
            foreach (int dictionaryFieldId in idList)
            {
                FieldValue dictionary = BaseObjectDataManager.GetFieldValue(dictionaryFieldId);
                if (dictionary != null)
                {
                    if (String.IsNullOrEmpty(dictionary.Name))
                    {
                        values.Add("\"\"");
                    }
                    else
                    {
                        values.Add(dictionary.Name);
                    }
                }
            }
            return String.Join("; ", values);
        }

        /// <summary>
        /// Decides whether two history values differ. Null and the empty string are treated as
        /// equal, and null against any other value differs. Two lists differ when their counts
        /// differ or when any pair at the same index differs; each index pair is pushed on the
        /// stack while it is checked. For example, [a, b] against [a, c] differs at index 1.
        /// IHistoryEquatable values use HistoryEquals with the stack, and all other values fall
        /// back to Equals.
        /// </summary>
        private static bool HistoryValuesDiffer(HistoryCalculatingStack _historyStack, object _valueBefore, object _valueAfter)
        {
            if (_valueBefore == null && _valueAfter is string && (String) _valueAfter == "")
            {
                return false;
            }
            if (_valueAfter == null && _valueBefore is string && (String) _valueBefore == "")
            {
                return false;
            }
            if (_valueBefore == null && _valueAfter != null)
            {
                return true;
            }
            if (_valueBefore != null && _valueAfter == null)
            {
                return true;
            }
            if (_valueBefore is IList && _valueAfter is IList)
            {
                IList beforeList = _valueBefore as IList;
                IList afterList = _valueAfter as IList;
                if (afterList.Count != beforeList.Count)
                {
                    return true;
                }
                for (int i = 0; i < beforeList.Count; i++)
                {
                    object itemBefore = beforeList[i];
                    object itemAfter = afterList[i];
                    _historyStack.Push(itemBefore, itemAfter);
                    bool hvd = HistoryValuesDiffer(_historyStack, itemBefore, itemAfter);
                    _historyStack.Pop();
                    if (hvd)
                    {
                        return true;
                    }
                }
                return false;
            }
            else if (_valueBefore is IHistoryEquatable && _valueAfter is IHistoryEquatable)
            {
                return !(_valueBefore as IHistoryEquatable).HistoryEquals(_historyStack, _valueAfter);
            }
            return !(_valueBefore.Equals(_valueAfter));
        }

        /// <summary>
        /// Parses an XML DataSet string. Rows are kept only when the set has exactly one table, and
        /// only rows whose "Id" parses as an integer are used. Each new id is appended to the
        /// caller's list, and a later row with the same id replaces the earlier one in rowsToFill.
        /// Null input gives a null table and an empty dictionary.
        /// </summary>
        private static DataTable GetTableFromStringFillIdsAndRows(object _dsString, List<int> ids, out Dictionary<int, DataRow> rowsToFill)
        {

            DataTable table = null;
            rowsToFill = new Dictionary<int, DataRow>();
            if (_dsString != null)
            {
                var dataSet = new DataSet();
                StringReader sr = new StringReader((String)_dsString);
                dataSet.ReadXml(sr);
                if (dataSet.Tables.Count == 1)
                {
                    table = dataSet.Tables[0];
                    foreach (DataRow row in table.Rows)
                    {
                        int key;
                        if (Int32.TryParse(row["Id"].ToString(), out key))
                        {
                            if (!ids.Contains(key))
                            {
                                ids.Add(key);
                            }
                            rowsToFill[key] = row;
                        }
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// Converts a value to its stored string form: an empty string becomes null, a User or
        /// Sprint becomes its Id, and other values use _format through String.Format when one is
        /// given, or ToString otherwise. For example, "" and null both give null.
        /// </summary>
        private static string ChangedPropertyToString(object _property, string _format = null)
        {
            if (_property != null)
            {
                if (_property is String)
                {
                    String thePropertyString = (String)_property;
                    if (thePropertyString.Length > 0)
                    {
                        return thePropertyString;
                    }
                }
                else if (_property is User)
                {
                    return ((User)_property).Id.ToString();
                }
                else if (_property is Sprint)
                {
                    return ((Sprint) _property).Id.ToString();
                }
                else if (_format != null)
                {
                    return String.Format(_format, _property);
                }
                else
                {
                    return _property.ToString();
                }
            }
            return null;
        }

        private static HistoryEntry CreateEmptyHistoryEntryBaseObject(int _userId, aquaThinBaseObject _new, int _version, DateTime? forceTimestamp = null)
        {
            // The timestamp falls back from the last-modified date to the creation date and then
            // to now, and a forced timestamp overrides all three.
            DateTime timestamp = _new.LastModifiedDateTime ?? _new.DateCreatedDateTime ?? DateTime.Now;
            if (forceTimestamp.HasValue)
            {
                timestamp = forceTimestamp.Value;
            }
            var baseObjectHistoryEntry = new HistoryEntry(timestamp, _new.ObjectType, _new.Id);
            baseObjectHistoryEntry.Version = _version;
            var user = UserDataManager.GetUserInfo(_userId, false);
            // The user is looked up again by id, and a user Id of 0 is stored as no user (null).
            baseObjectHistoryEntry.UserId = user.Id != 0 ? user.Id : (int?) null;
            return baseObjectHistoryEntry;
        }
        /// <summary>
        /// The timestamp is the plan's LastModified. Editor 12 with no behalf editor gives UserId
        /// 12 and SystemChange false. Editor 0 gives a null UserId and SystemChange true. Any
        /// non-zero behalf editor, say 30, replaces UserId with 30 and forces SystemChange true.
        /// </summary>
        private static HistoryEntry CreateEmptyHistoryEntryProjectPlan(int _userId, int _behalfEditorId, ProjectPlan _new, int _version)
        {
            var projectPlanHistoryEntry = new HistoryEntry(_new.LastModified, ObjectType.ProjectPlan, _new.Id);
            projectPlanHistoryEntry.Version = _version;
            projectPlanHistoryEntry.UserId = (_userId != 0) ? _userId : (int?)null;
            projectPlanHistoryEntry.SystemChange = (projectPlanHistoryEntry.UserId == null);
            if (_behalfEditorId != 0)
            {
                projectPlanHistoryEntry.UserId = _behalfEditorId;
                projectPlanHistoryEntry.SystemChange = true;
            }
            return projectPlanHistoryEntry;
        }

        /// <summary>
        /// Records one dependency element on object A, naming participant B, the operation and the
        /// old and new dependency types, then saves the entry and notifies synchronization.
        /// </summary>
        public static HistoryEntry CreateHistoryEntryForAddedDependency(int _userId, aquaThinBaseObject _objectA, DependencyOperation _operation, string _participantB, DependencyType? _oldType, DependencyType? _newType, bool _newTypeReversed)
        {
            var requHistoryEntry = CreateEmptyHistoryEntryBaseObject(_userId, _objectA, _objectA.Version, DateTime.Now);
            var elements = new List<HistoryEntryElement>();
            var histElement = new HistoryDependencyChanged(_operation, _objectA.Id, _objectA.FullName, _participantB, _oldType, _newType, _newTypeReversed);
            elements.Add(histElement);
            requHistoryEntry.ChangedElements = elements;
            DataAccess.HistoryDataManager.SaveHistoryEntry(requHistoryEntry);
            if (requHistoryEntry.Id != 0)
            {
                ServerProjectPlanItemSynchronizationManager.ItemChanged(requHistoryEntry);
            }
            return requHistoryEntry;
        }

        /// <summary>
        /// Saves the full creation history, passing the caller's visible fields and custom name
        /// mapping through so they need not be looked up again.
        /// </summary>
        public static void CreateHistoryEntryForCreatedBaseObject(int _userId, aquaThinBaseObject _object, HashSet<string> visibleFields = null, Dictionary<string, string> customFieldNameMapping = null)
        {
            HistoryEntry objectHistoryEntry = CalculateHistoryEntryForCreatedBaseObject(_userId, _object, visibleFields: visibleFields, customFieldNameMapping: customFieldNameMapping);
            DataAccess.HistoryDataManager.SaveHistoryEntry(objectHistoryEntry);
            if (objectHistoryEntry.Id != 0)
            {
                ServerProjectPlanItemSynchronizationManager.ItemChanged(objectHistoryEntry);
            }
        }

        public static void CreateHistoryEntryForCreatedProjectPlan(int _userId, ProjectPlan _plan)
        {
            var historyEntry = CalculateHistoryEntryForCreatedProjectPlan(_userId, _plan);
            DataAccess.HistoryDataManager.SaveHistoryEntry(historyEntry);
            if (historyEntry.Id != 0)
            {
                ServerProjectPlanItemSynchronizationManager.ItemChanged(historyEntry);
            }
        }

        /// <summary>
        /// Explicit interface member that lets callers holding IServerHistoryManager reach the
        /// static copy method.
        /// </summary>
        void IServerHistoryManager.CreateHistoryEntryForCopiedBaseObject(int editorId, aquaBaseObject target, aquaBaseObject source)
        {
            CreateHistoryEntryForCopiedBaseObject(editorId, target, source);
        }

        /// <summary>
        /// Saves without notifying project-plan synchronization, unlike the created and modified
        /// cases.
        /// </summary>
        public static void CreateHistoryEntryForCopiedBaseObject(int _editorId, aquaBaseObject _target, aquaBaseObject _source)
        {
            var history = CalculateHistoryEntryForCopiedBaseObject(_editorId, _target, _source);
            HistoryDataManager.SaveHistoryEntry(history);
        }

        public static void CreateHistoryEntryForNewVersionCreatedBaseObject(int _editorId, aquaBaseObject _target, aquaBaseObject _source)
        {
            var history = CalculateHistoryEntryForNewVersionCreatedBaseObject(_editorId, _target, _source);
            HistoryDataManager.SaveHistoryEntry(history);
        }

        public static void CreateHistoryEntryForCopiedProjectPlan(int _editorId, ProjectPlan _target, ProjectPlan _source)
        {
            var planHistory = CalculateHistoryEntryForCopiedProjectPlan(_editorId, _target, _source);
            DataAccess.HistoryDataManager.SaveHistoryEntry(planHistory);
        }

        public static void CreateHistoryEntryForMovedBaseObject(int _editorId, aquaBaseObject _item, ProjectFolderHolder _targetLocation)
        {
            var movedHistoryEntry = CalculateHistoryEntryForMovedBaseObject(_editorId, _item, _targetLocation);
            DataAccess.HistoryDataManager.SaveHistoryEntry(movedHistoryEntry);
        }

        /// <summary>
        /// Removes every history entry for the object. Synchronization queue items that reference
        /// an entry are deleted before the entry itself, so no queue item is left pointing at a
        /// deleted entry.
        /// </summary>
        public static void DeleteHistoryEntries(int _id, ObjectType _type)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            foreach (var existingEntry in session.CreateCriteria(typeof(HistoryEntry))
                .Add(Restrictions.Eq("ObjectId", _id))
                .Add(Restrictions.Eq("ObjectType", _type))
                .List<HistoryEntry>())
            {
                session.QueryOver<ProjectPlanSynchronizationQueueItem>()
                       .Where(a => a.HistoryEntryId == existingEntry.Id)
                       .List().ToList()
                       .ForEach(a => session.Delete(a));
                session.Delete(existingEntry);
            }
        }

        /// <summary>
        /// Added and removed users are recorded by full name as separate CC lists. The entry is
        /// saved even when both lists are empty and it has no elements.
        /// </summary>
        public static HistoryEntry CreateHistoryEntryForChangedCCList(int _savingUser, aquaThinBaseObject _object, List<int> _usersAdded, List<int> _usersRemoved)
        {
            var requHistoryEntry = CreateEmptyHistoryEntryBaseObject(_savingUser, _object, _object.Version, DateTime.Now);
            var elements = new List<HistoryEntryElement>();
            if (_usersAdded.Count > 0)
            {
                var histElement = new HistoryListValuesChanged(GetUserFullNames(_usersAdded), HistoryListValuesChangedType.CCAdded, "CC");
                elements.Add(histElement);
            }
            if (_usersRemoved.Count > 0)
            {
                var histElement = new HistoryListValuesChanged(GetUserFullNames(_usersRemoved), HistoryListValuesChangedType.CCRemoved, "CC");
                elements.Add(histElement);
            }
            requHistoryEntry.ChangedElements = elements;
            DataAccess.HistoryDataManager.SaveHistoryEntry(requHistoryEntry);
            return requHistoryEntry;
        }

        public static HistoryEntry CreateHistoryEntryForAddedPost(int _editorId, aquaThinBaseObject _baseObject, Post _post)
        {
            return CreateHistoryEntryForPost(_editorId, _baseObject, _post, HistoryPostChangedEvent.Added);
        }
        public static HistoryEntry CreateHistoryEntryForModifiedPost(int _editorId, aquaThinBaseObject _baseObject, Post _post)
        {
            return CreateHistoryEntryForPost(_editorId, _baseObject, _post, HistoryPostChangedEvent.Edited);
        }
        public static HistoryEntry CreateHistoryEntryForDeletedPost(int _editorId, aquaThinBaseObject _baseObject, Post _post)
        {
            return CreateHistoryEntryForPost(_editorId, _baseObject, _post, HistoryPostChangedEvent.Removed);
        }

        /// <summary>
        /// One post element carries the full content, a truncated plain-text form and the full
        /// names of mentioned users, or an empty list when Mentions is null. The entry is saved
        /// here.
        /// </summary>
        private static HistoryEntry CreateHistoryEntryForPost(int _editorId, aquaThinBaseObject _baseObject, Post _post, HistoryPostChangedEvent _eventType)
        {
            var requHistoryEntry = CreateEmptyHistoryEntryBaseObject(_editorId, _baseObject, _baseObject.Version, DateTime.Now);
            requHistoryEntry.ChangedElements = new List<HistoryEntryElement>();
            var histElement = new HistoryPostChanged()
            {
                PostNumber = _post.PostNumber,
                EventType = _eventType,
                Content = _post.Content,
                ShortContent = StringUtils.TruncatePlainTextContent(_post.ContentPlainText),
                MentionedUsers = (_post.Mentions != null) ? GetUserFullNames(_post.Mentions.Select(m => m.User.Id).ToList()) : new List<string>()
            };
            requHistoryEntry.ChangedElements.Add(histElement);
            DataAccess.HistoryDataManager.SaveHistoryEntry(requHistoryEntry);
            return requHistoryEntry;
        }

        /// <summary>
        /// Looks up each id separately, keeping order and repeating duplicates.
        /// </summary>
        private static List<string> GetUserFullNames(List<int> _userIds)
        {
            var fullNameList = new List<string>();
            foreach (var userId in _userIds)
            {
                var user = UserDataManager.GetUserInfo(userId, false);
                fullNameList.Add(user.FullName);
            }
            return fullNameList;
        }

        /// <summary>
        /// A resolved error is recorded with event Resolved and no message, and an open error with
        /// event Occured and its message. The entry is returned without being saved.
        /// </summary>
        public static HistoryEntry CreateHistoryEntryForSyncError(int _editorId, aquaThinBaseObject _baseObject, String _syncModuleType, int? _syncModuleId, String _syncModuleName, String _errorMessage, bool _resolved, bool _isPushError, bool _isAutoMergeError)
        {
            var requHistoryEntry = CreateEmptyHistoryEntryBaseObject(_editorId, _baseObject, _baseObject.Version, DateTime.Now);
            requHistoryEntry.ChangedElements = new List<HistoryEntryElement>();
            var histElement = new HistorySyncError()
            {
                SyncModuleId = _syncModuleId,
                SyncModuleName = _syncModuleName,
                SyncModuleType = _syncModuleType,

                IsPushError = _isPushError,
                IsAutoMergeError = _isAutoMergeError,

                ErrorMessage = (_resolved ? null : _errorMessage),
                EventType = (_resolved ? HistorySyncErrorEvent.Resolved : HistorySyncErrorEvent.Occured)
            };
            requHistoryEntry.ChangedElements.Add(histElement);
            return requHistoryEntry;
        }
        /// <summary>
        /// The entry records the migration's system info and history file id. Its timestamp comes
        /// from the object's own dates, and it is returned without being saved.
        /// </summary>
        public static HistoryEntry CreateHistoryEntryForMigration(int _editorId, aquaThinBaseObject _baseObject, String _systemInfo, Int32? _historyFileId)
        {
            var requHistoryEntry = CreateEmptyHistoryEntryBaseObject(_editorId, _baseObject, _baseObject.Version);
            requHistoryEntry.ChangedElements = new List<HistoryEntryElement>();
            var histElement = new HistoryObjectMigrated()
            {
                SystemInfo = _systemInfo,
                HistoryFileId = _historyFileId
            };
            requHistoryEntry.ChangedElements.Add(histElement);
            return requHistoryEntry;
        }
    }
}
