/*
 * Server-side operations on requirements and their parent/child hierarchy: saving a requirement
 * together with its subrequirements, deleting, separating, reparenting, rearranging, copying
 * hierarchies, and reading subrequirements with their edit status. Changes go through the current
 * NHibernate session, and edit locks are checked, started or released through
 * BaseObjectLockingManager. History entries are computed around each change and saved with
 * HistoryDataManager, and ServerProjectPlanItemSynchronizationManager.ItemChanged is called only
 * for entries that end up with a non-zero id. After a structural change,
 * RequirementDataManager.RecalculateRequirementHierarchyStatus is run on the moved items and on
 * their old and new parents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using NHibernate;

using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.DI;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Interfaces;
using aqua.Dto.Requirements;
using aqua.Dto.RightsManagement;
using aqua.Dto.Util;
using aqua.Exceptions;
using aqua.Dto.Tree;
using aqua.Dto.Log;
using aqua.Utils;
using aqua.Dto.History;
using aqua.Dto.Relations;

using NHibernate.SqlCommand;

using ObjectNotFoundException = aqua.Exceptions.ObjectNotFoundException;
using ObjectDeletedException = aqua.Exceptions.ObjectDeletedException;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Only SaveRequirementReacquire, SaveRequirement and GetRequirementById use instance state;
    /// most hierarchy operations are static and work only through static data managers and the
    /// current session.
    /// </summary>
    public class ServerRequirementManager : IServerRequirementManager, IConfigurableService
    {
        /// <summary>
        /// Not readonly because SetService can replace the instance supplied to the constructor.
        /// </summary>
        private IBaseObjectDataManager _baseObjectDataManager;

        private readonly IServerAttachmentManager _serverAttachmentManager;

        private readonly IServerRtfScreenShotHelper _serverRtfScreenShotHelper;

        /// <summary>
        /// The attachment manager and screenshot helper are used only by SaveRequirement; the base
        /// object data manager is used for custom order and reload checks.
        /// </summary>
        public ServerRequirementManager(IBaseObjectDataManager baseObjectDataManager, IServerAttachmentManager serverAttachmentManager, IServerRtfScreenShotHelper serverRtfScreenShotHelper)
        {
            _baseObjectDataManager = baseObjectDataManager;
            _serverAttachmentManager = serverAttachmentManager;
            _serverRtfScreenShotHelper = serverRtfScreenShotHelper;
        }

        #region IServerRequirementManager Members

        /// <summary>
        /// Saves the requirement with subrequirements.
        /// </summary>
        /// <param name="_requirement">The _requirement.</param>
        /// <param name="_finishEditMode">if set to <c>true</c> [_finish edit mode].</param>
        /// <param name="_subrequirements">The _subrequirements.</param>
        /// <param name="_subrequirementsToDelete">The _subrequirements to delete.</param>
        /// <param name="_saveHistory">if set to <c>true</c> [_save history].</param>
        /// <param name="_operationRights">The _operation rights.</param>
        /// <param name="_outRequirementId">The _out requirement id.</param>
        /// <param name="_outSubrequirementsIds">The _out subrequirements ids.</param>
        public void SaveRequirementWithSubrequirements(
            Requirement _requirement,
            bool _finishEditMode,
            IList<Requirement> _subrequirements,
            IList<Requirement> _subrequirementsToDelete,
            bool _saveHistory,
            UserRightsInProject _operationRights,
            out int _outRequirementId,
            out IList<int> _outSubrequirementsIds)
        {
            // Runs first, so the folder check comes before any snapshot is read or anything is
            // saved.
            ProjectDataManager.CheckExistenceOfProjectFolder(_requirement.ProjectFolderId);
            // Maps each existing id to a thin snapshot taken before saving; the after-save history
            // calculation compares against it. New items (Id 0) have no earlier state and are not
            // added.
            IDictionary<int, aquaThinBaseObject> oldData = new Dictionary<int, aquaThinBaseObject>();
            if (_requirement.Id != 0)
            {
                oldData.Add(_requirement.Id, BaseObjectDataManager.GetThinBaseObject(_requirement.Id));
            }

            if (_subrequirements != null)
            {
                foreach (Requirement subrequirement in _subrequirements)
                {
                    if (subrequirement.Id != 0)
                    {
                        // Dictionary.Add throws if the same id shows up twice, for example a
                        // subrequirement that repeats the main requirement's id.
                        oldData.Add(subrequirement.Id, BaseObjectDataManager.GetThinBaseObject(subrequirement.Id));
                    }
                }
            }

            IDictionary<int, HistoryEntry> historyEntries = null;
            // Entries are calculated before any save so they can see the stored state; when
            // _saveHistory is false historyEntries stays null and the after-save block is skipped.
            if (_saveHistory)
            {
                historyEntries = ServerHistoryManager.CalculateHistoryEntriesBeforeSaveRequirementWithSubrequirements(
                    _operationRights.UserId,
                    _requirement,
                    _subrequirements,
                    _subrequirementsToDelete);
            }

            // Maps each caller instance to the merged instance SaveRequirementReacquire returns,
            // so a subrequirement whose parent is still new can be pointed at the saved copy,
            // which has a real id.
            IDictionary<Requirement, Requirement> savedRequirements = new Dictionary<Requirement, Requirement>();

            // Only the main requirement honours _finishEditMode; every subrequirement is saved
            // with finishEditMode true.
            Requirement savedRequirement = SaveRequirementReacquire(_requirement, _finishEditMode, _operationRights.UserId, _operationRights.SessionId);
            _outRequirementId = savedRequirement.Id;
            savedRequirements.Add(_requirement, savedRequirement);

            IList<int> savedSubrequirementIds = null;
            if (_subrequirements != null)
            {
                savedSubrequirementIds = new List<int>();
                // List order matters: a subrequirement with a new parent must come after that
                // parent. Example: [A with parent _requirement, B with parent A], both new: A's
                // parent is already in the map, then A is added, so B resolves too; with B first
                // the map lookup fails and the exception below is thrown.
                foreach (Requirement requirement in _subrequirements)
                {
                    Requirement savedParent = requirement.Parent;
                    if (requirement.Parent.Id == 0)
                    {
                        if (!savedRequirements.ContainsKey(requirement.Parent))
                        {
                            throw new Exception("Unexpected error - parent not found in map");
                        }
                        // The parent is swapped for the merged copy only for this save and put
                        // back right after, so the caller's object graph keeps its original
                        // references.
                        requirement.Parent = savedRequirements[requirement.Parent];
                    }
                    savedRequirement = SaveRequirementReacquire(requirement, true, _operationRights.UserId, _operationRights.SessionId);
                    savedSubrequirementIds.Add(savedRequirement.Id);
                    
                    requirement.Parent = savedParent;
                    savedRequirements.Add(requirement, savedRequirement);
                }
            }

            if (_subrequirementsToDelete != null)
            {
                foreach (Requirement subrequirement in _subrequirementsToDelete)
                {
                    // Rights are checked one item at a time; an unauthorised item throws after the
                    // items before it in the list have already been deleted.
                    PermissionCheckResult deleteRightResult = _operationRights.AllowDeleteItem(subrequirement);
                    if (deleteRightResult != PermissionCheckResult.Authorised)
                    {
                        throw new PermissionException(deleteRightResult);
                    }

                    // The edit lock is released before the item is moved to the recycle bin
                    // (moveToRecycleBin true, project folder kept).
                    new BaseObjectLockingManager().FinishEditMode(subrequirement.Id, _operationRights.SessionId, _operationRights.UserId);
                    DeleteRequirement(subrequirement.Id, true, false, _operationRights.UserId);
                }
            }

            if (_saveHistory)
            {
                // Gets the merged objects, the entries calculated before the save and the old
                // snapshots, so it can fill in what changed.
                ServerHistoryManager.CalculateHistoryEntriesAfterSaveRequirementWithSubrequirements(
                    _operationRights.UserId,
                    savedRequirements,
                    historyEntries,
                    oldData,
                    null,
                    null);

                foreach (HistoryEntry entry in historyEntries.Values)
                {
                    // Entries whose object was saved here take that object's LastModifiedDateTime
                    // as their time stamp; other entries, such as those for deleted items, keep
                    // their own.
                    Requirement requirement = savedRequirements.Values.FirstOrDefault(rqf => rqf.Id == entry.ObjectId);
                    if (requirement != null)
                    {
                        entry.TimeStamp = requirement.LastModifiedDateTime.Value;
                    }
                    HistoryDataManager.SaveHistoryEntry(entry);
                    // A non-zero id after saving is taken as the sign that the entry was stored;
                    // only then is the plan item synchronisation told about it.
                    if (entry.Id != 0)
                    {
                        ServerProjectPlanItemSynchronizationManager.ItemChanged(entry);
                    }
                }
            }

            // Status is recalculated for every saved item, then for the main requirement's parent,
            // which can gain or lose a child through this save.
            foreach (Requirement requirement in savedRequirements.Values)
            {
                RequirementDataManager.RecalculateRequirementHierarchyStatus(requirement.Id);
            }

            if (_requirement.Parent != null)
            {
                RequirementDataManager.RecalculateRequirementHierarchyStatus(_requirement.Parent.Id);
            }

            // Null when _subrequirements was null, otherwise the saved ids in the same order as
            // the input list.
            _outSubrequirementsIds = savedSubrequirementIds;
        }
        #endregion IServerRequirementManager Members

        #region Public

        /// <summary>
        /// Deletes the requirement from structure.
        /// </summary>
        /// <param name="_requirementId">The requirement id.</param>
        /// <param name="_moveToRecycleBin">if set to <c>true</c> [move to recycle bin].</param>
        /// <param name="_moveToProjectRoot">if set to <c>true</c> [move to project root].</param>
        /// <param name="_editorId">The editor id.</param>
        public static void DeleteRequirementFromStructure(int _requirementId, bool _moveToRecycleBin, bool _moveToProjectRoot, int _editorId)
        {
            // The order matters: children are detached first, siblings are renumbered, the
            // parent's history is written, then the item is deleted, its relations are removed and
            // the parent's status is recalculated.
            Requirement requirement = RequirementDataManager.GetRequirementById(_requirementId);

            MakeChildrenTopRequirements(_requirementId, _editorId);

            // Captured before DeleteRequirement runs, because the recycle-bin path sets Parent to
            // null and the id would otherwise be lost for the final recalculation.
            int requirementParentId = requirement.Parent != null ? requirement.Parent.Id : 0;

            if (requirementParentId != 0)
            {
                // Closes the gap left by this item. Example: siblings at positions 0,1,2 with this
                // one at 1 end up at 0 and 1.
                ReEnumerateChildren(requirement.Parent.Id, _requirementId);

                // A RequirementLazyLoadProxy parent is replaced by the object EvictAndReGet
                // returns for the same id before it is given to the history calculation.
                if (requirement.Parent != null && requirement.Parent is RequirementLazyLoadProxy)
                {
                    requirement.Parent =
                        NHibernateHelper.EvictAndReGet(NHibernateHelper.GetCurrentSession(), requirement.Parent, requirement.Parent.Id);
                }

                HistoryEntry historyEntry = ServerHistoryManager.CalculateHistoryEntryForParentRequirementLoosingChild(
                    _editorId,
                    requirement.Parent,
                    requirement);

                HistoryDataManager.SaveHistoryEntry(historyEntry);
                if (historyEntry.Id != 0)
                {
                    ServerProjectPlanItemSynchronizationManager.ItemChanged(historyEntry);
                }
            }

            DeleteRequirement(_requirementId, _moveToRecycleBin, _moveToProjectRoot, _editorId);

            // Relations are keyed by the item type and the id as a string.
            RelationDataManager.DeleteRelationOnItemRemoval(RelationItemType.Requirement, _requirementId.ToString());

            if (requirementParentId != 0)
            {
                RequirementDataManager.RecalculateRequirementHierarchyStatus(requirementParentId);
            }
        }

        /// <summary>
        /// Deletes the requirement.
        /// </summary>
        /// <param name="_requirementId">The requirement id.</param>
        /// <param name="_moveToRecycleBin">if set to <c>true</c> [move to recycle bin].</param>
        /// <param name="_moveToProjectRoot">if set to <c>true</c> [move to project root].</param>
        /// <param name="_editorId">The editor id.</param>
        public static void DeleteRequirement(int _requirementId, bool _moveToRecycleBin, bool _moveToProjectRoot, int _editorId)
        {
            // An operation log entry is written for both the recycle-bin path and the permanent
            // path, before either one runs.
            Requirement requirement = NHibernateHelper.GetCurrentSession().Get<Requirement>(_requirementId);
            var project = ProjectCache.Instance.GetProjectById(requirement.ProjectId, ProjectContainers.ProjectContainer_None);
            ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectItemDelete(ServerOperationLogManager.LogUserResolver, project.CustomerId, requirement, project.Name));

            if (_moveToRecycleBin)
            {
                // Merge returns the session's persistent instance, so the flags set below go to
                // that instance and not to the one that was loaded.
                requirement = NHibernateHelper.GetCurrentSession().Merge(requirement);
                requirement.InRecycleBin = true;
                requirement.Sprint = null;
                // The folder is reset to 0 only on request; otherwise the item keeps its folder
                // while in the recycle bin.
                if (_moveToProjectRoot)
                {
                    requirement.ProjectFolderId = 0;
                }
                // The item leaves the tree entirely: no parent, position 0, Independent. Its own
                // children are not touched here; DeleteRequirementFromStructure detaches them
                // first.
                requirement.Parent = null;
                requirement.ChildPosition = 0;
                requirement.HierarchyStatus = HierarchyStatus.Independent;

                User user = UserDataManager.GetUserInfo(_editorId);
                requirement.OnSave(user);

                ServerDependencyManager.RecalculateDependenciesForObject(requirement);

                // false marks a move to the recycle bin; the permanent path below passes true.
                ServerNotificationManager.NotifyBaseObjectDeleted(requirement, _editorId, false);
                ServerSimpleHistoryManager.SaveItemSimpleHistory(null, requirement);
            }
            else
            {
                //! Now history is only cleared upon a permanent deletion of the object. See ServerRecycleBinManager.
                //! It is not cleared when an object is moved to the recycle bin (see above).
                ServerHistoryManager.DeleteHistoryEntries(_requirementId, ObjectType.Requirement);

                // Permanent deletion removes history, dependencies and mind maps, notifies, and
                // deletes the entity from the session last.
                ServerDependencyManager.DeleteDependenciesForObject(_requirementId);

                ServerNotificationManager.NotifyBaseObjectDeleted(requirement, _editorId, true);

                MindMapDataManager.DeleteMindMaps(requirement);
                NHibernateHelper.GetCurrentSession().Delete(requirement);
            }
        }

        /// <summary>
        /// Saves the requirement reacquire.
        /// </summary>
        /// <param name="_requirement">The requirement.</param>
        /// <param name="_finishEditMode">if set to <c>true</c> [finish edit mode].</param>
        /// <param name="_userId">The user id.</param>
        /// <param name="_sessionId">The session id.</param>
        /// <returns></returns>
        public Requirement SaveRequirementReacquire(Requirement _requirement, bool _finishEditMode, int _userId, string _sessionId, bool batchImport = false)
        {
            // Saves once; when the edit lock has expired and the stored item is unchanged, it
            // takes a new lock and saves a second time.
            try
            {
                return SaveRequirement(_requirement, _finishEditMode, _userId, _sessionId, batchImport);
            }
            catch (ObjectLockedException)
            {
                throw;
            }
            catch (ObjectNotFoundException)
            {
                throw;
            }
            catch (ObjectLockExpiredException)
            {
                // Compares the stored version with the caller's. Example: caller holds Version 5
                // and storage still has 5, so nobody saved after the lock lapsed and the save is
                // retried; storage has 6, so ObjectModifiedInBetweenException is thrown.
                if (RequirementDataManager.GetRequirementById(_requirement.Id).Version == _requirement.Version)
                {
                    new BaseObjectLockingManager().StartEditMode(_requirement.Id, _sessionId, _userId);

                    // The retry is not wrapped, so a second failure goes straight to the caller.
                    return SaveRequirement(_requirement, _finishEditMode, _userId, _sessionId, batchImport);
                }
                else
                {
                    throw new ObjectModifiedInBetweenException("Object " + _requirement.Id + " has been modified in between.");
                }
            }
        }

        /// <summary>
        /// Saves the requirement.
        /// </summary>
        /// <param name="_requirement">The requirement.</param>
        /// <param name="_finishEditMode">if set to <c>true</c> [_finish edit mode].</param>
        /// <param name="_userId"></param>
        /// <param name="_sessionId"></param>
        /// <returns></returns>
        private Requirement SaveRequirement(Requirement _requirement, bool _finishEditMode, int _userId, string _sessionId, bool batchImport = false)
        {
            // OnSave and the screenshot and hosted-file steps run before the merge, so the merged
            // state includes what they change.
            User user = UserDataManager.GetUserInfo(_userId);
            _requirement.OnSave(user);
            _serverAttachmentManager.SaveScreenShotAttachments(_requirement.ScreenShots);
            _serverRtfScreenShotHelper.RemoveLocalScreenShotIds(_requirement, _requirement.ScreenShots);
            _serverAttachmentManager.SaveHostedFiles(_requirement);

            // Decided before the merge, which gives a new requirement its id.
            bool newRequirement = _requirement.Id == 0;

            if (!newRequirement)
            {
                // cleanup files in case of a preexisting object - to prevent the issue with attachments no longer being properly bound to the object
                _serverAttachmentManager.CleanupHostedFiles(_requirement);

                if (_finishEditMode)
                {
                    new BaseObjectLockingManager().FinishEditMode(_requirement.Id, _sessionId, _userId);
                }
                else
                {
                    new BaseObjectLockingManager().CheckEditMode(_requirement.Id, _sessionId, _userId);
                }
                // The dependency and test coverage flags are recalculated from stored data only
                // for existing ids; a new item has no id yet to look them up by.
                DependencyHelper depHelper = new DependencyHelper(NHibernateHelper.GetCurrentSession());
                _requirement.HasDependency = depHelper.CalculateHasDependencyOnObjectSave(_requirement.Id);
                _requirement.HasTestCoverage = depHelper.CalculateHasTestCoverage(_requirement.Id);
            }
            else
            {
                _requirement.CustomOrder = _baseObjectDataManager.GetNextPossibleCustomOrder();
            }

            _requirement.HasAttachment = _requirement.AttachedFiles != null && _requirement.AttachedFiles.Count > 0;
            // Only the first mind map counts. Example: one map with zero objects gives false; one
            // map with objects that is not IsEmpty gives true.
            _requirement.HasMindMap = _requirement.MindMaps != null && _requirement.MindMaps.Count > 0 && _requirement.MindMaps[0].Objects.Count > 0 && !_requirement.MindMaps[0].IsEmpty;

            // Reassigned so the returned object and every step below use the persistent instance,
            // which carries the id assigned to a new item.
            _requirement = NHibernateHelper.GetCurrentSession().Merge(_requirement);

            _serverAttachmentManager.LinkImagesFromBaseObject(_requirement);

            if (newRequirement)
            {
                // Batch imports skip the creation notification but still write simple history.
                if (!batchImport)
                {
                    ServerNotificationManager.NotifyBaseObjectCreated(_requirement, _userId);
                }

                ServerSimpleHistoryManager.SaveItemSimpleHistory(null, _requirement);
            }

            // A new item saved without finishing edit mode is locked for the caller right away, so
            // a later save can pass CheckEditMode.
            if (newRequirement && !_finishEditMode)
            {
                new BaseObjectLockingManager().StartEditMode(_requirement.Id, _sessionId, _userId);
            }

            return _requirement;
        }

        /// <summary>
        /// Sets the parent requirement.
        /// </summary>
        /// <param name="_requirementIds">The requirement ids.</param>
        /// <param name="_parentRequirementId">The parent requirement ids.</param>
        /// <param name="_editorId">The editor id.</param>
        public static void SetParentRequirement(List<int> _requirementIds, int _parentRequirementId, int _editorId)
        {
            // All ids are checked before any change: the parent must not be in the recycle bin, no
            // child may be in the recycle bin, and no child may hold any lock, the caller's own
            // included. Recycled items are reported before locked ones.
            Requirement parent = RequirementDataManager.GetRequirementById(_parentRequirementId);
            // Read once; moved children are appended in list order. Example: last position 3 and
            // ids [7, 9] give 7 position 4 and 9 position 5. Children already under this parent
            // are skipped and take no position.
            int lastChildPosition = RequirementDataManager.GetLastChildPosition(_parentRequirementId);

            if (parent.InRecycleBin)
            {
                throw new ObjectDeletedException("Requirement is deleted and can not be locked.");
            }

            List<ObjectUserHolder> lockedObjectsList = new List<ObjectUserHolder>();
            var recycledObjects = new List<aquaThinBaseObject>();
            foreach (int requirementId in _requirementIds)
            {
                aquaThinBaseObject obj = ServerBaseObjectManager.GetThinBaseObject(requirementId);
                if (obj.InRecycleBin)
                {
                    recycledObjects.Add(obj);
                }
                
                var @lock = new BaseObjectLockingManager().GetExistingLock(requirementId);
                if (@lock != null)
                {
                    lockedObjectsList.Add(new ObjectUserHolder(ServerBaseObjectManager.GetThinBaseObject(requirementId), @lock.Owner));
                }
            }

            if (recycledObjects.Count > 0)
            {
                throw new BatchOperationException("Objects recycled",
                    lockedObjects: null, forbiddenObjects: null, recycledObjects: recycledObjects);
            }

            if (lockedObjectsList.Count > 0)
            {
                throw new BatchOperationException("Objects locked", lockedObjects: lockedObjectsList);
            }


            foreach (int requirementId in _requirementIds)
            {
                Requirement req = RequirementDataManager.GetRequirementById(requirementId);
                if (req.Parent != null && req.Parent is RequirementLazyLoadProxy)
                {
                    req.Parent = NHibernateHelper.EvictAndReGet<Requirement>(NHibernateHelper.GetCurrentSession(), req.Parent, req.Parent.Id);
                }

                // Blocks cycles: the new parent must not be the child itself or any of its
                // descendants. Example: A above B above C; making A a child of C throws because C
                // is in A's subtree.
                if (requirementId == _parentRequirementId)
                {
                    throw new RequirementHierarchyException(RequirementHierarchyExceptionType.ParentRequirementUsedAsChildRequirement);
                }

                int[] allSubRequirementsIds = RequirementDataManager.GetAllSubrequirementsIds(requirementId).ToArray();
                foreach (int subRequirementId in allSubRequirementsIds)
                {
                    if (_parentRequirementId == subRequirementId)
                    {
                        throw new RequirementHierarchyException(RequirementHierarchyExceptionType.ParentRequirementUsedAsChildRequirement);
                    }
                }

                User user = UserDataManager.GetUserInfo(_editorId);
                // Kept so the old parent's loss of the child can be recorded and its status
                // recalculated.
                Requirement oldParent = req.Parent;
                if (req.Parent == null || req.Parent.Id != _parentRequirementId)
                {
                    new BaseObjectLockingManager().IsObjectEditModeFree(req.Id);

                    req.Parent = parent;
                    req.ChildPosition = lastChildPosition + 1;
                    req.OnSave(user);

                    // Describes the moved item itself: one that already had subrequirements
                    // becomes Mixed (child with children), otherwise HasNoSubrequirement.
                    if (req.HierarchyStatus == HierarchyStatus.Mixed || req.HierarchyStatus == HierarchyStatus.HasSubrequirement)
                    {
                        req.HierarchyStatus = HierarchyStatus.Mixed;
                    }
                    else
                    {
                        req.HierarchyStatus = HierarchyStatus.HasNoSubrequirement;
                    }

                    // Up to three entries are written: the child's parent change, the new parent
                    // gaining a child, and the old parent losing one when there was an old parent.
                    HistoryEntry historyEntry =
                        ServerHistoryManager.CalculateHistoryEntryForNewParentForRequirement(_editorId, req, oldParent);

                    HistoryDataManager.SaveHistoryEntry(historyEntry);
                    if (historyEntry.Id != 0)
                    {
                        ServerProjectPlanItemSynchronizationManager.ItemChanged(historyEntry);
                    }

                    historyEntry = ServerHistoryManager.CalculateHistoryEntryForParentRequirementGettingChild(_editorId, req.Parent, req);

                    HistoryDataManager.SaveHistoryEntry(historyEntry);
                    if (historyEntry.Id != 0)
                    {
                        ServerProjectPlanItemSynchronizationManager.ItemChanged(historyEntry);
                    }

                    if (oldParent != null)
                    {
                        historyEntry = ServerHistoryManager.CalculateHistoryEntryForParentRequirementLoosingChild(_editorId, oldParent, req);

                        HistoryDataManager.SaveHistoryEntry(historyEntry);
                        if (historyEntry.Id != 0)
                        {
                            ServerProjectPlanItemSynchronizationManager.ItemChanged(historyEntry);
                        }
                    }

                    // Saved and flushed for each child before the old parent's status is
                    // recalculated.
                    NHibernateHelper.GetCurrentSession().SaveOrUpdate(req);
                    NHibernateHelper.GetCurrentSession().Flush();

                    if (oldParent != null)
                    {
                        RequirementDataManager.RecalculateRequirementHierarchyStatus(oldParent.Id);
                    }
                    ++lastChildPosition;
                }
            }

            // The new parent is recalculated once, after all children have been moved.
            RequirementDataManager.RecalculateRequirementHierarchyStatus(parent.Id);
        }

        /// <summary>
        /// Re-enumerates all children of particular parent
        /// So that they have a consistent order
        /// </summary>
        /// <param name="_parentRequirementId">The parent requirement id.</param>
        /// <param name="_requirementToIgnore">Requirement to ignore</param>
        private static void ReEnumerateChildren(int _parentRequirementId, int _requirementToIgnore)
        {
            // Gives the remaining children positions 0, 1, 2 … in the order the ids are returned,
            // skipping _requirementToIgnore. Example: children [4, 5, 6] ignoring 5 give 4
            // position 0 and 6 position 1.
            IList<int> children = RequirementDataManager.GetDirectSubrequirementsIds(_parentRequirementId);

            // nothing to do
            if (children == null || children.Count == 0)
                return;

            int counter = 0;
            foreach (int child in children)
            {
                if (child != _requirementToIgnore)
                {
                    int goodChildPosition = counter++;
                    Requirement childRequirement = RequirementDataManager.GetRequirementById(child);
                    // Only positions that actually change are checked with IsObjectEditModeFree
                    // and written.
                    if (childRequirement.ChildPosition != goodChildPosition)
                    {
                        new BaseObjectLockingManager().IsObjectEditModeFree(child);
                        childRequirement.ChildPosition = goodChildPosition;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the children (one level) top requirements - to use when deleting parent
        /// </summary>
        /// <param name="_parentRequirementId">The parent requirement id.</param>
        /// <param name="_editorId">The editor id.</param>
        private static void MakeChildrenTopRequirements(int _parentRequirementId, int _editorId)
        {
            // Each direct child becomes a top-level item; grandchildren stay under their own
            // parent.
            IList<int> children = RequirementDataManager.GetDirectSubrequirementsIds(_parentRequirementId);

            // nothing to do
            if (children == null || children.Count == 0)
                return;

            foreach (int child in children)
            {
                new BaseObjectLockingManager().IsObjectEditModeFree(child);
                Requirement childRequirement = RequirementDataManager.GetRequirementById(child);

                // The history entry is calculated before the child is changed, so it sees the
                // parent that is about to be removed.
                HistoryEntry historyEntry = ServerHistoryManager.CalculateHistoryEntryForSeparatedRequirement(_editorId, childRequirement);

                childRequirement.ChildPosition = 0;
                childRequirement.Parent = null;
                // A child that was Mixed keeps its own children and becomes HasSubrequirement; any
                // other status becomes Independent.
                if (childRequirement.HierarchyStatus == HierarchyStatus.Mixed)
                {
                    childRequirement.HierarchyStatus = HierarchyStatus.HasSubrequirement;
                }
                else
                {
                    childRequirement.HierarchyStatus = HierarchyStatus.Independent;
                }
                User user = UserDataManager.GetUserInfo(_editorId);
                childRequirement.OnSave(user);

                // The entry is time-stamped with the modification time OnSave just set.
                historyEntry.TimeStamp = childRequirement.LastModifiedDateTime.Value;
                HistoryDataManager.SaveHistoryEntry(historyEntry);
                if (historyEntry.Id != 0)
                {
                    ServerProjectPlanItemSynchronizationManager.ItemChanged(historyEntry);
                }
            }
        }

        /// <summary>
        /// Gets the subrequirements.
        /// </summary>
        /// <param name="_parentRequirementId">The parent requirement id.</param>
        /// <param name="_startEditMode"></param>
        /// <param name="_userRights">The user rights.</param>
        /// <returns></returns>
        public static IList<Subrequirement> GetSubrequirements(int _parentRequirementId, bool _startEditMode, UserRightsInCustomer _userRights)
        {
            // Each entry carries the loaded requirement plus an edit status that tells the client
            // what it may do with it.
            IList<Subrequirement> subrequirements = new List<Subrequirement>();

            IList<Requirement> requirements = RequirementDataManager.GetAllSubrequirements(_parentRequirementId);
            foreach ( Requirement requirement in requirements )
            {
                // Notification info uses ServerRightsManager.GetCurrentUserID(), not
                // _userRights.UserId.
                NotificationDataManager.FetchNotificationInfo(requirement, ServerRightsManager.GetCurrentUserID());
                SynchronizationDataManager.FillSyncStatusForItem(requirement);

                // Forces the lazy screenshot collection to load while the session is still open.
                NHibernateUtil.Initialize(requirement.ScreenShots);

                Subrequirement subreq = new Subrequirement(requirement.Id, requirement.Name);
                subreq.Requirement = requirement;

                //useful to check the view rights, since we are interested in reading the content
                PermissionCheckResult viewRightsResult = _userRights.AllowViewContent(subreq.Requirement);

                // Status is chosen in this order: no view right gives CantBeRead; view but no save
                // right gives CantBeUpdated; an existing lock gives BeingModified with the lock
                // owner, even if the owner is the caller; no lock gives NotModified.
                if (viewRightsResult != PermissionCheckResult.Authorised)
                {
                    subreq.EditStatus = SubrequirementEditStatus.CantBeReadDueToReadPermission;
                }
                else
                {
                    PermissionCheckResult updateRightsResult = _userRights.AllowSaveItem(subreq.Requirement);

                    if (updateRightsResult != PermissionCheckResult.Authorised)
                    {
                        subreq.EditStatus = SubrequirementEditStatus.CantBeUpdatedDueToUpdatePermission;
                    }
                    else
                    {
                        aqua.BusinessLogic.ServerSide.Objects.ObjectLock objectLock = new BaseObjectLockingManager().GetExistingLock(requirement.Id);
                        if ( objectLock == null )
                        {
                            // A lock is started only when requested and only for items that are
                            // readable, savable and unlocked.
                            if (_startEditMode)
                            {
                                new BaseObjectLockingManager().StartEditMode(requirement.Id, _userRights.SessionId, _userRights.UserId);
                            }
                            subreq.EditStatus = SubrequirementEditStatus.NotModified;
                        }
                        else
                        {
                            subreq.EditStatus = SubrequirementEditStatus.BeingModified;
                            subreq.LockingUser = objectLock.Owner;
                        }
                    }
                }

                subrequirements.Add(subreq);
            }

            return subrequirements;
        }

        /// <summary>
        /// Separates the requirement.
        /// </summary>
        /// <param name="requirement">The requirement.</param>
        /// <param name="_editorId">The editor id.</param>
        public static void SeparateRequirement(Requirement requirement, int _editorId)
        {
            // No-op for a top-level item.
            if (requirement.Parent == null || requirement.Parent.Id == 0)
            {
                return;
            }
            // Captured before Parent is cleared below, for renumbering and recalculating the old
            // parent.
            int parentRequirementId = requirement.Parent.Id;

            if (requirement.Parent != null && requirement.Parent is RequirementLazyLoadProxy)
            {
                requirement.Parent = NHibernateHelper.EvictAndReGet(NHibernateHelper.GetCurrentSession(), requirement.Parent, requirement.Parent.Id);
            }

            // Both history entries are calculated while the parent is still set, so they can
            // record which parent was left.
            HistoryEntry historyEntry = ServerHistoryManager.CalculateHistoryEntryForSeparatedRequirement(_editorId, requirement);

            HistoryDataManager.SaveHistoryEntry(historyEntry);
            if (historyEntry.Id != 0)
            {
                ServerProjectPlanItemSynchronizationManager.ItemChanged(historyEntry);
            }

            historyEntry = ServerHistoryManager.CalculateHistoryEntryForParentRequirementLoosingChild(_editorId, requirement.Parent, requirement);

            HistoryDataManager.SaveHistoryEntry(historyEntry);
            if (historyEntry.Id != 0)
            {
                ServerProjectPlanItemSynchronizationManager.ItemChanged(historyEntry);
            }

            new BaseObjectLockingManager().IsObjectEditModeFree(requirement.Id);
            requirement.Parent = null;
            requirement.ChildPosition = 0;
            // Same status rule as in MakeChildrenTopRequirements: Mixed becomes HasSubrequirement,
            // anything else Independent.
            if (requirement.HierarchyStatus == HierarchyStatus.Mixed)
            {
                requirement.HierarchyStatus = HierarchyStatus.HasSubrequirement;
            }
            else
            {
                requirement.HierarchyStatus = HierarchyStatus.Independent;
            }

            // The former siblings are renumbered without this item, then the item is saved and the
            // old parent's status recalculated.
            ReEnumerateChildren(parentRequirementId, requirement.Id);

            NHibernateHelper.GetCurrentSession().SaveOrUpdate(requirement);
            RequirementDataManager.RecalculateRequirementHierarchyStatus(parentRequirementId);
        }

        /// <summary>
        /// Gets the requirement by id.
        /// </summary>
        /// <param name="_id">The _id.</param>
        /// <param name="_clientElementVersion">The client element version.</param>
        /// <param name="_clientElementDeprecated">if set to <c>true</c> [client element deprecated].</param>
        /// <param name="_currentUserId">The _current user id.</param>
        /// <returns></returns>
        public Requirement GetRequirementById(int _id, ExtendedVersion _clientElementVersion, out bool _clientElementDeprecated, int _currentUserId)
        {
            // NeedsBaseObjectReload sets _clientElementDeprecated; when it returns false the
            // client's copy is current and null is returned instead of the object.
            if (_baseObjectDataManager.NeedsBaseObjectReload(_id, _clientElementVersion, out _clientElementDeprecated))
            {
                Requirement req = RequirementDataManager.GetRequirementById(_id);
                if (req != null)
                {
                    // Screenshots are loaded only for a found item; the notification and
                    // sync-status calls below receive req whether or not it was found.
                    NHibernateUtil.Initialize(req.ScreenShots);
                }

                NotificationDataManager.FetchNotificationInfo(req, _currentUserId);
                SynchronizationDataManager.FillSyncStatusForItem(req);
                return req;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps only the requirement copies, casts them, and passes them to RecreateHierarchy
        /// under the same keys.
        /// </summary>
        public static void CopyHierarchy(IDictionary<int, aquaBaseObject> _copies, IDictionary<int, int> trgReqIdToParentSrcIds)
        {
            RecreateHierarchy(
                _copies.Where(pair => pair.Value.ObjectType == ObjectType.Requirement)
                    .Select(pair => new KeyValuePair<int, Requirement>(pair.Key, (Requirement)pair.Value)).
                    ToDictionary(pair => pair.Key, pair => pair.Value),
                trgReqIdToParentSrcIds);
        }

        /// <summary>
        /// _srcIdToRequirement maps source ids to copies; _trgReqIdToSrcParentId maps each copy's
        /// own id to its source's parent id. Example: source 10 under source 5, copies 110 and 105,
        /// map {110: 5}: copy 110 gets copy 105 as parent.
        /// </summary>
        public static void RecreateHierarchy(IDictionary<int, Requirement> _srcIdToRequirement, IDictionary<int, int> _trgReqIdToSrcParentId)
        {
            foreach (Requirement requirement in _srcIdToRequirement.Values)
            {
                int newParentId;
                if (_trgReqIdToSrcParentId.TryGetValue(requirement.Id, out newParentId))
                {
                    // When the source parent was not copied, the copy's Parent is cleared, but
                    // SaveOrUpdate is only called in the linked case.
                    if (_srcIdToRequirement.ContainsKey(newParentId))
                    {
                        requirement.Parent = _srcIdToRequirement[newParentId];
                        NHibernateHelper.GetCurrentSession().SaveOrUpdate(requirement);
                    }
                    else
                    {
                        requirement.Parent = null;
                    }
                }
            }

            // Status is recalculated for every copy, whether or not its parent changed.
            foreach (KeyValuePair<int, Requirement> requirement in _srcIdToRequirement)
            {
                RequirementDataManager.RecalculateRequirementHierarchyStatus(requirement.Value.Id);
            }
        }
        #endregion Public 


        #region Internal stuff

        
        /// <summary>
        /// Computes the requirement path from the root requirement to the specified requirement
        /// </summary>
        /// <param name="_requirementId">The requirement id.</param>
        /// <returns></returns>
        public static string ComputeRequirementPath(int _requirementId)
        {
            // The returned path is reversed and its formatted ids are joined with backslashes.
            // Example: elements returned as [C, B, A] give the ids of A\B\C.
            List<RequirementsTreeElement> path = new List<RequirementsTreeElement>(RequirementDataManager.GetRequirementsPathToTopLevel(_requirementId));
            path.Reverse();
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var reqElement in path)
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append("\\");
                }
                stringBuilder.Append(aquaThinBaseObject.FormatId(reqElement.Id, ObjectType.Requirement));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Rearranges the subrequirements.
        /// </summary>
        /// <param name="_requirementId">The root requirement id.</param>
        /// <param name="_subrequirements">The _subrequirements.</param>
        /// <param name="_ignoreOwnEditLocks">if set to <c>true</c> [_ignore own edit locks].</param>
        /// <param name="_userRights">The _user rights.</param>
        public static void RearrangeSubrequirements(int _requirementId, IList<RequirementHierarchyInfo> _subrequirements, bool _ignoreOwnEditLocks,
            UserRightsInCustomer _userRights)
        {
            // Only existing items may be moved; any new entry (Id 0) is rejected before anything
            // is loaded.
            bool anyToAdd = _subrequirements.Any(sr => sr.Id == 0);
            if (anyToAdd)
            {
                throw new ArgumentException("This method can only be used to rearrange existing sub requirements. New sub requirements must not be included");
            }

            IList<Requirement> currentSubrequirements;
            Requirement rootRequirement;
            User editorInfo;
            // Current data is loaded in its own scope, the snapshots in a read-only one; changes
            // are made later in a third scope.
            using (new ReadWriteSessionScope())
            {
                currentSubrequirements = RequirementDataManager.GetAllSubrequirements(_requirementId);
                rootRequirement = RequirementDataManager.GetRequirementById(_requirementId);
                editorInfo = UserDataManager.GetUserInfo(_userRights.UserId);
                ProjectDataManager.CheckExistenceOfProjectFolder(rootRequirement.ProjectFolderId);
            }
            IDictionary<int, aquaThinBaseObject> oldData;
            using (new ReadOnlySessionScope())
            {
                // Snapshots for the listed ids plus the root, for change notifications.
                // Dictionary.Add throws here if the root id is also in the list, before the
                // explicit root check below.
                oldData = BaseObjectDataManager.GetThinBaseObjects(_subrequirements.Select(sr => sr.Id).ToList()).ToDictionary(tbo => tbo.Id);
                oldData.Add(_requirementId, BaseObjectDataManager.GetThinBaseObject(_requirementId));
            }

            // Current subrequirements plus the root: the valid ids to move and the valid new
            // parents.
            Dictionary<int, Requirement> allReqs = currentSubrequirements.ToDictionary(sr => sr.Id);
            allReqs.Add(rootRequirement.Id, rootRequirement);
            List<Requirement> updatedRequirements = new List<Requirement>();
            List<aquaThinBaseObject> cantUpdateObjects = new List<aquaThinBaseObject>();
            List<ObjectUserHolder> lockedObjects = new List<ObjectUserHolder>();
            List<aquaThinBaseObject> recycledObjects = new List<aquaThinBaseObject>();
            HashSet<int> oldParentIds = new HashSet<int>();

            using (ReadWriteSessionScope sessionScope = new ReadWriteSessionScope())
            {
                foreach (RequirementHierarchyInfo newASubReqHierarchyInfo in _subrequirements)
                {
                    if (newASubReqHierarchyInfo.Id == _requirementId)
                    {
                        throw new ArgumentException("The root requirement must not be included in the subrequirements list");
                    }

                    if (!allReqs.ContainsKey(newASubReqHierarchyInfo.Id))
                    {
                        throw new ObjectNotFoundException(
                            string.Format("The requirement with id {0} does not exist", newASubReqHierarchyInfo.Id));
                    }

                    Requirement actualSubRequirement = allReqs[newASubReqHierarchyInfo.Id];
                    int actualParentId = actualSubRequirement.Parent != null ? actualSubRequirement.Parent.Id : 0;
                    // Items whose parent and position are unchanged are skipped entirely: no
                    // rights, lock or recycle-bin check.
                    if (actualSubRequirement.ChildPosition != newASubReqHierarchyInfo.ChildPosition ||
                        actualParentId != newASubReqHierarchyInfo.ParentId)
                    {
                        // Recycled items are never changed, but they are only reported when the
                        // exception below is thrown for forbidden or locked items.
                        if (actualSubRequirement.InRecycleBin)
                        {
                            recycledObjects.Add(actualSubRequirement);
                        }
                        else if(_userRights.AllowSaveItem(actualSubRequirement) != PermissionCheckResult.Authorised)
                        {
                            cantUpdateObjects.Add(actualSubRequirement);
                        }
                        else
                        {
                            var @lock = new BaseObjectLockingManager().GetExistingLock(actualSubRequirement.Id);
                            if (@lock != null)
                            {
                                // Another user's lock always counts; the caller's own lock counts
                                // unless _ignoreOwnEditLocks is true. A locked item still has its
                                // new parent set here; the throw below stops the save.
                                if (@lock.Owner.Id != _userRights.UserId || !_ignoreOwnEditLocks)
                                {
                                    lockedObjects.Add(new ObjectUserHolder(actualSubRequirement, @lock.Owner));
                                }
                            }
                            
                            if (!allReqs.ContainsKey(newASubReqHierarchyInfo.ParentId))
                            {
                                throw new ObjectNotFoundException(
                                    string.Format("The requirement with id {0} does not exist", newASubReqHierarchyInfo.Id));
                            }

                            if (actualParentId != 0)
                            {
                                oldParentIds.Add(actualParentId);
                            }

                            Requirement newParent = allReqs[newASubReqHierarchyInfo.ParentId];
                            actualSubRequirement.Parent = newParent;
                            actualSubRequirement.ChildPosition = newASubReqHierarchyInfo.ChildPosition;
                            updatedRequirements.Add(actualSubRequirement);
                        }
                    }
                }
                // Thrown before the consistency check, history or merge, so no change from this
                // call is committed.
                if (cantUpdateObjects.Count > 0 || lockedObjects.Count > 0)
                {
                    throw new BatchOperationException(
                        "Some sub requirements cannot be updated", lockedObjects: lockedObjects, forbiddenObjects: cantUpdateObjects, recycledObjects: recycledObjects);
                }

                // Built from the same instances changed above, so the whole tree is checked in its
                // new layout.
                RequirementHierarchyChecker.EnsureHierarchyConsistency(
                    new RequirementHierarchyInfo(rootRequirement), 
                    currentSubrequirements.Select( sr => new RequirementHierarchyInfo(sr)).ToList());

                foreach (Requirement requirement in updatedRequirements)
                {
                    requirement.OnSave(editorInfo);
                }

                // History is calculated from the in-memory changes before the merge.
                IDictionary<int, HistoryEntry> historyEntries = ServerHistoryManager.CalculateHistoryEntriesBeforeSaveForRequirementHierarchyChanges(
                    _userRights.UserId,
                    rootRequirement,
                    currentSubrequirements,
                    null);

                foreach (Requirement requirement in updatedRequirements)
                {
                    sessionScope.Merge(requirement);
                }

                // Each entry gets a change notification (old snapshot against current object)
                // before it is saved.
                foreach (HistoryEntry historyEntry in historyEntries.Values)
                {
                    ServerNotificationManager.NotifyBaseObjectChangedProperties(
                        oldData[historyEntry.ObjectId],
                        allReqs[historyEntry.ObjectId],
                        historyEntry,
                        _userRights.UserId);

                    HistoryDataManager.SaveHistoryEntry(historyEntry);
                    if (historyEntry.Id != 0)
                    {
                        ServerProjectPlanItemSynchronizationManager.ItemChanged(historyEntry);
                    }
                }

                // Holds the moved items and their old and new parents, so each is recalculated once.
                HashSet<int> oldAndNewParentsIds = new HashSet<int>();

                // Moved items, their new parents and their old parents go into one set so each is
                // recalculated once. Example: moving 7 and 8 from 3 to 5 gives {7, 8, 5, 3}.
                foreach (Requirement req in updatedRequirements)
                {
                    oldAndNewParentsIds.Add(req.Id);
                    if (req.Parent != null)
                    {
                        oldAndNewParentsIds.Add(req.Parent.Id);
                    }
                }
                oldAndNewParentsIds.UnionWith(oldParentIds);
                foreach (int parentId in oldAndNewParentsIds)
                {
                    RequirementDataManager.RecalculateRequirementHierarchyStatus(parentId);
                }

                // The last step; an exception anywhere above leaves the scope without committing.
                sessionScope.Commit();
            }
        }

        /// <summary>
        /// The interface member forwards to the static CopyHierarchy.
        /// </summary>
        void IServerRequirementManager.CopyHierarchy(IDictionary<int, aquaBaseObject> copies, IDictionary<int, int> trgReqIdToParentSrcIds)
        {
            CopyHierarchy(copies, trgReqIdToParentSrcIds);
        }

        /// <summary>
        /// Only IBaseObjectDataManager is accepted; it replaces the constructor's instance, and any
        /// other service throws ArgumentException.
        /// </summary>
        public void SetService<TService>(TService service)
        {
            var baseObjectDataManager = service as IBaseObjectDataManager;
            if ( baseObjectDataManager != null )
            {
                _baseObjectDataManager = baseObjectDataManager;
            }
            else
            {
                throw new ArgumentException( string.Format( "Unable to set service {0}", service ) );
            }
        }

        #endregion Internal stuff

    }
}
