/*
 * Persists test scenarios and test job executions and drives server-side automated runs, using the
 * current NHibernate session for reads and writes. Saving a scenario takes database locks, records
 * history and notifications, rebuilds scenario-to-test-case dependencies and schedules a
 * recalculation for after commit. ExecuteTestScenario stores a TestScenarioExecution and queues a
 * task that runs after a successful commit; ResumeAutomatedExecutionOfTestScenario picks startable
 * executions by run dependencies and drives each through ExecuteNextTestStep and ExecuteTestStep.
 * Manual executions are validated as one batch sharing a scenario execution and then saved one by
 * one under edit-mode locking.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlTypes;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transaction;
using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.Agile;
using aqua.Dto.ProcessEngine;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using aqua.Dto.History;
using aqua.Dto.Log;
using aqua.Dto.Relations;
using aqua.Dto.Tree;
using aqua.BusinessLogic.ProcessEngine;
using aqua.BusinessLogic.ServerSide.LongRunningTask;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.DI;
using aqua.LazyLoadSupport;
using aqua.Utils;
using aqua.Utils.Extensions;
using aqua.Exceptions;
using aqua.Services.Lookup;
using log4net;

namespace aqua.BusinessLogic.ServerSide
{
    /// <summary>
    /// Mixes instance members, which use the injected collaborators, with static members, which
    /// reach the session through NHibernateHelper and other services through ServiceLocator. The
    /// explicit interface members forward to the static ones, so both kinds are reachable through
    /// IServerTestScenarioManager.
    /// </summary>
    public class ServerTestScenarioManager : IServerTestScenarioManager, IConfigurableService
    {
        /// <summary>
        /// Upper bound, in characters, for the Testers string built in SaveTestScenario; a longer
        /// string is cut back to whole entries.
        /// </summary>
        private const int TESTERS_MAXLENGTH = 2000;    
        /// <summary>
        /// Kept as decimal so the execution-duration limit in SaveTestJobExecution is computed as
        /// 100000 * 60 = 6,000,000 minutes and compared with the decimal duration without
        /// conversion.
        /// </summary>
        private static readonly decimal MINUTES_IN_HOUR = (decimal)60.0;

        /// <summary>
        /// Used by the instance save path for the current session and by ExecuteTestScenario to
        /// register work that runs after the transaction completes; the static members do not use
        /// it.
        /// </summary>
        private readonly INHibernateHelper _nhibernateHelper;
        private readonly ITestScenarioDataManager _testScenarioDataManager;
        private readonly IServerAttachmentManager _serverAttachmentManager;        
        private readonly IServerRtfScreenShotHelper _serverRtfScreenShotHelper;
        private readonly ITestCaseDataManager _testCaseDataManager;
        /// <summary>
        /// Edit-mode locking for test job executions: existing ones are checked before a save, new
        /// ones enter edit mode after their first save, and FinishEditMode releases them when the
        /// caller asks for it.
        /// </summary>
        private readonly IGenericLockingManager<TestJobExecutionLock> _lockingManager;
        private readonly IServerDescriptorManager _serverDescriptorManager;
        private readonly ITestJobExecutionCustomFieldDataManager _testJobExecutionCustomFieldDataManager;
        /// <summary>
        /// Not readonly because SetService may replace it after construction; SaveTestScenario
        /// reads it for the custom order of new scenarios.
        /// </summary>
        private IBaseObjectDataManager _baseObjectDataManager;

        private static ILog _Log = LogManager.GetLogger(typeof (ServerTestScenarioManager));

        /// <summary>
        /// Only stores the collaborators; nothing is called here, so construction does not touch
        /// the database.
        /// </summary>
        public ServerTestScenarioManager(INHibernateHelper nhibernateHelper, ITestScenarioDataManager testScenarioDataManager, IServerAttachmentManager serverAttachmentManager, 
            IServerRtfScreenShotHelper serverRtfScreenShotHelper, ITestCaseDataManager testCaseDataManager, IGenericLockingManager<TestJobExecutionLock> lockingManager, IServerDescriptorManager serverDescriptorManager,
            IBaseObjectDataManager baseObjectDataManager, 
            ITestJobExecutionCustomFieldDataManager testJobExecutionCustomFieldDataManager)
        {
            _nhibernateHelper = nhibernateHelper;
            _testScenarioDataManager = testScenarioDataManager;
            _serverAttachmentManager = serverAttachmentManager;
            _serverRtfScreenShotHelper = serverRtfScreenShotHelper;
            _testCaseDataManager = testCaseDataManager;
            _lockingManager = lockingManager;
            _serverDescriptorManager = serverDescriptorManager;
            _baseObjectDataManager = baseObjectDataManager;
            _testJobExecutionCustomFieldDataManager = testJobExecutionCustomFieldDataManager;
        }

        /// <summary>
        /// Saves a new or edited scenario inside the caller's transaction and returns the merged,
        /// session-bound instance, which callers must use instead of the argument. Steps run in a
        /// fixed order: validate, take database locks, save screenshots, record history for edits,
        /// save hosted files, derive flags and test case change lists, merge, record history for
        /// new scenarios, update dependencies and schedule recalculation, then adjust edit mode and
        /// flush. With batchImport set, a new scenario gets simple history but no history entry or
        /// creation notification.
        /// </summary>
        public TestScenario SaveTestScenario(TestScenario _testScenario, bool _finishEditMode, IUserRightsInProject _operationRights, bool _newTestScenario, bool batchImport = false)
        {
            _Log.Info("starting saving testscenario");

            // Runs first, before any lock is taken or any data is written.
            ProjectDataManager.CheckExistenceOfProjectFolder(_testScenario.ProjectFolderId);

            // Check if number of test jobs is admissible
            int maximumNumberOfTestJobsInTestScenario = ServiceLocator.ServiceProvider.GetRequiredService<IServerDescriptorManager>().GetServerDescriptor().MaximumNumberOfTestJobsInTestScenario;
            // The limit comes from the server descriptor; for a limit of 50, a scenario with 51
            // jobs is rejected here with an ArgumentException, before any lock or write.
            if (_testScenario.TestJobs != null && _testScenario.TestJobs.Count > maximumNumberOfTestJobsInTestScenario)
            {
                throw new ArgumentException(string.Format("Test scenario contains {0} test jobs but only {1} test jobs are allowed. Please reduce the number of test jobs.",
                                                              _testScenario.TestJobs.Count, maximumNumberOfTestJobsInTestScenario));
            }

            // Loaded once and passed to OnSave below, which receives the editing user.
            User lastEditor = UserDataManager.GetUserInfo(_operationRights.UserId, false);
            // preload the original TestScenario to be able to delete some test case owners later and manage recalculation:
            TestScenario originalTestScenario = null;
            // Test case ids of jobs added in this save (jobs with Id 0), later made distinct;
            // together with deletedTestCasesInTestScenario it drives the dependency update and the
            // recalculation task.
            List<int> newTestCasesInTestScenario;
            List<int> deletedTestCasesInTestScenario;
            // Every test case id referenced by the incoming jobs, passed to the dependency batch
            // update as the full current set.
            var allTestCasesInTestScenario = new HashSet<int>();
            // Ids of all assigned testers, formatted into the scenario's Testers string.
            var allTestersInTestScenario = new HashSet<int>();

            var session = NHibernateHelper.GetCurrentSession();
            // Database locks are taken in a fixed order: the scenario (only when it already
            // exists), then each distinct test case id in ascending order, then each stored test
            // job. Two saves running this code on scenarios that share test cases therefore
            // request the shared test case locks in the same ascending order.
            var db = ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>();
            if (_testScenario.Id != 0)
                db.AcquireDbLock<aquaThinBaseObject>(session, _testScenario.Id);
            foreach (var tcid in _testScenario.TestJobs.Select(tj => tj.TestCaseId).Distinct().OrderBy(id => id))
                db.AcquireDbLock<aquaThinBaseObject>(session, tcid);
            // New jobs (Id 0) have no row yet, so only stored jobs are locked.
            foreach (var tj in _testScenario.TestJobs)
                if (tj.Id != 0)
                    db.AcquireDbLock<TestJob>(session, tj.Id);

            // Screenshots are stored first; the next call then removes client-local screenshot ids
            // from the scenario using the same screenshot list.
            _serverAttachmentManager.SaveScreenShotAttachments(_testScenario.ScreenShots);
            _serverRtfScreenShotHelper.RemoveLocalScreenShotIds(_testScenario, _testScenario.ScreenShots);
            // Called before the history comparison and the merge, so whatever OnSave sets from
            // lastEditor is part of both.
            _testScenario.OnSave(lastEditor);
            if (!_newTestScenario)
            {
                // Refresh the test scenario so all properties have been loaded:
                originalTestScenario = TestScenarioDataManager.GetTestScenarioByIdWithoutTestCases(_testScenario.Id);

                // The original is loaded before Merge replaces the session state, so the history
                // entry, change notifications and simple history compare the stored values with
                // the incoming ones. The same history entry object is handed to the notification
                // call.
                var modifiedTestScenarioHistoryEntry = ServerHistoryManager.CreateHistoryEntryForModifiedTestScenario(_operationRights.UserId, _testScenario, originalTestScenario);

                ServerNotificationManager.NotifyBaseObjectChangedProperties(originalTestScenario,
                                                                            _testScenario, modifiedTestScenarioHistoryEntry, _operationRights.UserId);

                ServerSimpleHistoryManager.SaveItemSimpleHistory(originalTestScenario, _testScenario);
            }
            else
            {
                // New scenarios get the next custom order value from the base object data manager;
                // edited ones keep theirs.
                _testScenario.CustomOrder = _baseObjectDataManager.GetNextPossibleCustomOrder();
            }

            // Hosted files are saved and then cleaned up against the current content, both before
            // the merge.
            _serverAttachmentManager.SaveHostedFiles(_testScenario);
            _serverAttachmentManager.CleanupHostedFiles<TestScenario>(_testScenario);

            newTestCasesInTestScenario = new List<int>();
            deletedTestCasesInTestScenario = new List<int>();
            var originalTestCasesInTestScenario = new HashSet<int>();
            var originalTestersInTestScenario = new HashSet<int>();

            // Classifies jobs and repoints them at this scenario. A job with Id 0 is new, and its
            // test case goes into the new list. Example: jobs (Id 0, TC 7), (Id 0, TC 7), (Id 12,
            // TC 9) give new = [7, 7], later made distinct as [7], and all = {7, 9}.
            foreach (TestJob testJob in _testScenario.TestJobs)
            {
                if (testJob.Id == 0)
                {
                    newTestCasesInTestScenario.Add(testJob.TestCaseId);
                }
                allTestCasesInTestScenario.Add(testJob.TestCaseId);
                testJob.TestScenario = _testScenario;
                // Read scenarios carry only the test case id (and a stub) of their jobs.
                testJob.TestCase = session.Load<TestCase>(testJob.TestCaseId);
                if (testJob.Tester != null)
                {
                    allTestersInTestScenario.Add(testJob.Tester.Id);
                }

            }
            // Example with the ';' separator this code relies on: if the formatted list were
            // "1;22;333" and the limit 5, Substring gives "1;22;" and cutting at the last ';'
            // gives "1;22", so only whole ids remain. Lists at or below TESTERS_MAXLENGTH are
            // stored unchanged, and a null result is stored as null.
            var testers = MultiValuesHelper.FormatMultiValues<int>(allTestersInTestScenario.ToList());
            if (testers != null && testers.Length > TESTERS_MAXLENGTH)
            {
                testers = testers.Substring(0, TESTERS_MAXLENGTH);
                testers = testers.Substring(0, testers.LastIndexOf(";"));
            }
            _testScenario.Testers = testers;
            // Two new jobs for the same test case count once.
            newTestCasesInTestScenario = newTestCasesInTestScenario.Distinct().ToList();

            // originalTestScenario is set only for edits, so a new scenario has no deleted test
            // cases.
            if (originalTestScenario != null)
            {
                // determine which test jobs were deleted with this save
                foreach (TestJob originalTestJob in originalTestScenario.TestJobs)
                {
                    // An original job counts as deleted when no job with its Id remains in the
                    // incoming scenario; its test case id is collected only when the job still has
                    // a test case. This list is not made distinct; the Union used for
                    // recalculation removes duplicates.
                    if (!_testScenario.ContainsTestJobWithId(originalTestJob.Id) && originalTestJob.TestCase !=null)
                    {
                        deletedTestCasesInTestScenario.Add(originalTestJob.TestCaseId);
                    }
                }
            }

            // The flags are derived from the incoming object right before the merge. HasDependency
            // here reflects only test jobs; for an edited scenario without jobs it is recomputed
            // further down from its other dependencies.
            _testScenario.HasDependency = _testScenario.TestJobs.Count > 0;
            _testScenario.HasAttachment = _testScenario.AttachedFiles != null && _testScenario.AttachedFiles.Count > 0;
            // HasMindMap looks only at the first mind map: it must have objects and must not be
            // empty.
            _testScenario.HasMindMap = _testScenario.MindMaps != null && _testScenario.MindMaps.Count > 0 && _testScenario.MindMaps[0].Objects.Count>0 && !_testScenario.MindMaps[0].IsEmpty;
            _testScenario.NumberOfTestJobs = _testScenario.TestJobs.Count;

            // Test job custom fields are saved while the jobs are still the incoming objects,
            // before Merge.
            _testScenarioDataManager.SaveTestJobCustomFields(_testScenario);

            // Merge copies the incoming state onto the session's persistent instance and returns
            // that instance; from here on the method works with and returns the merged object, and
            // the following steps use its Id.
            _testScenario = NHibernateHelper.GetCurrentSession().Merge(_testScenario);

            // History entry and creation notification use the merged object, so they are created
            // after the merge; batch imports skip them but still get a simple history record.
            if (_newTestScenario)
            {
                if (!batchImport)
                {
                    ServerHistoryManager.CreateHistoryEntryForCreatedBaseObject(_operationRights.UserId, _testScenario);

                    ServerNotificationManager.NotifyBaseObjectCreated(_testScenario, _operationRights.UserId);
                }
                ServerSimpleHistoryManager.SaveItemSimpleHistory(null, _testScenario);
            }

            DateTime stime = DateTime.Now;
            // Takes the new, deleted and full sets of test case ids and updates the
            // scenario-to-test-case dependencies in one batch; the elapsed time is logged in
            // milliseconds.
            ServerDependencyManager.BatchUpdateDependenciesTestScenario2TestCases(_testScenario.Id, newTestCasesInTestScenario,
                                                                                  deletedTestCasesInTestScenario, allTestCasesInTestScenario);
            _Log.Info("Batch update TC dependencies took " + (DateTime.Now.Subtract(stime)).TotalMilliseconds.ToString());

            // Recalculate TC-TS relations
            RecalculateTestCaseTestScenariosTask.ScheduleNewTaskInstanceOnTransactionCommit(newTestCasesInTestScenario.Union(deletedTestCasesInTestScenario).ToList());

            // Renew Last Execution Fields after changes of testcases in test scenario
            if (_newTestScenario || newTestCasesInTestScenario.Count > 0 || deletedTestCasesInTestScenario.Count > 0)
                TestCaseDataManager.UpdateLastExecutionOfTestScenario(_testScenario.Id);

            if (!_newTestScenario && !_testScenario.HasDependency)
            {
                // scenario might have dependencies on issues
                DependencyHelper dependencyHelper = new DependencyHelper(NHibernateHelper.GetCurrentSession());
                // Only edited scenarios without jobs reach here, so HasDependency goes from false
                // to whatever the helper finds; it is set on the merged instance, which the
                // session tracks until the flush below.
                _testScenario.HasDependency = dependencyHelper.CalculateHasDependencyOnObjectSave(_testScenario.Id);
            }

            // finish edit mode
            if (!_newTestScenario)
            {
                // Edit mode after the save: an edited scenario either leaves edit mode or is
                // checked for still holding it; a new scenario enters edit mode unless
                // _finishEditMode is set, in which case no edit-mode call is made.
                if (_finishEditMode)
                {
                    new BaseObjectLockingManager().FinishEditMode(_testScenario.Id, _operationRights.SessionId, _operationRights.UserId);
                }
                else
                {
                    new BaseObjectLockingManager().CheckEditMode(_testScenario.Id, _operationRights.SessionId, _operationRights.UserId);
                }
            }

            if (_newTestScenario && !_finishEditMode)
            {
                new BaseObjectLockingManager().StartEditMode(_testScenario.Id, _operationRights.SessionId, _operationRights.UserId);
            }
            // Runs after the merge, so the images are linked to the persisted scenario.
            _serverAttachmentManager.LinkImagesFromBaseObject(_testScenario);

            // flushing session as STORYBOOK-2340 screenshots were inserted, but the hosted file record was not?
            NHibernateHelper.GetCurrentSession().Flush();

            return _testScenario;
        }

        /// <summary>
        /// Deletes a scenario either softly, by moving it to the recycle bin, or permanently. An
        /// operation log entry is written first for both ways, and relations of the scenario are
        /// removed for both. _moveToProjectRoot matters only together with _moveToRecycleBin, where
        /// it sets the folder id to 0.
        /// </summary>
        public static void DeleteTestScenario(int _testScenarioId, bool _moveToRecycleBin, bool _moveToProjectRoot, int _editorId)
        {
            // Loaded by id before anything else; the project is looked up from the cache only for
            // the operation log's customer id and project name.
            TestScenario testScenario = NHibernateHelper.GetCurrentSession().Get<TestScenario>(_testScenarioId);
            var session = NHibernateHelper.GetCurrentSession();

            Project project = ProjectCache.Instance.GetProjectById(testScenario.ProjectId, ProjectContainers.None);
            ServerOperationLogManager.SaveOperationLog(OperationLog.PrepareLogAdminProjectItemDelete(
                ServerOperationLogManager.LogUserResolver, project.CustomerId, testScenario, project.Name));

            if (_moveToRecycleBin)
            {
                // in here we execute everything we need to do in case of move to recycle bin:
                testScenario.InRecycleBin = true;
                // The recycled scenario loses its sprint.
                testScenario.Sprint = null;

                // if required...
                if (_moveToProjectRoot)
                {
                    // 0 is the folder id used here for the project root.
                    testScenario.ProjectFolderId = 0;
                }
                User lastEditor = UserDataManager.GetUserInfo(_editorId, false);
                // The editor is stamped before dependencies are recalculated and notifications are
                // sent.
                testScenario.OnSave(lastEditor);

                // Dependencies are recalculated for the recycled scenario, while permanent
                // deletion removes them.
                ServerDependencyManager.RecalculateDependenciesForObject(testScenario);

                ServerNotificationManager.NotifyBaseObjectDeleted(testScenario, _editorId, false);
                ServerSimpleHistoryManager.SaveItemSimpleHistory(null, testScenario);

                // STORYBOOK-3026: also remove schedules from the TS so the it doesn't continue to create TSEs while in the recycle bin
                TestScenarioDataManager.DeleteTestScenarioSchedules(testScenario.Id);

                // The distinct ids of the scenario's test cases are scheduled for test case to
                // scenario recalculation once the transaction commits.
                RecalculateTestCaseTestScenariosTask.ScheduleNewTaskInstanceOnTransactionCommit(
                    testScenario.TestJobs.Select(tj => tj.TestCase.Id).Distinct().ToList());
            }

            else
            {
                // clean up
                ServerHistoryManager.DeleteHistoryEntries(_testScenarioId, ObjectType.TestScenario);
                // Permanent deletion removes history and dependencies, notifies with the flag set
                // to true, deletes the mind maps and then the scenario itself through the session.
                ServerDependencyManager.DeleteDependenciesForObject(_testScenarioId);
                ServerNotificationManager.NotifyBaseObjectDeleted(testScenario, _editorId, true);
                MindMapDataManager.DeleteMindMaps(testScenario);
                session.Delete(testScenario);
            }

            // Relations are keyed by the scenario id as a string and removed in both branches.
            RelationDataManager.DeleteRelationOnItemRemoval(RelationItemType.TestScenario, _testScenarioId.ToString());
        }

        /// <summary>
        /// Execute next test step in sequence
        /// </summary>
        /// <param name="_atj"></param>
        /// <returns>boolean denoting whether there are more test steps to execute</returns>
        public static bool ExecuteNextTestStep(AutomatedTestJobExecution _atj)
        {
            // Runs test steps until one leaves work pending. After each call the execution is
            // asked again for its next step not yet executed, so a group run by ExecuteTestStep
            // moves the search past all its steps. Returns false as soon as ExecuteTestStep
            // reports pending work, true once no step remains. Example: steps 0 and 1 finish in
            // their own calls and step 2 leaves an unfinished process element execution; the loop
            // returns false after step 2.
            for (int? nextTestStep = _atj.FindNextNotExecutedTestStep();
                 nextTestStep.HasValue;
                 nextTestStep = _atj.FindNextNotExecutedTestStep())
            {
                if (!ExecuteTestStep(_atj, nextTestStep.Value))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Collects a group of building blocks from _testStepIndex onward, marks skipped pending
        /// steps before the last grouped step as WontExecute, and runs the group with one runner.
        /// Returns true when nothing was run or every resulting process element execution is
        /// finished, and false when some are still unfinished.
        /// </summary>
        public static bool ExecuteTestStep(AutomatedTestJobExecution _atj, int _testStepIndex)
        {
            var executedTestStepIndices = new List<int>();
            var buildingBlocks = new List<ProcessBuildingBlock>();

            // Steps not valid for execution are passed over without ending the group; a valid step
            // ends it when it cannot join the blocks already collected. Example: from index 2,
            // steps 2 and 4 valid and groupable, 3 invalid, 5 valid but not groupable: the group
            // is [2, 4], and 5 is left for the next call.
            for (int i = _testStepIndex; i < _atj.ExecutedTestSteps.Count; i++)
            {
                var testStepExecution = _atj.ExecutedTestSteps[i] as AutomatedTestStepExecution;

                if (testStepExecution.IsValidForExecution())
                {
                    ProcessBuildingBlock buildingBlockToExecute = testStepExecution.BuildingBlock;
                    // Lazy steps carry no building block of their own
                    // (CreateAutomatedTestJobExecution clears it), so the test step's current
                    // block is loaded here at run time.
                    if (testStepExecution.LazyExecution)
                    {
                        // STORYBOOK-2668: Script and schedule cache
                        if (testStepExecution.TestStep is ILazyLoadProxy)
                            testStepExecution.TestStep = NHibernateHelper.EvictAndReGet(NHibernateHelper.GetCurrentSession(),
                                testStepExecution.TestStep, testStepExecution.TestStep.Id);
                        buildingBlockToExecute = TestScenarioDataManager
                                                     .GetProcessElementById(testStepExecution.TestStep.ProcessBuildingBlock.Id, true, true) as ProcessBuildingBlock;
                    }
                    // The first valid step always starts the group; later ones join only when
                    // their block supports grouped execution and can run together with all blocks
                    // collected so far.
                    if (buildingBlocks.Count > 0)
                    {
                        if (!buildingBlockToExecute.SupportsGrouppedExecution)
                            break;

                        if (!buildingBlockToExecute.CanExecuteTogetherWith(buildingBlocks.ConvertAll(x => x as ProcessElement)))
                            break;
                    }
                    buildingBlocks.Add(buildingBlockToExecute);
                    executedTestStepIndices.Add(i);
                }
            }

            // Determine the last executable testStepIndex 
            int? lastExecutableTestStepIndex = executedTestStepIndices.Cast<int?>().LastOrDefault();

            // Walks from _testStepIndex up to, but not including, the last collected index;
            // pending steps not valid for execution are marked WontExecute and the status is
            // recalculated after each one. With no collected step the walk covers the rest of the
            // list. In the example above, step 3 is marked; steps after the last collected index
            // are left as they are.
            for (int i = _testStepIndex; i < _atj.ExecutedTestSteps.Count; i++)
            {
                if (lastExecutableTestStepIndex.HasValue && i == lastExecutableTestStepIndex.Value)
                    break;

                var execution = (AutomatedTestStepExecution)_atj.ExecutedTestSteps[i];
                if (execution.Status == TestStepExecutionStatus.Pending && !(execution.IsValidForExecution()))
                {
                    execution.Status = TestStepExecutionStatus.WontExecute;
                    _atj.CalculateStatus();
                    TestScenarioDataManager.TestJobExecutionModified(_atj);
                }
            }
            // Last execution fields are updated before the run, so they include the steps just
            // marked.
            TestCaseDataManager.UpdateLastExecutionFields(_atj);

            if (buildingBlocks.Count > 0)
            {
                // Each block is initialized before the runner is created; the runner gets the test
                // case variables, the job execution and the indices of the grouped steps, which
                // line up with buildingBlocks by position.
                foreach (var buildingBlock in buildingBlocks)
                    buildingBlock.InitializeForExecution();
                ProcessElementRunnerFactory runnerFactory = new ProcessElementRunnerFactory();
                var processElementRunner = runnerFactory.CreateRunner(buildingBlocks);

                var processElementExecutions = processElementRunner.Run
                    (
                        _atj.TestCaseVariables,
                        _atj,
                        executedTestStepIndices
                    );

                // the execution could result in no need for subsequent executions, i.e., pee list empty or all finished
                if (processElementExecutions == null || processElementExecutions.Count == 0 ||
                    processElementExecutions.All(pee => pee.IsFinished()))
                {
                    return true;
                }

                return false;
            }

            // Nothing to run counts as finished, so ExecuteNextTestStep moves on to the next step.
            return true;
        }

        /// <summary>
        /// Set the _irrelevant flag on a TestJobExecution
        /// </summary>
        /// <param name="_testJobExecutionId"></param>
        /// <param name="_irrelevant"></param>
        public static void MarkIrrelevant(int _testJobExecutionId, string _irrelevantReason, bool irrelevant, int _userId)
        {
            var session = NHibernateHelper.GetCurrentSession();
            TestJobExecutionLockingManager executionLockingManager = new TestJobExecutionLockingManager();
            executionLockingManager.IsObjectEditModeFree(_testJobExecutionId);

            var tje = TestScenarioDataManager.GetTestJobExecutionById(_testJobExecutionId, false);

            if (irrelevant)
            {
                tje.Irrelevant = true;
                tje.IrrelevantFlaggedBy = _userId;
                tje.IrrelevantFlaggedAt = DateTime.Now;
                tje.IrrelevantReason = _irrelevantReason;
            }
            else
            {
                tje.Irrelevant = false;
                tje.IrrelevantFlaggedAt = null;
                tje.IrrelevantFlaggedBy = null;
                tje.IrrelevantReason = null;
            }

            tje.LastEditor = session.Get<User>(_userId);

            TestScenarioDataManager.TestJobExecutionModified(tje);

            TestCaseDataManager.UpdateLastExecutionFields(tje);
        }

        /// <summary>
        /// Prepares the testjobexecution so that the server can run automated steps of it.
        /// Note that this method does not start the execution, this is leaved for the next call of ResumeAutomatedExecutionOfTestScenario. 
        /// </summary>
        public AutomatedTestJobExecution ScheduleAutomatedTestCaseExecution(TestCase testCase, AutomatedTestCaseExecution testCaseExecution,
            int? testScenarioId, int? testJobId, int userId, TestScenarioExecution testScenarioExecution)
        {
            // A null result (no test case, or a test case without steps) is passed back unchanged;
            // argument inconsistencies throw from the create call instead.
            var atj = CreateAutomatedTestJobExecution(testCase, testCaseExecution, testScenarioId, testJobId, userId, testScenarioExecution);
            if (atj == null)
                return atj;

            if (testScenarioExecution != null)
            {
                // The TestScenario (sequence) will be resumed through the concurrency context
                atj.Status = TestJobExecutionStatus.Pending;
            }
            else
            {
                // Start the TJE directly
                atj.Status = TestJobExecutionStatus.Running;
                // For ad-hoc runs the steps start right away in this transaction; the return value
                // of ExecuteNextTestStep is not used, so the caller gets the execution whether or
                // not steps remain pending.
                ExecuteNextTestStep(atj);
            }

            return atj;
        }

        /// <summary>
        /// This must not be accessed by the client. The schedule class must ensure that the client cannot modify the TestScenario / Schedule so the effective execution rights
        /// are identical to TestScenario/Schedule execution rights.
        /// </summary>
        public void ExecuteTestScenario(int _testScenarioId, TestScenarioSchedule _schedule)
        {
            // The StopwatchBlock wraps the call with the class logger and a label naming the
            // scenario id and schedule.
            using (new StopwatchBlock(_Log, "ExecuteTestScenario: " + _testScenarioId + " schedule: " + _schedule.Name + " "))
            {
                // The schedule's last editor becomes the executing user, and its agent name is the
                // fallback for jobs without their own agent.
                ExecuteTestScenario(_testScenarioId, _schedule.AgentName, _schedule.Name, _schedule.LastEditor.Id, _schedule.SequentialExecution);
            }
        }

        /// <summary>
        /// This method is deprecated. Use the concurrency context for test step triggers.
        /// </summary>
        public int ExecuteTestScenario(int _testScenarioId, string _agentName, string _scheduleName, int _userId, bool _sequentialExecution)
        {
            // Creates and saves a TestScenarioExecution, builds one request entry per test job in
            // IndexInTestScenario order, and hands the request to a long-running task that starts
            // only after the transaction commits successfully. Returns the new execution's id
            // right away; no job has run at that point.
            var session = NHibernateHelper.GetCurrentSession();

            TestScenario testScenario = TestScenarioDataManager.GetTestScenarioByIdWithoutTestCases(_testScenarioId);

            // Note: Apparently it can happen (unknown under which circumstances) that testScenario is Nibernate proxy. 
            // In such a case GetType().GetProperties() delivers wrong information (proxy type without properties).            
            if (testScenario is ILazyLoadProxy)
            {
                // Evicting the proxy makes the second lookup load the scenario again instead of
                // returning the cached proxy.
                session.Evict(testScenario);
                testScenario = TestScenarioDataManager.GetTestScenarioByIdWithoutTestCases(_testScenarioId);
            }

            var ts = new TestScenarioExecution();
            ts.TestScenarioId = testScenario.Id;
            ts.ScheduleName = _scheduleName;
            ts.SequentialExecution = _sequentialExecution;
            // Saved before the request is built so that ts.Id can be copied into it.
            session.SaveOrUpdate(ts);
            // Ordering by IndexInTestScenario gives the request entries the scenario's job order.
            var testJobs = testScenario.TestJobs.OrderBy(tj => tj.IndexInTestScenario).ToList();

            EnqueueAutomatedTestScenarioExecutionRequest request = new EnqueueAutomatedTestScenarioExecutionRequest();
            request.TestScenarioExecutionId = ts.Id;
            request.TestScenarioId = testScenario.Id;
            request.SequentialExecution = _sequentialExecution;
            request.TestJobToExecute = new List<EnqueueAutomatedTestScenarioExecutionRequestTestJobEntry>();

            // start the server task only if test transaction committed!
            foreach (TestJob testJob in testJobs)
            {
                EnqueueAutomatedTestScenarioExecutionRequestTestJobEntry entry = new EnqueueAutomatedTestScenarioExecutionRequestTestJobEntry();
                entry.TestJobId = testJob.Id;
                entry.TestCaseId = testJob.TestCase.Id;
                entry.TestedVersion = testJob.TestedVersion;

                string tjAgentName = testJob.AgentToUse;
                // Example: a job with AgentToUse null or empty gets _agentName; a job naming its
                // own agent keeps it.
                if (string.IsNullOrEmpty(testJob.AgentToUse))
                {
                    // STORYBOOK-3080 if testjob's preffered agent is not set use the agent
                    // name from the schedule (which was obtained from server descriptor)
                    tjAgentName = _agentName;
                }
                entry.AgentName = tjAgentName;

                request.TestJobToExecute.Add(entry);
            }

            var task = new ProcessAutomatedTestScenarioExecutionTask(request, _userId);
            // The synchronization calls the action with the transaction outcome; on rollback the
            // task is not started, so no run begins for a TestScenarioExecution that was never
            // stored.
            Action<bool> action = success => { 	if (success) ServerLongRunningTaskManager.Execute(task); };
            _nhibernateHelper.RegisterSynchronization(new GenericActionSynchronization(null, action));
            return ts.Id;
        }

        /// <summary>
        /// Searches for and evaluates TestJobExecutions which can be started.
        /// </summary>
        /// <param name="_testScenarioExecutionId"></param>
        /// <returns>int which is the number of TestJobExecutions begun to be executed in this trigger</returns>
        public static int ResumeAutomatedExecutionOfTestScenario(int _testScenarioExecutionId, int? _limit)
        {
            // Finds test job executions of one scenario execution that may start now, marks those
            // that can never start as blocked, and starts at most _limit of them (no limit when
            // null); returns the number started. The data manager first looks for not-run
            // executions without run dependencies; only when there are none are all not-run
            // executions loaded and analyzed by AnalyzeAutomatedExecutionDependencies.
            _Log.DebugFormat("ResumeAutomatedExecutionOfTestScenario of TSE.Id={0}", _testScenarioExecutionId);
            var testScenarioExecution = NHibernateHelper.GetCurrentSession().Get<TestScenarioExecution>(_testScenarioExecutionId);
            IList<TestJobExecutionHeader> toExecute = new List<TestJobExecutionHeader>();

            IList<TestJobExecutionHeader> notRunTestJobExecutions =
                TestScenarioDataManager.GetNotRunTJEByTSEWithoutRunDependencies(testScenarioExecution.TestScenarioId, testScenarioExecution.Id, _limit);
            if (notRunTestJobExecutions.Count > 0)
            {
                int count = notRunTestJobExecutions.Count;
                _Log.DebugFormat("ResumeAutomatedExecutionOfTestScenario: found {0} TJEs that can be started without dependencies", count);
                bool canStartNewJob = true;

                // In sequential mode nothing is started on this path while any execution of the
                // scenario execution is running.
                if (testScenarioExecution.SequentialExecution)
                {
                    // if there are any running 
                    var occupied = TestScenarioDataManager.AnyRunningExecutionsInTSE(testScenarioExecution.Id);
                    canStartNewJob = !occupied;

                    _Log.DebugFormat("ResumeAutomatedExecutionOfTestScenario: sequential execution, can start new job? {0}", canStartNewJob);
                }

                if (canStartNewJob)
                    toExecute = notRunTestJobExecutions;
                else
                    _Log.DebugFormat("ResumeAutomatedExecutionOfTestScenario: cannot start new execution because we are in sequential mode and something is already running");
            }
            else
            {
                // Ok, there are no TJEs that could be started because of lack of dependencies
                // Let's try to analyze the whole set of TJE that are Not Run & analyze the dependencies:
                _Log.DebugFormat("ResumeAutomatedExecutionOfTestScenario: found no TJEs that can be started without dependencies."); 
                
                // The count avoids loading and analyzing the executions when none are left to run.
                int countOfNotRunTJEs = TestScenarioDataManager.CountNotRunExecutionsInTSE(testScenarioExecution.Id);
                _Log.DebugFormat("ResumeAutomatedExecutionOfTestScenario: count of NotRun: {0}", countOfNotRunTJEs);

                if (countOfNotRunTJEs > 0)
                {
                    IList<TestJobExecutionHeader> blocked;
                    // Loads the headers of the scenario execution's executions with the earliest
                    // SQL date as the date argument; the analysis works on this set.
                    var notRunLightData = TestScenarioDataManager.GetTestJobExecutionsByTestScenarioExecutionAndDate(
                        testScenarioExecution.TestScenarioId, testScenarioExecution.Id, SqlDateTime.MinValue.Value);
                    AnalyzeAutomatedExecutionDependencies(testScenarioExecution, notRunLightData, out toExecute, out blocked);
                    _Log.DebugFormat("AnalyzeAutomatedExecutionDependencies found {0} executions to start, {1} executions to mark blocked", toExecute.Count, blocked.Count);

                    foreach (var tje in blocked)
                    {
                        // Each blocked execution is marked, flagged modified and finalized, and
                        // its last execution fields are updated.
                        _Log.DebugFormat("Marking execution as blocked: TJE.Id={0}", tje.Id);
                        var atje = TestScenarioDataManager.GetTestJobExecutionById(tje.Id, false) as AutomatedTestJobExecution;
                        atje.SetBlockByDependency();
                        TestScenarioDataManager.TestJobExecutionModified(atje);
                        atje.IsFinalized = true;
                        TestCaseDataManager.UpdateLastExecutionFields(atje);
                    }
                }
                else
                {
                    _Log.DebugFormat("ResumeAutomatedExecutionOfTestScenario: no more executions to start (for now)");
                }
            }

            int startedJobsCount = 0;
            foreach (var tje in toExecute)
            {
                // The limit is checked here because the analysis path does not apply it. Example:
                // _limit 2 and five candidates: two are set Running and executed, and 2 is
                // returned.
                if (_limit.HasValue && startedJobsCount >= _limit.Value)
                    break;
                
                _Log.DebugFormat("Starting execution of TJE.Id={0}", tje.Id);
                var atje = TestScenarioDataManager.GetTestJobExecutionById(tje.Id, false) as AutomatedTestJobExecution;
                // Each started execution is set Running and then runs its steps until one leaves
                // work pending.
                atje.Status = TestJobExecutionStatus.Running;
                ExecuteNextTestStep(atje);
                startedJobsCount++;
            }
            return startedJobsCount;
        }

        int IServerTestScenarioManager.ResumeAutomatedExecutionOfTestScenario(int _testScenarioExecutionId, int? _limit)
        {
            // Interface access to the static method, for callers that hold
            // IServerTestScenarioManager.
            return ResumeAutomatedExecutionOfTestScenario(_testScenarioExecutionId, _limit);
        }

        /// <summary>
        /// Analyzes the set of TJE execution headers (lightweight) and returns as set to execute and of TJE which should be blocked by dependency.
        /// </summary>
        /// <param name="_tse">Test Scenario Execution object</param>
        /// <param name="_lightweightTJE">Lightweight TJE objects for all TJE that have Status==NotRun</param>
        /// <param name="_toStart">all TJE objects (lightweight) that can be started now</param>
        /// <param name="_toBlockByDependency">all TJE objects (lightweight) that should be blocked by dependency</param>
        private static void AnalyzeAutomatedExecutionDependencies(TestScenarioExecution _tse, IList<TestJobExecutionHeader> _lightweightTJE, 
            out IList<TestJobExecutionHeader> _toStart, out IList<TestJobExecutionHeader> _toBlockByDependency)
        {
           // Works in ascending IndexForRun order and considers only Pending executions. A
           // dependency that is pending, or not pending and not finished, holds the execution
           // back; a finished OnSuccessOnly dependency with a status other than Success blocks it,
           // and so does a pending dependency already marked blocked. Held-back executions without
           // a blocking dependency are neither started nor blocked and wait for a later call.
           // Dependencies missing from the set are logged and ignored. ToDictionary throws an
           // ArgumentException if two headers share a run index.
           var tjeDictionary = _lightweightTJE.ToDictionary(tje => tje.IndexForRun);
            var tjeList = _lightweightTJE.OrderBy(tje => tje.IndexForRun).ToList();
            var toBeBlockedRunIndexes = new HashSet<int>();
            var toBeStartedRunIndexes = new HashSet<int>();

            // True when every execution is Pending or finished, meaning none is running; it
            // matters only in sequential mode.
            bool noTJEsInRunningState = !tjeList.Any(tje => tje.Status != TestJobExecutionStatus.Pending && !tje.IsFinishedStatus);

            foreach (var tje in tjeList)
            {
            	if (tje.Status != TestJobExecutionStatus.Pending)
            		continue;
            	
                var runDependency = tje.RunDependencyAsArray;
                bool noBlockingTJEFound = true;

                var blockingRunIndexes = new List<int>();
                if (runDependency != null)                
                {
                    foreach (RunDependencyEntry rdEntry in runDependency)
                    {
                        if (tjeDictionary.ContainsKey(rdEntry.RunIndex))
                        {
                            var tjeUsedByTheCurrent = tjeDictionary[rdEntry.RunIndex];
                            if (tjeUsedByTheCurrent.Status == TestJobExecutionStatus.Pending)
                            {
                                // the TJE is not executed - the dependency is not resolved
                                noBlockingTJEFound = false;
                                // Blocking spreads through a pending dependency only when that
                                // dependency was processed earlier in this loop, which holds for
                                // lower run indices. Example: run 1 finished with a status other
                                // than Success, run 2 depends on 1 on success only, run 3 depends
                                // on 2: run 2 is blocked, and since 2 is already in the blocked
                                // set when run 3 is checked, run 3 is blocked too.
                                if (toBeBlockedRunIndexes.Contains(rdEntry.RunIndex))
                                {
                                    // there are TJE in the toBeBlocked set
                                    blockingRunIndexes.Add(rdEntry.RunIndex);
                                }
                            }
                            else
                            if (!tjeUsedByTheCurrent.IsFinishedStatus)
                            {
                                // the TJE has not yet finished since the if wasn't just continue
                                noBlockingTJEFound = false;
                            }                            
                            else if (rdEntry.OnSuccessOnly && tjeUsedByTheCurrent.Status != TestJobExecutionStatus.Success)
                                {
                                    // if the TJE has not ended up with error, the status has to be passed; if it's
                                    // an error, the status is still ok
                                    noBlockingTJEFound = false;
                                    // it is blocking this TJE, so we can add another one possibly to the toBeBlocked
                                    blockingRunIndexes.Add(tjeUsedByTheCurrent.IndexForRun);
                                }
                        }
                        else
                            // suppose we do not have the dependent TJE for some reason available!!!! e.g. manually submitted request to server
                            // probably not possible to block, hence just log and pretend nothing wrong happend :))
                            _Log.InfoFormat("Dependent TJE not found in execution set (run index: {0}, on-success-only: {1}) for TJE.Id:{2}, ignoring",
                                 rdEntry.RunIndex, rdEntry.OnSuccessOnly, tje.Id);
                    }
                }
                
                if (!noBlockingTJEFound)
                {
                    // if there's a TJE that blocks this one from execution, then move it to blocked
                    // but only if it is really blocked, not just executed in the same batch
                    if (blockingRunIndexes.Count > 0)
                    {
                        toBeBlockedRunIndexes.Add(tje.IndexForRun);
                    }
                }
                else
                if (!_tse.SequentialExecution || (toBeStartedRunIndexes.Count <= 0 && noTJEsInRunningState != false))
                {
                    // In sequential mode only the first startable execution is taken, and only
                    // when none is running; otherwise every startable one is taken. Example in
                    // sequential mode: runs 4 and 5 both free and nothing running gives start =
                    // {4}.
                    toBeStartedRunIndexes.Add(tje.IndexForRun);
                }
            }
            // Both outputs keep ascending run order because they filter the sorted list.
            _toStart = tjeList.Where(tje => toBeStartedRunIndexes.Contains(tje.IndexForRun)).ToList();
            _toBlockByDependency = tjeList.Where(tje => toBeBlockedRunIndexes.Contains(tje.IndexForRun)).ToList();
        }      

        private AutomatedTestJobExecution CreateAutomatedTestJobExecution(TestCase _testCase, AutomatedTestCaseExecution _testCaseExecution, 
            int? _testScenarioId, int? testJobId, int _userId, TestScenarioExecution _testScenarioExecution)
        {
            // Builds and saves an automated test job execution for a test case, for an ad-hoc run
            // or a stored test job. Scenario id and scenario execution must both be given or both
            // be null, and a value set key may only come with an ad-hoc run. Returns null without
            // saving when the test case is null or has no steps. For a stored job, _testCase
            // serves only these two checks; the execution is built from the job's own test case.
            if (_testScenarioId.HasValue && _testScenarioExecution == null)
            {
                throw new ArgumentException("Cannot create AutomatedTestJobExecution related to a TestScenario without proper reference to TestScenarioExecution");
            }
            if (!_testScenarioId.HasValue && _testScenarioExecution != null)
            {
                throw new ArgumentException("Cannot create AutomatedTestJobExecution not related to any TestScenario but with reference to a TestScenarioExecution");
            }
            if (testJobId.HasValue && testJobId != 0 && _testCaseExecution.ValueSetKey != null)
            {
                throw new ArgumentException("The value set cannot be overwritten and must not be provided when creating an AutomatedTestJobExecution based on a TestJob");
            }
            var session = NHibernateHelper.GetCurrentSession();

            if (_testCase == null)
            {
                _Log.Error("Retrieved TestCase for TestJobExecution is null!");
                return null;
            }
            if (_testCase.TestSteps.Count == 0)
            {
                _Log.Warn("Test case without test steps scheduled for execution");
                return null;
            }

            TestJob testJob = null;
            // testJobId null or 0 means an ad-hoc run: a TestJob with Id 0 is built in memory from
            // the test case execution's value set and custom fields and is not saved here.
            if (!testJobId.HasValue || testJobId == 0)
            {
                testJob = new TestJob();
                testJob.Id = 0;
                if (_testScenarioId.HasValue)
                {
                    testJob.TestScenario = session.Get<TestScenario>(_testScenarioId.Value);
                }
                testJob.TestCase = _testCase;
                testJob.ValueSetKey = _testCaseExecution.ValueSetKey;
                testJob.CustomFields = _testCaseExecution.CustomFields; //Since a TJ for ad-hoc AUTO exec are not
                //persisted, we need to use the custom fields provided by the AUTO exec to properly create the TJE.
            }
            else
            {
                // Loads the stored job with its TestScenario fetched in the same query;
                // SingleOrDefault returns null when no job matches.
                testJob = session.QueryOver<TestJob>().Where(a => a.Id == testJobId).Fetch(SelectMode.Fetch, a => a.TestScenario.ProjectId).SingleOrDefault();
            }

            // Collects the test cases nested in the job's test case, loading each by id through
            // TestCaseDataManager, and passes them with the lookup services into the execution's
            // constructor.
            var calledTestCasesDict = testJob.TestCase.CalculateNestedTestCasesDeep(id => TestCaseDataManager.GetTestCaseById(id, false), false);
            var result = new AutomatedTestJobExecution(testJob, testJob.TestScenario, calledTestCasesDict,
                                                       ServiceLocator.ServiceProvider.GetRequiredService<ILookupService>(),
                                                       ServiceLocator.ServiceProvider.GetRequiredService<ITestDataLookupService>());
            // Agent, tested version, labels and the scenario execution come from the request;
            // tester and last editor are both the user for _userId.
            result.AgentToUse = _testCaseExecution.AgentName;
            result.TestedVersion = _testCaseExecution.TestedVersion;
            result.AttachedLabels = _testCaseExecution.Labels;
            result.TestScenarioExecution = _testScenarioExecution;

            User lastEditor = UserDataManager.GetUserInfo(_userId, false);

            result.Tester = lastEditor;
            result.LastEditor = lastEditor;

            // execute test case vars here, not in executionengine....
            foreach (AutomatedTestStepExecution testStepExecution in result.ExecutedTestSteps)
            {
                // Steps whose test step has a filled building block become lazy and drop their
                // block; ExecuteTestStep loads the current block when the step runs, and
                // MakeBuildingBlockHistorized pins pending lazy steps to a fixed block when the
                // test step changes. Steps with an empty or missing block keep their
                // BuildingBlock.
                if (testStepExecution.TestStep != null && testStepExecution.TestStep.ProcessBuildingBlock !=null && testStepExecution.TestStep.ProcessBuildingBlock.IsFilled())
                {
                    // STORYBOOK-2668: Script and schedule cache: make them lazy (unless they're empty), so that any
                    // edits to the definition of the TC don't affect the TJE
                    testStepExecution.LazyExecution = true;
                    testStepExecution.BuildingBlock = null;
                }
            }
            // Custom fields are saved before the execution itself.
            _testJobExecutionCustomFieldDataManager.SaveCustomFields(result);
            session.SaveOrUpdate(result);

            return result;
        }

        /// <summary>
        /// Save testjobexecutions.
        /// </summary>
        /// <param name="_testJobExecutions">The testjobexecutions. In case of a new testjobexecution, the testcase has to be set.</param>
        /// <param name="_sessionId">The session id.</param>
        /// <param name="_userId">The user id.</param>
        /// <param name="_finishEditMode">Whether or not to finish the edit mode after the save.</param>
        /// <returns>The ids of the saved testjobexecutions.</returns>
        /// <exception cref="ArgumentException"></exception>
        public IList<int> SaveTestJobExecutions(IList<ManualTestJobExecution> _testJobExecutions, string _sessionId, int _userId, bool _finishEditMode, bool _calculateStatus)
        {
            var result = new List<int>();
            ISession session = _nhibernateHelper.GetCurrentSession();

            // An empty input returns an empty list without touching the database.
            if (_testJobExecutions.Count == 0)
                return result;

            ManualTestJobExecution firstTje = _testJobExecutions[0];

            // Ids of the executions that already exist; new ones (Id 0) skip the finalized check.
            var executingManyTestJobExecutions = _testJobExecutions.Where(tje => tje.Id != 0).Select(tje => tje.Id).ToList();

            //Checking if the TJE are not finalized
            if (!executingManyTestJobExecutions.IsNullOrEmpty())
            {
                // If any existing execution is finalized, the whole call fails before anything is
                // saved; the exception carries all existing ids and its message lists the
                // finalized ones.
                var filteredResult = _testScenarioDataManager.GetTestJobExecutionFinalizedInfoByTestJobExecutionIds(executingManyTestJobExecutions).ToList().Where(ft => ft.IsFinalized).ToList();
                var listWithFinalizedTJEIDs = filteredResult.Select(ft => ft.Id).ToList();
                if (!listWithFinalizedTJEIDs.IsNullOrEmpty())
                {
                    throw new TestExecutionException(TestExecutionExceptionType.ExecutingFinalizedTests,
                        executingManyTestJobExecutions,
                        String.Format("Cannot update finalized executions! Ids: " + string.Join(", ", listWithFinalizedTJEIDs)));
                }
            }

            // All executions must share one scenario execution state, judged against the first:
            // all null; all unsaved (Id 0) with the first one's Guid; or all with the first one's
            // Id. Example: first has Id 0 and Guid G, another has Id 0 and Guid H, which throws.
            if (firstTje.TestScenarioExecution == null)
            {
                if (!_testJobExecutions.All(tje => tje.TestScenarioExecution == null))
                    throw new ArgumentException("TestScenarioExecution data is inconsistent: some TSE are null, some are not.", nameof(_testJobExecutions));
            }
            if (firstTje.TestScenarioExecution != null && firstTje.TestScenarioExecution.Id == 0)
                if (!_testJobExecutions.All(tje => tje.TestScenarioExecution != null && tje.TestScenarioExecution.Id == 0 && tje.TestScenarioExecution.Guid == firstTje.TestScenarioExecution.Guid))
                    throw new ArgumentException("TestScenarioExecution data is inconsistent: some TSE have id 0, some have not or guids differ.", nameof(_testJobExecutions));
            if (firstTje.TestScenarioExecution != null && firstTje.TestScenarioExecution.Id != 0)
                if (!_testJobExecutions.All(tje => tje.TestScenarioExecution != null && tje.TestScenarioExecution.Id == firstTje.TestScenarioExecution.Id))
                    throw new ArgumentException("TestScenarioExecution data is inconsistent: ids of the provided TSE differ.", nameof(_testJobExecutions));

            // Saves an unsaved shared scenario execution once, unless one with its Guid is already
            // stored; each execution's save then resolves its own reference by Guid.
            AssignTestScenarioToAllJobExecution(session, firstTje);
            SaveAllTestJobExections(_testJobExecutions, _sessionId, _userId, _finishEditMode, _calculateStatus, result);
            return result;
        }

        private void AssignTestScenarioToAllJobExecution(ISession session, ManualTestJobExecution firstTje)
        {
            // Uses the first execution's scenario execution as the shared one, which the checks in
            // SaveTestJobExecutions make valid for all.
            if (firstTje.TestScenarioExecution != null && firstTje.TestScenarioExecution.Id == 0)
                if (_testScenarioDataManager.GetTestScenarioExecutionByGuid(firstTje.TestScenarioExecution.Guid) == null)
                    session.Save(firstTje.TestScenarioExecution);
        }

        private void SaveAllTestJobExections(IList<ManualTestJobExecution> _testJobExecutions, string _sessionId, int _userId, bool _finishEditMode, bool _calculateStatus,
            List<int> result)
        {
            // Saves in input order and appends each id, so result[i] belongs to
            // _testJobExecutions[i].
            foreach (var tje in _testJobExecutions)
            {
                int id = SaveTestJobExecution(tje, _sessionId, _userId, _finishEditMode, _calculateStatus);
                result.Add(id);
            }
        }

        private int SaveTestJobExecution(ManualTestJobExecution _testJobExecution, string _sessionId, int _userId, bool _finishEditMode, bool _calculateStatus)
        {
            ISession session = _nhibernateHelper.GetCurrentSession();

            // Saves one manual execution. Existing executions must hold edit mode for this session
            // and user before anything else; new ones get HistoryTestCase from TestCase. Then the
            // scenario execution reference is resolved and checked, the duration is zeroed or
            // limited, attachments, status, users, last execution fields, custom fields and steps
            // are handled, and the execution is saved. Edit mode is handled last, after
            // SaveOrUpdate, so a new execution already has its Id.
            bool isNew = _testJobExecution.Id == 0;

            // first of all check the lock status to fail if not possible when not new
            if (!isNew)
            {
                _lockingManager.CheckEditMode(_testJobExecution.Id, _sessionId, _userId);
            }
            else {
                _testJobExecution.HistoryTestCase = _testJobExecution.TestCase;
            }

            CheckIfTestScenarioWasSaved(_testJobExecution, session);

            CheckForTestScenario(_testJobExecution);

            _testScenarioDataManager.TestJobExecutionModified(_testJobExecution);
            // With the stopwatch disabled on the server, any duration sent by the client is
            // replaced by 0.
            if (!_serverDescriptorManager.GetServerDescriptor().EnableStopWatchForManualExecutions)
                _testJobExecution.ExecutionDuration = 0.0M;

            // check the maximal execution duration of the test job execution
            if (_testJobExecution.ExecutionDurationInMinutes >= 100000 * MINUTES_IN_HOUR)
                throw new ArgumentOutOfRangeException("ExecutionDuration", "The execution duration is too large.");

            HandleScreenshotsAndAttachedFiles(_testJobExecution);

            // determine the overall test job execution status
            if (_calculateStatus)
                ((TestJobExecution)_testJobExecution).CalculateStatus();

            // Users are set before UpdateLastExecutionFields, which then receives the completed
            // execution.
            SetTesterAndLastEditor(_testJobExecution, _userId);

            _testCaseDataManager.UpdateLastExecutionFields(_testJobExecution);

            // join the custom fields to the custom fields set by the client and save them
            _testJobExecutionCustomFieldDataManager.SaveCustomFields(_testJobExecution);

            ProcessTestExecutionSteps(_testJobExecution, isNew);

            session.SaveOrUpdate(_testJobExecution);

            HandeEditMode(_testJobExecution, _sessionId, _userId, _finishEditMode, isNew);

            return _testJobExecution.Id;
        }

        private static void CheckIfTestScenarioWasSaved(ManualTestJobExecution _testJobExecution, ISession session)
        {
            // Makes the execution refer to the session's stored TestScenarioExecution. An unsaved
            // one (Id 0) is replaced by the stored one with the same Guid, and if none exists the
            // save fails with an ArgumentException. A lazy-load proxy is evicted first, so the
            // final Get loads the object for its Id again. Executions without a scenario execution
            // are left unchanged.
            if (_testJobExecution.TestScenarioExecution != null)
            {
                // check whether the testscenario was saved. if the testscenario was saved, assign the testscenario to the testjobexecution
                if (_testJobExecution.TestScenarioExecution.Id == 0)
                {
                    var testScenarioExecution = TestScenarioDataManager.GetTestScenarioExecutionByGuid(_testJobExecution.TestScenarioExecution.Guid);
                    if (testScenarioExecution != null)
                    {
                        _testJobExecution.TestScenarioExecution = testScenarioExecution;
                    }
                    // throw the same exception if the testscenario wasn't saved
                    if (_testJobExecution.TestScenarioExecution.Id == 0)
                    {
                        throw new ArgumentException("The TestScenarioExecution in the provided TestJobExecution has not been saved. Save it before calling this method.", "_testJobExecution");
                    }
                }

                // Resolve LazyLoad ObjectId::sessionId conflict in Nibernate 3.0.0 -> evict stale object
                if (_testJobExecution.TestScenarioExecution is TestScenarioExecutionLazyLoadProxy)
                {
                    session.Evict(_testJobExecution.TestScenarioExecution);
                }
                _testJobExecution.TestScenarioExecution = session.Get<TestScenarioExecution>(_testJobExecution.TestScenarioExecution.Id);
            }
        }

        private void HandleScreenshotsAndAttachedFiles(ManualTestJobExecution _testJobExecution)
        {
            // save the embedded screenshots, too
            _serverAttachmentManager.SaveScreenShotAttachments(_testJobExecution.ScreenShots);
            _testJobExecution.HasAttachment = _testJobExecution.AttachedFiles != null && _testJobExecution.AttachedFiles.Count > 0;

            // save the hosted files of the TestJobExecution:
            _serverAttachmentManager.SaveHostedFiles(_testJobExecution);

            // Remove files that were deleted in the markdown editor
            _serverAttachmentManager.CleanupHostedFiles(_testJobExecution);
        }

        private static void SetTesterAndLastEditor(ManualTestJobExecution _testJobExecution, int _userId)
        {
            // Values already set by the client are kept; only missing ones are filled with the
            // user for _userId, looked up separately for each.
            if (_testJobExecution.Tester == null)
            {
                _testJobExecution.Tester = UserDataManager.GetUserInfo(_userId, false);
            }
            if (_testJobExecution.LastEditor == null)
            {
                _testJobExecution.LastEditor = UserDataManager.GetUserInfo(_userId, false);
            }
        }

        private static void CheckForTestScenario(ManualTestJobExecution _testJobExecution)
        {
            // Scenario and scenario execution must be both set or both null, and when both are set
            // their scenario ids must match. Example: TestScenario.Id 5 with
            // TestScenarioExecution.TestScenarioId 6 throws.
            if (_testJobExecution.TestScenario != null && _testJobExecution.TestScenarioExecution == null)
            {
                throw new ArgumentException("Cannot save ManualTestJobExecution related to a TestScenario without proper reference to TestScenarioExecution");
            }
            if (_testJobExecution.TestScenario == null && _testJobExecution.TestScenarioExecution != null)
            {
                throw new ArgumentException("Cannot save ManualTestJobExecution not related to any TestScenario but with reference to a TestScenarioExecution");
            }
            if (_testJobExecution.TestScenario != null && _testJobExecution.TestScenarioExecution != null && _testJobExecution.TestScenario.Id != _testJobExecution.TestScenarioExecution.TestScenarioId)
            {
                throw new ArgumentException("Cannot save ManualTestJobExecution: different TestScenarioId in TJE and TSE");
            }
        }

        private void ProcessTestExecutionSteps(ManualTestJobExecution _testJobExecution, bool isNew)
        {
            // Prepares each executed step for saving: links it back to the execution, removes
            // client-local screenshot ids from actual results, description and expected results
            // using the execution's screenshot list, clears ActualResultsLastUpdatedBy on new
            // executions, and drops the reference to a test step that can no longer be loaded.
            foreach (var executedStep in _testJobExecution.ExecutedTestSteps)
            {
                executedStep.TestJobExecution = _testJobExecution;

                // extract new screenshots from actual results
                executedStep.ActualResults = _serverRtfScreenShotHelper.RemoveLocalScreenShotIds(executedStep.ActualResults, _testJobExecution.ScreenShots);

                if (isNew) executedStep.ActualResultsLastUpdatedBy = null;

                executedStep.Description = _serverRtfScreenShotHelper.RemoveLocalScreenShotIds(executedStep.Description, _testJobExecution.ScreenShots);
                executedStep.ExpectedResults = _serverRtfScreenShotHelper.RemoveLocalScreenShotIds(executedStep.ExpectedResults, _testJobExecution.ScreenShots);

                // test whether the test step still exists
                if (executedStep.TestStep != null && TestCaseDataManager.GetTestStepById(executedStep.TestStep.Id) == null)
                    executedStep.TestStep = null;
            }
        }

        private void HandeEditMode(ManualTestJobExecution _testJobExecution, string _sessionId, int _userId, bool _finishEditMode, bool isNew)
        {
            // New execution and not finishing: enter edit mode. Existing execution and finishing:
            // leave it. The other two cases make no call here; an existing execution was already
            // checked at the start of the save. The non-short-circuit & gives the same result as
            // && for these bools.
            if (isNew && !_finishEditMode)
            {
                _lockingManager.StartEditMode(_testJobExecution.Id, _sessionId, _userId);
            }

            // finish/check edit mode
            if (!isNew & _finishEditMode)
            {
                _lockingManager.FinishEditMode(_testJobExecution.Id, _sessionId, _userId);
            }
        }

        public static GetExecutionsOfTestCaseResponse GetExecutionsOfTestCase(int _testCaseId, DateTime _clientMinDate, DateTime _clientMaxDate,
            int _maxNumberOfNewTJE, bool _mostRecentOnly, bool excludeIrrelevantExecutions = false)
        {
            // Returns execution headers of a test case for a client holding executions between
            // _clientMinDate and _clientMaxDate, plus the total count. Executions at or after
            // _clientMaxDate are added unless _mostRecentOnly is set; then up to
            // _maxNumberOfNewTJE older ones are added, starting from _clientMinDate, or from the
            // largest SQL date when _mostRecentOnly is set. excludeIrrelevantExecutions is passed
            // to both queries but not to the counts.
            List<TestJobExecutionHeader> resultList = new List<TestJobExecutionHeader>();

            int totalNum = TestScenarioDataManager.GetTestJobExecutionsCountByTestCase(_testCaseId);

            // check whether there are TestJobExecutions newer (= last modified) than client's max last modified...
            int numNewer = TestScenarioDataManager.GetTestJobExecutionsCountByTestCaseAndLastModifiedDate(_testCaseId, _clientMaxDate);
            // ...and if that's not the case & the server only sends newer TOEs because the client's last modified is null, then just skip & return empty list
            if ((numNewer == 0 || _mostRecentOnly) && _maxNumberOfNewTJE == 0)
            {
                // A _mostRecentOnly call returns here with an empty list only when no executions
                // were requested. Other calls return here only when nothing is newer and no older
                // ones were requested. Both cases still report the total count.
                return new GetExecutionsOfTestCaseResponse(resultList, totalNum);
            }

            // get new ones (with date equal to or later than given date)
            if (_mostRecentOnly == false && _clientMaxDate > SqlDateTime.MinValue.Value)
            {
                // Example: _mostRecentOnly false, _clientMaxDate after the SQL minimum and
                // _maxNumberOfNewTJE 0: only the newer executions are returned, and only when
                // numNewer was above 0.
                IList<TestJobExecutionHeader> lNew = 
                    TestScenarioDataManager.GetTestJobExecutionsByTestCaseAndDate(_testCaseId, _clientMaxDate, excludeIrrelevantExecutions);
                resultList.AddRange(lNew);
            }

            // get older results (with date older than given date)
            if (_maxNumberOfNewTJE > 0)
            {
                // _maxNumberOfNewTJE limits this older batch, not the newer one above. With
                // _mostRecentOnly the starting date is SqlDateTime.MaxValue, so the client's dates
                // play no part.
                DateTime date = _mostRecentOnly ? SqlDateTime.MaxValue.Value : _clientMinDate;
                IList<TestJobExecutionHeader> lOlder = TestScenarioDataManager.GetTestJobExecutionsByTestCaseAndDateOlder(_testCaseId, date, 
                    _maxNumberOfNewTJE, excludeIrrelevantExecutions);
                resultList.AddRange(lOlder);
            }

            return new GetExecutionsOfTestCaseResponse(resultList, totalNum);
        }

        public static void AdjustTestJobReferencesToTestCases(IDictionary<int, aquaBaseObject> _sourceIdsToTargetObjects)
        {
            // Repoints the test jobs of copied scenarios, given a map from source object ids to
            // their target objects. A job whose test case id is a key in the map moves to the
            // mapped TestCase, with its old dependency deleted and a new one saved; a job whose
            // test case is not in the map keeps it and gets a dependency saved. Example: map {20 →
            // copy with id 120}: a job on TC 20 moves to 120, a job on TC 30 stays on 30.
            // Recalculation tasks are then scheduled for every mapped scenario.
            var session = NHibernateHelper.GetCurrentSession();

            var flushMode = session.FlushMode;
            try
            {
                // Flush mode is set to Commit for the loop and restored in finally after an
                // explicit flush, so pending changes are written and the caller's flush mode comes
                // back even when the loop throws.
                session.FlushMode = FlushMode.Commit;

                var depHelper = new DependencyHelper(session);

                foreach (int id in _sourceIdsToTargetObjects.Keys)
                {
                    TestScenario testScenario = _sourceIdsToTargetObjects[id] as TestScenario;
                    // Entries that are not scenarios, or scenarios without jobs, are skipped here.
                    if (testScenario != null && testScenario.TestJobs != null && testScenario.TestJobs.Count != 0)
                    {
                        for (int i = 0; i < testScenario.TestJobs.Count; i++)
                        {
                            //TestJobs removed due to the testcase being overwritten
                            TestJob testJob = testScenario.TestJobs[i];
                            if (!_sourceIdsToTargetObjects.ContainsKey(testJob.TestCase.Id))
                            {
                                var dep = new Dependency()
                                {
                                    ItemA = testScenario,
                                    ItemB = testJob.TestCase,
                                    DependencyType = DependencyType.TestScenarioToTestCase,
                                };
                                ServerDependencyManager.SaveDependencyWithoutHasDependency(dep);
                            }
                            else
                            {
                                ServerDependencyManager.DeleteDependencyForTestScenarioSave(testJob.TestCase.Id, testScenario.Id);

                                TestCase newTestCase = _sourceIdsToTargetObjects[testJob.TestCase.Id] as TestCase;
                                testJob.TestCase = newTestCase;
                                session.SaveOrUpdate(testJob);

                                var dep = new Dependency()
                                {
                                    ItemA = testScenario,
                                    ItemB = newTestCase,
                                    DependencyType = DependencyType.TestScenarioToTestCase,
                                };

                                ServerDependencyManager.SaveDependencyWithoutHasDependency(dep);
                            }
                        }

                        session.SaveOrUpdate(testScenario);
                    }
                }
            }
            finally
            {
                session.Flush();
                session.FlushMode = flushMode;
            }

            // Runs after the flush, over every mapped scenario including those without jobs, which
            // get an empty id list.
            foreach (var ts in _sourceIdsToTargetObjects.Values.OfType<TestScenario>().ToList())
                RecalculateTestCaseTestScenariosTask.ScheduleNewTaskInstanceOnTransactionCommit(
                    ts.TestJobs.Select(tj => tj.TestCase.Id).Distinct().ToList());
        }

        public static void MakeBuildingBlockHistorized(TestStep ts)
        {
            // When a test step's building block changes, pending or running lazy step executions
            // of that step are pinned so they no longer follow the test step. With a ScriptId set
            // they are pointed at the current building block; otherwise a historized copy is made,
            // the executions point at it, and their process element executions move from the old
            // block and its inner element to the copy's. Updates run in batches of
            // SafeInClauseWrapper.DefaultMaxElementCountInClause ids.
            if (ts.ProcessBuildingBlock == null)
                return;
            var session = NHibernateHelper.GetCurrentSession();

            // First find all lazy executions referring to this building block
            IList<int> stepExecutions = session.CreateCriteria(typeof(AutomatedTestStepExecution))
                                               .Add(Restrictions.Eq("TestStep.Id", ts.Id))
                                               .Add(Restrictions.Eq("LazyExecution", true))
                                               .Add(Restrictions.In("Status", new[] { TestStepExecutionStatus.Pending, TestStepExecutionStatus.Running }))
                                               .SetProjection(NHibernate.Criterion.Projections.Property("Id"))
                                               .List<int>();
            // Returning here also guarantees that each do-while below starts with at least one id.
            if (stepExecutions.Count == 0)
                return; // none found, nothing to do

            int oldPEId = ts.ProcessBuildingBlock.Id;
            // The building block must be a SimpleProcessBuildingBlock; any other type throws
            // InvalidCastException here, before any update. The inner element id is needed only in
            // the copy branch.
            int oldSBId = ((SimpleProcessBuildingBlock)ts.ProcessBuildingBlock).ProcessElement.Id;
            // A step referencing a script keeps its current block: the executions are set non-lazy
            // and pointed at oldPEId, and their process element executions stay as they are.
            if (ts.ScriptId != 0)
            {
                _Log.DebugFormat("Test case containing step Id:{0} was modified; the old version of the step references the script object {1} thus we are going to preserve the reference to it in all lazy executions. ProcessBuildingBlock.Id:{2}; {3} lazy step executions present",
                    ts.Id, ts.ScriptId, ts.ProcessBuildingBlock.Id, stepExecutions.Count);
                var idsRemaining = new List<int>(stepExecutions);
                do
                {
                    // Oracle can accept only as many parameters as defined 
                    int maxElementCountInClause = SafeInClauseWrapper.DefaultMaxElementCountInClause;

                    // Example: 2,500 ids with a batch size of 1,000 give batches of 1,000, 1,000
                    // and 500, so the loop runs three times.
                    var ids = idsRemaining.Take(maxElementCountInClause).ToList();
                    idsRemaining = idsRemaining.Skip(maxElementCountInClause).ToList();

                    int count = session.CreateSQLQuery(
                        "update AutomatedTestStepExecution set LazyExecution=:lazyExecution, ProcessBuildingBlock_Id=:buildingBlockId where Id in (:ids)"
                        )
                        .SetParameter("lazyExecution", false)
                        .SetParameter("buildingBlockId", oldPEId)
                        .SetParameterList("ids", ids)
                        .ExecuteUpdate();
                    _Log.DebugFormat("... updated {0} ATSE, {1} left (of {2})", count, idsRemaining.Count, stepExecutions.Count);
                }
                while (idsRemaining.Count > 0);
            }
            else
            {
                // The copy is created and saved first, so its ids exist before the executions are
                // pointed at it.
                var copy = TestScenarioDataManager.CreateAndSaveHistorizedBuildingBlock(ts.ProcessBuildingBlock);
                int newPEId;
                int newSBId;

                newPEId = copy.Id;
                newSBId = ((SimpleProcessBuildingBlock)copy).ProcessElement.Id;

                var idsRemaining = new List<int>(stepExecutions);
                do
                {
                    // Oracle can accept only as many parameters as defined 
                    int maxElementCountInClause = SafeInClauseWrapper.DefaultMaxElementCountInClause;

                    var ids = idsRemaining.Take(maxElementCountInClause).ToList();
                    idsRemaining = idsRemaining.Skip(maxElementCountInClause).ToList();

                    int count = session.CreateSQLQuery(
                        "update AutomatedTestStepExecution set LazyExecution=:lazyExecution, ProcessBuildingBlock_Id=:buildingBlockId where Id in (:ids)"
                        )
                        .SetParameter("lazyExecution", false)
                        .SetParameter("buildingBlockId", newPEId)
                        .SetParameterList("ids", ids)
                        .ExecuteUpdate();
                    _Log.DebugFormat("... updated {0} ATSE, {1} left (of {2})", count, idsRemaining.Count, stepExecutions.Count);

                    // Process element executions of these steps move from the old block to the
                    // copy (outer) and, in the next update, from the old inner element to the
                    // copy's inner element; rows with other element ids stay untouched.
                    int count2 = session.CreateSQLQuery(
                        @"update ProcessElementExecution set ProcessingElementId=:newProcessingElementId 
                            where TestStepExecutionId in (:ids) and ProcessingElementId=:oldProcessingElementId"
                        )
                        .SetParameterList("ids", ids)
                        .SetParameter("oldProcessingElementId", oldPEId)
                        .SetParameter("newProcessingElementId", newPEId)
                        .ExecuteUpdate();
                    _Log.DebugFormat("... updated {0} PEEs (Outer)", count2);

                    int count3 = session.CreateSQLQuery(
                        @"update ProcessElementExecution set ProcessingElementId=:newProcessingElementId 
                            where TestStepExecutionId in (:ids) and ProcessingElementId=:oldProcessingElementId"
                        )
                        .SetParameterList("ids", ids)
                        .SetParameter("oldProcessingElementId", oldSBId)
                        .SetParameter("newProcessingElementId", newSBId)
                        .ExecuteUpdate();
                    _Log.DebugFormat("... updated {0} PEEs (Inner)", count3);
                }
                while (idsRemaining.Count > 0);
            }
        }

        public static void AbortTestJobExecution(int _testJobExecutionId, bool _resumeTestScenarioExecution, out int? _testScenarioExecutionId)
        {
            // Stops an automated execution that is not finished and finalizes it. The out id is
            // null unless the execution belongs to a scenario execution. Database locks on related
            // objects are taken before the type and status check. Unfinished steps without a
            // process element execution become Aborted; busy or pending process element executions
            // that are not building blocks are aborted through the process engine. Then the status
            // is recalculated, the execution is flagged modified and finalized, and its last
            // execution fields are updated.
            _testScenarioExecutionId = null;
            var tje = TestScenarioDataManager.GetTestJobExecutionById(_testJobExecutionId, false, false, true);

            TestScenarioDataManager.AcquireDbLockForTestJobExecutionRelatedObjects(tje);

            // handle only AutomatedTestJobExecutions not in final state..
            if (!(tje is AutomatedTestJobExecution) || tje.IsFinishedStatus)
                return;
            var pees = TestScenarioDataManager.GetProcessElementExecutions((AutomatedTestJobExecution)tje, false);
            
            // there could be tsexs that don't yet have pees
            HashSet<int> tsesWithPee = new HashSet<int>(pees.Select(pee => pee.TestStepExecution.Id));
            foreach (var tsex in tje.ExecutedTestSteps)
            {
                // Steps that have a process element execution are left to the process element
                // handling below.
                if (tsesWithPee.Contains(tsex.Id) || tsex.IsFinished())
                    continue;

                tsex.Status = TestStepExecutionStatus.Aborted;
            }

            foreach (ProcessElementExecution pee in pees)
            {
                // && binds tighter than ||, so an execution is skipped when its element is a
                // building block, or when its status is neither Busy nor Pending.
                if (pee.ProcessingElement is ProcessBuildingBlock || pee.Status != ProcessElementExecutionStatus.Busy && pee.Status != ProcessElementExecutionStatus.Pending) 
                    continue;
                ServerProcessEngineManager.AbortProcessElementExecution(pee);
            }

            tje.CalculateStatus();
            
            TestScenarioDataManager.TestJobExecutionModified(tje);
            tje.IsFinalized = true;

            TestCaseDataManager.UpdateLastExecutionFields(tje);

            if (tje.TestScenarioExecution != null)
            {
                // The id is reported even when no resume is requested.
                _testScenarioExecutionId = tje.TestScenarioExecution.Id;

                if (_resumeTestScenarioExecution)
                {
                    // after transaction commit, the TestScenario will be resumed
                    ResumeAutomatedExecutionOfTestScenarioOnCommit(tje.TestScenarioExecution.Id);
                }
            }
        }

        public static void ResumeAutomatedExecutionOfTestScenarioOnCommit(int _testScenarioExecutionId)
        {
            // if test case execution in context of test scenario, then the scenario would be resumed after the TSE commit
            var task = new ResumeAutomatedTestScenarioExecutionTask(_testScenarioExecutionId);
            // Queues a resume task that starts only if the current transaction commits
            // successfully; on rollback nothing is resumed.
            Action<bool> action = success => { if (success) ServerLongRunningTaskManager.Execute(task); };
            ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>()
                .RegisterSynchronization(new GenericActionSynchronization(null, action));
        }

        void IServerTestScenarioManager.AdjustTestJobReferencesToTestCases(IDictionary<int, aquaBaseObject> sourceIdsToTargetObjects)
        {
            // Interface access to the static method.
            AdjustTestJobReferencesToTestCases(sourceIdsToTargetObjects);
        }

        public void SetService<TService>(TService service)
        {
            // Only an IBaseObjectDataManager is accepted, and it replaces the injected one; any
            // other service, including null, throws ArgumentException.
            if (service is IBaseObjectDataManager)
                _baseObjectDataManager = service as IBaseObjectDataManager;
            else
                throw new ArgumentException($"Unable to set service {service}");
        }
    }
}
