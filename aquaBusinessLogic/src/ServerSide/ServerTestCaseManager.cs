/*
 * Handles server-side test case work: deleting a test case (to the recycle bin or for good),
 * loading one against the version the client holds, saving new or edited test cases, and remapping
 * step references after a copy. Save drives most of this: it checks the folder and edit lock,
 * compares the incoming test case with the stored one, persists process building blocks and test
 * data, merges the entity, and then updates nested dependencies, history, screenshots and unused
 * building blocks. Instance members use injected services, while static members call static
 * managers directly. SetService can replace the base object data manager after construction.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.Attachments;
using aqua.Dto.History;
using aqua.Dto.Log;
using aqua.Dto.ProcessEngine;
using aqua.Dto.RightsManagement;
using aqua.Dto.Tree;
using aqua.Dto.Utils;
using aqua.Exceptions;
using aqua.Utils;
using aqua.Utils.Extensions;

using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.Dto.Relations;
using aqua.Dto.TestCases;
using aqua.Dto.TestData;
using aqua.DI;

using Microsoft.Extensions.DependencyInjection;

using NHibernate;
using NHibernate.Collection;
using NHibernate.Linq;
using NHibernate.Transform;
using aqua.LazyLoadSupport;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Explicit interface members link to the static entry points: the static
    /// AdjustReferencesInTestSteps resolves the registered IServerTestCaseManager, and the explicit
    /// SaveCopiedTestCase calls the static method.
    /// </summary>
    public class ServerTestCaseManager : IServerTestCaseManager, IConfigurableService
    {
        /// <summary>
        ///     Managers
        /// </summary>
        private readonly IServerAttachmentManager _serverAttachmentManager;
        private readonly IServerDependencyManager _serverDependencyManager;

        /// <summary>
        ///     Helpers
        /// </summary>
        private readonly IServerRtfScreenShotHelper _serverRtfScreenShotHelper;
        private readonly INHibernateHelper _nHibernateHelper;

        /// <summary>
        ///     DataManager
        /// </summary>
        private readonly ITestCaseDataManager _testCaseDataManager;
        /// <summary>
        /// Not readonly, because SetService may replace it after construction.
        /// </summary>
        private IBaseObjectDataManager _baseObjectDataManager;

        /// <summary>
        /// Used only by GetTestCaseById, to attach the current user's notification info to the
        /// loaded test case.
        /// </summary>
        private readonly INotificationDataManager _notificationDataManager;
        /// <summary>
        /// Used only by GetTestCaseById, to fill in the synchronization status of the loaded item.
        /// </summary>
        private readonly ISynchronizationDataManager _synchronizationDataManager;
        
        public ServerTestCaseManager(IServerAttachmentManager serverAttachmentManager, IServerDependencyManager serverDependencyManager, IServerRtfScreenShotHelper serverRtfScreenShotHelper, INHibernateHelper nHibernateHelper, ITestCaseDataManager testCaseDataManager, IBaseObjectDataManager baseObjectDataManager, INotificationDataManager notificationDataManager, ISynchronizationDataManager synchronizationDataManager)
        {
            _serverAttachmentManager = serverAttachmentManager;
            _serverDependencyManager = serverDependencyManager;
            _serverRtfScreenShotHelper = serverRtfScreenShotHelper;
            _nHibernateHelper = nHibernateHelper;
            _testCaseDataManager = testCaseDataManager;
            _baseObjectDataManager = baseObjectDataManager;
            _notificationDataManager = notificationDataManager;
            _synchronizationDataManager = synchronizationDataManager;
        }

        /// <summary>
        ///     Deletes the testCase.
        /// </summary>
        /// <param name="_testCaseId">The testCase id.</param>
        /// <param name="_moveToRecycleBin">
        ///     if set to <c>true</c> then move testCase to recycle bin, otherwise delete testCase
        ///     finally.
        /// </param>
        /// <param name="_moveToProjectRoot">
        ///     if set to <c>true</c> the move testCase to project root, otherwise preserve testCase
        ///     location
        /// </param>
        /// <param name="_editorId">Editor user id</param>
        public static void DeleteTestCase(int _testCaseId, bool _moveToRecycleBin, bool _moveToProjectRoot, int _editorId)
        {
            // The id must refer to an existing test case, because the following lines read its
            // properties. A lazy-load proxy is replaced by the entity that EvictAndReGet returns,
            // so the changes below go to that instance.
            TestCase testCase = NHibernateHelper.GetCurrentSession().Get<TestCase>(_testCaseId);
            if (testCase is ILazyLoadProxy) testCase = NHibernateHelper.EvictAndReGet(NHibernateHelper.GetCurrentSession(), testCase, testCase.Id);

            var project = ProjectCache.Instance.GetProjectById(testCase.ProjectId);
            
            // The delete is logged before the branch, so both recycle-bin moves and final deletes
            // are recorded.
            ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectItemDelete(ServerOperationLogManager.LogUserResolver, project.CustomerId, testCase, project.Name));

            // The soft delete keeps the entity but flags it, drops its sprint, and optionally
            // moves it to folder id 0. It then stamps the editor and refreshes test data and
            // dependencies before notifying.
            if (_moveToRecycleBin)
            {
                testCase.InRecycleBin = true;
                testCase.Sprint = null;

                if (_moveToProjectRoot)
                {
                    testCase.ProjectFolderId = 0;
                }

                // The editor is loaded because OnSave and the test data update both need a user
                // object, not just the id.
                var editor = UserDataManager.GetUserInfo(_editorId);
                testCase.OnSave(editor);
                TestCaseDataManager.UpdateTestCaseTestDataOnTestCaseDelete(testCase, editor);

                ServerDependencyManager.RecalculateDependenciesForObject(testCase);
                ServerNotificationManager.NotifyBaseObjectDeleted(testCase, _editorId, false);
                ServerSimpleHistoryManager.SaveItemSimpleHistory(null, testCase);
            }
            else
            {
                // The hard delete first removes history, dependencies, test jobs and mind maps,
                // and sends the notification while the entity still exists. Only then is the
                // entity removed from the session.
                ServerHistoryManager.DeleteHistoryEntries(_testCaseId, ObjectType.TestCase);
                ServerDependencyManager.DeleteDependenciesForObject(_testCaseId);
                TestCaseDataManager.DeleteTestJobsForTestCase(_testCaseId);
                ServerNotificationManager.NotifyBaseObjectDeleted(testCase, _editorId, true);
                MindMapDataManager.DeleteMindMaps(testCase);
                NHibernateHelper.GetCurrentSession().Delete(testCase);
            }
            // Runs in both branches, so relations go away even when the test case only moves to
            // the recycle bin. The id is passed as a string.
            RelationDataManager.DeleteRelationOnItemRemoval(RelationItemType.TestCase, _testCaseId.ToString());
        }

        /// <summary>
        /// Gets the test case by identifier.
        /// </summary>
        /// <param name="_id">The identifier.</param>
        /// <param name="_complete">if set to <c>true</c> [complete].</param>
        /// <param name="_initlizeProcessElementLazyCollections">if set to <c>true</c> [initlize process element lazy collections]</param>
        /// <param name="_clientElementVersion">The client element version.</param>
        /// <param name="_clientElementDeprecationInfo">The client element deprecation information.</param>
        public TestCase GetTestCaseById(int _id, bool _complete, bool _initlizeProcessElementLazyCollections, ExtendedVersion _clientElementVersion, out TestCaseDeprecationInfo _clientElementDeprecationInfo, int _currentUserId)
        {
            // There are three outcomes, reported through the out parameter. A full reload falls
            // through to the complete load below. A change to execution info alone returns a
            // skeleton test case. If the client copy is current, the method returns null.
            if (_baseObjectDataManager.NeedsBaseObjectReload(_id, _clientElementVersion, false, out var hasNewestVersion))
            {
                _clientElementDeprecationInfo = TestCaseDeprecationInfo.UpdateAll;
            }
            else if (_baseObjectDataManager.NeedsBaseObjectReload(_id, _clientElementVersion, true, out _))
            {
                _clientElementDeprecationInfo = TestCaseDeprecationInfo.UpdateExecInfo;
                // The skeleton carries only the id, the current version data and the last
                // execution info, so the client can refresh those fields without a full reload.
                var testCase = new TestCase { Id = _id };
                BaseObjectDataManager.GetBaseObjectVersion(_id).ApplyToBaseObject(testCase);
                var lastExecutionInfo = TestCaseDataManager.GetTestCaseLastExecutionInfosByTestCaseIds(new[] { _id }).FirstOrDefault();
                testCase.MergeLastExecutionInfo(lastExecutionInfo);
                return testCase;
            }
            else
            {
                _clientElementDeprecationInfo = TestCaseDeprecationInfo.Uptodate;
                return null;
            }

            // Screenshots are forced only when _complete is true. Step screenshots are loaded only
            // if the step collection is already initialized. The building-block loop below
            // iterates TestSteps without that check.
            var tc = _testCaseDataManager.GetTestCaseById(_id, _complete);
            if (tc != null && _complete)
            {
                NHibernateUtil.Initialize(tc.ScreenShots);

                // Lazy loading of test step screen shots
                if (NHibernateUtil.IsInitialized(tc.TestSteps))
                {
                    foreach (var ts in tc.TestSteps)
                    {
                        NHibernateUtil.Initialize(ts.ScreenShots);
                    }
                }

                if (_initlizeProcessElementLazyCollections && tc.TestSteps != null)
                {
                    foreach (var ts in tc.TestSteps)
                    {
                        if (ts.ProcessBuildingBlock != null)
                            ts.ProcessBuildingBlock.InitializeFully();
                    }
                }
            }
            // Notification and sync status are filled whether or not _complete is set.
            _notificationDataManager.FetchNotificationInfo(tc, _currentUserId);
            _synchronizationDataManager.FillSyncStatusForItem(tc);
            return tc;
        }

        /// <summary>
        /// Saves a copy of a test case.
        /// </summary>
        /// <param name="_testCase">The test case.</param>
        /// <param name="user">The user which will be the editor user.</param>
        public static void SaveCopiedTestCase(TestCase _testCase, User user)
        {
            // Only steps with a building block and no script (ScriptId 0) get their block prepared
            // and saved. Blocks that belong to scripts are left alone. The test case entity itself
            // is not saved here.
            if (_testCase.TestSteps != null)
            {
                foreach (var step in _testCase.TestSteps)
                {
                    if (step.ProcessBuildingBlock != null && step.ScriptId == 0)
                    {
                        step.ProcessBuildingBlock.BeforeSave(NHibernateHelper.GetCurrentSession());
                        NHibernateHelper.GetCurrentSession().Save(step.ProcessBuildingBlock);
                    }
                }
            }

            ProjectDataManager.CheckExistenceOfProjectFolder(_testCase.ProjectFolderId);
            TestCaseDataManager.PreCalculateAutomaticExecutionInformation(_testCase);
            // The list of test data to delete that this call reports is discarded here, unlike in
            // Save.
            TestCaseDataManager.SaveTestCaseTestDataIfNecessary(_testCase, user, out _);
        }

        /// <summary>
        ///     Saves the specified test case.
        /// </summary>
        /// <param name="_testCase">The test case.</param>
        /// <param name="_finishEditMode">if set to <c>true</c> finish edit mode.</param>
        /// <param name="_newTestCase">if set to <c>true</c> a new test case is saved</param>
        /// <param name="batchImport">if set to <c>true</c> a import of lot of test cases is in progress.</param>
        /// <returns>The saved testCase</returns>
        public TestCase Save(TestCase _testCase, bool _finishEditMode, IUserRightsInProject operationRights, bool _newTestCase, bool batchImport)
        {
            // The folder is checked before anything is modified, so a missing folder stops the
            // save before any side effects.
            ProjectDataManager.CheckExistenceOfProjectFolder(_testCase.ProjectFolderId);

            var editor = UserDataManager.GetUserInfo(operationRights.UserId);
            _testCase.OnSave(editor);

            // Screenshot attachments are saved before local screenshot ids are stripped from the
            // test case's rtf fields and then from each step's fields.
            _serverAttachmentManager.SaveScreenShotAttachments(_testCase.ScreenShots);
            _serverRtfScreenShotHelper.RemoveLocalScreenShotIds(_testCase, _testCase.ScreenShots);

            // bbAlreadyOnList starts with the building blocks of the stored steps, keyed by id,
            // and testStepsAlreadyOnList with the stored step ids. Removing everything the
            // incoming steps still use leaves only the orphans. Example: stored steps 10, 11 and
            // 12, where step 11 holds block 6; incoming steps 10 and 12. This leaves step 11 and
            // block 6.
            var bbAlreadyOnList = new Dictionary<int, ProcessBuildingBlock>();
            var testStepsAlreadyOnList = new List<int>();
            
            // Strip out "local screenshot id" parts of the rtf data
            foreach (var testStep in _testCase.TestSteps)
            {
                testStep.Description = _serverRtfScreenShotHelper.RemoveLocalScreenShotIds(testStep.Description, _testCase.ScreenShots);
                testStep.ExpectedResults = _serverRtfScreenShotHelper.RemoveLocalScreenShotIds(testStep.ExpectedResults, _testCase.ScreenShots);
                testStep.ActualResultsTemplate = _serverRtfScreenShotHelper.RemoveLocalScreenShotIds(testStep.ActualResultsTemplate, _testCase.ScreenShots);
            }

            var oldNestedTestCases = new List<int>();
            // An existing test case must either finish the edit mode of this session and user, or
            // pass the edit-mode check, before any comparison or history work happens.
            if (!_newTestCase)
            {
                if (_finishEditMode)
                {
                    new BaseObjectLockingManager().FinishEditMode(_testCase.Id, operationRights.SessionId, operationRights.UserId);
                }
                else
                {
                    new BaseObjectLockingManager().CheckEditMode(_testCase.Id, operationRights.SessionId, operationRights.UserId);
                }

                var dependencyHelper = new DependencyHelper(NHibernateHelper.GetCurrentSession());
                // HasDependency is recalculated from the stored data on every save of an existing
                // test case.
                _testCase.HasDependency = dependencyHelper.CalculateHasDependencyOnObjectSave(_testCase.Id);

                // The stored version is loaded complete, together with its test data set, so the
                // history entry and the change notification compare the old state with the
                // incoming one before anything is merged.
                var oldTestCase = TestCaseDataManager.GetTestCaseById(_testCase.Id /*Database ID*/, true);
                var oldTdSet = TestCaseDataManager.GetTestDataSet(_testCase.Id);
                var historyEntry = ServerHistoryManager.CreateHistoryEntryForModifiedTestCase(operationRights.UserId, _testCase, oldTestCase, oldTdSet);

                ServerNotificationManager.NotifyBaseObjectChangedProperties(oldTestCase, _testCase, historyEntry, operationRights.UserId);
                ServerSimpleHistoryManager.SaveItemSimpleHistory(oldTestCase, _testCase);

                // Collects what the stored test case used, so the next loop can subtract what the
                // incoming steps still use.
                foreach (var oldTs in oldTestCase.TestSteps)
                {
                    if (oldTs.ProcessBuildingBlock != null)
                        bbAlreadyOnList[oldTs.ProcessBuildingBlock.Id] = oldTs.ProcessBuildingBlock;

                    testStepsAlreadyOnList.Add(oldTs.Id);
                }

                // Delete already used process building blocks from _alreadyOnList
                foreach (var ts in _testCase.TestSteps)
                {
                    if (ts.ProcessBuildingBlock != null && bbAlreadyOnList.ContainsKey(ts.ProcessBuildingBlock.Id))
                        bbAlreadyOnList.Remove(ts.ProcessBuildingBlock.Id);

                    testStepsAlreadyOnList.Remove(ts.Id);
                }

                // Mark remaining process building block history entries as history. They will be saved at the end of the method. If any history entries are cross references they will be saved as history also.
                foreach (var ts in oldTestCase.TestSteps)
                {
                    // This is applied to every stored step with a block, including blocks still
                    // used by the incoming steps.
                    if (ts.ProcessBuildingBlock != null)
                        ServerTestScenarioManager.MakeBuildingBlockHistorized(ts);
                }

                // A null list keeps the stored test data. A list that is not an NHibernate
                // persistent collection but is initialized counts as a replacement from the
                // client. That needs the edit-variables right, or a PermissionException is thrown.
                if (_testCase.TestDataList == null)
                {
                    _testCase.TestDataList = oldTestCase.TestDataList;
                }
                else if (!(_testCase.TestDataList is IPersistentCollection) && NHibernateUtil.IsInitialized(_testCase.TestDataList))
                {
                    // A new rule from Export/Import refactoring: test data can only be changed from within the variable section for a peview, not for a test case directly
                    var editVariablesCheck = operationRights.AllowTCEditVariables(_testCase);
                    if (editVariablesCheck != PermissionCheckResult.Successful)
                        throw new PermissionException(editVariablesCheck);
                }

                // These are the distinct nested test case ids before the save. They are compared
                // with the ids after the merge to decide whether nested test cases must be
                // recalculated.
                oldNestedTestCases = oldTestCase.TestSteps.Where(ts => ts.StepType == StepType.TEST_CASE && ts.NestedTestCaseId != null)
                    .Select(ts => (int)ts.NestedTestCaseId)
                    .Distinct()
                    .ToList();

                _testCaseDataManager.SaveTestCaseHistory(oldTestCase);
            }
            else
            {
                // Only new test cases get a custom order, taken as the next available value.
                _testCase.CustomOrder = _baseObjectDataManager.GetNextPossibleCustomOrder();
            }

            // Hosted files are saved before the cleanup runs.
            _serverAttachmentManager.SaveHostedFiles(_testCase);
            _serverAttachmentManager.CleanupHostedFiles(_testCase);

            TestCaseDataManager.PreCalculateAutomaticExecutionInformation(_testCase);
            // A mind map counts as present only if the first map has objects and is not marked
            // empty.
            _testCase.HasAttachment = _testCase.AttachedFiles != null && _testCase.AttachedFiles.Count > 0;
            var mm = _testCase.MindMaps;
            _testCase.HasMindMap = mm != null && mm.Count > 0 && mm[0].Objects.Count > 0 && !mm[0].IsEmpty;

            foreach (var testStep in _testCase.TestSteps)
            {
                // New blocks (Id 0) are saved; existing ones are merged. Blocks of script steps
                // are skipped, as in SaveCopiedTestCase.
                if (testStep.ProcessBuildingBlock != null && testStep.ScriptId == 0)
                {
                    testStep.ProcessBuildingBlock.BeforeSave(NHibernateHelper.GetCurrentSession());

                    // Note that ProcessBuildingBlocks do not have a LazyLoadProxy (because without inheritance they can not derive from BaseObject) - we do not need to reload the entity in any case 
                    if (testStep.ProcessBuildingBlock.Id == 0)
                    {
                        NHibernateHelper.GetCurrentSession().Save(testStep.ProcessBuildingBlock);
                    }
                    else
                    {
                        NHibernateHelper.GetCurrentSession().Merge(testStep.ProcessBuildingBlock);
                    }
                }
            }

            // References to stored steps that are missing from the incoming list are deleted. This
            // applies only to existing test cases.
            if (!_newTestCase && testStepsAlreadyOnList.Count > 0)
            {
                TestCaseDataManager.DeleteReferencesToNonExistingTestSteps(_testCase, testStepsAlreadyOnList);
            }

            IList<int> testDataToDelete;
            // The user is obtained with Load, and the ids of test data to delete are passed on to
            // the update after the merge.
            TestCaseDataManager.SaveTestCaseTestDataIfNecessary(_testCase, NHibernateHelper.GetCurrentSession().Load<User>(operationRights.UserId), out testDataToDelete);
            // Merge returns the persistent instance. From here on the method works with that
            // instance and returns it, so callers must use the return value rather than their
            // argument.
            _testCase = NHibernateHelper.GetCurrentSession().Merge(_testCase);
            TestCaseDataManager.UpdateTestCaseTestDataAfterSaveIfNecessary(_testCase, null, testDataToDelete);

            var newNestedTestCaseIds = _testCase.TestSteps.Where(ts => ts.StepType == StepType.TEST_CASE && ts.NestedTestCaseId != null)
                        .Select(ts => (int)ts.NestedTestCaseId)
                        .Distinct().ToList();

            if (newNestedTestCaseIds.Count > 0)
            {
                var oldDict = oldNestedTestCases.ToDictionary(id => id);
                // Despite its name, oldItems holds the nested ids that are new in this save.
                // Example: stored ids 3 and 4, incoming ids 4 and 7 give 7, so the nested tree is
                // recalculated. If no nested steps remain, this check is skipped entirely.
                var oldItems = newNestedTestCaseIds.Where(id => !oldDict.ContainsKey(id)).ToList();
                if (oldItems.Any())
                    _testCase.CalculateNestedTestCasesDeep(id => TestCaseDataManager.GetTestCaseById(id, false), false);
            }

            // A batch import skips the dependency updates for nested test cases and referenced
            // test data.
            if (!batchImport)
            {
                IServerDependencyManager _svDepMgr = ServiceLocator.ServiceProvider.GetRequiredService<IServerDependencyManager>();
                ServerDependencyManager.BatchUpdateDependenciesTestCaseToNested(_testCase, newNestedTestCaseIds);
                _svDepMgr.BatchUpdateDependenciesTestCaseToRefrencedTestData(_testCase);
            }

            // Blocks of script-less steps get a new revision guid after the merge.
            foreach (var step in _testCase.TestSteps)
            {
                if (step.ScriptId == 0 && step.ProcessBuildingBlock != null)
                {
                    step.ProcessBuildingBlock.GenerateNewRevisionGuid();
                }
            }

            // For a new test case, the full history entry and the creation notification are
            // skipped during a batch import. The simple history is always saved.
            if (_newTestCase)
            {
                if (!batchImport)
                {
                    ServerHistoryManager.CreateHistoryEntryForCreatedBaseObject(operationRights.UserId, _testCase, null, null);
                    ServerNotificationManager.NotifyBaseObjectCreated(_testCase, operationRights.UserId);
                }
                ServerSimpleHistoryManager.SaveItemSimpleHistory(null, _testCase);
            }

            // The ScreenShots collection is rebuilt from images linked in the rtf of the test case
            // and of every step. It replaces whatever list was passed in.
            var screenShots = new List<ScreenShotInfo>();
            
            _serverAttachmentManager.GetImagesFromBaseObjectsRtfForLink(_testCase, screenShots);
            foreach (var testStep in _testCase.TestSteps)
            {
                _serverAttachmentManager.GetImagesFromRtfForLink(testStep.Description, screenShots);
                _serverAttachmentManager.GetImagesFromRtfForLink(testStep.ExpectedResults, screenShots);
                _serverAttachmentManager.GetImagesFromRtfForLink(testStep.ActualResultsTemplate, screenShots);
            }

            _testCase.ScreenShots = screenShots;

            // A new test case that is not finishing edit mode is locked for the creating session,
            // so the creator keeps editing it.
            if (_newTestCase && !_finishEditMode)
            {
                new BaseObjectLockingManager().StartEditMode(_testCase.Id, operationRights.SessionId, operationRights.UserId);
            }

            if (!_newTestCase)
            {
                // Orphaned blocks are deleted only if no script uses them and no process element
                // execution references them. Otherwise they stay in the database.
                foreach (var bb in bbAlreadyOnList.Values)
                {
                    if (!ScriptDataManager.IsAnyScriptUsingProcessBuildingBlock(bb)
                        && !TestScenarioDataManager.IsAnyProcessElementExecutionReferencesBuildingBlock(bb))
                        NHibernateHelper.GetCurrentSession().Delete(bb);
                }
            }

            return _testCase;
        }

        /// <inheritdoc />
        public IDictionary<int, bool> TestCasesHaveSteps(int[] testCaseIds)
        {
            return _testCaseDataManager.TestCasesHaveSteps(testCaseIds);
        }

        /// <summary>
        ///     Adjusts the references in the test steps.
        /// </summary>
        /// <param name="_srcIdToTargetObject">The source identifier to target object.</param>
        /// <remarks>
        ///     This function adjusts the referenced test case for nested test cases in the destination project
        ///     and removes wrong references to the source project.
        /// </remarks>
        public static void AdjustReferencesInTestSteps(IDictionary<int, aquaBaseObject> _srcIdToTargetObject, bool isSameProject = true)
        {
            // Resolves the registered service so the static entry point uses the injected session
            // helper and dependency manager.
            ServiceLocator.ServiceProvider.GetRequiredService<IServerTestCaseManager>().AdjustReferencesInTestSteps(_srcIdToTargetObject, isSameProject);
        }


        /// <summary>
        /// Applies only when the step's script id is a key of the map. The step then takes the
        /// copied script's id and building block.
        /// </summary>
        private static void AdjustTestScript(IDictionary<int, aquaBaseObject> srcIdToTargetObject, TestStep copyTStep)
        {
            if (copyTStep.ScriptId != 0 && srcIdToTargetObject.ContainsKey(copyTStep.ScriptId))
            {
                var copyScript = srcIdToTargetObject[copyTStep.ScriptId] as Script;
                copyTStep.ScriptId = copyScript.Id;
                copyTStep.ProcessBuildingBlock = copyScript.ProcessBuildingBlock;
            }
        }


        /// <summary>
        /// Nested references that are in the map point to the copy, and the step name becomes the
        /// copy's FormattedId. Across projects, an unmapped nested reference is cleared and the
        /// step becomes a manual step. Within the same project it keeps the source reference.
        /// </summary>
        private static void AdjustNestedTestStep(IDictionary<int, aquaBaseObject> srcIdToTargetObject, bool isSameProject, TestStep copyTStep)
        {
            if (copyTStep.StepType == StepType.TEST_CASE && copyTStep.NestedTestCaseId != null)
            {
                if (srcIdToTargetObject.ContainsKey(copyTStep.NestedTestCaseId.Value))
                {
                    var copyTestCase = srcIdToTargetObject[copyTStep.NestedTestCaseId.Value] as TestCase;
                    copyTStep.NestedTestCaseId = copyTestCase.Id;
                    copyTStep.Name = copyTestCase.FormattedId;
                }
                else if (!isSameProject)
                {
                    copyTStep.NestedTestCaseId = null;
                    copyTStep.StepType = StepType.MANUAL;
                }
            }
        }

        #region IServerTestCaseManager Members

        /// <summary>
        /// Forwards to the static implementation.
        /// </summary>
        void IServerTestCaseManager.SaveCopiedTestCase(TestCase testCase, User user)
        {
            SaveCopiedTestCase(testCase, user);
        }


        /// <summary>
        /// For each copied test case with steps, every step is remapped (nested reference first,
        /// then script) and passed to SaveOrUpdate. The dependency updates then use the distinct
        /// nested ids after remapping.
        /// </summary>
        void IServerTestCaseManager.AdjustReferencesInTestSteps(IDictionary<int, aquaBaseObject> srcIdToTargetObject, bool isSameProject)
        {
            var session = _nHibernateHelper.GetCurrentSession();
            foreach (var srcId in srcIdToTargetObject.Keys)
            {
                if (srcIdToTargetObject[srcId] is TestCase copyTestCase && !copyTestCase.TestSteps.IsNullOrEmpty())
                {
                    for (var i = 0; i < copyTestCase.TestSteps.Count; i++)
                    {
                        var copyTStep = copyTestCase.TestSteps[i];

                        AdjustNestedTestStep(srcIdToTargetObject, isSameProject, copyTStep);
                        AdjustTestScript(srcIdToTargetObject, copyTStep);

                        session.SaveOrUpdate(copyTStep);
                    }

                    var newNestedTestCaseIds = copyTestCase.TestSteps.Where(ts => ts.StepType == StepType.TEST_CASE && ts.NestedTestCaseId != null)
                        .Select(ts => (int)ts.NestedTestCaseId)
                        .Distinct().ToList();

                    _serverDependencyManager.BatchUpdateDependenciesTestCaseToNested(copyTestCase, newNestedTestCaseIds);
                    _serverDependencyManager.BatchUpdateDependenciesTestCaseToRefrencedTestData(copyTestCase);
                }
            }
        }
        #endregion

        /// <summary>
        /// Only an IBaseObjectDataManager is accepted; any other service raises an
        /// ArgumentException.
        /// </summary>
        public void SetService<TService>(TService service)
        {
            if (service is IBaseObjectDataManager manager) _baseObjectDataManager = manager;
            else throw new ArgumentException($"Unable to set service {service}");
        }
    }
}
