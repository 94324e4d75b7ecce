/*
 * Serves dependency operations between base objects to remote callers, and checks the current
 * user's rights before it reads or writes anything. Read calls load dependencies in a read-only
 * session and then drop those whose ends lie in projects the user is not assigned to. Write calls
 * save or delete inside a read-write session, build a pair of history entries (one for each end),
 * notify both objects of the change, and commit only at the end. Holder queries group the objects
 * that hold dependencies on the requested ids. Requirement hierarchy results are built in memory
 * as REQ_CHILD_OF dependencies and never saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto;
using aqua.Dto.Dependencies;
using aqua.Dto.History;
using aqua.Dto.Interfaces;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.Interfaces;
using aqua.Remoting;
using aqua.Utils;

using Polly;

namespace aqua.BusinessLogic
{
    /// <summary>
    /// Deriving from MarshalByRefObject means remoting callers invoke this server instance through
    /// a proxy instead of receiving a serialized copy.
    /// </summary>
    [ExposeRemoting(SoapUrl = "DependencyManager.soap")]
    public class DependencyManager : MarshalByRefObject, IDependencyManager
    {
        /// <summary>
        /// Rights are checked against the object itself, and a denial throws a PermissionException
        /// that carries the check result. A granted call returns the object's dependencies after
        /// the project-assignment filter has been applied.
        /// </summary>
        public System.Collections.Generic.IList<Dependency> GetDependencyInfoByObject(int _objectId)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsForBaseObjectById(_objectId);

            PermissionCheckResult result = operationRights.AllowViewContent();

            if (result == PermissionCheckResult.Granted)
            {
                IList<Dependency> result1;
                // The read-only session wraps only the query, so FilterDependenciesByPermission
                // runs after the session has closed.
                using (new ReadOnlySessionScope())
                {
                    result1 = DependencyDataManager.GetDependencyInfoByObject(_objectId, false);
                }

                return FilterDependenciesByPermission(result1);
            }

            throw new PermissionException(result);
        }

        /// <summary>
        /// Follows the same check, load and filter sequence as GetDependencyInfoByObject but asks
        /// the data manager for first-level dependencies only.
        /// </summary>
        public IList<Dependency> GetFirstLevelDependencyInfoByObject(int _objectId)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsForBaseObjectById(_objectId);

            PermissionCheckResult result = operationRights.AllowViewContent();

            if (result == PermissionCheckResult.Granted)
            {
                IList<Dependency> result1;
                using (new ReadOnlySessionScope())
                {
                    result1 = DependencyDataManager.GetFirstLevelDependencyInfoByObject(_objectId, null);
                }

                return FilterDependenciesByPermission(result1);
            }
            else
            {
                throw new PermissionException(result);
            }
        }

        /// <summary>
        /// Rights come from the customer level because the two ends may lie in different projects.
        /// A save is allowed when the user may both view and create dependencies on at least one
        /// end. For example, view and create on ItemA with no rights on ItemB gives And(A) granted,
        /// so Or is granted.
        /// </summary>
        public Dependency SaveDependency(Dependency _dependency)
        {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();

            using (new ReadOnlySessionScope())
            {
                // Both ends are replaced by thin objects reloaded by id, so the rights check, the
                // save and the history entries work on stored data and use only the
                // client-supplied Ids.
                _dependency.ItemA = BaseObjectDataManager.GetThinBaseObject(_dependency.ItemA.Id);
                _dependency.ItemB = BaseObjectDataManager.GetThinBaseObject(_dependency.ItemB.Id);
            }

            //Check Rights
            PermissionCheckResult projectRightsResult = UserRightsContainer.Or(
                                                            UserRightsContainer.And(
                                                                operationRights.AllowViewContent(_dependency.ItemA),
                                                                operationRights.AllowCreateDependency(_dependency.ItemA)
                                                            ),
                                                            UserRightsContainer.And(
                                                                operationRights.AllowViewContent(_dependency.ItemB),
                                                                operationRights.AllowCreateDependency(_dependency.ItemB)
                                                            )
                                                        );

            if(projectRightsResult == PermissionCheckResult.Granted)
            {
                int userId = ((UserRightsContainer)operationRights).UserId;
                using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
                {                    
                    // The operation is derived from the save result: a non-null OldDependency
                    // gives Modified with the old type recorded, and null gives Added with no old
                    // type.
                    ServerDependencyManager.DependencySaveResult saveResult = ServerDependencyManager.SaveDependency(_dependency);
                    var (itemAHistoryEntry, itemBHistoryEntry) = CreateDependencyHistoryEntry(
                        _dependency,
                        userId,
                        saveResult.OldDependency != null ? DependencyOperation.Modified : DependencyOperation.Added,
                        saveResult.OldDependency?.DependencyType
                    );
                    // The same object is passed as both the old and the new state, so only the
                    // history entry describes what changed.
                    ServerNotificationManager.NotifyBaseObjectChangedProperties(_dependency.ItemA, _dependency.ItemA, itemAHistoryEntry, userId);
                    ServerNotificationManager.NotifyBaseObjectChangedProperties(_dependency.ItemB, _dependency.ItemB, itemBHistoryEntry, userId);
                    // Commit is reached only after the save, both history entries and both
                    // notifications have succeeded. An exception before this line leaves the scope
                    // uncommitted.
                    scope.Commit();
                    return _dependency;
                }
            }
            else
            {
                throw new PermissionException(projectRightsResult);
            }
        }

        /// <summary>
        /// Each argument may be a numeric id or a GUID string. A string that parses as an int, such
        /// as "42", is used directly as id 42, and any other string is looked up by GUID.
        /// </summary>
        public Dependency CreateDependencyByGUID(string _guidA, string _guidB, DependencyType _dependencyType)
        {
            aquaThinBaseObject objA;
            aquaThinBaseObject objB;
            int idA, idB;
            using (new ReadOnlySessionScope())
            {
                if (!int.TryParse(_guidA, out idA))
                    idA = BaseObjectDataManager.GetIdForBaseObjectGUID(_guidA);
                if (!int.TryParse(_guidB, out idB))
                    idB = BaseObjectDataManager.GetIdForBaseObjectGUID(_guidB);
                objA = BaseObjectDataManager.GetThinBaseObject(idA);
                objB = BaseObjectDataManager.GetThinBaseObject(idB);
            }

            // A missing object or a self-dependency returns null instead of throwing, and no
            // rights check or write happens in those cases.
            if (objA == null || objB == null)
            {
                return null; //If any of the objects was not found the dependency is invalid
            }
            if (objA.Id == objB.Id)
            {
                return null; //Dependency with self isn't valid
            }

            // The rule matches SaveDependency: the user needs view and create rights on at least
            // one of the two ends.
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();

            //Check Rights
            PermissionCheckResult projectRightsResult = UserRightsContainer.Or(
                                                            UserRightsContainer.And(
                                                                operationRights.AllowViewContent(objA),
                                                                operationRights.AllowCreateDependency(objA)
                                                            ),
                                                            UserRightsContainer.And(
                                                                operationRights.AllowViewContent(objB),
                                                                operationRights.AllowCreateDependency(objB)
                                                            )
                                                        );
             
            if (projectRightsResult == PermissionCheckResult.Granted)
            {
                using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
                {
                    // The lookup matches both directions. If any dependency already links the
                    // pair, it is returned unchanged even when its type differs from
                    // _dependencyType, and nothing is saved, logged or committed.
                    IList<Dependency> existingDependencies = DependencyDataManager.GetDependenciesByItemsBidirectional(objA.Id, objB.Id);
                    if (existingDependencies.Count > 0)
                    {
                        // dependency already created
                        return existingDependencies[0];
                    }

                    Dependency dep = new Dependency()
                    {
                        DependencyType = _dependencyType,
                        ItemA = objA,
                        ItemB = objB,
                    };

                    // Uses the same history, notification and commit sequence as SaveDependency,
                    // with the user id read directly from the customer rights.
                    ServerDependencyManager.DependencySaveResult saveResult = ServerDependencyManager.SaveDependency(dep);
                    var (itemAHistoryEntry, itemBHistoryEntry) = CreateDependencyHistoryEntry(
                        dep,
                        operationRights.UserId,
                        saveResult.OldDependency != null ? DependencyOperation.Modified : DependencyOperation.Added,
                        saveResult.OldDependency?.DependencyType
                    );
                    ServerNotificationManager.NotifyBaseObjectChangedProperties(dep.ItemA, dep.ItemA, itemAHistoryEntry, operationRights.UserId);
                    ServerNotificationManager.NotifyBaseObjectChangedProperties(dep.ItemB, dep.ItemB, itemBHistoryEntry, operationRights.UserId);
                    scope.Commit();
                    return dep;
                }
            }
            else
            {
                throw new PermissionException(projectRightsResult);
            }
        }
        /// <summary>
        /// Rights are resolved for the project of the dependency between the two objects. The check
        /// uses the ends of the first dependency found, and delete rights on either end are enough.
        /// </summary>
        public void DeleteDependencyBidirectional(int _objectId, int _secondObjectId)
        {
            UserRightsInProject operationRights = ServerRightsManager.GetUserRightsInProjectByDependency(_objectId, _secondObjectId);

            using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
            {
                IList<Dependency> dependencies = DependencyDataManager.GetDependenciesByItemsBidirectional(_objectId,
                                                                                                           _secondObjectId);
                PermissionCheckResult projectRightsResult = UserRightsContainer.Or(operationRights.AllowDeleteDependency(dependencies[0].ItemA),
                                                                                   operationRights.AllowDeleteDependency(dependencies[0].ItemB));

                if (projectRightsResult == PermissionCheckResult.Granted)
                {
                    // Forces the proxies of both ends to load before the deletes run, because both
                    // objects are read and updated afterwards for HasDependency, history and
                    // notifications.
                    NHibernate.NHibernateUtil.Initialize(dependencies[0].ItemA);
                    NHibernate.NHibernateUtil.Initialize(dependencies[0].ItemB);

                    // Every dependency between the pair, in either direction, is deleted. If one
                    // has a type that DependencyTypeUtils marks as not modifiable, an
                    // ArgumentException aborts the call before Commit.
                    foreach (var dependency in dependencies)
                    {
                        if (!DependencyTypeUtils.CanModifyDependencyOfType(dependency.DependencyType)) {
                            throw new ArgumentException("Cannot delete dependency of type " + dependency.DependencyType.ToString() + " because it is automatically managed");
                        }
                        scope.Session.Delete(dependency);
                    }

                    // HasDependency is recalculated in the same session after the deletes, so each
                    // end reflects whether any other dependency remains.
                    DependencyHelper depHelper = new DependencyHelper(scope.Session);
                    dependencies[0].ItemA.HasDependency = depHelper.CalculateHasDependencyForObject(dependencies[0].ItemA);
                    dependencies[0].ItemB.HasDependency = depHelper.CalculateHasDependencyForObject(dependencies[0].ItemB);

                    //Make sure that the "hastestcoverage" property is updated
                    depHelper.UpdateDependentRequirementsHasTestCoverage(dependencies[0]);

                    // The history records Removed with the first dependency's type as the old
                    // type. CreateDependencyHistoryEntry then sets the new type to null.
                    var (itemAHistoryEntry, itemBHistoryEntry) = CreateDependencyHistoryEntry(
                        dependencies[0],
                        operationRights.UserId,
                        DependencyOperation.Removed,
                        dependencies[0].DependencyType
                    );
                    ServerNotificationManager.NotifyBaseObjectChangedProperties(dependencies[0].ItemA, dependencies[0].ItemA, itemAHistoryEntry, operationRights.UserId);
                    ServerNotificationManager.NotifyBaseObjectChangedProperties(dependencies[0].ItemB, dependencies[0].ItemB, itemBHistoryEntry, operationRights.UserId);

                    // Unlike the save paths, deletion also raises the operation number of both
                    // ends.
                    BaseObjectDataManager.IncreaseBaseObjectOperationNumber(dependencies[0].ItemA.Id);
                    BaseObjectDataManager.IncreaseBaseObjectOperationNumber(dependencies[0].ItemB.Id);

                    scope.Commit();
                }
                else
                {
                    throw new PermissionException(projectRightsResult);
                }
            }
        }
        /// <summary>
        /// Holders are first collected and filtered by rights for the requested ids. Their full
        /// objects are then loaded type by type, and thin versions of the requested ids are added
        /// alongside them.
        /// </summary>
        public GetDependentObjectsResponse GetDependentObjects(GetDependentObjectsRequest _arguments) {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            GetDependencyHoldersResponse dependencyHolders = GetDependencyHoldersInternal(
                _arguments.ProjectId,
                _arguments.IdList,
                operationRights
            );

            var dependentObjects = new Dictionary<int, aquaBaseObject>();
            var dependentObjectThinVersions = new Dictionary<int, aquaThinBaseObject>();

            using (var readOnlyScope = new ReadOnlySessionScope()) {
                // Builds a map from object type to distinct holder ids. A holder that appears
                // under several requested ids is loaded only once.
                var objectIdsMapForLoading = new Dictionary<ObjectType, IList<int>>();
                foreach (var holders in dependencyHolders.DependencyHoldersMap.Values) {
                    foreach (var holder in holders) {
                        if (!objectIdsMapForLoading.ContainsKey(holder.ObjectType)) objectIdsMapForLoading[holder.ObjectType] = new List<int>();
                        if (!objectIdsMapForLoading[holder.ObjectType].Contains(holder.ObjectId)) objectIdsMapForLoading[holder.ObjectType].Add(holder.ObjectId);
                    }
                }
                // load and insert into map, clear readonly session afterwards
                var firstIteration = true;
                foreach (var objectType in objectIdsMapForLoading.Keys) {
                    // Custom fields are fetched for each object type in the requested project
                    // before that type's objects are loaded.
                    var objects = ProjectBaseObjectsDataManager.GetProjectFolderContentBaseDataByIdsLoopingNoConsistencyCheck(
                        objectType,
                        objectIdsMapForLoading[objectType],
                        ProjectDataManager.GetCustomFields(objectType, _arguments.ProjectId),
                        _arguments.ProjectId,
                        // folder 0, recursive and with archived items: the whole project
                        0,
                        true,
                        firstIteration
                    );

                    // Adds the current user's notification data to the loaded objects before they
                    // are stored in the map.
                    NotificationDataManager.FetchNotificationInfo(objects, operationRights.UserId);

                    foreach (var obj in objects) {
                        // Objects are keyed by id, and the cast with as stores null for any object
                        // that is not an aquaBaseObject.
                        dependentObjects[obj.Id] = obj as aquaBaseObject;
                    }
                    // Clearing the session after each type stops it from accumulating every loaded
                    // entity. The objects already placed in the dictionary stay usable as detached
                    // instances.
                    readOnlyScope.Session.Clear();
                }

                // These thin objects are the requested roots, not the holders, and they let the
                // caller label each entry in the root map.
                foreach (var objThin in BaseObjectDataManager.GetThinBaseObjects(_arguments.IdList)) {
                    dependentObjectThinVersions[objThin.Id] = objThin;
                }
            }

            return new GetDependentObjectsResponse(
                dependentObjectThinVersions,
                dependentObjects.Values.ToList(),
                dependencyHolders.DependencyRootMap,
                dependencyHolders.DependencyHoldersMap,
                dependencyHolders.OtherProjectsItemCounts
            );
        }

        /// <summary>
        /// Public entry point that resolves the user's customer-level rights and delegates to
        /// GetDependencyHoldersInternal.
        /// </summary>
        public GetDependencyHoldersResponse GetDependencyHolders(int _projectId, IList<int> _objectIds) {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsInCustomer();
            return GetDependencyHoldersInternal(
                _projectId,
                _objectIds,
                operationRights
            );
        }
        /// <summary>
        /// Holders that fail the view check on their project, folder and type are skipped silently.
        /// Holders in another project are only counted per project. Holders in _projectId are
        /// grouped under their own ObjectId, and depRootMap records which requested ids led to each
        /// one. For example, with ids [10, 11] and holder 50 in the project holding both,
        /// depHoldersMap[50] gets two entries and depRootMap[50] becomes [10, 11]. A holder in
        /// project 7 holding both ids gives otherProjectsItemCounts[7] = 2, because the count is
        /// per occurrence and not per distinct holder.
        /// </summary>
        private GetDependencyHoldersResponse GetDependencyHoldersInternal(int _projectId, IList<int> _objectIds, UserRightsInCustomer _operationRights) {
            Dictionary<int, IList<DependencyHolder>> depHoldersMap = new Dictionary<int, IList<DependencyHolder>>();
            Dictionary<int, IList<int>> depRootMap = new Dictionary<int, IList<int>>();
            Dictionary<int, int> otherProjectsItemCounts = new Dictionary<int, int>();

            using (new ReadOnlySessionScope()) {
                foreach (var objId in _objectIds) {
                    var depHolders = ServerDependencyManager.GetDependencyHolders(objId);
                    foreach (var dependencyHolder in depHolders) {
                        PermissionCheckResult projectRightsResult = _operationRights.AllowViewContent(dependencyHolder.ProjectId, dependencyHolder.FolderId, dependencyHolder.ObjectType);

                        if (projectRightsResult == PermissionCheckResult.Granted) {
                            if (dependencyHolder.ProjectId != _projectId) {
                                if (otherProjectsItemCounts.ContainsKey(dependencyHolder.ProjectId)) {
                                    otherProjectsItemCounts[dependencyHolder.ProjectId]++;
                                }
                                else {
                                    otherProjectsItemCounts[dependencyHolder.ProjectId] = 1;
                                }
                            }
                            else {
                                if (!depHoldersMap.ContainsKey(dependencyHolder.ObjectId)) {
                                    depHoldersMap[dependencyHolder.ObjectId] = new List<DependencyHolder>();
                                }
                                depHoldersMap[dependencyHolder.ObjectId].Add(dependencyHolder);

                                if (!depRootMap.ContainsKey(dependencyHolder.ObjectId)) {
                                    depRootMap[dependencyHolder.ObjectId] = new List<int>();
                                }
                                depRootMap[dependencyHolder.ObjectId].Add(objId);
                            }
                        }
                    }
                }
            }

            return new GetDependencyHoldersResponse(depRootMap, depHoldersMap, otherProjectsItemCounts);
        }

        /// <summary>
        /// Builds one entry on ItemA that names ItemB and one on ItemB that names ItemA. The final
        /// flag is true only for the ItemA side. For Removed the new type is null, so the old type
        /// alone describes the change.
        /// </summary>
        private (HistoryEntry, HistoryEntry) CreateDependencyHistoryEntry(Dependency _dependency, int _userId, DependencyOperation _operation, DependencyType? _oldType)
        {
            return (
                ServerHistoryManager.CreateHistoryEntryForAddedDependency(
                    _userId,
                    _dependency.ItemA,
                    _operation,
                    _dependency.ItemB.FullName,
                    _oldType,
                    _operation == DependencyOperation.Removed ? (DependencyType?)null : _dependency.DependencyType,
                    true
                ),
                ServerHistoryManager.CreateHistoryEntryForAddedDependency(
                    _userId,
                    _dependency.ItemB,
                    _operation,
                    _dependency.ItemA.FullName,
                    _oldType,
                    _operation == DependencyOperation.Removed ? (DependencyType?)null : _dependency.DependencyType,
                    false
                )
            );
        }

        /// <summary>
        /// Rights are looked up by the requirement id before the zero check, and id 0 then returns
        /// an empty list. The result walks two levels up and one level down. For R under P under G,
        /// where P's children are R and S and R has child C, the result is R-P, P-G, S-P, C-R. A
        /// parent id of 0 means no parent, which skips the parent, grandparent and sibling entries.
        /// </summary>
        public IList<Dependency> GetRequirementHierarchyDependencyInfo(int _requirementId) {
            UserRightsInCustomer operationRights = ServerRightsManager.GetUserRightsForBaseObjectById(_requirementId);

            PermissionCheckResult result = operationRights.AllowViewContent();

            if (result == PermissionCheckResult.Granted)
            {
                using (new ReadOnlySessionScope())
                {
                    IList<Dependency> res = new List<Dependency>();

                    if(_requirementId == 0) {
                        return res;
                    }

                    aquaThinBaseObject requirement = BaseObjectDataManager.GetThinBaseObject(_requirementId);

                    int parentId = RequirementDataManager.GetParentRequirementId(_requirementId);

                    if(parentId != 0) {
                        aquaThinBaseObject parentRequirement = BaseObjectDataManager.GetThinBaseObject(parentId);
                        res.Add(CreateRequirementHierarchyDependency(requirement, parentRequirement));
                        
                        int grandParentId = RequirementDataManager.GetParentRequirementId(parentId);
                        if(grandParentId != 0) {
                            aquaThinBaseObject grandParentRequirement = BaseObjectDataManager.GetThinBaseObject(grandParentId);
                            res.Add(CreateRequirementHierarchyDependency(parentRequirement, grandParentRequirement));
                        }

                        
                        // Siblings are the parent's other direct children. The requirement itself
                        // is excluded because its link to the parent was already added.
                        foreach(int siblingId in RequirementDataManager.GetDirectSubrequirementsIds(parentId)) {
                            if(siblingId != _requirementId) {
                                aquaThinBaseObject sibling = BaseObjectDataManager.GetThinBaseObject(siblingId);
                                res.Add(CreateRequirementHierarchyDependency(sibling, parentRequirement));
                            }
                        }
                    }

                    foreach(int childId in RequirementDataManager.GetDirectSubrequirementsIds(_requirementId)) {
                        aquaThinBaseObject child = BaseObjectDataManager.GetThinBaseObject(childId);
                        res.Add(CreateRequirementHierarchyDependency(child, requirement));
                    }
                    return res;
                }
            }
            else
            {
                throw new PermissionException(result);
            }
        }

        /// <summary>
        /// Builds an unsaved REQ_CHILD_OF dependency with the parent as ItemA and the child as
        /// ItemB.
        /// </summary>
        private Dependency CreateRequirementHierarchyDependency(aquaThinBaseObject child, aquaThinBaseObject parent) {
            Dependency dependency = new Dependency();
            dependency.DependencyType = DependencyType.REQ_CHILD_OF;
            dependency.ItemA = parent;
            dependency.ItemB = child;
            return dependency;
        }

        /// <summary>
        /// Keeps a dependency only if the user is assigned to the projects of both ends. The
        /// per-call cache queries each distinct project id once, so dependencies across projects
        /// 1-2 and 1-1 cause two lookups, one for project 1 and one for project 2.
        /// </summary>
        private List<Dependency> FilterDependenciesByPermission(IList<Dependency> _deps)
        {
            //extremly simple caching
            Dictionary<int, bool> projectAccessMap = new Dictionary<int, bool>();

            List<Dependency> result = new List<Dependency>();

            foreach (Dependency dep in _deps)
            {
                int projectIdA = dep.ItemA.ProjectId;
                int projectIdB = dep.ItemB.ProjectId;

                if (!projectAccessMap.ContainsKey(projectIdA))
                    projectAccessMap[projectIdA] = ServerRightsManager.IsUserAssignedToProject(projectIdA);

                if (!projectAccessMap.ContainsKey(projectIdB))
                    projectAccessMap[projectIdB] = ServerRightsManager.IsUserAssignedToProject(projectIdB);

                if (projectAccessMap[projectIdA] && projectAccessMap[projectIdB])
                    result.Add(dep);
            }
            return result;
        }
    }
}
