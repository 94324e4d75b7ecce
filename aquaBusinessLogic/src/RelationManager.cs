using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DI;
using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Dto.Relations;
using aqua.Dto.RightsManagement;
using aqua.Exceptions;
using aqua.Interfaces;
using aqua.Remoting;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using aqua.Utils;
using NHibernate;
using ObjectNotFoundException = aqua.Exceptions.ObjectNotFoundException;

namespace aqua.BusinessLogic
{
    /// <summary>
    /// This class is the front controller for manipulating relations (dependencies) between different aqua business objects and external objects.
    /// Manipulating (i.e. operations which make relations) is allowed for both real objects (aquaBaseObject like TestGroup or TestStep) and for 
    /// TestJobExecutions which derive from such business objects (including ScriptedTestStep, ScriptedTestGroup and TestJobExecutionAlarm).
    /// </summary>
    [ExposeRemoting("RelationManager.soap")]
    public class RelationManager : MarshalByRefObject, IRelationManager
    {
        private readonly IServerRightsManager _serverRightsManager;
        private readonly ISessionScopeProvider _sessionScopeProvider;
        private readonly IRelationDataManager _relationDataManager;
        private readonly IBaseObjectDataManager _baseObjectDataManager;

        /// <summary>
        /// Ctor for production environment. Dependencies are injected by the default ServiceProvider.
        /// </summary>
        public RelationManager()
            : this(
                ServiceLocator.ServiceProvider.GetRequiredService<IServerRightsManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IRelationDataManager>(),
                ServiceLocator.ServiceProvider.GetRequiredService<IBaseObjectDataManager>()
            )
        {
        }

        /// <summary>
        /// Ctor for unit testing. Note that here not all dependencies needed at the moment are listed.
        /// </summary>
        public RelationManager(
            IServerRightsManager serverRightsManager, 
            ISessionScopeProvider sessionScopeProvider, 
            IRelationDataManager relationDataManager, 
            IBaseObjectDataManager baseObjectDataManager)
        {
            _serverRightsManager = serverRightsManager;
            _sessionScopeProvider = sessionScopeProvider;
            _relationDataManager = relationDataManager;
            _baseObjectDataManager = baseObjectDataManager;
        }

        /// <summary>
        /// Creates a relation between a TestJobExecution instance and a Defect (AquaBaseInstance).
        /// </summary>
        /// <param name="tjeId">id of TestJobExecution from which a defect is reported</param>
        /// <param name="stepIndex">index of the test step, for reproducibility</param>
        /// <param name="defectId">id of the defect which was detected</param>
        /// <returns>id of the new relation instance</returns>
        public int CreateRelationTJEToDefect(int tjeId, int stepIndex, int defectId)
        {
            UserRightsForBaseObject sourceUserRightForBaseObject;
            UserRightsForBaseObject sourceParentUserRightForBaseObject;
            TestJobExecutionType tjeType;
            ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(tjeId, out sourceUserRightForBaseObject, out sourceParentUserRightForBaseObject, out tjeType);

            UserRightsForBaseObject rightsForDefect = ServerRightsManager.GetUserRightsForBaseObjectById(defectId);

            PermissionCheckResult permission = UserRightsContainer.And(
                sourceUserRightForBaseObject.AllowViewContent(),
                rightsForDefect.AllowViewContent(),
                UserRightsContainer.Or(
                    sourceUserRightForBaseObject.AllowCreateDependency(),
                    rightsForDefect.AllowCreateDependency()
                )
            );
            if (permission != PermissionCheckResult.Allowed)
                throw new PermissionException(permission);

            using (IReadWriteSessionScope scope = _sessionScopeProvider.CreateReadWriteSessionScope())
            {
                Relation relation = new Relation
                {
                    RelationType = RelationType.DefectInTestJobExecution,
                    SourceType = RelationItemType.TestJobExecution,
                    SourceId = tjeId.ToString(),
                    SourceExtraInfo = string.Format("{0}", stepIndex),
                    TargetType = RelationItemType.aquaBaseObjectInstance,
                    TargetId = defectId.ToString(),
                };

                relation.Id = RelationDataManager.CreateRelationOrSkip(relation);

                TestScenarioDataManager.SetTestJobExecutionHasDefect(tjeId, hasDefect: true);

                scope.Commit();

                return relation.Id;
            }
        }

        /// <summary>
        /// Creates a list of relations between a TestJobExecution instance and a Defect (AquaBaseInstance).
        /// </summary>
        /// <param name="tjeId">id of TestJobExecution from which a defect is reported</param>
        /// <param name="stepIndex">index of the test step, for reproducibility</param>
        /// <param name="defectIds">ids of the defects which were detected</param>
        public void CreateRelationsTJEToDefects(int tjeId, int stepIndex, IList<int> defectIds)
        {
            UserRightsInCustomer userRightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            UserRightsForBaseObject sourceUserRightForBaseObject;
            UserRightsForBaseObject sourceParentUserRightForBaseObject;
            TestJobExecutionType tjeType;

            ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(tjeId,
                out sourceUserRightForBaseObject, out sourceParentUserRightForBaseObject, out tjeType);

            PermissionCheckResult permissionCheckResult = sourceUserRightForBaseObject.AllowViewContent();

            if (permissionCheckResult != PermissionCheckResult.Allowed)
            {
                throw new PermissionException(permissionCheckResult);
            }

            using (ReadWriteSessionScope scope = new ReadWriteSessionScope())
            {
                IList<aquaThinBaseObject> defects = BaseObjectDataManager.GetThinBaseObjects(defectIds);

                PermissionCheckResult createDependencyPermission = sourceUserRightForBaseObject.AllowCreateDependency();

                foreach (aquaThinBaseObject defect in defects)
                {
                    permissionCheckResult = UserRightsContainer.And(
                        permissionCheckResult,
                        userRightsInCustomer.AllowViewContent(defect)
                    );

                    if (createDependencyPermission != PermissionCheckResult.Allowed)
                    {
                        permissionCheckResult = UserRightsContainer.And(
                            permissionCheckResult,
                            userRightsInCustomer.AllowCreateDependency(defect)
                        );
                    }
                }

                if (permissionCheckResult != PermissionCheckResult.Allowed)
                {
                    throw new PermissionException(permissionCheckResult);
                }

                foreach (int defectId in defectIds)
                {
                    Relation relation = new Relation
                    {
                        RelationType = RelationType.DefectInTestJobExecution,
                        SourceType = RelationItemType.TestJobExecution,
                        SourceId = tjeId.ToString(),
                        SourceExtraInfo = string.Format("{0}", stepIndex),
                        TargetType = RelationItemType.aquaBaseObjectInstance,
                        TargetId = defectId.ToString(),
                    };

                    relation.Id = RelationDataManager.CreateRelationOrSkip(relation);
                }

                TestScenarioDataManager.SetTestJobExecutionHasDefect(tjeId, hasDefect: true);

                scope.Commit();
            }
        }

        /// <summary>
        /// Creates a relation between a base object (e.g. a TestGroup or a TestStep) and an external object in the file store. 
        /// </summary>
        /// <param name="boId">id of base object to which to create a relation</param>
        /// <param name="targetItemType">type of external object, e.g. Screenshot, TestResult, TestJobProtocol</param>
        /// <param name="externalItemId">canonical id (usually relative path) of external object</param>
        /// <returns>id of the new relation instance</returns>
        public int CreateRelationBaseObjectToExternalItem(int boId, RelationItemType targetItemType, string externalItemId)
        {
            PermissionCheckResult permission = _serverRightsManager.GetUserRightsForBaseObjectById(boId).AllowCreateDependency();
            if (permission != PermissionCheckResult.Allowed)
            {
                throw new PermissionException(permission);
            }

            using (IReadWriteSessionScope scope = _sessionScopeProvider.CreateReadWriteSessionScope())
            {
                Relation relation = new Relation
                {
                    RelationType = RelationType.DependencyBaseObjectExternal,
                    SourceType = RelationItemType.aquaBaseObjectInstance,
                    SourceId = boId.ToString(),
                    SourceExtraInfo = null,
                    TargetType = targetItemType,
                    TargetId = externalItemId,
                    TargetExtraInfo = null,
                };

                relation.Id = _relationDataManager.CreateRelationOrSkip(relation);

                _baseObjectDataManager.GetThinBaseObject(boId).HasDependency = true;

                _baseObjectDataManager.IncreaseBaseObjectOperationNumber(boId);

                scope.Commit();

                return relation.Id;
            }
        }


        /// <summary>
        /// Gets a list of relations by relation type, source item type and source id.
        /// </summary>
        /// <param name="relationType">type of relation, for example DependencyBaseObjectExternal</param>
        /// <param name="sourceType">type of item which is the source of the relation</param>
        /// <param name="sourceId">id of the item which is the relation source</param>
        /// <returns>a list of matching relations which actually exist in the database</returns>
        public IList<Relation> GetRelations(RelationType relationType, RelationItemType sourceType, string sourceId)
        {
            ServerRightsManager.GetUserRightsInCustomer(); //required to enforce allowed access in relation management methods
            IList<Relation> resultList = null;
            using (new ReadOnlySessionScope())
            {
                resultList = RelationDataManager.GetRelations(relationType, sourceType, sourceId);
            }

            return resultList;
        }

        /// <summary>
        /// Returns all relations for which the source ids match the specified ones.
        /// </summary>
        public IList<Relation> GetRelationsBySource(RelationType relationType, RelationItemType sourceType, IList<string> sourceIds)
        {
            ServerRightsManager.GetUserRightsInCustomer(); //required to enforce allowed access in relation management methods

            using (new ReadOnlySessionScope())
            {
                return RelationDataManager.GetRelationsBySource(relationType, sourceType, sourceIds);
            }
        }

        /// <summary>
        /// Returns all relations for which the target ids match the specified ones.
        /// </summary>
        public IList<Relation> GetRelationsByTarget(RelationType relationType, RelationItemType targetType, IList<string> targetIds)
        {
            ServerRightsManager.GetUserRightsInCustomer(); //required to enforce allowed access in relation management methods

            using (new ReadOnlySessionScope())
            {
                return RelationDataManager.GetRelationsByTarget(relationType, targetType, targetIds);
            }
        }

        /// <summary>
        /// Deletes the specified relation.
        /// </summary>
        /// <param name="relationId">id of relation which sould be deleted</param>
        public void DeleteRelation(int relationId)
        {
            Relation loadedRelation = null;
            using (ISessionScope scope = _sessionScopeProvider.CreateReadOnlySessionScope())
            {
                loadedRelation = scope.Session.Get<Relation>(relationId);
                if (loadedRelation == null)
                    throw new ObjectNotFoundException();
            }

            // check permission based on relation type
            if (loadedRelation.RelationType == RelationType.DefectInTestJobExecution)
            {
                IUserRightsForBaseObject targetRights = _serverRightsManager.GetUserRightsForBaseObjectById(
                    int.Parse(loadedRelation.TargetId));
                PermissionCheckResult deletePermission = targetRights.AllowDeleteDependency();
                if (deletePermission != PermissionCheckResult.Allowed)
                    throw new PermissionException(deletePermission);
            }
            else if (loadedRelation.RelationType == RelationType.DependencyBaseObjectExternal)
            {
                IUserRightsForBaseObject targetRights = _serverRightsManager.GetUserRightsForBaseObjectById(
                    int.Parse(loadedRelation.SourceId));
                PermissionCheckResult deletePermission = targetRights.AllowDeleteDependency();
                if (deletePermission != PermissionCheckResult.Allowed)
                    throw new PermissionException(deletePermission);
            }
            else
            {
                throw new NotSupportedException("Unsupported relation type");
            }


            using (IReadWriteSessionScope scope = _sessionScopeProvider.CreateReadWriteSessionScope())
            {
                // load in the opened session
                Relation loadedRelationInScope = scope.Session.Get<Relation>(relationId);

                scope.Session.Delete(loadedRelationInScope);

                DependencyHelper dependencyHelper = new DependencyHelper(scope.Session);

                if (!int.TryParse(loadedRelationInScope.SourceId, out var sourceId))
                    throw new DataAccessException(
                        $"Ihe id {loadedRelationInScope.SourceId} could not be parsed");

                if (loadedRelationInScope.RelationType == RelationType.DefectInTestJobExecution)
                {
                    bool hasOtherDefects = false;
                    foreach (Relation otherRelation in RelationDataManager.GetRelations(
                        RelationType.DefectInTestJobExecution, RelationItemType.TestJobExecution, loadedRelationInScope.SourceId))
                    {
                        if (otherRelation.Id != relationId)
                            hasOtherDefects = true;
                    }

                    TestScenarioDataManager.SetTestJobExecutionHasDefect(sourceId, hasDefect: hasOtherDefects);
                }
                else
                {
                    var baseObject = _baseObjectDataManager.GetThinBaseObject(sourceId);
                    baseObject.HasDependency = dependencyHelper.CalculateHasDependencyForObject(baseObject);

                    _baseObjectDataManager.IncreaseBaseObjectOperationNumber(sourceId);
                }

                _relationDataManager.OnRelationRemoved(loadedRelationInScope);

                scope.Commit();
            }
        }

        /// <summary>
        /// Returns list of unified relations recursively for given item type and id. Throws a PermissionException if the item is not accessible.
        /// </summary>
        /// <param name="_itemType">type of aqua object or external item.</param>
        /// <param name="_id">
        /// id of the item. For TestJobExecution id is composed with delimiter
        /// 
        /// For "TestJobExecutionRun" item type, <paramref name="_id"/> is composed like this:
        /// 
        /// TestJobExecutionId(id of testOrderItem)/tjrId(id of testJobRun).
        /// Example for TestJobExecutionRun type: 1243/599
        /// </param>
        /// <param name="_depth">recursion depth</param>
        /// <param name="_maxItemsPerType">maximum number of items per UnifiedRelationItemType returned. If there are not enough items,
        /// the first _maxItemsPerItem are returned only, ordered by id. If null, no limit.</param>
        public IList<UnifiedRelation> GetUnifiedRelationsDeep(UnifiedRelationItemType _itemType, string _id, int _depth, int? _maxItemsPerType)
        {
            return GetUnifiedRelationsDeep(_itemType, _id, _depth, _withPermissionException: true, _maxItemsPerType);
        }

        /// <summary>
        /// Returns list of unified relations recursively for given item type and id, restricting to accessible relations
        /// </summary>
        /// <param name="_itemType">type of aqua object or external item.</param>
        /// <param name="_id">
        /// id of the item. For TestJobExecution id is composed with delimiter
        /// 
        /// For "TestJobExecutionRun" item type, <paramref name="_id"/> is composed like this:
        /// 
        /// TestJobExecutionId(id of testOrderItem)/tjrId(id of testJobRun).
        /// Example for TestJobExecutionRun type: 1243/599
        /// </param>
        /// <param name="_depth">recursion depth</param>
        /// <param name="_maxItemsPerType">maximum number of items per UnifiedRelationItemType returned. If there are not enough items,
        /// the first _maxItemsPerItem are returned only, ordered by id. If null, no limit.</param>
        public IList<UnifiedRelation> GetAccessibleUnifiedRelationsDeep(UnifiedRelationItemType _itemType, string _id, int _depth, int? _maxItemsPerType)
        {
            return GetUnifiedRelationsDeep(_itemType, _id, _depth, _withPermissionException: false, _maxItemsPerType);
        }

        /// <summary>
        /// Returns list of unified relations recursively for given item type and id.
        /// </summary>
        /// <param name="_itemType">type of aqua object or external item.</param>
        /// <param name="_id">
        /// id of the item. For TestJobExecution id is composed with delimiter
        /// 
        /// For "TestJobExecutionRun" item type, <paramref name="_id"/> is composed like this:
        /// 
        /// TestJobExecutionId(id of testOrderItem)/tjrId(id of testJobRun).
        /// Example for TestJobExecutionRun type: 1243/599
        /// </param>
        /// <param name="_depth">recursion depth</param>
        /// <param name="_withPermissionException">if false, exception is NOT raised but only Relations accessible to the user are returned</param>
        /// <param name="_maxItemsPerType">maximum number of items per UnifiedRelationItemType returned. If there are not enough items,
        /// the first _maxItemsPerItem are returned only, ordered by id. If null, no limit.</param>
        private IList<UnifiedRelation> GetUnifiedRelationsDeep(UnifiedRelationItemType _itemType, string _id, int _depth, bool _withPermissionException, int? _maxItemsPerType = null)
        {
            if (UnifiedRelationUtils.IsBaseObject(_itemType))
            {
                var rights = ServerRightsManager.GetUserRightsForBaseObjectById(int.Parse(_id));

                var viewContentRight = rights.AllowViewContent();
                if (viewContentRight != PermissionCheckResult.Allowed)
                {
                    if (_withPermissionException)
                        throw new PermissionException(viewContentRight);
                    else
                        return new List<UnifiedRelation>(); // no permission to view content -> no relation information
                }
            }
            else if (UnifiedRelationUtils.IsExecution(_itemType))
            {
                ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(int.Parse(_id), out UserRightsForBaseObject allowed, out UserRightsForBaseObject tjeAllowed, out TestJobExecutionType type);
                PermissionCheckResult viewContentRight = PermissionCheckResult.NotFound;

                if (allowed != null)
                {
                    viewContentRight = UserRightsContainer.Or(viewContentRight, allowed.AllowViewContent());
                }
                if (tjeAllowed != null)
                {
                    viewContentRight = UserRightsContainer.Or(viewContentRight, tjeAllowed.AllowViewContent());
                }

                if (viewContentRight != PermissionCheckResult.Allowed)
                {
                    if (_withPermissionException)
                        throw new PermissionException(viewContentRight);
                    else
                        return new List<UnifiedRelation>(); // no permission to view content -> no relation information
                }
            }
            else if (!UnifiedRelationUtils.IsExternal(_itemType))
            {
                throw new ArgumentException("Unsupported UnifiedRelationItemType found", nameof(_itemType));
            }

            // security - required to enforce access control in business logic layer:
            UserRightsInCustomer userRightsInCustomer = ServerRightsManager.GetUserRightsInCustomer();
            
            using (new ReadOnlySessionScope())
                return ServerRelationManager.GetUnifiedRelationsDeep(_itemType, _id, _depth, _maxItemsPerType, userRightsInCustomer);
        }
    }
}
