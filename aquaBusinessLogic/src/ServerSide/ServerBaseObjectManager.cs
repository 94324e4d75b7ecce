using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using aqua.Dto.Interfaces;
using aqua.Dto;
using aqua.Dto.Utils;
using aqua.Exceptions;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto.BaseObject;
using aqua.Dto.Customization;
using NHibernate;
using aqua.BusinessLogic.ServerSide.CrossProject;
using aqua.Dto.RightsManagement;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.CrossProject;
using aqua.CrossProject.Converter;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.DataFetch;
using aqua.Dto.Attachments;
using aqua.Dto.ProcessEngine;
using aqua.Dto.Requirements;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using aqua.Utils;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// The operations are static, and the explicit interface members at the end forward to them, so
    /// static callers and interface callers share one code path.
    /// </summary>
    public class ServerBaseObjectManager : IServerBaseObjectManager
    {
        private readonly IAttachmentDataManager _attachmentDataManager;
        private readonly IServerAttachmentManager _serverAttachmentManager;
        private readonly IServerTestCaseManager _serverTestCaseManager;
        private readonly IServerDefectManager _serverDefectManager;
        private readonly IServerRequirementManager _serverRequirementManager;
        private readonly IServerScriptManager _serverScriptManager;
        private readonly ITestScenarioDataManager _testScenarioDataManager;

        public ServerBaseObjectManager(IAttachmentDataManager attachmentDataManager, IServerAttachmentManager serverAttachmentManager, IServerTestCaseManager serverTestCaseManager, IServerDefectManager serverDefectManager, IServerRequirementManager serverRequirementManager, IServerScriptManager serverScriptManager, ITestScenarioDataManager testScenarioDataManager)
        {
            _attachmentDataManager = attachmentDataManager;
            _serverAttachmentManager = serverAttachmentManager;
            _serverTestCaseManager = serverTestCaseManager;
            _serverDefectManager = serverDefectManager;
            _serverRequirementManager = serverRequirementManager;
            _serverScriptManager = serverScriptManager;
            _testScenarioDataManager = testScenarioDataManager;
        }

        private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(ServerBaseObjectManager));

        /// <summary>
        /// Deletes base objects, throws exception in case user has no rights
        /// </summary>
        /// <param name="_objectsToDelete"></param>
        /// <param name="_operationRights"></param>
        public static void DeleteBaseObjects(IList<aquaThinBaseObject> _objectsToDelete, UserRightsInProject _operationRights)
        {
            // Each object is checked right before its own deletion, so when a later object is
            // denied, earlier ones have already been passed to their delete calls.
            foreach (aquaThinBaseObject o in _objectsToDelete)
            {
                PermissionCheckResult hasRightToDelete = _operationRights.AllowDeleteItem(o);
                if (hasRightToDelete != PermissionCheckResult.Allowed)
                {
                    throw new PermissionException("Deletion Permission Denied for " + o.FormatId(), hasRightToDelete);
                }
                new BaseObjectLockingManager().IsObjectEditModeFree(o.Id);

                // Object types not listed here pass the checks but are left untouched.
                switch (o.ObjectType)
                {
                    case ObjectType.Defect:
                        //X-Check: We want to fully delete the item. If we are forced to delete a objects, we will always also delete its dependencies.
                        ServerDefectManager.DeleteDefect(o.Id, true, true, _operationRights.UserId);
                        break;
                    case ObjectType.Requirement:
                        //X-Check: We want to fully delete the item. If we are forced to delete a objects, we will always also delete its dependencies.
                        ServerRequirementManager.DeleteRequirementFromStructure(o.Id, true, true, _operationRights.UserId);
                        break;
                    case ObjectType.TestCase:
                        //X-Check: We want to fully delete the item. If we are forced to delete a objects, we will always also delete its dependencies.
                        ServerTestCaseManager.DeleteTestCase(o.Id, true, true, _operationRights.UserId);
                        break;
                    case ObjectType.TestScenario:
                        //X-Check: We want to fully delete the item. If we are forced to delete a objects, we will always also delete its dependencies.
                        ServerTestScenarioManager.DeleteTestScenario(o.Id, true, true, _operationRights.UserId);
                        break;
                    case ObjectType.Script:
                        //X-Check: We want to fully delete the item. If we are forced to delete a objects, we will always also delete its dependencies.
                        ServerScriptManager.DeleteScript(o.Id,true,true,_operationRights.UserId);
                        break;
                }
            }
        }

        public static aquaThinBaseObject GetThinBaseObject(int _id)
        {
            return BaseObjectDataManager.GetThinBaseObject(_id);
        }
        public static IList<aquaThinBaseObject> GetThinBaseObjects(IList<int> _ids)
        {
            return BaseObjectDataManager.GetThinBaseObjects(_ids);
        }

        public IList<aquaBaseObject> GetObjects(IList<int> _toFetch, int _currentUserId, bool _initializeTestDataInTestCases)
        {
            IList<aquaThinBaseObject> objectsToFetch = ServerBaseObjectManager.GetThinBaseObjects(_toFetch);
            IList<aquaBaseObject> foundObjects = new List<aquaBaseObject>();

            // Types not listed below are skipped, so the result can be shorter than the id list.
            foreach (aquaThinBaseObject o in objectsToFetch)
            {
                bool success;
                if (o.ObjectType == ObjectType.Defect)
                {
                    foundObjects.Add(_serverDefectManager.GetDefectById(o.Id,null,out success,_currentUserId));
                }
                else if (o.ObjectType == ObjectType.Requirement)
                {
                    foundObjects.Add(_serverRequirementManager.GetRequirementById(o.Id, null, out success, _currentUserId));
                }
                else if (o.ObjectType == ObjectType.TestCase)
                {
                    TestCaseDeprecationInfo info;
                    var tc = _serverTestCaseManager.GetTestCaseById(o.Id, true, true, null, out info, _currentUserId);
                    if (_initializeTestDataInTestCases)
                    {
                        // TestDataList is loaded now, while the session is open; after the Clear
                        // below it could no longer be loaded lazily, and transient copies would
                        // lack it.
                        NHibernateUtil.Initialize(tc.TestDataList);
                    }
                    foundObjects.Add(tc);
                }
                else if (o.ObjectType == ObjectType.TestScenario)
                {
                
                    foundObjects.Add(TestScenarioDataManager.GetTestScenarioByIdWithTestCases(o.Id));
                }
                else if(o.ObjectType == ObjectType.Script)
                {
                    foundObjects.Add(_serverScriptManager.GetScriptById(o.Id, null, out success, _currentUserId, true));
                }

                // Clearing the session after each object detaches everything loaded so far, so
                // callers always receive detached objects and any lazy collection not loaded
                // before this point cannot be loaded later.
                NHibernateHelper.GetCurrentSession().Clear();
            }
            return foundObjects;
            
        }

        /// <summary>
        /// Copies the specified base objects to another project/folder. Throws BatchOperationException when some objects are in edit mode, already copied,... 
        /// In this case copyOptions must be specified or exception is thrown 
        /// </summary>
        /// <param name="_toCopy">Objects to be copied.</param>
        /// <param name="_sourceProjectOperationRights">User's rights in the source project.</param>
        /// <param name="_sourceProjectId">The source project id.</param>
        /// <param name="_targetProjectOperationRights">User's rights in the target project.</param>
        /// <param name="_targetProjectFolderId">The target project folder id or  specify 0 if objects should be moved to project's root.</param>
        /// <param name="_targetProjectId">The target project id.</param>
        /// <param name="_copyOptions">Specifies how objects in BatchOperationException should be copied. If null, batch operation exeption will be thrown.</param>
        /// <param name="_conversionConfiguration">Defines the source-target-pairs of custom fields that will be linked together on copying.</param>
        /// <param name="_currentUser">The current user.</param>
        /// <param name="_copyDependencies">When true, dependencies on the objects being copied will be copied. Otherwise, only the hierarchy link for the copy of subrequirements will be created. </param>
        /// <param name="_deduplicateNames">When true and objects of the same name already exist in the target folder/project, these objects will be copied with an indexed name.</param>
        /// <param name="_trgToSrcIdMappings">Output: Mapping of Ids of created copies to original items' ids.</param>
        /// <param name="_trgReqIdToParentSrcIds">Output: Mapping of Ids of requirement copies to their old parent's Id.</param>
        /// <param name="_sourceIdToSourceUtilScriptIds">Mapping of id of original object to utility scripts used in it.</param>
        public void CopyObjects(IList<int> _toCopy, UserRightsInProject _sourceProjectOperationRights, int _sourceProjectId, UserRightsInProject _targetProjectOperationRights, int _targetProjectFolderId, int _targetProjectId, CopyOptions? _copyOptions, ConversionConfiguration _conversionConfiguration, User _currentUser, bool _copyDependencies, bool _deduplicateNames, out IDictionary<int, int> _trgToSrcIdMappings, out IDictionary<int, int> _trgReqIdToParentSrcIds, out IDictionary<int, IList<int>> _sourceIdToSourceUtilScriptIds)
        {
            _trgToSrcIdMappings = new Dictionary<int, int>();
            _trgReqIdToParentSrcIds = new Dictionary<int, int>();
            _sourceIdToSourceUtilScriptIds = new Dictionary<int,IList<int>>();

            IList<aquaBaseObject> objectsToCopy = null;
            IList<aquaThinBaseObject> targetProjectContent = null;
            var crossProjectConverterFactory = new BaseObjectCrossProjectConverterFactory();

            Dictionary<int, aquaBaseObject> crossProjectMapping = new Dictionary<int, aquaBaseObject>();

            // Separate the movable and non-movable objects and record any exceptions in the method return value.
            using (new ReadOnlySessionScope())
            {
                // Folder 0 stands for the project root and is not checked; any other folder must
                // belong to the target project, or the copy stops before any object is read.
                if (_targetProjectFolderId != 0 &&
                    ProjectDataManager.GetProjectFolder(_targetProjectFolderId).ProjectId != _targetProjectId)
                {
                    throw new PermissionException("Folder not in declared project");
                }

                objectsToCopy = GetObjects(_toCopy, _currentUser.Id, true);

                List<aquaBaseObject> locked = new List<aquaBaseObject>();
                List<aquaBaseObject> onPermissionException = new List<aquaBaseObject>();
                List<aquaBaseObject> rbOnes = new List<aquaBaseObject>();
                List<aquaBaseObject> conversionExceptions = new List<aquaBaseObject>(); //this is (empty) collector for objects with conversion problems when copying to a different project type.

                // Each object goes into at most one list, checked in this order: source view
                // right, target create right, recycle bin, lock, conversion. A null rights object
                // skips its check.
                foreach (aquaBaseObject o in objectsToCopy)
                {
                    if (_sourceProjectOperationRights != null &&
                        _sourceProjectOperationRights.AllowViewContent(o.ObjectType,
                            o.ProjectFolderId) != PermissionCheckResult.Allowed)
                    {
                        onPermissionException.Add(o);
                    }
                    else if (_targetProjectOperationRights != null &&
                             _targetProjectOperationRights.AllowCreateItem(o.ObjectType, _targetProjectFolderId) !=
                             PermissionCheckResult.Allowed)
                    {
                        onPermissionException.Add(o);
                    }
                    else if (o.InRecycleBin)
                    {
                        rbOnes.Add(o);
                    }
                    else
                    {
                        if (new BaseObjectLockingManager().IsObjectInEditMode(o.Id))
                        {
                            locked.Add(o);
                            // With no options or SkipCopyLockedItems, a locked object skips the
                            // conversion step, since it is either reported or removed later; with
                            // any other option it is converted and copied like an unlocked one.
                            if ((_copyOptions == null) || (_copyOptions.Value == CopyOptions.SkipCopyLockedItems))
                            {
                                // locked objects will not be moved
                                continue;
                            }
                        }

                        if (_targetProjectId != o.ProjectId)
                        {
                            int sourceProjectTemplateId =
                                ProjectDataManager.GetProjectTemplateIdByProject(o.ProjectId);
                            int targetProjectTemplateId =
                                ProjectDataManager.GetProjectTemplateIdByProject(_targetProjectId);

                            if (sourceProjectTemplateId != targetProjectTemplateId)
                            {
                                try
                                {
                                    // Conversion works on a transient clone so that the loaded
                                    // original keeps its source-project field values.
                                    aquaBaseObject clonedObject = o.GetTransientCopy(true) as aquaBaseObject;
                                    var error =
                                        crossProjectConverterFactory.GetConverter(_sourceProjectId, _targetProjectId,
                                            _targetProjectFolderId, _conversionConfiguration).ConvertCrossProject(clonedObject)
                                                .FirstOrDefault();
                                    
                                    // Only the first conversion error is used; its inner exception
                                    // is rethrown so that a CrossProjectConversionFailedException
                                    // lands in the catch below, while any other exception type
                                    // leaves the method.
                                    if (error != null)
                                    {
                                        throw error.InnerException;
                                    }
                                    
                                    // Id and Version are reset so that the save below inserts the
                                    // clone as a new item instead of updating the original.
                                    clonedObject.Id = 0;
                                    clonedObject.Version = 0;
                                    crossProjectMapping.Add(o.Id, clonedObject);
                                }
                                catch (CrossProjectConversionFailedException cre)
                                {
                                    _Log.Warn($"Cross project conversion failed for item {o.Id} when copying to project {o.ProjectId}", cre);
                                    conversionExceptions.Add(o);
                                }
                            }
                        }
                    }
                }

                // Without copy options, any problem aborts the whole copy before anything is
                // written. With options, objects without permission and objects that failed
                // conversion are dropped without being reported.
                if (_copyOptions == null 
                    && (locked.Count > 0 || onPermissionException.Count > 0 || rbOnes.Count > 0 || conversionExceptions.Count > 0))
                {
                    // prepare needed information - objects and users who are currently editing them
                    List<ObjectUserHolder> lockedDataHolders = new List<ObjectUserHolder>();
                    foreach (var lockedObj in locked)
                    {
                        var objectLock = new BaseObjectLockingManager().GetExistingLock(lockedObj.Id);
                        // An object whose lock has been released since the check has no lock here
                        // and is left out of the list.
                        if (objectLock != null)
                        {
                            lockedDataHolders.Add(new ObjectUserHolder(lockedObj, objectLock.Owner));
                        }
                    }

                    // the other objects are simply copied and returned in the BatchOperationException
                    var nonMovableButPermitted = onPermissionException.ConvertAll(o => (aquaThinBaseObject)o);
                    var problematicRecycleBinObjs = rbOnes.ConvertAll(o => (aquaThinBaseObject)o);
                    var conversionExceptionObjs = conversionExceptions.ConvertAll(o => (aquaThinBaseObject)o);

                    throw new BatchOperationException("Some objects cannot be copied", lockedDataHolders,
                        nonMovableButPermitted, problematicRecycleBinObjs, conversionExceptionObjs);
                }

                foreach (aquaBaseObject o in onPermissionException)
                {
                    objectsToCopy.Remove(o);
                }
                foreach (aquaBaseObject o in conversionExceptions)
                {
                    objectsToCopy.Remove(o);
                }

                // With any option other than SkipCopyLockedItems, locked objects stay in the list
                // and are copied.
                if ((_copyOptions != null) && (_copyOptions.Value == CopyOptions.SkipCopyLockedItems))
                {
                    // locked objects will not be copied
                    foreach (var item in locked)
                    {
                        objectsToCopy.Remove(item);
                    }
                }

                // prepare data for adjusting the target project if duplicate names are to be resolved
                targetProjectContent = ProjectDataManager.GetProjectFolderContent(
                    BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(_targetProjectId, _targetProjectFolderId, false),
                    Util.ObjectTypeHelper.AllVisibleObjectTypes, false
                );
            }

            using (var ts = new ReadWriteSessionScope())
            {
                IDictionary<int, aquaBaseObject> copiedObjectMappings = new Dictionary<int, aquaBaseObject>();
                foreach (aquaBaseObject origObj in objectsToCopy)
                {
                    aquaBaseObject copiedObj = null;

                    int sourceProjectTemplateId =
                        ProjectDataManager.GetProjectTemplateIdByProject(origObj.ProjectId);
                    int targetProjectTemplateId =
                        ProjectDataManager.GetProjectTemplateIdByProject(_targetProjectId);

                    // This test must match the one in the classification loop, which put an entry
                    // in crossProjectMapping for exactly these objects; if the two differ, the
                    // lookup below throws KeyNotFoundException.
                    if (_targetProjectId != origObj.ProjectId && sourceProjectTemplateId != targetProjectTemplateId)
                    {
                        copiedObj = crossProjectMapping[origObj.Id];
                    }
                    else
                    {
                        copiedObj = origObj.GetTransientCopy<aquaBaseObject>();
                    }

                    // sprint and release removed after copying between projects
                    if (_targetProjectId != origObj.ProjectId)
                    {
                        // The sprint is cleared whenever the project changes, even when both
                        // projects share a template.
                        copiedObj.Sprint = null;
                    }

                    if (_deduplicateNames)
                    {
                        copiedObj.Name = GenericHelper.GetNextAvailableObjectName(copiedObj.Name, targetProjectContent);
                    }

                    copiedObj.ProjectId = _targetProjectId;
                    copiedObj.ProjectFolderId = _targetProjectFolderId;

                    copiedObj.OnCreatingCopy(_currentUser);
                    copiedObj.CustomOrder = BaseObjectDataManager.GetNextPossibleCustomOrder(); //so that custom order is also copied correctly

                    _serverAttachmentManager.CopyAttachmentFiles(origObj, copiedObj);

                    if(copiedObj is TestCase)
                    {
                        ServerTestCaseManager.SaveCopiedTestCase((TestCase)copiedObj,_currentUser);
                    }
                    if(copiedObj is Script)
                    {
                        // Note down the original script's references
                        // to utility scripts so that we can map them on to the copies later.
                        var utilScriptRefs = DependencyDataManager.GetFirstLevelDependencyInfoByObject(origObj.Id)
                                                                  .Where(dep => dep.DependencyType
                                                                                == DependencyType.ScriptUtilityScript)
                                                                  .Where(dep => dep.ItemA.Id == origObj.Id)
                                                                  .Select(dep => dep.ItemB.Id)
                                                                  .ToList();
                        _sourceIdToSourceUtilScriptIds.Add(origObj.Id, utilScriptRefs);
                    }

                    if (copiedObj is TestScenario testScenario)
                    {
                        _testScenarioDataManager.SaveTestJobCustomFields(testScenario);
                    }

                    // Once this save has run, copiedObj.Id holds the new item's id; the mappings,
                    // parent record and test data update below all read it.
                    ts.SaveOrUpdate(copiedObj);

                    if (copiedObj is Requirement)
                    {
                        var copy = copiedObj as Requirement;
                        // when the user performing the move only has rights to move a sub-requirement but not the parent requirement,
                        // need to do this
                        if (copy != null && copy.Parent != null)
                        {
                            _trgReqIdToParentSrcIds.Add(copiedObj.Id, copy.Parent.Id);
                        }
                        // copying of the hierarchy of parent-sub-reqs is optionally handled below
                        if (!_copyDependencies)
                        {
                            // When dependencies are copied, Parent is left pointing at the source
                            // parent here; CopyHierarchy below receives the recorded parent ids.
                            copy.Parent = null;
                            ts.SaveOrUpdate(copiedObj);
                        }
                    }

                    if (copiedObj is TestScenario)
                    {
                        TestCaseDataManager.UpdateLastExecutionOfTestScenario(copiedObj.Id);
                    }
                    if(copiedObj is TestCase)
                    {
                        TestCaseDataManager.UpdateTestCaseTestDataAfterSaveIfNecessary(copiedObj as TestCase, origObj.Id);
                    }

                    // A source id that appears twice in objectsToCopy makes these Add calls throw
                    // ArgumentException.
                    _trgToSrcIdMappings.Add(copiedObj.Id, origObj.Id);
                    copiedObjectMappings.Add(origObj.Id, copiedObj);
                    _serverAttachmentManager.SaveScreenShotAttachments(copiedObj.ScreenShots);
                    ServerHistoryManager.CreateHistoryEntryForCopiedBaseObject(_currentUser.Id, copiedObj, origObj);
                    
                    // send email notification
                    ServerNotificationManager.NotifyBaseObjectCreated(copiedObj, _currentUser.Id);

                    //keep track of the simple histories
                    ServerSimpleHistoryManager.SaveItemSimpleHistory(null, copiedObj);

                    //Make internal bookkeeping list of possible future name changes reflected
                    targetProjectContent.Add(copiedObj);

                    BaseObjectDataManager.IncreaseBaseObjectOperationNumber(origObj.Id);
                }

                if (_copyDependencies)
                {
                    ServerDependencyManager.CopyDependencies(objectsToCopy, copiedObjectMappings);
                    // Flushed so that the dependency rows written by CopyDependencies reach the
                    // database before the reference adjustments run.
                    ts.Session.Flush();
                    _serverScriptManager.AdjustReferencesToUtilityScripts(copiedObjectMappings, _sourceIdToSourceUtilScriptIds);
                    ServerRequirementManager.CopyHierarchy(copiedObjectMappings, _trgReqIdToParentSrcIds);
                    ServerTestCaseManager.AdjustReferencesInTestSteps(copiedObjectMappings);
                    ServerTestScenarioManager.AdjustTestJobReferencesToTestCases(copiedObjectMappings);
                }

                //Needed to be flushed here so that dependencies end up in the database correctly!
                ts.Session.Flush();

                // The check compares the two project parameters, not each object's own ProjectId;
                // cross-project copies get no links to their originals.
                if (_sourceProjectId == _targetProjectId)
                {
                    // create dependencies between old versions and new copies otherwise it is not possible to find the copied
                    // version of a given test step. this is used when loading a test execution into a new snapshot
                    ServerDependencyManager.CreateDependenciesToCopies(objectsToCopy, copiedObjectMappings);
                }

                // Custom field pairings are stored only when they hold custom configuration,
                // stamped with the two project ids passed in.
                if (_conversionConfiguration != null && _conversionConfiguration.ContainsCustomConfiguration())
                {
                    _conversionConfiguration.SourceProjectId = _sourceProjectId;
                    _conversionConfiguration.TargetProjectId = _targetProjectId;
                    ProjectDataManager.SaveConversionConfiguration(_conversionConfiguration);
                }

                ts.Commit();
            }
        }

        /// <summary>
        /// Creates new version of base object (To be honest it doesn't work that wisely. For example FromStep will equal ToStep... or Defect won't have reference to new version.In fact it'll have
        /// reference to this new item.... Nevermind for sake of one feature.This will be overhauled with Defect Engine. Only worked with Defects and Requirements),
        /// copy comments, updates Defects which had reference to Base Object to new version of base object
        /// </summary>
        /// <param name="_projectId">Id of project which items will be copied</param>
        /// <param name="_projectOperationRights">Rights info of user for particular project</param>
        /// <param name="_currentUser">User info</param>
        /// <param name="_objectIds">Ids of objects which new versions will be created</param>
        /// <param name="_newVersionFieldValueId">Id of value which new version them will have</param>
        /// <param name="_options">If you provide null, in case when some items cannot be copied because they are in edit mode, exception with information about items will be thrown. If you specify options, objects will be copied based on selected option.</param>
        public void CreateNewVersionsOfObjects(int _projectId, UserRightsInProject _projectOperationRights, User _currentUser, IList<int> _objectIds, int _newVersionFieldValueId, CopyOptions? _options)
        {
            if (_objectIds == null || _objectIds.Count == 0)
            {
                throw new System.ArgumentException("List of objects cannot be empty");
            }

            FieldValueSet versionFieldValueSet = null;
            FieldValue newItemVersion = null;
            var lockingManager = new BaseObjectLockingManager();

            IList<aquaBaseObject> objectsToCopy;
            using (new ReadOnlySessionScope())
            {
                // The version value set comes from the template of _projectId, and it is used for
                // all objects in the list.
                versionFieldValueSet = ProjectCache.Instance.GetCompleteProjectTemplateByProject(_projectId).ItemVersionFieldValueSet;
                // The lookup includes deleted values so that a deleted version value gets its own
                // error below instead of being reported as unknown.
                newItemVersion = versionFieldValueSet.GetValueByIdIncludeDeleted(_newVersionFieldValueId);
                if (newItemVersion == null)
                {
                    throw new ArgumentException("Cannot create items with unknown ItemVersion. _newVersionFieldValueId: " + _newVersionFieldValueId);
                }
                if (newItemVersion.Deleted)
                {
                    throw new ArgumentException("Cannot create items with ItemVersion set to deleted value. newVersionFV.Id: " + newItemVersion.Id);
                }

                // first we need to check rights of user who wants copy items in this project and folder. Then check which objects are already in edit mode and also if some of them are in recycle bin
                IList<aquaThinBaseObject> notAllowed = new List<aquaThinBaseObject>();
                IList<ObjectUserHolder> openedObjects = new List<ObjectUserHolder>();
                IList<aquaThinBaseObject> rbOnes = new List<aquaThinBaseObject>();
                IList<aquaThinBaseObject> olderVersionThanNewVersion = new List<aquaThinBaseObject>();

                foreach (int id in _objectIds)
                {
                    aquaThinBaseObject thinObject = BaseObjectDataManager.GetThinBaseObject(id);
                    // Each object is put into at most one list, checked in this order: recycle
                    // bin, rights, lock (only without options), version position.
                    if (thinObject.InRecycleBin)
                    {
                        rbOnes.Add(thinObject);
                    }
                    else if (_projectOperationRights.AllowViewContent(thinObject.ObjectType, thinObject.ProjectFolderId) != PermissionCheckResult.Allowed
                             || _projectOperationRights.AllowCreateItem(thinObject.ObjectType, thinObject.ProjectFolderId) != PermissionCheckResult.Allowed)
                    {
                        notAllowed.Add(thinObject);
                    }
                    else if ((lockingManager.IsObjectInEditMode(thinObject.Id)) && (_options == null))
                    {
                        ObjectLock lck = lockingManager.GetExistingLock(thinObject.Id);
                        openedObjects.Add(new ObjectUserHolder(thinObject, lck.Owner));
                    }
                    else if (versionFieldValueSet.CompareValuePosition(thinObject.ItemVersion, newItemVersion.Id) >= 0)
                    {
                        olderVersionThanNewVersion.Add(thinObject);
                    }
                }

                if ((rbOnes.Count > 0) || (notAllowed.Count > 0) || (openedObjects.Count > 0))
                {
                    throw new BatchOperationException("Some objects cannot be versioned", openedObjects, notAllowed, rbOnes, null);
                }
                if (olderVersionThanNewVersion.Count > 0)
                {
                    throw new ArgumentException("Cannot create items with ItemVersion not newer than their current ItemVersion. newVersionFV.Id: " + newItemVersion.Id);
                }
            }

            // only proceed with successful objects
            objectsToCopy = null;
            using (new ReadOnlySessionScope())
            {
                objectsToCopy = GetObjects(_objectIds, _currentUser.Id, true);
            }
            
            using (ReadWriteSessionScope ts = new ReadWriteSessionScope())
            {
                IDictionary<int, int> reqIdToParentSrcIds = new Dictionary<int, int>();
                IDictionary<int, IList<int>> scriptIdsToUtilScriptIds = new Dictionary<int, IList<int>>();
                IDictionary<int, aquaBaseObject> versionMapping = new Dictionary<int, aquaBaseObject>();
                DependencyHelper dependencyHelper = new DependencyHelper(ts.Session);


                foreach (aquaBaseObject origBO in objectsToCopy)
                {
                    //if this item is already in edit mode, we need to skip the copy by default, unless copyOptions 
                    //are set explicitly not to omit these objects. That the operation will be carried into result "OmitObjectsInEditMode".
                    if (!lockingManager.IsObjectInEditMode(origBO.Id)
                        || ((_options != null) && (_options.Value != CopyOptions.SkipCopyLockedItems))
                        )
                    {

                        aquaBaseObject boCopy = origBO.GetTransientCopy<aquaBaseObject>();

                        boCopy.OnCreatingNewVersion(_currentUser, _newVersionFieldValueId, origBO);
                        boCopy.CustomOrder = BaseObjectDataManager.GetNextPossibleCustomOrder(); //new items should be last

                        _serverAttachmentManager.CopyAttachmentFiles(origBO, boCopy);

                        if (boCopy is TestCase)
                        {
                            ServerTestCaseManager.SaveCopiedTestCase((TestCase)boCopy, _currentUser);
                        }

                        if (boCopy is Script)
                        {
                            // Note down the original script's references
                            // to utility scripts so that we can map them on to the copies later.
                            var utilScriptRefs = DependencyDataManager.GetFirstLevelDependencyInfoByObject(origBO.Id)
                                                                      .Where(dep => dep.DependencyType
                                                                                    == DependencyType.ScriptUtilityScript)
                                                                      .Where(dep => dep.ItemA.Id == origBO.Id)
                                                                      .Select(dep => dep.ItemB.Id)
                                                                      .ToList();
                            scriptIdsToUtilScriptIds.Add(origBO.Id, utilScriptRefs);
                        }

                        if (boCopy is TestScenario testScenario)
                        {
                            _testScenarioDataManager.SaveTestJobCustomFields(testScenario);
                        }
                        
                        ts.SaveOrUpdate(boCopy);

                        if (boCopy is Requirement)
                        {
                            var copy = boCopy as Requirement;
                            if (copy != null && copy.Parent != null)
                            {
                                reqIdToParentSrcIds.Add(boCopy.Id, copy.Parent.Id);
                            }
                        }

                        if (boCopy is TestScenario)
                        {
                            TestCaseDataManager.UpdateLastExecutionOfTestScenario(boCopy.Id);
                        }
                        if (boCopy is TestCase)
                        {
                            TestCaseDataManager.UpdateTestCaseTestDataAfterSaveIfNecessary(boCopy as TestCase, origBO.Id);
                        }

                        versionMapping.Add(origBO.Id, boCopy);
                        _serverAttachmentManager.SaveScreenShotAttachments(boCopy.ScreenShots);
                        ServerHistoryManager.CreateHistoryEntryForNewVersionCreatedBaseObject(_currentUser.Id, boCopy, origBO);
                        
                        // send email notification
                        ServerNotificationManager.NotifyBaseObjectCreated(boCopy, _currentUser.Id);

                        //keep track of the simple histories
                        ServerSimpleHistoryManager.SaveItemSimpleHistory(null, boCopy);

                        // This must run after the save above, because it needs the new version's
                        // Id.
                        BaseObjectDataManager.SetNextVersionBaseObjectId(origBO.Id, boCopy.Id);
                        BaseObjectDataManager.IncreaseBaseObjectOperationNumber(origBO.Id);
                    }
                    
                }

                // Unlike in CopyObjects, dependencies, script references, test job and test step
                // references and the requirement hierarchy are always carried over here. A flush
                // follows each step so that the next one finds the earlier rows in the database.
                ServerDependencyManager.CopyDependencies(objectsToCopy, versionMapping);
                ts.Session.Flush();
                _serverScriptManager.AdjustReferencesToUtilityScripts(versionMapping, scriptIdsToUtilScriptIds);
                ts.Session.Flush();
                ServerTestScenarioManager.AdjustTestJobReferencesToTestCases(versionMapping);
                ts.Session.Flush();
                ServerTestCaseManager.AdjustReferencesInTestSteps(versionMapping);
                ts.Session.Flush();
                ServerRequirementManager.CopyHierarchy(versionMapping, reqIdToParentSrcIds);
                ServerDependencyManager.CreateDependenciesToNewerVersions(objectsToCopy, versionMapping);

                ts.Commit();
            }
        }

        /// <summary>
        /// Moves the base objects from current folder to the different folder
        /// </summary>
        /// <param name="_objectIds">Ids of base objects.</param>
        /// <param name="_srcProjectId">The source project id.</param>
        /// <param name="_srcProjectRights">User's rights in the source project, may be null for rights to be ignored.</param>
        /// <param name="_dstProjectId">The target project id.</param>
        /// <param name="_dstProjectFolderId">The target project folder id.</param>
        /// <param name="_dstProjectRights">User's rights in the target project, may be null for rights to be ignored.</param>
        /// <param name="_currentUserId">The current user id.</param>
        /// <param name="_ignoreProblematic">if set to <c>true</c> [ignore problematic objects].</param>
        /// <param name="_conversionConfiguration">Defines the source-target-pairs of custom fields that will be linked together on moving.</param>
        public void MoveBaseObjects(IList<int> _objectIds, int _srcProjectId, UserRightsInProject _srcProjectRights, int _dstProjectId, int _dstProjectFolderId, UserRightsInProject _dstProjectRights, int _currentUserId, bool _ignoreProblematic, ConversionConfiguration _conversionConfiguration)
        {
            // An empty list does nothing at all, including saving no conversion configuration;
            // _objectIds must not be null.
            if (_objectIds.Count > 0)
            {
                List<aquaBaseObject> locked = new List<aquaBaseObject>();                
                List<aquaBaseObject> onPermissionException = new List<aquaBaseObject>();
                List<aquaBaseObject> rbOnes = new List<aquaBaseObject>();
                List<aquaBaseObject> conversionExceptions = new List<aquaBaseObject>(); //this is (empty) collector for objects with conversion problems when moving to a different project type.
                IList<aquaBaseObject> objectsToMove = null;
                var crossProjectConverterFactory = new BaseObjectCrossProjectConverterFactory();

                // separate the movable and non-movable objects and record any exceptions in the method return value.
                using (new ReadOnlySessionScope())
                {
                    // The user id comes from ServerRightsManager, not from _currentUserId, and
                    // test data is not loaded, since objects are merged rather than copied.
                    objectsToMove = GetObjects(_objectIds, ServerRightsManager.GetCurrentUserID(), false);

                    // separateObjects:
                    foreach (aquaBaseObject o in objectsToMove)
                    {
                        // The permission starts as Allowed and is narrowed with And. Moves within
                        // one project need the in-project move right, and moves between projects
                        // need the between-projects right. A null rights object skips its check.
                        PermissionCheckResult permission = PermissionCheckResult.Allowed;
                        if (_srcProjectRights != null)
                        {
                            if (_srcProjectId == _dstProjectId)
                            {
                                permission = UserRightsContainer.And(permission, _srcProjectRights.AllowMoveItemInProject(o));
                            }
                            else
                            {
                                permission = UserRightsContainer.And(permission, _srcProjectRights.AllowMoveItemBetweenProjects(o));
                            }
                        }
                        if (_dstProjectRights != null)
                        {
                            permission = UserRightsContainer.And(permission, _dstProjectRights.AllowCreateItem(o.ObjectType, _dstProjectFolderId));
                        }

                        if (permission != PermissionCheckResult.Allowed)
                        {
                            onPermissionException.Add(o);
                        }
                        else if (o.InRecycleBin)
                        {
                            rbOnes.Add(o);
                        }
                        else if (new BaseObjectLockingManager().IsObjectInEditMode(o.Id))
                        {
                            locked.Add(o);
                        }
                        else if (_dstProjectId != o.ProjectId)
                        {
                            int sourceProjectTemplateId = ProjectDataManager.GetProjectTemplateIdByProject(_srcProjectId);
                            int targetProjectTemplateId = ProjectDataManager.GetProjectTemplateIdByProject(_dstProjectId);

                            if (sourceProjectTemplateId != targetProjectTemplateId)
                            {
                                try
                                {
                                    // Conversion runs on the loaded object itself, not on a clone,
                                    // so the field changes it makes are what the merge below
                                    // writes.
                                    var error =
                                        crossProjectConverterFactory.GetConverter(o.ProjectId, _dstProjectId,
                                            _dstProjectFolderId, _conversionConfiguration).ConvertCrossProject(o)
                                        .FirstOrDefault();
                                    
                                    if (error != null)
                                    {
                                        throw error.InnerException;
                                    }
                                }
                                catch (CrossProjectConversionFailedException)
                                {
                                    conversionExceptions.Add(o);
                                }
                            }
                        }
                    }

                    // With _ignoreProblematic false, any problem aborts the move before anything
                    // is written; otherwise objects without permission, locked objects and objects
                    // that failed conversion are dropped.
                    if (!_ignoreProblematic)
                    {
                        if (locked.Count > 0 || onPermissionException.Count > 0 || rbOnes.Count > 0 || conversionExceptions.Count > 0)
                        {
                            // prepare needed information - objects and users who are currently editing them
                            List<ObjectUserHolder> lockedDataHolders = new List<ObjectUserHolder>();
                            foreach (var lockedObj in locked)
                            {
                                var objectLock = new BaseObjectLockingManager().GetExistingLock(lockedObj.Id);
                                if (objectLock != null)
                                {
                                    lockedDataHolders.Add(new ObjectUserHolder(lockedObj, objectLock.Owner));
                                }
                            }

                            // the other objects are simply copied and returned in the BatchOperationException
                            var nonMovableButPermitted = onPermissionException.ConvertAll(o => (aquaThinBaseObject) o);
                            var problematicRecycleBinObjs = rbOnes.ConvertAll(o => (aquaThinBaseObject) o);
                            var problematicConversionObjs = conversionExceptions.ConvertAll(o => (aquaThinBaseObject) o);

                            throw new BatchOperationException("Some objects cannot be moved", lockedDataHolders,
                                nonMovableButPermitted, problematicRecycleBinObjs, problematicConversionObjs);
                        }
                    }

                    foreach (aquaBaseObject o in locked)
                    {
                        objectsToMove.Remove(o);
                    }
                    foreach (aquaBaseObject o in onPermissionException)
                    {
                        objectsToMove.Remove(o);
                    }
                    foreach (aquaBaseObject o in conversionExceptions)
                    {
                        objectsToMove.Remove(o);
                    }
                }
                //sessionScope disposed

                using (ReadWriteSessionScope ts = new ReadWriteSessionScope())
                {
                    foreach(aquaBaseObject objectToMove in objectsToMove)
                    {
                        //we have to have the User object available for BaseObject's onSave methods. This should be fixed as soon as we start NHibernate session in ApplicationServer.
                        User currentUser = UserDataManager.GetUserInfo(_currentUserId, false);
                        objectToMove.OnSave(currentUser);

                        // Notification and history must run before ProjectId and ProjectFolderId
                        // are changed below, because they take the old location from the object
                        // itself and the new one from the parameters.
                        ServerNotificationManager.NotifyBaseObjectMoved(objectToMove, _currentUserId, _dstProjectId, _dstProjectFolderId, objectToMove.ProjectId, objectToMove.ProjectFolderId);

                        ServerHistoryManager.CreateHistoryEntryForMovedBaseObject(_currentUserId, objectToMove, new ProjectFolderHolder(_dstProjectId, _dstProjectFolderId));

                        //We need to update user's item bookmarks if objectToMove is moved to a different project.
                        if (objectToMove.ProjectId != _dstProjectId)
                        {
                            objectToMove.ProjectId = _dstProjectId;
                            ServerUserManager.UpdateUserItemBookmarksProjectId(objectToMove.Id, _dstProjectId);
                            objectToMove.Sprint = null;
                        }

                        objectToMove.ProjectFolderId = _dstProjectFolderId;

                        //keep track of the simple histories
                        ServerSimpleHistoryManager.SaveItemSimpleHistory(null, objectToMove);

                        if (objectToMove is TestScenario testScenario)
                        {
                            _testScenarioDataManager.SaveTestJobCustomFields(testScenario);
                        }

                        // Merge is needed because the objects were loaded in another session and
                        // detached by the Clear in GetObjects; Merge copies their state onto an
                        // instance owned by this session.
                        ts.Session.Merge(objectToMove);
                    }
                    if (_conversionConfiguration != null && _conversionConfiguration.ContainsCustomConfiguration())
                    {
                        _conversionConfiguration.SourceProjectId = _srcProjectId;
                        _conversionConfiguration.TargetProjectId = _dstProjectId;
                        ProjectDataManager.SaveConversionConfiguration(_conversionConfiguration);
                    }

                    ts.Commit();
                }
            }
        }

        /// <summary>
        /// Reorders the base objects.
        /// </summary>
        /// <param name="_ids">The _ids.</param>
        /// <param name="_targetObjectId">The _target object id.</param>
        /// <param name="_beforeTarget">if set to <c>true</c> objects will be put before target object, otherwise they will be inserted after target object.</param>
        /// <returns></returns>
        public static ReorderBaseObjectsResponse ReorderBaseObjects(IList<int> _ids, int _targetObjectId, bool _beforeTarget)
        {
            var stopwatch = Stopwatch.StartNew();

            var targetOrder = BaseObjectDataManager.GetCustomOrderByObjectId(_targetObjectId);
            var step = BaseObjectDataManager.CUSTOM_ORDER_STEP;

            // check whether if there is enough space between target and other objects - find out what segment of baseobjects will have to be rewritten
            long? edgeOrder;
            IList<int> objectIds = BaseObjectDataManager.FindCustomOrderGap(targetOrder, _beforeTarget, _ids, out edgeOrder);
            var idsToSet = new List<int>();
            if (_beforeTarget)
            {
                idsToSet.AddRange(objectIds.Reverse());
                idsToSet.AddRange(_ids);
            }
            else
            {
                idsToSet.AddRange(_ids);
                idsToSet.AddRange(objectIds);
            }
            
            if (edgeOrder.HasValue)
            {
                // The span to spread over is the distance to edgeOrder; when no edge is returned,
                // CUSTOM_ORDER_STEP is the span used.
                step = Math.Abs(targetOrder - edgeOrder.Value);
            }

            var toret = new ReorderBaseObjectsResponse();

            // Worked example for inserting after the target: targetOrder 1000, edgeOrder 2000,
            // _ids [a,b], one displaced neighbour c gives idsToSet [a,b,c], step 1000 and
            // localStep 1000/4 = 250, so a=1250, b=1500, c=1750. This is integer division, so a
            // remainder is left unused after the last id.
            var localStep = step / (idsToSet.Count + 1);
            var localId = targetOrder;

            // rewrite custom orders with the suitable gap between them
            for (int i = 0; i < idsToSet.Count; i++)
            {
                // Before the target, the loop walks idsToSet from its end, so the last of _ids
                // lands nearest the target. Example: target 1000, edge 0, _ids [a,b], displaced
                // [c] gives b=750, a=500, c=250.
                var idIndex = (_beforeTarget) ? idsToSet.Count - i - 1 : i;
                var currentId = idsToSet[idIndex];
                localId += ((_beforeTarget) ? -1 : 1) * localStep;
                BaseObjectDataManager.SetBaseObjectCustomOrder(currentId, localId);

                // The sub-operation number is increased for every rewritten row, including
                // displaced neighbours.
                BaseObjectDataManager.IncreaseBaseObjectSubOperationNumber(idsToSet[idIndex]);

                // The response also holds the new orders of displaced neighbours, not only of
                // _ids.
                toret.UpdatedCustomOrder.Add(currentId, localId);
            }

            _Log.DebugFormat($"{nameof(ReorderBaseObjects)} took {stopwatch.ElapsedMilliseconds} ms. Moved {idsToSet.Count} rows ({_ids.Count} original, {idsToSet.Count - _ids.Count} additional)");
            return toret;
        }

        public static IList<string> GetDistinctCustomStringFieldValues(UserRightsInCustomer _rights, int _projectId, int _folderId, ObjectType _type, string _customFieldProperty)
        {
            // Only property names starting with the case-sensitive prefix Custom are passed on to
            // the data layer; anything else is rejected as a PermissionException.
            if (!_customFieldProperty.StartsWith("Custom"))
            {
                throw new PermissionException("Invalid property");
            }

            var values = BaseObjectDataManager.GetDistinctCustomStringFieldValues(BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(_type, _projectId, _folderId, true, _rights), _type, _customFieldProperty);
            IComparer<string> comparer = new NaturalSortComparer<string>();

            List<string> result = new List<string>(values);
            result.Sort(comparer);

            return result;
        }

        public void RecordMigrationInHistory(IUserRightsForBaseObject operationRights, int baseObjectId, string systemInfo, HostedFile historyFile)
        {
            new BaseObjectLockingManager().CheckEditModeFree(baseObjectId, operationRights.SessionId, operationRights.UserId);

            aquaBaseObject baseObject = BaseObjectDataManager.GetBaseObject(baseObjectId);

            // The history file is optional; when it is given it becomes a special file of the
            // object, and its Id is passed to the history entry, which otherwise gets null.
            if (historyFile != null)
            {
                baseObject.SpecialFiles.Add(historyFile);
                _attachmentDataManager.UploadHostedFile(historyFile);
            }

            User currentUser = UserDataManager.GetUserInfo(operationRights.UserId, false);
            baseObject.OnSave(currentUser);

            HistoryEntry entry = ServerHistoryManager.CreateHistoryEntryForMigration(
                operationRights.UserId, 
                baseObject,
                systemInfo, 
                historyFile?.Id);

            HistoryDataManager.SaveHistoryEntry(entry);
        }

        void IServerBaseObjectManager.DeleteBaseObjects(IList<aquaThinBaseObject> objectsToDelete, UserRightsInProject operationRights)
        {
            DeleteBaseObjects(objectsToDelete, operationRights);
        }

        aquaThinBaseObject IServerBaseObjectManager.GetThinBaseObject(int id)
        {
            return GetThinBaseObject(id);
        }

        IList<aquaThinBaseObject> IServerBaseObjectManager.GetThinBaseObjects(IList<int> ids)
        {
            return GetThinBaseObjects(ids);
        }
        IList<aquaBaseObject> IServerBaseObjectManager.GetObjects(IList<int> toFetch, int currentUserId, bool initializeTestDataInTestCases)
        {
            return GetObjects(toFetch, currentUserId, initializeTestDataInTestCases);
        }
        ReorderBaseObjectsResponse IServerBaseObjectManager.ReorderBaseObjects(IList<int> ids, int targetObjectId, bool beforeTarget)
        {
            return ReorderBaseObjects(ids, targetObjectId, beforeTarget);
        }
        IList<string> IServerBaseObjectManager.GetDistinctCustomStringFieldValues(UserRightsInCustomer rights, int projectId, int folderId, ObjectType type, string customFieldProperty)
        {
            return GetDistinctCustomStringFieldValues(rights, projectId, folderId, type, customFieldProperty);
        }
    }
}
