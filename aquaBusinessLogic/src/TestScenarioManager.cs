/*
 * Exposes test scenario, test job execution and scenario execution operations as a remoting
 * service. Most public methods first resolve the caller's rights through ServerRightsManager and
 * reduce them to a PermissionCheckResult. They throw PermissionException unless that result is
 * Success, and only then open a session scope. Reads run in a ReadOnlySessionScope; writes run in
 * a ReadWriteSessionScope and are committed before the method returns, so a throw inside the scope
 * skips the commit. The domain work is handed to the server test scenario manager, the data
 * managers, the locking managers and the long running task manager; this class mainly orders
 * permission checks, scopes and commits around those calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Web;
using aqua.BusinessLogic.ServerSide;
using aqua.BusinessLogic.ServerSide.Objects;
using aqua.Dto;
using aqua.Dto.Interfaces;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.LoadTest;
using aqua.Dto.ProcessEngine.Ranorex;
using aqua.Dto.ProcessEngine.SoapUI;
using aqua.Dto.RightsManagement;
using aqua.Dto.TestCases;
using aqua.Dto.TestScenarios;
using aqua.Exceptions;
using aqua.Interfaces;
using aqua.Utils;
using aqua.Utils.Touples;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using NHibernate.Criterion;
using Quartz;
using aqua.BusinessLogic.ServerSide.Util;
using aqua.BusinessLogic.ServerSide.LongRunningTask;
using aqua.DataAccess;
using aqua.DataAccess.DataFetch;
using aqua.DataAccess.NHibernateSupport;
using aqua.LongRunningTask;
using aqua.Remoting;
using NHibernate.Util;


namespace aqua.BusinessLogic
{
    #region TestScenarioManager

    /// <summary>
    /// Remoting entry point for test scenario operations. It inherits MarshalByRefObject, so
    /// remoting clients work through a proxy to the server-side instance instead of receiving a
    /// serialized copy.
    /// </summary>
    [ExposeRemoting(SoapUrl = "TestScenarioManager.soap")]
    public class TestScenarioManager : MarshalByRefObject, ITestScenarioManager
    {
        /// <summary>
        /// Collaborators set once by the constructor, which rejects null for each of them. Many
        /// methods reach similar services through static names such as ServerRightsManager,
        /// ServerTestScenarioManager and TestScenarioDataManager instead of these fields; only some
        /// code paths, for example ExecuteTestCaseByTestCaseId, use the injected instances.
        /// </summary>
        private readonly IServerTestScenarioManager _serverTestScenarioManager;
        private readonly ITestScenarioDataManager _testScenarioDataManager;
        private readonly IServerRightsManager _serverRightsManager;
        private readonly ITestCaseDataManager _testCaseDataManager;
        /// <summary>
        /// Only ExecuteTestCaseByTestCaseId uses this provider to create its write scope; every
        /// other method constructs ReadOnlySessionScope or ReadWriteSessionScope directly.
        /// </summary>
        private readonly ISessionScopeProvider _sessionScopeProvider;

        #region construction

        /// <summary>
        /// Lets the type be created without arguments by resolving every dependency from
        /// DI.ServiceLocator. GetRequiredService throws if a service is not registered, so
        /// construction fails at once instead of on first use.
        /// </summary>
        public TestScenarioManager() : this(
            DI.ServiceLocator.ServiceProvider.GetRequiredService<IServerTestScenarioManager>(),
            DI.ServiceLocator.ServiceProvider.GetRequiredService<ITestScenarioDataManager>(),
            DI.ServiceLocator.ServiceProvider.GetRequiredService<IServerRightsManager>(),
            DI.ServiceLocator.ServiceProvider.GetRequiredService<ITestCaseDataManager>(),
            DI.ServiceLocator.ServiceProvider.GetRequiredService<ISessionScopeProvider>())
        {
        }

        /// <summary>
        /// Used directly when the caller supplies the dependencies, for example in tests. The null
        /// checks guarantee every field is non-null afterwards, so no method needs to check them
        /// again.
        /// </summary>
        public TestScenarioManager(IServerTestScenarioManager serverTestScenarioManager,
            ITestScenarioDataManager testScenarioDataManager, IServerRightsManager serverRightsManager,
            ITestCaseDataManager testCaseDataManager, ISessionScopeProvider sessionScopeProvider)
        {
            _serverTestScenarioManager = serverTestScenarioManager ?? throw new ArgumentNullException(nameof(serverTestScenarioManager));
            _testScenarioDataManager = testScenarioDataManager ?? throw new ArgumentNullException(nameof(testScenarioDataManager));
            _serverRightsManager = serverRightsManager ?? throw new ArgumentNullException(nameof(serverRightsManager));
            _testCaseDataManager = testCaseDataManager ?? throw new ArgumentNullException(nameof(testCaseDataManager));
            _sessionScopeProvider = sessionScopeProvider ?? throw new ArgumentNullException(nameof(sessionScopeProvider));
        }

        #endregion construction

        #region Test Scenario CRUD

        /// <summary>
        /// Convenience overload: passes no client version and discards the deprecation info, so
        /// callers get only the scenario as the data manager fills it.
        /// </summary>
        public TestScenario GetTestScenarioById(int _testScenarioId)
        {
            return GetTestScenarioById(_testScenarioId, null, out _);
        }

        /// <summary>
        /// Get a Test Scenario from the DB.
        /// </summary>
        /// <param name="_testScenarioId">The id of the Test Scenario.</param>
        /// <param name="_clientElementVersion">Optional. The Version of the element in the Client.</param>
        public TestScenario GetTestScenarioById(int _testScenarioId, ExtendedVersion _clientElementVersion,
            out TestScenarioDeprecationInfo _clientElementDeprecationInfo)
        {
            // Rights are resolved from the scenario id alone. The same rights object supplies the
            // view check and, later, the user id passed to the data manager.
            _Log.DebugFormat("GetTestScenarioById is starting for TS.Id={0}", _testScenarioId);

            var userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_testScenarioId);
            var viewPermission = userRights.AllowViewContent();

            // Only an exact Success proceeds. Any other result is carried into the
            // PermissionException at the end of the method, so the client learns which check
            // failed.
            if (viewPermission == PermissionCheckResult.Success)
            {
                TestScenario testScenario = null;
                using (new ReadOnlySessionScope())
                {
                    // The client's element version goes to the data manager together with the user
                    // id. The data manager fills the deprecation out parameter; this method only
                    // passes it through.
                    testScenario = _testScenarioDataManager.GetTestScenarioByIdSpeedOptimizedPartiallyFilled(
                        _testScenarioId, _clientElementVersion,
                        out _clientElementDeprecationInfo, userRights.UserId);
                }

                _Log.DebugFormat("GetTestScenarioById: finishing");
                return testScenario;
            }

            throw new PermissionException(viewPermission);
        }

        public TestScenario GetTestScenarioByIdStartEditMode(int _testScenarioId)
        {
            return GetTestScenarioByIdStartEditMode(_testScenarioId, null, out _);
        }

        public TestScenario GetTestScenarioByIdStartEditMode(int _testScenarioId, ExtendedVersion _clientElementVersion,
            out TestScenarioDeprecationInfo _clientElementDeprecationInfo)
        {
            // Opening edit mode needs both edit and view rights; UserRightsContainer.And merges
            // the two checks into one result.
            var userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_testScenarioId);
            var result = UserRightsContainer.And(userRights.AllowEditItem(), userRights.AllowViewContent());

            if (result == PermissionCheckResult.Success)
            {
                TestScenario testScenario = null;

                // The edit lock is created and committed in its own write scope before the read
                // begins. The lock is therefore persisted even if the following read fails. If
                // StartEditMode throws, Commit is not reached and no scenario data is loaded.
                using (var _schedulerSession = new ReadWriteSessionScope())
                {
                    new BaseObjectLockingManager()
                        .StartEditMode(_testScenarioId, userRights.SessionId, userRights.UserId);
                    _schedulerSession.Commit();
                }
                
                // The scenario is read in a separate read-only scope after the lock commit, so the
                // returned data is loaded after edit mode has been taken.
                using (new ReadOnlySessionScope())
                {
                    testScenario = _testScenarioDataManager.GetTestScenarioByIdSpeedOptimizedPartiallyFilled(
                        _testScenarioId, _clientElementVersion,
                        out _clientElementDeprecationInfo, userRights.UserId);
                }

                return testScenario;
            }

            throw new PermissionException(result);
        }

        /// <summary>
        /// Delegates each entry to GetTestScenarioById, so every id gets its own permission check
        /// and its own read scope. Results keep the input order. An empty list yields an empty
        /// result. The first id without view rights throws and discards everything collected so
        /// far.
        /// </summary>
        public IList<Pair<TestScenario, TestScenarioDeprecationInfo>> GetTestScenariosByIds(
            IList<IdExtendedVersionHolder> _ids)
        {
            IList<Pair<TestScenario, TestScenarioDeprecationInfo>> result = new List<Pair<TestScenario, TestScenarioDeprecationInfo>>();

            foreach (var idExtendedVersionHolder in _ids)
            {
                TestScenarioDeprecationInfo info;
                TestScenario ts = GetTestScenarioById(idExtendedVersionHolder.Id, idExtendedVersionHolder.Version, out info);
                result.Add(new Pair<TestScenario, TestScenarioDeprecationInfo>(ts, info));
            }

            return result;
        }

        public int SaveTestScenario(TestScenario _testScenario, bool _finishEditMode)
        {

            // Project-level rights are resolved from the object itself. They feed the create check
            // for new objects and are always handed to the server manager's save.
            UserRightsInProject userRights = ServerRightsManager.GetUserRightsInProjectByBaseObject(_testScenario);

            // An id of 0 marks an object that has never been persisted. Such an object needs
            // create rights in its target folder instead of edit rights on a stored object.
            bool isNew = _testScenario.Id == 0;
            PermissionCheckResult permission;

            if (isNew)
                permission = userRights.AllowCreateItem(_testScenario.ObjectType, _testScenario.ProjectFolderId);
            else
                permission = ServerRightsManager.GetUserRightsForBaseObjectById(_testScenario.Id).AllowEditItem();

            int resultId;
            if (permission == PermissionCheckResult.Success)
            {
                using(var writeScope = new ReadWriteSessionScope())
                {
                    // The server manager does the actual save and receives the precomputed isNew
                    // flag. The id is read from the returned scenario, which for a new object is
                    // the one the save assigned.
                    TestScenario result = _serverTestScenarioManager.SaveTestScenario(_testScenario, _finishEditMode, userRights, isNew, false);

                    writeScope.Commit();
                    resultId = result.Id;
                }
            }
            else
                throw new PermissionException(permission);

            return resultId;
        }


        public int SaveTestScenarioSchedule(TestScenarioSchedule _testScenarioSchedule, int _testScenarioId)
        {
            // Schedules have no rights of their own; edit rights on the owning scenario decide
            // whether a schedule may be created or changed.
            var userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_testScenarioId);

            if (userRights.AllowEditItem() == PermissionCheckResult.Success)
            {
                using(var writeScope = new ReadWriteSessionScope()) 
                {

                    // Reattaches the owning scenario by id inside the write scope. Skipping
                    // TestJobs keeps that collection out of the query. If no scenario has this id,
                    // UniqueResult returns null and the schedule is saved without an owner
                    // reference.
                    _testScenarioSchedule.TestScenario = writeScope.Session.CreateCriteria<TestScenario>()
                        .Add(Restrictions.Eq("Id", _testScenarioId))
                        .Fetch(SelectMode.Skip, "TestJobs")
                        .UniqueResult<TestScenario>();

                    // The current user becomes LastEditor on every save. Creator is set only when
                    // the schedule id is 0, so an update never changes the original creator.
                    User user = UserDataManager.GetUserInfo(userRights.UserId);
                    _testScenarioSchedule.LastEditor = user;

                    if (_testScenarioSchedule.Id == 0)
                        _testScenarioSchedule.Creator = user;

                    // Takes the database lock for execution-related objects of this scenario
                    // before the schedule row is written. The other three arguments are 0, so only
                    // the scenario id is given.
                    TestScenarioDataManager.AcquireDbLockForTestJobExecutionRelatedObjects(0, 0, _testScenarioId, 0);

                    // The start time is normalized before SaveOrUpdate, so the stored value is the
                    // one produced by DateTimeUtils.TruncateToMinute.
                    _testScenarioSchedule.StartTime = DateTimeUtils.TruncateToMinute(_testScenarioSchedule.StartTime);

                    writeScope.SaveOrUpdate(_testScenarioSchedule);
                    // The scenario's has-schedules flag is recalculated after the save, in the
                    // same scope, so a newly created schedule is counted and both changes commit
                    // together.
                    TestScenarioDataManager.CalculateHasScenarioSchedules(_testScenarioId);

                    writeScope.Commit();
                    return _testScenarioSchedule.Id;
                }
            }

            // AllowEditItem is evaluated a second time here only to put the failing result into
            // the exception.
            throw new PermissionException(userRights.AllowEditItem());
        }

        public void DeleteTestScenarioSchedule(int _testScenarioScheduleId)
        {
            // The owning scenario id is looked up in a short read-only scope before any permission
            // check, because rights are resolved per scenario and the caller passes only the
            // schedule id.
            int testScenarioId = 0;
            using (new ReadOnlySessionScope())
            {
                TestScenarioSchedule schedule = TestScenarioDataManager.GetTestScenarioScheduleById(_testScenarioScheduleId);

                if (schedule != null)
                    testScenarioId = schedule.TestScenario.Id;
            }

            // An unknown schedule id leaves testScenarioId at 0. The method then returns without a
            // permission check and without deleting anything.
            if (testScenarioId != 0)
            {
                var userRights = ServerRightsManager.GetUserRightsForBaseObjectById(testScenarioId);
                if (userRights.AllowEditItem() == PermissionCheckResult.Success)
                {
                    // Deletion and flag recalculation share one write scope. The flag is computed
                    // after the schedule row is gone and both changes commit together.
                    using(var writeScope = new ReadWriteSessionScope())
                    {

                        // remove test scenario schedule with given id
                        TestScenarioDataManager.DeleteTestScenarioScheduleById(_testScenarioScheduleId);

                        // calculate has schedules flag
                        TestScenarioDataManager.CalculateHasScenarioSchedules(testScenarioId);

                        writeScope.Commit();
                    }
                }
                else
                    throw new PermissionException(userRights.AllowEditItem());
            }

        }

        /// <summary>
        /// Convenience overload that always asks the server manager to recalculate status after
        /// saving.
        /// </summary>
        public IList<int> SaveTestJobExecutions(IList<ManualTestJobExecution> _testJobExecutions,
            bool _finishEditMode)
        {
            return SaveTestJobExecutions(_testJobExecutions, _finishEditMode, true);
        }


        public IList<int> SaveTestJobExecutions(IList<ManualTestJobExecution> _testJobExecutions,
            bool _finishEditMode, bool _calculateStatus)
        {
            // Filled from the rights of each job in turn, so after the loop they hold the values
            // of the last job. An empty list leaves user id 0 and a null session id for the save
            // call.
            int userId = 0;
            string sessionId = null;

            // Every job is checked before anything is written. A single denied job throws and none
            // of the list is saved.
            foreach (var testJob in _testJobExecutions)
            {
                var perm = PermissionCheckResult.NotPermitted;
                // The test case rights are always fetched, even for scenario jobs, because they
                // supply the user and session ids. Every job therefore needs a TestCase with a
                // valid id.
                var userRights = ServerRightsManager.GetUserRightsForBaseObjectById(testJob.TestCase.Id);
                var finalizePerm = PermissionCheckResult.NotPermitted;
                // A job that belongs to a scenario is checked against the scenario's manual
                // execution rights; a standalone job is checked against the test case's rights.
                if (testJob.TestScenario != null)
                {
                    var tsUserRights = ServerRightsManager.GetUserRightsForBaseObjectById(testJob.TestScenario.Id);
                    perm = tsUserRights.AllowManualTestScenarioExecution();
                    finalizePerm = tsUserRights.AllowFinalizeTestExecution();
                }
                else
                {
                    perm = userRights.AllowManualTestCaseExecution();
                    finalizePerm = userRights.AllowFinalizeTestExecution();
                }

                userId = userRights.UserId;
                sessionId = userRights.SessionId;

                // Finalizing is a separate right. A finalized job needs both execution rights and
                // finalize rights, combined with UserRightsContainer.And.
                if (testJob.IsFinalized)
                    perm = UserRightsContainer.And(perm, finalizePerm);

                if (perm != PermissionCheckResult.Success)
                    throw new PermissionException(perm);
            }

            using(var writeScope = new ReadWriteSessionScope()) {

                // All jobs are saved through one server manager call and one commit. The returned
                // ids come from that call.
                IList<int> result = _serverTestScenarioManager.SaveTestJobExecutions(_testJobExecutions, sessionId,
                    userId,
                    _finishEditMode, _calculateStatus);

                writeScope.Commit();
                return result;

            }

        }

        /// <summary>
        /// Single-job variant with the same permission rules as the list version. It wraps the job
        /// in a one-element list, takes element 0 of the returned ids and always recalculates
        /// status.
        /// </summary>
        public int SaveTestJobExecution(ManualTestJobExecution _testJob, bool _finishEditMode)
        {
            // As in the list version, the user and session ids come from the test case rights even
            // when the scenario rights decide permission.
            var userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_testJob.TestCase.Id);
            PermissionCheckResult perm;
            PermissionCheckResult finalizePerm;
            if (_testJob.TestScenario != null)
            {
                var tsUserRights = ServerRightsManager.GetUserRightsForBaseObjectById(_testJob.TestScenario.Id);
                perm = tsUserRights.AllowManualTestScenarioExecution();
                finalizePerm = tsUserRights.AllowFinalizeTestExecution();
            }
            else
            {
                perm = userRights.AllowManualTestCaseExecution();
                finalizePerm = userRights.AllowFinalizeTestExecution();
            }

            if (_testJob.IsFinalized)
                perm = UserRightsContainer.And(perm, finalizePerm);

            if (perm == PermissionCheckResult.Success)
            {
                using (var writeScope = new ReadWriteSessionScope())
                {
                    int result = _serverTestScenarioManager.SaveTestJobExecutions(
                        new List<ManualTestJobExecution>() {_testJob}, userRights.SessionId, userRights.UserId,
                        _finishEditMode, true)[0];

                    writeScope.Commit();
                    return result;
                }
            }

            throw new PermissionException(perm);
        }

        public void DeleteTestScenario(int _testScenarioId, bool _moveToRecycleBin)
        {
            // Deletion is guarded only by delete rights on the scenario itself; edit-mode state is
            // checked afterwards, inside the write scope.
            UserRightsForBaseObject userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_testScenarioId);

            var perm = userRights.AllowDeleteItem();
            if (perm == PermissionCheckResult.Success)
            {
                using(var writeScope = new ReadWriteSessionScope())
                {

                    // Asks the locking manager whether the scenario is free of edit mode before
                    // deleting. Its return value is not read here; any effect comes from the call
                    // itself.
                    new BaseObjectLockingManager().IsObjectEditModeFree(_testScenarioId);

                    // try to delete
                    ServerTestScenarioManager.DeleteTestScenario(_testScenarioId, _moveToRecycleBin, false, userRights.UserId);

                    writeScope.Commit();
                }

            }
            else throw new PermissionException(perm);
        }

        /// <summary>
        /// Legacy parameter form: packs agent name, value set key and tested version into an
        /// AutomatedTestCaseExecution and forwards to the overload below with the optional
        /// scenario, job and scenario execution ids.
        /// </summary>
        public int ExecuteTestCaseByTestCaseId(int _testCaseId,
            string _valueSetKey,
            string _agentName,
            int? _testScenarioId,
            int? _testJobId,
            int? _testScenarioExecutionId,
            string _testedVersion)
        {
            var testCaseExecution = new AutomatedTestCaseExecution()
            {
                AgentName = _agentName,
                ValueSetKey = _valueSetKey,
                TestedVersion = _testedVersion
            };

            return ExecuteTestCaseByTestCaseId(_testCaseId, testCaseExecution, _testScenarioId, _testJobId,
                _testScenarioExecutionId);
        }

        /// <summary>
        /// Schedules one automated test case execution and returns the new job execution id, or 0
        /// when the server manager returns null.
        /// </summary>
        public int ExecuteTestCaseByTestCaseId(
            int testCaseId,
            AutomatedTestCaseExecution testCaseExecution,
            int? testScenarioId = null,
            int? testJobId = null,
            int? testScenarioExecutionId = null)
        {
            // Test case rights are always fetched because they supply the user id for scheduling,
            // even when permission is judged by the scenario.
            var testCaseUserRights = _serverRightsManager.GetUserRightsForBaseObjectById(testCaseId);

            PermissionCheckResult perm;
            // When a scenario id is given, automated scenario execution rights decide; otherwise
            // automated test case execution rights on the test case decide.
            if (testScenarioId.HasValue)
            {
                perm = _serverRightsManager.GetUserRightsForBaseObjectById(testScenarioId.Value)
                    .AllowAutomatedTestScenarioExecution();
            }
            else
            {
                perm = testCaseUserRights.AllowAutomatedTestCaseExecution();
            }


            int returnValue;
            if (perm == PermissionCheckResult.Success)
            {
                // Unlike the rest of the class, this path creates its scope through the injected
                // provider and loads through the injected data managers.
                using (var writeScope = _sessionScopeProvider.CreateReadWriteSessionScope())
                {
                    // The test case is loaded with related parameters as headers only, which is
                    // the form handed to the scheduler.
                    TestCase testCase = _testCaseDataManager.GetTestCaseById(testCaseId,
                        TestCaseInitializationInfo.RelatedParametersAsHeadersOnly);
                    TestScenarioExecution testScenarioExecution = null;
                    // The scenario execution is loaded only when an id was passed. Session.Get
                    // returns null for an unknown id, and the scheduler then receives null.
                    if (testScenarioExecutionId != null)
                        testScenarioExecution =
                            writeScope.Session.Get<TestScenarioExecution>(testScenarioExecutionId);

                    AutomatedTestJobExecution tje = _serverTestScenarioManager.ScheduleAutomatedTestCaseExecution(
                        testCase, testCaseExecution,
                        testScenarioId, testJobId,
                        testCaseUserRights.UserId, testScenarioExecution);

                    writeScope.Commit();
                    returnValue = tje != null ? tje.Id : 0;
                }
            }
            else
                throw new PermissionException(perm);

            return returnValue;
        }

        public void StartAutomatedExecutionOfTestScenario(int _testScenarioExecutionId)
        {
            // Rights are resolved from the scenario execution id, so the caller needs automated
            // execution rights on the scenario that owns this execution.
            PermissionCheckResult perm = ServerRightsManager.GetUserRightsForBaseObjectByTestScenarioExecution(_testScenarioExecutionId).AllowAutomatedTestScenarioExecution();

            if (perm == PermissionCheckResult.Success)
            {
                using(var writeScope = new ReadWriteSessionScope()) {

                    // Starting is done through the resume call with a null second argument. The
                    // server manager's changes are committed in this scope.
                    ServerTestScenarioManager.ResumeAutomatedExecutionOfTestScenario(_testScenarioExecutionId, null);

                    writeScope.Commit();
                }
            }
            else
                throw new PermissionException(perm);

        }

        public int ExecuteTestScenarioById(int _testScenarioId, string _agentName, bool _sequentialExecution)
        {
            // The rights object is kept because its user id is passed on as the executing user.
            var userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_testScenarioId);
            var perm = userRights.AllowAutomatedTestScenarioExecution();

            if (perm == PermissionCheckResult.Success)
            {
                using(var writeScope = new ReadWriteSessionScope()) {

                    // The server manager creates and runs the execution; the int it returns is
                    // passed back unchanged after the commit. The third argument is null.
                    int result = _serverTestScenarioManager.ExecuteTestScenario(_testScenarioId, _agentName, null,
                        userRights.UserId, _sequentialExecution);

                    writeScope.Commit();

                    return result;

                }
            }
            else
                throw new PermissionException(perm);
        }

        public void AbortTestCaseExecution(int _testJobExecutionId)
        {
            // Rights are resolved from the job execution id. The scenario rights are null when the
            // job does not belong to a scenario; the type out value is not used here.
            ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(_testJobExecutionId,
                out var tcUserRights, out var tsUserRights, out _);

            var perm = PermissionCheckResult.NotPermitted;
            // Scenario rights take precedence: a job run in a scenario needs automated scenario
            // execution rights, and a standalone job needs automated test case execution rights.
            if (tsUserRights != null)
            {
                perm = tsUserRights.AllowAutomatedTestScenarioExecution();
            }
            else
            {
                perm = tcUserRights.AllowAutomatedTestCaseExecution();
            }

            if (perm == PermissionCheckResult.Success)
            {
                using (var writeScope = new ReadWriteSessionScope())
                {
                    // The abort runs synchronously in this request and is committed at once; true
                    // is passed as the second argument and the third out value is discarded.
                    ServerTestScenarioManager.AbortTestJobExecution(_testJobExecutionId, true, out _);
                    writeScope.Commit();
                }
            }
            else
                throw new PermissionException(perm);
        }
        
        /// <summary>
        /// Batch abort run as a long-running task. Unlike AbortTestCaseExecution, a denied id is
        /// dropped silently instead of throwing, so the task receives only permitted ids and may
        /// receive an empty list.
        /// </summary>
        public LongRunningTaskInfo EnqueueAbortTestCaseExecutions(IList<int> _testJobExecutionIds)
        {
            // Customer-level rights supply only the customer id for the task; each execution is
            // checked separately in the loop.
            var userRights = ServerRightsManager.GetUserRightsInCustomer();
            List<int> executionsToAbort = new List<int>();

            foreach (var testJobExecutionId in _testJobExecutionIds)
            {
                ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(testJobExecutionId,
                    out var tcUserRights, out var tsUserRights, out _);

                var perm = PermissionCheckResult.NotPermitted;
                if (tsUserRights != null)
                {
                    perm = tsUserRights.AllowAutomatedTestScenarioExecution();
                }
                else
                {
                    perm = tcUserRights.AllowAutomatedTestCaseExecution();
                }

                if (perm == PermissionCheckResult.Success)
                {
                    executionsToAbort.Add(testJobExecutionId);
                }
            }

            // The task is handed to the long-running task manager. The returned info describes
            // that task, not a finished abort, and the abort itself happens outside this request's
            // session scope.
            AbortTestJobExecutionsTask task = new AbortTestJobExecutionsTask(userRights.CustomerId, executionsToAbort);
            return ServerLongRunningTaskManager.Execute(task);
        }


        /// <summary>
        /// Batch finalization run as a long-running task. All ids are validated first, so any
        /// failure throws before anything is queued.
        /// </summary>
        public LongRunningTaskInfo EnqueueFinalizeTestCaseExecutions(IList<int> _testJobExecutionIds, bool _finalizeIncomplete)
        {
            var userRights = ServerRightsManager.GetUserRightsInCustomer();

            foreach (var testJobExecutionId in _testJobExecutionIds)
            {
                ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(testJobExecutionId,
                    out var tcUserRights, out var tsUserRights, out var tjeType);

                // Automated executions cannot be finalized this way. The first automated id aborts
                // the whole request with FinalizeAutomatedTestJobExecutionException.
                if (tjeType == TestJobExecutionType.Automated)
                {
                    throw new FinalizeAutomatedTestJobExecutionException();
                }

                PermissionCheckResult perm;
                // Finalizing needs both manual execution rights and finalize rights, on the
                // scenario when the job belongs to one and on the test case otherwise.
                if (tsUserRights != null)
                    perm = UserRightsContainer.And(tsUserRights.AllowManualTestScenarioExecution(),
                        tsUserRights.AllowFinalizeTestExecution());
                else
                    perm = UserRightsContainer.And(tcUserRights.AllowManualTestCaseExecution(),
                        tcUserRights.AllowFinalizeTestExecution());


                if (perm != PermissionCheckResult.Success)
                    throw new PermissionException(perm);
            }

            // The task receives the caller's original id list, the user and customer ids and the
            // flag for incomplete executions.
            FinalizeTestJobExecutionsTask task = new FinalizeTestJobExecutionsTask(userRights.UserId, userRights.CustomerId, _testJobExecutionIds, _finalizeIncomplete);
            return ServerLongRunningTaskManager.Execute(task);
        }

        public TestScenarioLastExecutionInfo GetTestScenarioLastExecutionInfo(int _testScenarioId)
        {
            TestScenarioLastExecutionInfo result;

            // View rights on the scenario are enough to read its last execution summary.
            var perm = ServerRightsManager.GetUserRightsForBaseObjectById(_testScenarioId).AllowViewContent();

            if (perm == PermissionCheckResult.Success)
            {
                using (new ReadOnlySessionScope())
                {
                    result = TestScenarioDataManager.GetTestScenarioLastExecutionInfoByTestScenarioId(_testScenarioId);
                }
            }
            else
                throw new PermissionException(perm);

            return result;
        }

        public IList<TestJobExecution> GetTestJobExecutions(IList<int> _testJobExecutionIds, bool _fetchEagerly)
        {
            // Every id is checked before anything is loaded, so one denied id throws and nothing
            // is returned.
            foreach (var testJobExecutionId in _testJobExecutionIds)
            {
                ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(testJobExecutionId,
                    out var tcUserRights, out var tsUserRights, out _);

                // Starts from NotPermitted and ORs in view rights on the test case and on the
                // scenario where present, so view access to either one is enough. When neither
                // rights object is present, the result stays NotPermitted.
                var perm = PermissionCheckResult.NotPermitted;
                if (tcUserRights != null)
                    perm = UserRightsContainer.Or(perm, tcUserRights.AllowViewContent());
                if (tsUserRights != null)
                    perm = UserRightsContainer.Or(perm, tsUserRights.AllowViewContent());

                if (perm != PermissionCheckResult.Success)
                    throw new PermissionException(perm);
            }

            // All permitted executions are loaded in one read-only scope, in the same order as the
            // input ids. The eager flag is forwarded and lazy process element collections are not
            // fetched.
            using (new ReadOnlySessionScope())
            {
                List<TestJobExecution> tjes = new List<TestJobExecution>();
                foreach (var testJobExecutionId in _testJobExecutionIds)
                {
                    tjes.Add(TestScenarioDataManager.GetTestJobExecutionById(testJobExecutionId, _fetchEagerly, false));
                }

                return tjes;
            }
        }

        public IList<TestJobExecutionHeader> GetTestJobExecutionsByTestScenarioExecutionId(int _testScenarioId, int _testScenarioExecutionId)
        {
            // Permission is resolved from the scenario execution id, while the data query below is
            // given the scenario id exactly as the caller passed it.
            var perm = ServerRightsManager.GetUserRightsForBaseObjectByTestScenarioExecution(_testScenarioExecutionId).AllowViewContent();

            if (perm != PermissionCheckResult.Success)
                throw new PermissionException(perm);

            using (new ReadOnlySessionScope())
            {
                // The smallest SqlDateTime is used as the modification bound, so job executions
                // are not filtered by date.
                return TestScenarioDataManager.GetTestJobExecutionsByTestScenarioExecutionAndDate(_testScenarioId, _testScenarioExecutionId,
                    SqlDateTime.MinValue.Value);
            }
        }

        public TestJobExecutionHeader GetTestJobExecutionHeader(int _testJobExecutionId)
        {
            // Same either-object view rule as GetTestJobExecutions: view rights on the test case
            // or on the scenario are enough to read the header.
            ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(_testJobExecutionId, out var tcUserRights, out var tsUserRights, out _);

            PermissionCheckResult perm = PermissionCheckResult.NotPermitted;

            if (tcUserRights != null)
                perm = UserRightsContainer.Or(perm, tcUserRights.AllowViewContent());
            if (tsUserRights != null)
                perm = UserRightsContainer.Or(perm, tsUserRights.AllowViewContent());

            TestJobExecutionHeader result;
            if (perm == PermissionCheckResult.Success)
            {
                using (new ReadOnlySessionScope())
                {
                    result = TestScenarioDataManager.GetTestJobExecutionHeader(_testJobExecutionId);
                }
            }
            else
                throw new PermissionException(perm);

            return result;
        }

        public TestJobExecution GetTestJobExecution(int _testJobExecutionId, bool _fetchEagerly,
            bool _fetchProcessElementsLazyCollections)
        {
            // Same either-object view rule as the other job execution reads. Both fetch flags are
            // passed through unchanged to the data manager.
            ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(_testJobExecutionId,
                out var tcUserRights, out var tsUserRights, out _);

            PermissionCheckResult perm = PermissionCheckResult.NotPermitted;

            if (tcUserRights != null)
                perm = UserRightsContainer.Or(perm, tcUserRights.AllowViewContent());

            if (tsUserRights != null)
                perm = UserRightsContainer.Or(perm, tsUserRights.AllowViewContent());

            TestJobExecution result;
            if (perm == PermissionCheckResult.Success)
            {
                using (new ReadOnlySessionScope())
                {
                    result = TestScenarioDataManager.GetTestJobExecutionById(_testJobExecutionId, _fetchEagerly,
                        _fetchProcessElementsLazyCollections);
                }
            }
            else
                throw new PermissionException(perm);

            return result;
        }

        /// <summary>
        /// Reads only the version number of a job execution; no rights are checked on this path.
        /// </summary>
        public int GetTestJobExecutionVersion(int _testJobExecutionId)
        {
            int version;
            using (new ReadOnlySessionScope())
            {
                version = TestScenarioDataManager.GetTestJobExecutionVersion(_testJobExecutionId);
            }
            return version;
        }

        public ProcessElement GetProcessElement(int _processElementId, bool _fetchLazyCollections)
        {
            // View access is checked directly by process element id through a dedicated rights
            // call.
            var perm = ServerRightsManager.CheckViewAccessByProcessElementId(_processElementId);

            ProcessElement result;
            if (perm == PermissionCheckResult.Success)
            {
                using (new ReadOnlySessionScope())
                {
                    // The caller decides whether lazy collections are fetched; the third argument
                    // is always false here.
                    result = TestScenarioDataManager.GetProcessElementById(_processElementId, _fetchLazyCollections,
                        false);
                }
            }
            else
                throw new PermissionException(perm);

            return result;
        }

        public IList<ProcessElementExecution> GetProcessElementExecutions(int _testJobExecutionId)
        {
            // Same either-object view rule, resolved from the job execution id.
            ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(_testJobExecutionId,
                out var tcUserRights, out var tsUserRights, out _);

            var perm = PermissionCheckResult.NotPermitted;
            if (tcUserRights != null)
                perm = UserRightsContainer.Or(perm, tcUserRights.AllowViewContent());
            if (tsUserRights != null)
                perm = UserRightsContainer.Or(perm, tsUserRights.AllowViewContent());

            if (perm == PermissionCheckResult.Success)
            {
                using(new ReadOnlySessionScope())
                {
                    // The as-cast yields null for job executions that are not automated. Such
                    // executions have no process element executions here, so the method returns
                    // null instead of an empty list.
                    var tje = TestScenarioDataManager.GetTestJobExecutionById(_testJobExecutionId, false, false) as AutomatedTestJobExecution;
                    if (tje == null)
                        return null;
                    else
                        return TestScenarioDataManager.GetProcessElementExecutions(tje, true);
                }
            }

            throw new PermissionException(perm);
        }

        public DiagramDefinition SaveDiagramDefinition(DiagramDefinition _dd)
        {
            // A new definition (Id 0) has no row yet, so rights are resolved through its parent
            // process element execution. An existing definition is resolved by its own id.
            UserRightsForBaseObject tcUserRights, tsUserRights;
            if (_dd.Id == 0)
                ServerRightsManager.GetUserRightsForBaseObjectByProcessElementExecutionId(_dd.ParentElement.Id,
                    out tcUserRights, out tsUserRights);
            else
                ServerRightsManager.GetUserRightsForBaseObjectByDiagramDefinitionId(_dd.Id,
                    out tcUserRights, out tsUserRights);

            // check permission in a generic way
            var perm = PermissionCheckResult.NotPermitted;

            if (tcUserRights != null)
                perm = UserRightsContainer.Or(perm, tcUserRights.AllowViewContent());
            if (tsUserRights != null)
                perm = UserRightsContainer.Or(perm, tsUserRights.AllowViewContent());

            DiagramDefinition result;
            if (perm == PermissionCheckResult.Success)
            {
                using(var writeScope = new ReadWriteSessionScope())
                {
                    // update the test job execution fields
                    ProcessElementExecution peexec = writeScope.Session.Get<LoadTestProcessElementExecution>(_dd.ParentElement.Id);
                    // The owning job execution is marked modified and its test case's
                    // last-execution fields are refreshed before the definition is saved. All
                    // three writes share one commit.
                    TestScenarioDataManager.TestJobExecutionModified((TestJobExecution)peexec.TestJobExecution);
                    TestCaseDataManager.UpdateLastExecutionFields((TestJobExecution)peexec.TestJobExecution);

                    // SaveOrUpdate inserts when the definition is new and updates otherwise. The
                    // same instance is returned after the commit.
                    writeScope.SaveOrUpdate(_dd);

                    writeScope.Commit();
                    result = _dd;
                }
            }
            else
                throw new PermissionException(perm);

            return result;
        }

        public void DeleteDiagramDefinition(int _id)
        {
            // Deletion uses the same rights resolution and view-only rule as saving a definition.
            ServerRightsManager.GetUserRightsForBaseObjectByDiagramDefinitionId(_id, out var tcUserRights, out var tsUserRights);

            // check permission in a generic way
            var perm = PermissionCheckResult.NotPermitted;

            if (tcUserRights != null)
                perm = UserRightsContainer.Or(perm, tcUserRights.AllowViewContent());
            if (tsUserRights != null)
                perm = UserRightsContainer.Or(perm, tsUserRights.AllowViewContent());

            if (perm == PermissionCheckResult.Success)
            {
                using (var writeScope = new ReadWriteSessionScope())
                {
                    // An id that no longer exists is ignored; the scope is still committed and no
                    // error reaches the caller.
                    DiagramDefinition dd = writeScope.Session.Get<DiagramDefinition>(_id);
                    if (dd != null)
                        writeScope.Session.Delete(dd);
                    writeScope.Commit();
                }
            }
            else
                throw new PermissionException(perm);
        }

        public IList<string> GetTestScenarioAheadVersionsForProject(int _projectId)
        {
            var userRights = ServerRightsManager.GetUserRightsInCustomer();
            // Project access is checked first with customer-level rights; a failure throws with a
            // plain message naming the project id.
            if (!userRights.AllowProjectAccess(_projectId))
            {
                throw new PermissionException("Not permitted to access project " + _projectId);
            }

            IList<string> ret;
            // After project access, the caller must also have login ability or the administrator
            // customer role. Otherwise the call fails as NotLoggedIn.
            if (userRights.LoginAbility || userRights.CustomerRole.Id == (int)CustomerRoleId.Administrator)
            {
                using (new ReadOnlySessionScope())
                {
                    // Prepares data fetch information for scenarios and for test cases in the
                    // project, limited by the caller's rights.
                    IDataFetchProjectInfo dfpiTs =
                        BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(ObjectType.TestScenario,
                            _projectId, 0, true, userRights);
                    IDataFetchProjectInfo dfpiTc =
                        BaseObjectDataFetchManagerAccessor.PrepareDataFetchProjectInfo(ObjectType.TestCase, _projectId, 0,
                            true, userRights);

                    AheadVersionsListHelper aheadVersionsList = new AheadVersionsListHelper();
                    
                    // The version list is built from the distinct ValidFor values of the project's
                    // test cases, collected and sorted by AheadVersionsListHelper.
                    var versionTc = BaseObjectDataManager.GetDistinctFieldValues(ObjectType.TestCase, dfpiTc, "ValidFor");
                    aheadVersionsList.AddValues(versionTc);

                    ret = aheadVersionsList.GetSortedList();
                }
            }
            else
            {
                throw new PermissionException(PermissionCheckResult.NotLoggedIn);
            }

            return ret;
        }

        public IList<string> GetTestJobExecutionAheadVersionsForProject(int _testCaseId)
        {
            // Despite the name, the id is a test case id, and rights are resolved for that test
            // case.
            var userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_testCaseId);
            if (userRights.AllowViewContent() != PermissionCheckResult.Success)
            {
                throw new PermissionException("Not permitted " + _testCaseId);
            }

            IList<string> ret;
            if (userRights.LoginAbility || userRights.CustomerRole.Id == (int)CustomerRoleId.Administrator)
            {
                using (new ReadOnlySessionScope())
                {
                    // Collects the tested versions recorded on job executions for this test case.
                    // They are copied into a new list so they can be sorted with
                    // NaturalSortComparer.
                    var versionTc = TestCaseDataManager.GetTestJobExecutionTestedVersionsForProject(_testCaseId);

                    List<string> workinglist = new List<string>();
                    workinglist.AddRange(versionTc);
                    IComparer<string> comparer=new NaturalSortComparer<string>();
                    workinglist.Sort(comparer);
                    ret = workinglist;
                }
            }
            else
            {
                throw new PermissionException(PermissionCheckResult.NotLoggedIn);
            }

            return ret;
        }

        /// <summary>
        /// Toggles the irrelevant flag: an irrelevant execution becomes relevant again, and a
        /// relevant one becomes irrelevant with the given reason.
        /// </summary>
        public void MarkIrrelevant(int _testJobExecutionId, string _irrelevantReason)
        {
            ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(_testJobExecutionId,
                out var tcUserRights, out var tsUserRights, out _);
            
            // The relevance right is taken from the scenario when the job belongs to one and from
            // the test case otherwise.
            PermissionCheckResult perm = 
                tsUserRights != null ? tsUserRights.AllowSetRelevanceTestExecution() 
                    : tcUserRights.AllowSetRelevanceTestExecution();
            
            if (perm != PermissionCheckResult.Success)
                throw new PermissionException(perm);

            // The acting user is taken from the test case rights when present and from the
            // scenario rights otherwise, which is the opposite order to the permission check
            // above.
            int userId = tcUserRights != null ? tcUserRights.UserId : tsUserRights.UserId;
            string sessionId = tcUserRights != null ? tcUserRights.SessionId : tsUserRights.SessionId;
            
            using(var writeScope = new ReadWriteSessionScope())
            {
                // Edit-mode state is checked before the execution is loaded and changed.
                new TestJobExecutionLockingManager().IsObjectEditModeFree(_testJobExecutionId);
                TestJobExecution tje = TestScenarioDataManager.GetTestJobExecutionById(_testJobExecutionId, false, false);

                // Clearing resets the flag, time, user and reason together, so a relevant
                // execution never keeps stale flag data.
                if (tje.Irrelevant)
                {
                    tje.Irrelevant = false;
                    tje.IrrelevantFlaggedAt = null;
                    tje.IrrelevantFlaggedBy = null;
                    tje.IrrelevantReason = null;
                }
                else
                {
                    tje.Irrelevant = true;
                    tje.IrrelevantFlaggedBy = userId;
                    // The flag time is DateTime.Now, the server's local time.
                    tje.IrrelevantFlaggedAt = DateTime.Now;
                    tje.IrrelevantReason = _irrelevantReason;
                }

                // LastEditor is set in both branches. The modification bookkeeping and the test
                // case's last-execution fields are updated before the single commit.
                tje.LastEditor = writeScope.Session.Get<User>(userId);
                TestScenarioDataManager.TestJobExecutionModified(tje);
                TestCaseDataManager.UpdateLastExecutionFields(tje);

                writeScope.Commit();
            }
        }

        /// <summary>
        /// Variant that sets the flag to an explicit value instead of toggling. Rights are checked
        /// as in the toggle; the change itself is done by the server manager.
        /// </summary>
        public void MarkIrrelevant(int _testJobExecutionId, string _irrelevantReason, bool irrelevant)
        {
            ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(_testJobExecutionId,
                out var tcUserRights, out var tsUserRights, out _);
            
            PermissionCheckResult perm = 
                tsUserRights != null ? tsUserRights.AllowSetRelevanceTestExecution() 
                    : tcUserRights.AllowSetRelevanceTestExecution();
            
            if (perm != PermissionCheckResult.Success)
                throw new PermissionException(perm);

            // The acting user again prefers the test case rights, falling back to the scenario
            // rights.
            int userId = tcUserRights != null ? tcUserRights.UserId : tsUserRights.UserId;
            
            using(var writeScope = new ReadWriteSessionScope())
            {
                ServerTestScenarioManager.MarkIrrelevant(_testJobExecutionId, _irrelevantReason, irrelevant, userId);
                writeScope.Commit();
            }
        }
        
        #endregion Test Scenario CRUD

        #region Test Scenario Execution

        public int CreateTestScenarioExecution(int _testScenarioId)
        {
            // Either manual or automated execution rights on the scenario are enough to create an
            // execution record.
            var userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_testScenarioId);
            // check manual or action execution
            var perm = UserRightsContainer.Or(userRights.AllowManualTestScenarioExecution(), userRights.AllowAutomatedTestScenarioExecution());

            int result;
            if (perm == PermissionCheckResult.Success)
            {
                
                using(var writeScope = new ReadWriteSessionScope()) {

                    // create a new Test Scenario Execution
                    TestScenarioExecution tse = new TestScenarioExecution();
                    // Only the scenario id is set and the schedule name is left null, which
                    // distinguishes the record from one created for a schedule.
                    tse.TestScenarioId = _testScenarioId;
                    tse.ScheduleName = null;

                    // save to DB
                    writeScope.Session.SaveOrUpdate(tse);

                    writeScope.Commit();
                    // The id is read after the commit; SaveOrUpdate assigns it to the new record.
                    result = tse.Id;
                }
            }
            else
                throw new PermissionException(perm);

            return result;
        }

        public TestScenarioExecution GetTestScenarioExecution(int _testScenarioExecutionId)
        {
            // Rights are resolved through the owning scenario of this execution.
            var perm =
                ServerRightsManager.GetUserRightsForBaseObjectByTestScenarioExecution(_testScenarioExecutionId)
                    .AllowViewContent();

            TestScenarioExecution result;
            if (perm == PermissionCheckResult.Success)
            {
                using (var readScope = new ReadOnlySessionScope())
                {
                    // load it from DB
                    result = readScope.Session.Get<TestScenarioExecution>(_testScenarioExecutionId);
                    
                }
            }
            else
                throw new PermissionException(perm);

            return result;
        }

        public TestJobExecutionStatus GetStatusOfTestScenarioExecution(int _testScenarioExecutionId)
        {
            // Status is read only after view rights on the owning scenario pass.
            var userRights = ServerRightsManager.GetUserRightsForBaseObjectByTestScenarioExecution(_testScenarioExecutionId);
            var perm = userRights.AllowViewContent();

            TestJobExecutionStatus result;
            if (perm == PermissionCheckResult.Success)
            {
                using (new ReadOnlySessionScope())
                {
                    result = TestScenarioDataManager.GetStatusOfTestScenarioExecution(_testScenarioExecutionId);
                    
                }
            }
            else
                throw new PermissionException(perm);

            return result;
            
        }

        public bool IsTestScenarioExecutionFinished(int _testScenarioExecutionId)
        {
            // Same view rule as the status read; the finished state itself is decided by the data
            // manager.
            var userRights = ServerRightsManager.GetUserRightsForBaseObjectByTestScenarioExecution(_testScenarioExecutionId);
            var perm = userRights.AllowViewContent();

            bool result;
            if (perm == PermissionCheckResult.Success)
            {
                using (new ReadOnlySessionScope())
                {
                    result = TestScenarioDataManager.IsTestScenarioExecutionFinished(_testScenarioExecutionId);
                }
            }
            else
                throw new PermissionException(perm);

            return result;
            
        }

        public IList<TestScenarioExecution> GetTestScenarioExecutionsByTestScenario(int _testScenarioId)
        {
            // View rights on the scenario are enough to list all of its executions.
            var userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_testScenarioId);
            var perm = userRights.AllowViewContent();

            IList<TestScenarioExecution> result;
            if (perm == PermissionCheckResult.Success)
            {
                using (new ReadOnlySessionScope())
                {
                    result = TestScenarioDataManager.GetTestScenarioExecutionsByTestScenario(_testScenarioId);
                }
            }
            else
                throw new PermissionException(perm);

            return result;
        }
        
        /// <summary>
        /// Maps each scenario id to its test cases as thin objects. Test cases the caller may not
        /// view are left out and only counted in the response.
        /// </summary>
        public GetRelatedTestCasesResponse GetTestCasesOfTestScenarios(IList<int> _testScenarioIds)
        {
            // Customer-level rights are used so each scenario and test case can be checked against
            // its own project and folder.
            var userRights = ServerRightsManager.GetUserRightsInCustomer();
            

            using (var session = new ReadOnlySessionScope())
            {
                int countOfDeletedTestCases = 0;
                IDictionary<int, IList<aquaThinBaseObject>> results = new Dictionary<int, IList<aquaThinBaseObject>>();
                foreach (int testScenarioId in _testScenarioIds)
                {
                    // Each scenario is loaded by id in a query of its own. A missing scenario
                    // yields null and is skipped without error.
                    TestScenario ts = session.Session.CreateCriteria(typeof(TestScenario))
                        .Add(Restrictions.Eq("Id", testScenarioId)).UniqueResult<TestScenario>();

                    if (ts == null)
                        continue;

                    // A scenario the caller may not view stops the whole request; only hidden test
                    // cases are tolerated.
                    var perm = userRights.AllowViewContent(ts.ProjectId, ts.ProjectFolderId, ts.ObjectType);
                    if (perm != PermissionCheckResult.Success)
                    {
                        throw new PermissionException(perm);
                    }

                    List<aquaThinBaseObject> testCasesThinObjects = new List<aquaThinBaseObject>();
                    if (ts.TestJobs != null)
                    {
                        foreach (var tj in ts.TestJobs)
                        {
                            // Each test job's test case is loaded as a thin object and checked
                            // against its own project and folder.
                            aquaThinBaseObject tc = BaseObjectDataManager.GetThinBaseObject(tj.TestCase.Id);
                            if (userRights.AllowViewContent(tc.ProjectId, tc.ProjectFolderId, tc.ObjectType) !=
                                PermissionCheckResult.Success)
                            {
                                // The counter is a total across all scenarios in the request, not
                                // a count per scenario.
                                countOfDeletedTestCases++;
                            }
                            else
                            {
                                testCasesThinObjects.Add(tc);
                            }
                        }
                    }

                    // Keyed by scenario id with Dictionary.Add, so an id repeated in the input
                    // throws ArgumentException on its second pass.
                    results.Add(ts.Id, testCasesThinObjects);
                }

                return new GetRelatedTestCasesResponse(results, countOfDeletedTestCases);
            }
        }

        /// <summary>
        /// The reverse mapping, from test case to the scenarios that use it. A test case the caller
        /// may not view fails the request, while hidden scenarios are only counted.
        /// </summary>
        public GetTestScenariosOfTestCasesResponse GetTestScenariosOfTestCases(IList<int> _testCaseIds)
        {
            var userRights = ServerRightsManager.GetUserRightsInCustomer();

            IDictionary<int, IList<aquaThinBaseObject>> results = new Dictionary<int, IList<aquaThinBaseObject>>();
            int countOfDeletedTestScenarios = 0;
            using (new ReadOnlySessionScope())
            {
                // get the Test Scenarios
                IDictionary<int, IList<int>> testScenarioIds = TestScenarioDataManager.GetTestScenariosOfTestCases(_testCaseIds);

                // Only test cases the data manager returned as keys are processed, so ids with no
                // entry are absent from the result.
                foreach (int testCaseId in testScenarioIds.Keys)
                {
                    // first retrieve the test case to check the permissions
                    
                    aquaThinBaseObject tc = BaseObjectDataManager.GetThinBaseObject(testCaseId);
                    // A test case the caller may not view throws at once, discarding results
                    // already built.
                    var perm = userRights.AllowViewContent(tc.ProjectId, tc.ProjectFolderId, tc.ObjectType);
                    if (perm != PermissionCheckResult.Success)
                    {
                        throw new PermissionException(perm);
                    }

                    // then retrieve the test scenarios
                    IList<aquaThinBaseObject> thinTestScenarios =
                        BaseObjectDataManager.GetThinBaseObjects(testScenarioIds[testCaseId]);

                    // check permissions
                    for (var i=thinTestScenarios.Count - 1; i >= 0 ; i--)
                    {
                        // The loop runs from the end so RemoveAt does not shift entries not yet
                        // visited. With three scenarios where indexes 2 and 0 are hidden, removing
                        // 2 first leaves 0 in place, the count becomes 2 and one scenario remains.
                        aquaThinBaseObject ts = thinTestScenarios[i];

                        if (userRights.AllowViewContent(ts.ProjectId, ts.ProjectFolderId, ts.ObjectType) !=
                            PermissionCheckResult.Success)
                        {
                            countOfDeletedTestScenarios++;
                            thinTestScenarios.RemoveAt(i);
                        }
                    }

                    // The filtered list is stored in place of the loaded one, so hidden scenarios
                    // never reach the response.
                    results.Add(testCaseId, thinTestScenarios);
                }

                return new GetTestScenariosOfTestCasesResponse(results, countOfDeletedTestScenarios);
            }
        }

        /// <summary>
        /// Returns a collection of Test Scenario Execution-related infos. 
        /// If the status of one of received _testScenarioExecutions changed in the time between passed version and the function call, then its status will
        /// be updated in the outcoming response.
        /// WARNING: despite of the infos are received in DESC order by date, it is not guaranteed that they will be sent in DESC order, because one of the infos
        /// may be updated.
        /// </summary>
        /// <param name="_testScenarioExecutions">YOU MUST PASS ONLY TEST SCENARIO EXECUTIONS IN DESC ORDER BY DATE</param>
        public GetExecutionsOfTestScenarioResponse GetExecutionsOfTestScenario(int _testScenarioId,
            IList<TestScenarioExecutionVersionHolder> _testScenarioExecutions, int _maxNumberOfAdditionalTSE, bool _mostRecentOnly)
        {
            // Incremental refresh for the client's execution list. The client sends the executions
            // it has cached with their last modification times, and the response holds changed job
            // executions for those plus up to the requested number of further executions.
            _Log.DebugFormat("GetExecutionsOfTestScenario is starting for TS.Id={0}", _testScenarioId);
            
            var perm = ServerRightsManager.GetUserRightsForBaseObjectById(_testScenarioId).AllowViewContent();
            if (perm != PermissionCheckResult.Success)
                throw new PermissionException(perm);
            
            GetExecutionsOfTestScenarioResponse result = new GetExecutionsOfTestScenarioResponse();
                
            using (new ReadOnlySessionScope())
            {
                // A null cache is treated as an empty one, which makes every execution count as
                // new to the client.
                if (_testScenarioExecutions == null)
                {
                    _testScenarioExecutions = new List<TestScenarioExecutionVersionHolder>();
                }

                // Get all executions without tje-s.
                var testScenarioExecutions = TestScenarioDataManager
                    .GetTestScenarioExecutionsByTestScenario(_testScenarioId);
                // The loaded list is reversed once. Later steps either sort a copy by execution
                // date or walk this reversed order.
                testScenarioExecutions = testScenarioExecutions.Reverse().ToList();

                // The totals cover every execution of the scenario, whatever the client has
                // cached. Executions without any job execution are left out of the execution count
                // but add nothing to the job count.
                result.ActualCountOfTSE = 0;
                result.ActualCountOfTJE = 0;
                foreach (var testScenarioExecution in testScenarioExecutions)
                {
                    int tjeCount = TestScenarioDataManager.GetTestJobExecutionsCountByTestScenarioExecutionId(testScenarioExecution.Id);
                    result.ActualCountOfTJE += tjeCount;
                    if (tjeCount > 0)
                        result.ActualCountOfTSE++;
                }

                // Cached executions are indexed by id; two holders with the same id make
                // ToDictionary throw ArgumentException.
                var dic = _testScenarioExecutions.ToDictionary(item => item.Id);
                
                // The newest modification time the client knows. With an empty cache it is the
                // smallest SqlDateTime, so every server execution counts as newer.
                var maxLastModified = dic.Count == 0 ? SqlDateTime.MinValue.Value :
                    dic.Values.Max(holder => holder.LastModified);
                
                // A copy sorted by execution date, newest first. Entries handled in the cache pass
                // are removed from it, leaving what may still be sent as additional executions.
                var orderedTestScenarioExecutions = testScenarioExecutions
                    .OrderByDescending(execution => execution.ExecutionDate).ToList();

                int countOfNewTSE = 0;
                
                // in case of errors or another unexpected behavior
                if (testScenarioExecutions.Count == 0)
                    return result;
                
                // if the client has the most fresh Test Scenario Executions, then don't waste time and return empty response
                if (maxLastModified == testScenarioExecutions.Max(exec => exec.LastModified) &&
                    (_maxNumberOfAdditionalTSE == 0 || _mostRecentOnly))
                    return result;

                // Get aggregated statistics values in case when something was modified
                if (maxLastModified < testScenarioExecutions.Max(exec => exec.LastModified))
                {
                    result.AggregatedStatistics = TestScenarioDataManager.GetTestScenarioExecutionsAggregatedStatistics(_testScenarioId);
                }

                // firstly update status of execution, which the client has in his cache
                // and remove them from collection, so they will not be proceeded in the following code
                if (!_mostRecentOnly)
                    foreach (var execution in testScenarioExecutions)
                    {
                        // For a cached execution, only job executions modified after the client's
                        // time for that execution are sent. When none changed, the execution is
                        // left out but still removed from the additional list.
                        if (dic.ContainsKey(execution.Id))
                        {
                            TestScenarioExecutionVersionHolder scv = dic[execution.Id];
                            // get all tjes, which were modified after that
                            var tjexes =
                                TestScenarioDataManager.GetTestJobExecutionsByTestScenarioExecutionAndDate(
                                    execution.TestScenarioId, execution.Id,
                                    scv.LastModified);

                            // add it to the result if they exist
                            if (tjexes.Count > 0)
                                result.Add(execution, tjexes);

                            // remove it, so we will not proceed it one more time while returning new test scenario executions
                            orderedTestScenarioExecutions.Remove(execution);
                        }
                        // otherwise update all new rows, which will be returned in updatedTestScenarioExecutions
                        else if (dic.Count > 0 && execution.ExecutionDate > maxLastModified)
                        {
                            // An uncached execution dated after the client's newest time is sent
                            // with all its job executions, even when there are none. It counts
                            // toward the additional limit. This branch needs a non-empty cache;
                            // with an empty cache such executions go through the last pass
                            // instead.
                            var tjexes = TestScenarioDataManager.GetTestJobExecutionsByTestScenarioExecutionAndDate(
                                execution.TestScenarioId, execution.Id, SqlDateTime.MinValue.Value);

                            result.Add(execution, tjexes);
                            countOfNewTSE++;

                            // remove it, so we will not proceed it one more time while returning new test scenario executions
                            orderedTestScenarioExecutions.Remove(execution);
                        }
                    }

                // then just return as many result as the client needs
                if (countOfNewTSE < _maxNumberOfAdditionalTSE)
                    foreach (var execution in orderedTestScenarioExecutions)
                    {
                        // Fills up to the limit from the remaining executions, newest first,
                        // skipping any without job executions. Example: limit 5 and 2 new ones
                        // already sent leaves room for 3; when mostRecentOnly skips the cache
                        // pass, cached executions stay in the list and can be sent again in full.
                        if (countOfNewTSE < _maxNumberOfAdditionalTSE)
                        {
                            var tjexes = TestScenarioDataManager.GetTestJobExecutionsByTestScenarioExecutionAndDate(
                                execution.TestScenarioId, execution.Id, SqlDateTime.MinValue.Value);

                            if (tjexes.Count > 0)
                            {
                                result.Add(execution, tjexes);
                                countOfNewTSE++;
                            }
                        }
                    }


                return result;
            }
        }

        /// <summary>
        /// Get a Test Scenario Execution from the DB
        /// </summary>
        public IList<TestJobExecutionHeader> GetExecutionsOfTestScenario(int _testScenarioId,
            int _testScenarioExecutionId)
        {
            // Returns every job execution header of one scenario execution, after view rights on
            // the scenario are checked.
            _Log.DebugFormat("GetExecutionsOfTestScenario is starting for TS.Id={0} and TSe.Id={1}", _testScenarioId,
                _testScenarioExecutionId);
            
            // get the rights 
            var perm = ServerRightsManager.GetUserRightsForBaseObjectById(_testScenarioId).AllowViewContent();
            if (perm != PermissionCheckResult.Success)
                throw new PermissionException(perm);
            
            using (new ReadOnlySessionScope())
            {
                // The smallest SqlDateTime as the bound returns job executions regardless of
                // modification time.
                return TestScenarioDataManager.GetTestJobExecutionsByTestScenarioExecutionAndDate(_testScenarioId,
                    _testScenarioExecutionId,
                    SqlDateTime.MinValue.Value);
            }
        }

        public GetExecutionsOfTestCaseResponse GetExecutionsOfTestCase(int _testCaseId, DateTime _clientMinDate,
            DateTime _clientMaxDate, int _maxNumberOfNewTJE, bool _mostRecentOnly)
        {
            // View rights on the test case are enough. The server manager applies the client's
            // date window and limit, and irrelevant executions are not excluded on this path.
            var userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_testCaseId);
            var perm = userRights.AllowViewContent();
            if (perm != PermissionCheckResult.Success)
                throw new PermissionException(perm);

            using (new ReadOnlySessionScope())
            {
                return ServerTestScenarioManager.GetExecutionsOfTestCase(_testCaseId, _clientMinDate, _clientMaxDate,
                    _maxNumberOfNewTJE, _mostRecentOnly, false);
            }
        }

        public GetExecutionsOfTestCaseResponse GetExecutionsOfTestCase(int _testCaseId, int _maxNumberOfNewTJE,
            bool excludeIrrelevantExecutions = false)
        {
            // The extreme SqlDateTime values fill the client date range, the maximum in the
            // minimum slot and the minimum in the maximum slot. Only the most recent executions
            // are requested, and the caller decides whether irrelevant executions are excluded.
            var userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_testCaseId);
            var perm = userRights.AllowViewContent();
            if (perm != PermissionCheckResult.Success)
                throw new PermissionException(perm);

            using (new ReadOnlySessionScope())
            {
                return ServerTestScenarioManager.GetExecutionsOfTestCase(_testCaseId, SqlDateTime.MaxValue.Value,
                    SqlDateTime.MinValue.Value, _maxNumberOfNewTJE, true, excludeIrrelevantExecutions);
            }
        }

        /// <summary>
        /// Translates a job execution GUID into its database id; no rights are checked on this
        /// path.
        /// </summary>
        public int GetIdForTestJobExecutionGUID(string guid)
        {
            int testJobExecId;
            using (new ReadOnlySessionScope())
            {
                testJobExecId = TestScenarioDataManager.GetIdForTestJobExecutionGUID(guid);
            }
            return testJobExecId;
        }

        /// <summary>
        /// Builds one entry per test job; no rights are checked on this path.
        /// </summary>
        public IDictionary<int, TestJobLastExecutionInfo> GetTestJobsLastExecutionInfo(IList<int> _testJobIds)
        {
            Dictionary<int, TestJobLastExecutionInfo> ret = new Dictionary<int, TestJobLastExecutionInfo>();
            using(new ReadOnlySessionScope())
            {
                var list = TestScenarioDataManager.GetTestJobLastExecutionInfosByTestJobIds(_testJobIds);
                foreach (var item in list)
                {
                    // When the data manager returns several infos for one test job, the first one
                    // kept in list order wins and later ones are ignored.
                    if (!ret.ContainsKey(item.TestJobId))
                        ret[item.TestJobId] = item;
                }
            }
            return ret;
        }

        public IList<TestExecutionLockingStatus> GetTestJobExecutionsLockingStatus(IList<int> _testJobExecutionIds)
        {
            List<TestExecutionLockingStatus> result = new List<TestExecutionLockingStatus>();
            // An empty id list returns an empty result without any rights lookup.
            if (_testJobExecutionIds.Count == 0)
                return result;

            foreach (var testJobExecutionId in _testJobExecutionIds)
            {
                ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(testJobExecutionId,
                    out var tcUserRights, out var tsUserRights, out var tjeType);

                // The execution type picks which right is checked (manual or automated), on the
                // scenario when the job belongs to one and on the test case otherwise.
                PermissionCheckResult perm = PermissionCheckResult.NotPermitted;
                if (tsUserRights != null)
                {
                    perm = tsUserRights.AllowTestScenarioExecution(tjeType);
                }
                else
                {
                    perm = tcUserRights.AllowTestCaseExecution(tjeType);
                }
                    
                // Checks and reads alternate per id. A denied id throws after earlier statuses
                // were built, and those are discarded.
                if (perm != PermissionCheckResult.Success)
                    throw new PermissionException(perm);

                using(new ReadOnlySessionScope())
                {
                    var tje = TestScenarioDataManager.GetTestJobExecutionById(testJobExecutionId, false, false);
                    
                    TestExecutionLockingStatus executionStatus = new TestExecutionLockingStatus(tje);
                    // Lock state comes from the ServerLockingPollingCache singleton, not from the
                    // loaded execution. When a lock exists, its owner and start time are copied
                    // into the status.
                    var lockManager = ServerLockingPollingCache.Instance.CheckExistingLock<TestJobExecutionLock>(testJobExecutionId);
                    if (null != lockManager)
                    {
                        executionStatus.LockedForEdit = true;
                        executionStatus.LockingUserId = lockManager.Owner.Id;
                        executionStatus.LockingUserFullName = lockManager.Owner.FullName;
                        executionStatus.LockingDate = lockManager.StartTime;
                    }

                    result.Add(executionStatus);
                }
            }

            return result;
        }

        public TestExecutionLockingStatus GetTestJobExecutionLockingStatus(int _testJobExecutionId, out int _version)
        {
            // Unlike the list variant, this one needs only view rights, on the test case or the
            // scenario.
            ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(_testJobExecutionId, out var tcUserRights, out var tsUserRights, out _);

            PermissionCheckResult perm = PermissionCheckResult.NotPermitted;
            if (tcUserRights != null)
            {
                perm = UserRightsContainer.Or(perm, tcUserRights.AllowViewContent());
            }

            if (tsUserRights != null)
            {
                perm = UserRightsContainer.Or(perm, tsUserRights.AllowViewContent());
            }
            
            if (perm != PermissionCheckResult.Success)
                throw new PermissionException(perm);

            using (new ReadOnlySessionScope())
            {
                TestJobExecution tje = TestScenarioDataManager.GetTestJobExecutionById(_testJobExecutionId, false, false);
                // The version is read in the same scope as the status, so the pair describes one
                // loaded state of the execution.
                _version = tje.Version;
                TestExecutionLockingStatus executionStatus = new TestExecutionLockingStatus(tje);
                var lockManager = ServerLockingPollingCache.Instance.CheckExistingLock<TestJobExecutionLock>(_testJobExecutionId);
                if (null != lockManager)
                {
                    executionStatus.LockedForEdit = true;
                    executionStatus.LockingUserId = lockManager.Owner.Id;
                    executionStatus.LockingUserFullName = lockManager.Owner.FullName;
                    executionStatus.LockingDate = lockManager.StartTime;
                }

                return executionStatus;
            }
        }

        public void StartTestJobExecutionsEditMode(IList<int> _testJobExecutionIds)
        {
            // Set from the rights of each id in turn, so the last id decides which session and
            // user own all the locks started below.
            string sessionId = null;
            int userId = 0;

            if (_testJobExecutionIds.Count == 0)
                return;

            // Every id is checked before any lock is taken, so a denied id leaves all executions
            // unlocked.
            foreach (var testJobExecutionId in _testJobExecutionIds)
            {
                ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(testJobExecutionId,
                    out var tcUserRights, out var tsUserRights, out var tjeType);

                PermissionCheckResult perm = PermissionCheckResult.NotPermitted;
                if (tsUserRights != null)
                {
                    perm = tsUserRights.AllowTestScenarioExecution(tjeType);
                }
                else
                {
                    perm = tcUserRights.AllowTestCaseExecution(tjeType);
                }
                    
                if (perm != PermissionCheckResult.Success)
                    throw new PermissionException(perm);

                // Session and user prefer the test case rights and fall back to the scenario
                // rights.
                sessionId = tcUserRights != null ? tcUserRights.SessionId : tsUserRights.SessionId;
                userId = tcUserRights != null ? tcUserRights.UserId : tsUserRights.UserId;
            }

            using (var writeScope = new ReadWriteSessionScope())
            {
                // All locks are started in one write scope and committed once. If any
                // StartEditMode throws, the commit is skipped for the whole batch.
                var lockingManager = new TestJobExecutionLockingManager();
                
                foreach (var testJobExecutionId in _testJobExecutionIds)
                {
                    lockingManager.StartEditMode(testJobExecutionId, sessionId, userId);
                }
                
                writeScope.Commit();
            }
        }

        /// <summary>
        /// Start Edit mode if the object has the passed version.
        /// Otherwise throw an exception.
        /// </summary>
        /// <exception cref="PermissionException"></exception>
        /// <exception cref="ObjectModifiedInBetweenException"></exception>
        public void StartTestJobExecutionsEditMode(IList<IdVersionHolder> _testJobExecutionIds)
        {
            // The same rights rules as the id-only variant, plus a version check for each
            // execution before it is locked.
            string sessionId = null;
            int userId = 0;

            if (_testJobExecutionIds.Count == 0)
                return;

            foreach (var testJobExecutionId in _testJobExecutionIds)
            {
                ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(testJobExecutionId.Id,
                    out var tcUserRights, out var tsUserRights, out var tjeType);

                PermissionCheckResult perm = PermissionCheckResult.NotPermitted;
                if (tsUserRights != null)
                {
                    perm = tsUserRights.AllowTestScenarioExecution(tjeType);
                }
                else
                {
                    perm = tcUserRights.AllowTestCaseExecution(tjeType);
                }
                    
                if (perm != PermissionCheckResult.Success)
                    throw new PermissionException(perm);

                sessionId = tcUserRights != null ? tcUserRights.SessionId : tsUserRights.SessionId;
                userId = tcUserRights != null ? tcUserRights.UserId : tsUserRights.UserId;
            }

            using (var writeScope = new ReadWriteSessionScope())
            {
                var lockingManager = new TestJobExecutionLockingManager();
                
                foreach (var holder in _testJobExecutionIds)
                {
                    // The stored version is compared inside the write scope just before locking.
                    // Example: holders (5, v3) and (6, v4) while execution 6 is at v5 on the
                    // server: the lock for 5 is started, 6 throws, and Commit is never reached.
                    if (TestScenarioDataManager.GetTestJobExecutionVersion(holder.Id) != holder.Version)
                        throw new ObjectModifiedInBetweenException($"The object {holder.Id} has been modified in between");
                    lockingManager.StartEditMode(holder.Id, sessionId, userId);
                }
                
                writeScope.Commit();
            }
        }

        public void CancelTestJobExecutionsEditMode(IList<int> _testJobExecutionIds)
        {
            // Session and user come from the last checked id, as when starting edit mode; they are
            // passed when each edit mode is cancelled.
            string sessionId = null;
            int userId = 0;

            if (_testJobExecutionIds.Count == 0)
                return;

            // Rights are checked for every id before any edit mode is cancelled.
            foreach (var testJobExecutionId in _testJobExecutionIds)
            {
                ServerRightsManager.GetUserRightsForBaseObjectByTestJobExecutionId(testJobExecutionId,
                    out var tcUserRights, out var tsUserRights, out var tjeType);

                PermissionCheckResult perm = PermissionCheckResult.NotPermitted;
                if (tsUserRights != null)
                {
                    perm = tsUserRights.AllowTestScenarioExecution(tjeType);
                }
                else
                {
                    perm = tcUserRights.AllowTestCaseExecution(tjeType);
                }
                    
                if (perm != PermissionCheckResult.Success)
                    throw new PermissionException(perm);

                sessionId = tcUserRights != null ? tcUserRights.SessionId : tsUserRights.SessionId;
                userId = tcUserRights != null ? tcUserRights.UserId : tsUserRights.UserId;
            }

            using (var writeScope = new ReadWriteSessionScope())
            {
                // All cancellations share one scope and one commit, so a throw on any id skips the
                // commit for the whole batch.
                var lockingManager = new TestJobExecutionLockingManager();
                
                foreach (var testJobExecutionId in _testJobExecutionIds)
                {
                    lockingManager.CancelEditMode(testJobExecutionId, sessionId, userId);
                }
                
                writeScope.Commit();
            }
        }

        public void CancelTestScenarioExecutionEditMode(int _testScenarioId, int _testScenarioExecutionId)
        {
            TestJobExecutionLockingManager lockingManager;
            // The scenario rights supply the session and user ids passed when each job execution's
            // edit mode is cancelled.
            var userRights = ServerRightsManager.GetUserRightsForBaseObjectById(_testScenarioId);

            using(var writeScope = new ReadWriteSessionScope())
            {
                // get a list of all test job executions
                IList<TestJobExecutionHeader> tjes = TestScenarioDataManager.GetTestJobExecutionsByTestScenarioExecutionAndDate(_testScenarioId, _testScenarioExecutionId,
                    SqlDateTime.MinValue.Value);

                // Every job execution of the scenario execution is processed, whatever its
                // modification time, because the smallest SqlDateTime is the date bound.
                lockingManager = new TestJobExecutionLockingManager();
                foreach (TestJobExecutionHeader testJob in tjes)
                {
                    lockingManager.CancelEditMode(testJob.Id, userRights.SessionId, userRights.UserId);
                }

                writeScope.Commit();
            }
        }

        public RanorexScriptFile[] GetRanorexScriptFilesContent(string _peRevisionGuid)
        {
            using (new ReadOnlySessionScope())
            {
                // Looked up by revision GUID. Both a missing element and an element of another
                // type become null through the as-cast and are reported as
                // ObjectNotFoundException.
                var pe = TestScenarioDataManager.GetProcessElementByRevisionGuid(_peRevisionGuid, true, false) as RanorexProcessElement;
                if (pe == null)
                    throw new aqua.Exceptions.ObjectNotFoundException();

                // The script collection is copied to an array while the read scope is still open.
                return pe.Scripts.ToArray();
            }
        }

        public SoapUIProcessElementFile[] GetSoapUIScriptFilesContent(string _peRevisionGuid)
        {
            using (new ReadOnlySessionScope())
            {
                // Same lookup as the Ranorex variant; here the element must be a SoapUI element,
                // and its files are copied out.
                var pe = TestScenarioDataManager.GetProcessElementByRevisionGuid(_peRevisionGuid, true, false) as SoapUIProcessElement;
                if (pe == null)
                    throw new aqua.Exceptions.ObjectNotFoundException();

                return pe.Files.ToArray();
            }
        }


        public LongRunningTaskInfo EnqueueAutomatedTestScenarioExecution(EnqueueAutomatedTestScenarioExecutionRequest request)
        {
            // Automated execution rights on the scenario named in the request are required before
            // the execution record is touched.
            var userRights = ServerRightsManager.GetUserRightsForBaseObjectById(request.TestScenarioId);
            PermissionCheckResult perm = userRights.AllowAutomatedTestScenarioExecution();

            if (perm != PermissionCheckResult.Success)
                throw new PermissionException(perm);

            using (var writeScope = new ReadWriteSessionScope())
            {
                // The execution must exist: Session.Get returns null for an unknown id, and the
                // following assignment then throws.
                var testScenarioExecution = writeScope.Session.Get<TestScenarioExecution>(request.TestScenarioExecutionId);
                // The expected job execution count is set to the number of jobs requested, and the
                // task is queued inside the same write scope. The count change is committed after
                // the task manager has accepted the task.
                testScenarioExecution.TJECount = request.TestJobToExecute.Count;
                var ret = ServerLongRunningTaskManager.Execute(new ProcessAutomatedTestScenarioExecutionTask(request, userRights.UserId));
                writeScope.Commit();
                return ret;
            }
        }

        #endregion

        #region Static Members

        #region Logging

        /// <summary>
        /// One logger shared by all instances, used for the debug traces at the start and end of
        /// the scenario reads.
        /// </summary>
        private static readonly ILog _Log = LogManager.GetLogger(typeof (TestScenarioManager));

        #endregion Logging

        #endregion Static Members
    }

    #endregion TestScenarioManager
}
