/*
 * Reads and writes test scenarios, their test jobs and executions, process elements and schedules
 * through NHibernate. Almost every method is static and takes whatever session
 * NHibernateHelper.GetCurrentSession returns, so loaded objects, locks and pending changes belong
 * to the caller's current session and transaction rather than to this class. The few instance
 * members use the three injected managers, and each explicit interface member forwards to the
 * matching static method. Reads combine Criteria, QueryOver, HQL, named queries and raw SQL. Some
 * writes go straight to the tables with SQL updates, and two methods take row locks in a fixed
 * order before execution data is changed.
 */
#region Usings
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using aqua.Dto;
using aqua.Dto.ProcessEngine;
using aqua.Dto.TestCases;
using aqua.Dto.TestData;
using aqua.Dto.TestScenarios;
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using aqua.DataAccess.Util;
using aqua.DI;
using aqua.Utils;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using NHibernate.Transform;
#endregion

namespace aqua.DataAccess
{
    /// <summary>
    /// Implements ITestScenarioDataManager mostly by forwarding to static methods that callers may
    /// also use directly without an instance.
    /// </summary>
    public class TestScenarioDataManager : ITestScenarioDataManager
        {
        /// <summary>
        /// Supplies the test data set infos from which the speed-optimized scenario load builds
        /// each test case's local value sets.
        /// </summary>
        private readonly ITestCaseDataManager _testCaseDataManager;
        /// <summary>
        /// Decides in the speed-optimized load whether the client's copy of a scenario is stale and
        /// how much has to be resent.
        /// </summary>
        private readonly IBaseObjectDataManager _baseObjectDataManager;
        /// <summary>
        /// Used only by SaveTestJobCustomFields, once for each test job of the scenario.
        /// </summary>
        private readonly ITestJobExecutionCustomFieldDataManager _testJobExecutionCustomFieldDataManager;

        /// <summary>
        /// The collaborators are stored as given. The static methods never touch them, so they work
        /// without an instance.
        /// </summary>
        public TestScenarioDataManager(ITestCaseDataManager testCaseDataManager,
            IBaseObjectDataManager baseObjectDataManager, ITestJobExecutionCustomFieldDataManager testJobExecutionCustomFieldDataManager)
        {
            _testCaseDataManager = testCaseDataManager;
            _baseObjectDataManager = baseObjectDataManager;
            _testJobExecutionCustomFieldDataManager = testJobExecutionCustomFieldDataManager;
        }

        /////////////////////////
        // TEST SCENARIO METHODS
        /////////////////////////
        public static TestScenario GetTestScenarioByIdWithoutTestCases(int _testScenarioId)
        {
            // Only Owner is joined eagerly. ScreenShots and the mind maps are initialized
            // separately below, while TestJobs stays lazy, which is why the scenario is loaded
            // without its test cases.
            ISession session = NHibernateHelper.GetCurrentSession();
            TestScenario testScenario = (TestScenario) session.CreateCriteria(typeof (TestScenario))
                .Add(Restrictions.Eq("Id", _testScenarioId))
                .Fetch(SelectMode.Fetch, "Owner")
                .UniqueResult();
            // An unknown id gives null, and the collection initializers are skipped because they
            // would fail on a null scenario.
            if (testScenario != null)
            {
                NHibernateUtil.Initialize(testScenario.ScreenShots);
                // Runs only after the scenario is loaded, because it works on the scenario's mind
                // maps.
                MindMapDataManager.InitializeMindMaps(testScenario);
            }
            return testScenario;
        }

        public static TestScenario GetTestScenarioByIdWithTestCases(int _testScenarioId)
        {
            TestScenario testScenario = null;
            // Loads the scenario in the same way as the method above and then replaces each job's
            // test case with a full load.
            testScenario = TestScenarioDataManager.GetTestScenarioByIdWithoutTestCases(_testScenarioId);
            if (testScenario != null && null != testScenario.TestJobs)
            {
                // Going through TestJobs here loads the lazy collection. This issues one test case
                // query per job, so a scenario with N jobs costs N extra loads, and a case shared
                // by two jobs is fetched twice.
                foreach (TestJob tst in testScenario.TestJobs)
                {
                    // Only the Id of the job's current TestCase reference is read, and the fully
                    // loaded case from TestCaseDataManager replaces it.
                    tst.TestCase = TestCaseDataManager.GetTestCaseById(tst.TestCase.Id, false);
                }
            }
            return testScenario;
        }

        public static void SetHasSchedules(int _testScenarioId, bool _newValue)
        {
            // Raw SQL update that goes straight to the table. A TestScenario already loaded in
            // this session keeps its old HasSchedules value until it is refreshed.
            IQuery query = NHibernateHelper.GetCurrentSession().CreateSQLQuery(
                "update TestScenario set HasSchedules=:hasSchedules where id = :id")
                .SetBoolean("hasSchedules", _newValue)
                .SetInt32("id", _testScenarioId);
            query.ExecuteUpdate();
            // Runs after the update, so the scenario's operation number changes whenever
            // HasSchedules is written, even if the value itself stays the same.
            BaseObjectDataManager.IncreaseBaseObjectOperationNumber(_testScenarioId);
        }

        public TestScenario GetTestScenarioByIdSpeedOptimizedPartiallyFilled(int _testScenarioId,
            ExtendedVersion _clientElementVersion, out TestScenarioDeprecationInfo _clientElementDeprecationInfo,
            int _userId)
        {
            // Has three outcomes, chosen by comparing the client's version. A structural change
            // reloads the whole scenario. A change in execution data alone returns a thin scenario
            // carrying only version and last-execution data. An up-to-date client gets null with
            // deprecation OK.
            ISession session = NHibernateHelper.GetCurrentSession();
            TestScenario testScenario = null;

            bool stillExists;
            // The two reload checks differ only in their boolean argument and are tried in this
            // order. The first branch sets no return value and falls through to the full load
            // below.
            if (_baseObjectDataManager.NeedsBaseObjectReload(_testScenarioId, _clientElementVersion, false, out stillExists))
            {
                _clientElementDeprecationInfo = TestScenarioDeprecationInfo.Structure;
            }
            else if (_baseObjectDataManager.NeedsBaseObjectReload(_testScenarioId, _clientElementVersion, true, out stillExists))
            {
                _clientElementDeprecationInfo = TestScenarioDeprecationInfo.LastExecution;
                // The stub carries only the Id and the base-object version data applied below. The
                // client is expected to merge the last-execution fields into the copy it already
                // holds.
                testScenario = new TestScenario
                               {Id = _testScenarioId};
                BaseObjectDataManager.GetBaseObjectVersion(_testScenarioId).ApplyToBaseObject(testScenario);
                TestScenarioLastExecutionInfo lastExecutionInfo =
                    GetTestScenarioLastExecutionInfoByTestScenarioId(_testScenarioId);
                // Only last-execution fields reach the stub, so every other property keeps its
                // default value.
                testScenario.MergeLastExecutionInfo(lastExecutionInfo);
                return testScenario;
            }
            else
            {
                _clientElementDeprecationInfo = TestScenarioDeprecationInfo.OK;
                // Null together with OK tells the caller that the client's copy needs no update.
                return null;
            }


            // Full load, reached only through the Structure branch. It uses the same Owner fetch
            // as GetTestScenarioByIdWithoutTestCases.
            testScenario = (TestScenario) session.CreateCriteria(typeof (TestScenario))
                .Add(Restrictions.Eq("Id", _testScenarioId))
                .Fetch(SelectMode.Fetch, "Owner")
                .UniqueResult();
            if (testScenario != null)
            {
                // Test cases are not loaded as entities. One SQL query reads just the columns the
                // client needs, and each job gets a stub built from them.
                if (null != testScenario.TestJobs)
                {
                    IList<int> testCaseIds = new List<int>(testScenario.TestJobs.Count);
                    foreach (TestJob testJob in testScenario.TestJobs)
                    {
                        testCaseIds.Add(testJob.TestCaseId);
                    }

                    StringBuilder sqlBuilder = new StringBuilder();
                    // The subselect limits the rows to cases referenced by this scenario's jobs.
                    // The scenario id is an int formatted into the text, so only digits and a
                    // possible minus sign reach the SQL.
                    sqlBuilder.AppendFormat(
                        " select bo.Id, bo.Name, bo.Version, bo.OperationNumber, bo.ProjectId, bo.ProjectFolderId, bo.InRecycleBin, bo.Archived, tc.RequiredAgents, tc.SupportsAutomaticExecution ");
                    sqlBuilder.AppendFormat(
                        " from TestCase tc inner join BaseObject bo on tc.Id=bo.Id ");
                    sqlBuilder.AppendFormat(
                        " where tc.Id in (select TestCase_Id from TestJob where TestScenario_Id={0})", _testScenarioId);

                    //CULTURE INSENSITIVE
                    ISQLQuery sqlQuery = session.CreateSQLQuery(sqlBuilder.ToString());
                    // Each AddScalar fixes the type of one column. The casts below read the
                    // columns by position in this exact order, so a change in either list must be
                    // matched in the other.
                    IList testCasesFullData =
                        sqlQuery.AddScalar("Id", NHibernateUtil.Int32)
                            .AddScalar("Name", NHibernateUtil.String)
                            .AddScalar("Version", NHibernateUtil.Int32)
                            .AddScalar("OperationNumber", NHibernateUtil.Int32)
                            .AddScalar("ProjectId", NHibernateUtil.Int32)
                            .AddScalar("ProjectFolderId", NHibernateUtil.Int32)
                            .AddScalar("InRecycleBin", NHibernateUtil.Boolean)
                            .AddScalar("Archived", NHibernateUtil.Boolean)
                            .AddScalar("RequiredAgents", NHibernateUtil.String)
                            .AddScalar("SupportsAutomaticExecution", NHibernateUtil.Enum(typeof(AutomaticExecutionSupport)))
                            .List();

                    IDictionary<int, TestCase> testCases = new Dictionary<int, TestCase>();
                    foreach (IList resultSetLine in testCasesFullData)
                    {
                        int tcId = (int) resultSetLine[0];
                        string tcName = (string) resultSetLine[1];
                        int tcVersion = (int) resultSetLine[2];
                        // OperationNumber is the only column read as nullable. A database null
                        // becomes 0 when it is copied onto the TestCase.
                        int? tcOpNo = (int?) resultSetLine[3];
                        int tcProjId = (int) resultSetLine[4];
                        int tcProjFolderId = (int) resultSetLine[5];
                        bool tcInRecyclebin = (bool) resultSetLine[6];
                        bool tcArchived = (bool) resultSetLine[7];
                        string tcRequiredAgents = (string) resultSetLine[8];
                        AutomaticExecutionSupport tcSupportsAutomaticExecution = (AutomaticExecutionSupport) resultSetLine[9];

                        // Guards against the same case id showing up more than once in the result,
                        // so each test case object is built only once.
                        if (!testCases.ContainsKey(tcId))
                        {
                            TestCase tc = new TestCase();
                            tc.Id = tcId;
                            tc.Name = tcName;
                            tc.Version = tcVersion;
                            tc.OperationNumber = tcOpNo.GetValueOrDefault();
                            tc.ProjectId = tcProjId;
                            tc.ProjectFolderId = tcProjFolderId;
                            tc.InRecycleBin = tcInRecyclebin;
                            tc.Archived = tcArchived;
                            tc.RequiredAgents = tcRequiredAgents;
                            tc.SupportsAutomaticExecution = tcSupportsAutomaticExecution;
                            testCases.Add(tc.Id, tc);
                        }
                    }

                    // Distinct ids keep a case that is shared by several jobs from being requested
                    // twice. The result maps test case id to its local value sets.
                    IDictionary<int, IList<TestDataValueSet>> localValueSetsByTestCaseId = TestCaseVariablesUtils
                        .GetLocalValueSetsFromDataSetsInfo(
                            _testCaseDataManager.GetTestDataSetsInfos(
                                testScenario.TestJobs.Select(tj => tj.TestCaseId).Distinct().ToList()));

                    // Jobs that share a test case share one stub object. For example, jobs A and B
                    // both on case 12 end up with the same TestCaseStub instance.
                    IDictionary<int, TestCaseStub> testCaseStubs = new Dictionary<int, TestCaseStub>();
                    foreach (TestJob testJob in testScenario.TestJobs)
                    {
                        // Both indexers throw KeyNotFoundException when a job's case id is missing
                        // from the SQL result or from the value-set map. Every referenced case
                        // must therefore be returned by both lookups.
                        TestCase tc = testCases[testJob.TestCaseId];
                        if (!testCaseStubs.ContainsKey(tc.Id))
                        {
                            TestCaseStub tcStub = new TestCaseStub(tc, localValueSetsByTestCaseId[tc.Id]);
                            testCaseStubs.Add(tc.Id, tcStub);
                        }
                        // The job's TestCase is set to null after the stub is set, so the returned
                        // job carries only the light stub and no lazy entity reference.
                        testJob.TestCase = null;
                        testJob.TestCaseStub = testCaseStubs[tc.Id];
                    }
                }

                // The remaining collections and extras are loaded here for any scenario that was
                // found, whether or not it had jobs.
                NHibernateUtil.Initialize(testScenario.ScreenShots);
                NHibernateUtil.Initialize(testScenario.Schedules);
                MindMapDataManager.InitializeMindMaps(testScenario);
                // Notification data depends on the requesting user, which is the only use of
                // _userId.
                NotificationDataManager.FetchNotificationInfo(testScenario, _userId);
                SynchronizationDataManager.FillSyncStatusForItem(testScenario);
            }
            return testScenario;
        }

        /// <summary>
        /// Returns the Id of the testJobExecution which has a status, which indicats any active execution.
        /// Otherwise null is returned.
        /// </summary>
        /// <param name="_scenarioId"></param>
        /// <returns></returns>
        public static int? AnyActiveTestScenarioExecutions(int _scenarioId)
        {
            // The named query returns id and status pairs. Each row is checked in the order the
            // query returns them, and the first row in an active state wins.
            IQuery query = NHibernateHelper.GetCurrentSession()
                .GetNamedQuery("GetTestJobExecutionIdStatusByTestScenario");
            query.SetInt32("id", _scenarioId);
            foreach (object[] resultRow in query.List())
            {
                int tjeId = (int) resultRow[0];
                TestJobExecutionStatus tjeStatus = (TestJobExecutionStatus) resultRow[1];
                switch (tjeStatus)
                {
                    // NotRun counts as active here, unlike in AnyRunningExecutionsInTSE, which
                    // leaves NotRun out.
                    case TestJobExecutionStatus.Running:
                    case TestJobExecutionStatus.MustBeCanceled:
                    case TestJobExecutionStatus.NotRun:
                    case TestJobExecutionStatus.RunPaused:
                        return tjeId;
                    default:
                        break;
                    
                }


            }
            // Reached when no execution is found or none is in one of the four active states.
            return null;
        }

        public static ProcessElementExecution GetProcessElementExecutionByProcessElementAndStepExecution(ProcessElement _bb,
            TestStepExecution _atse, bool _initializeFully)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // The match is on both the process element and the step execution. UniqueResult throws
            // if more than one row matches the pair, and returns null when none does.
            ProcessElementExecution bbe = (ProcessElementExecution) session
                .CreateCriteria(typeof (ProcessElementExecution))
                .Add(Restrictions.Eq("ProcessingElement", _bb))
                .Add(Restrictions.Eq("TestStepExecution", _atse))
                .UniqueResult();
            // Full initialization runs only on a found execution and only when the caller asks for
            // it.
            if (bbe != null && _initializeFully)
            {
                bbe.FullyInitialize();
            }
            return bbe;
        }

        /// <summary>
        /// Note that <paramref name="_initializeFully"/> will overwrite <paramref name="_lock"/>
        /// An explicit lock request by _lock will only be effective if _initializeFully is false
        /// 
        ///     The finer the control over SQL queries and their outcomes the better.
        /// 
        /// - NHibernate will only NOT issue a query once the object to load has been fetched and "registered" in the current session.
        ///   Thus, an object is only fetched from DB once, unless it needs to be fetched for locking purpose.
        ///   -- from my experience this is mainly because an object can only live once in a session, which is uniquly identified.
        /// 
        /// - by advising NHibernate to apply locking, it issues an SQL query with a lock.
        /// 
        /// </summary>
        /// <param name="_id">id of PEE to fetch</param>
        /// <param name="_initializeFully">if true, will initialize process graph and add/remove/ modifier execution information</param>
        /// <param name="_lock">if true and _initializeFully is false, the PEE will be queried in a "lock" mode preventing concurrent modifications from other processes.
        /// This could result in a lockwait scenario; but in expection locks are hold all during command plugins</param>
        /// <returns></returns>
        public static ProcessElementExecution GetProcessElementExecution(int _id, bool _initializeFully, bool _lock)
        {
            // A plain load by Id, optionally with row locks and a full initialization afterwards.
            ICriteria criteria = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(ProcessElementExecution))
                .Add(Restrictions.Eq("Id", _id));
            if (_lock)
            {
                // LockMode.Upgrade locks the execution row for update. The alias joins
                // TestStepExecution so that its row is locked in the same query. An execution
                // without a step row is then not returned, because the alias join is inner.
                criteria.SetLockMode(LockMode.Upgrade)
                    .CreateAlias("TestStepExecution", "TestStepExecution")
                    .SetLockMode("TestStepExecution", LockMode.Upgrade);
            }
            // When the execution already sits in the session and no lock is asked for, NHibernate
            // may hand back the cached instance.
            ProcessElementExecution bbe = criteria.UniqueResult<ProcessElementExecution>();
            if (bbe != null && _initializeFully)
            {
                // Runs whatever _lock was. When the execution was locked, its locks are already
                // held by now.
                bbe.FullyInitialize();
            }
            return bbe;
        }

        public static ProcessElement GetProcessElementById(int _processElementId, bool _fetchLazyCollections, bool _duringExecution)
        {
            // Returns null for an unknown id before any initialization is tried.
            ProcessElement pe =
                (ProcessElement) NHibernateHelper.GetCurrentSession()
                    .CreateCriteria(typeof (ProcessElement))
                    .Add(Restrictions.Eq("Id", _processElementId))
                    .UniqueResult();
            if (pe == null)
            {
                return null;
            }
            if (_fetchLazyCollections)
            {
                // _duringExecution picks the lighter initialization that execution needs. It is
                // ignored unless _fetchLazyCollections is true.
                if(_duringExecution)
                {
                    pe.InitializeForExecution();
                }
                else
                {
                    pe.InitializeFully();
                }
            }
            return pe;
        }

        public static ProcessElement GetProcessElementByRevisionGuid(string _peRevisionGuid, bool _fetchLazyCollections, bool _duringExecution)
        {
            // Several elements can share one RevisionGuid. Sorting by Id descending makes the
            // first row the one with the highest Id.
            var list = (IList<ProcessElement>)NHibernateHelper.GetCurrentSession()
                .CreateCriteria(typeof(ProcessElement))
                .Add(Restrictions.Eq("RevisionGuid", _peRevisionGuid))
                .AddOrder(Order.Desc("Id"))
                .List<ProcessElement>();
            // No match gives null. The check on null is there for safety, because List normally
            // returns an empty list.
            if (list == null || list.Count == 0)
            {
                return null;
            }
            // Only the element with the highest Id is initialized and returned. The other matches
            // are loaded but not used.
            ProcessElement pe = list.First();
            if (_fetchLazyCollections)
            {
                if(_duringExecution)
                {
                    pe.InitializeForExecution();
                }
                else
                {
                    pe.InitializeFully();
                }
            }
            return pe;
        }

        public static TestJobExecution GetTestJobExecutionById(int _testJobExecutionId, bool _fetchEagerly,
            bool _fetchProcessElementsLazyCollections)
        {
            // Same as the four-argument overload without a database lock.
            return GetTestJobExecutionById(_testJobExecutionId, _fetchEagerly, _fetchProcessElementsLazyCollections, false);
        }

        /// <summary>
        /// NOTE! _acquireDbLock can raise LockHeldException. This must be handled by the caller
        /// </summary>
        /// <param name="_testJobExecutionId"></param>
        /// <param name="_fetchEagerly"></param>
        /// <param name="_fetchProcessElementsLazyCollections"></param>
        /// <param name="_acquireDbLock"></param>
        /// <returns></returns>
        public static TestJobExecution GetTestJobExecutionById(int _testJobExecutionId, bool _fetchEagerly,
            bool _fetchProcessElementsLazyCollections, bool _acquireDbLock)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // One flag controls all six associations. With _fetchEagerly they are joined into the
            // single query, and otherwise SelectMode.Skip leaves them lazy.
            ICriteria crit = session.CreateCriteria(typeof(TestJobExecution))
                .Add(Restrictions.Eq("Id", _testJobExecutionId))
                .Fetch(_fetchEagerly ? SelectMode.Fetch : SelectMode.Skip, "ExecutedTestSteps")
                .Fetch(_fetchEagerly ? SelectMode.Fetch : SelectMode.Skip, "TestCase")
                .Fetch(_fetchEagerly ? SelectMode.Fetch : SelectMode.Skip, "TestScenario")
                .Fetch(_fetchEagerly ? SelectMode.Fetch : SelectMode.Skip, "Tester")
                .Fetch(_fetchEagerly ? SelectMode.Fetch : SelectMode.Skip, "LastEditor")
                .Fetch(_fetchEagerly ? SelectMode.Fetch : SelectMode.Skip, "TestScenarioExecution");
            if(_acquireDbLock)
            {
                // Takes an update lock on the execution row. Other transactions that lock the same
                // row wait until this transaction ends.
                crit.SetLockMode(LockMode.Upgrade);
            }
            TestJobExecution testJobExecution = crit.UniqueResult<TestJobExecution>();

            // Full initialization happens only for automated executions and only on an eager
            // fetch.
            if (testJobExecution != null && testJobExecution is AutomatedTestJobExecution && _fetchEagerly)
            {
                (testJobExecution as AutomatedTestJobExecution).FullyInitialize();
            }

            // This block runs whatever _fetchEagerly was. On a lazy load, going through
            // ExecutedTestSteps loads that collection first. Only automated steps that have a
            // BuildingBlock are initialized.
            if (_fetchProcessElementsLazyCollections && testJobExecution != null && null != testJobExecution.ExecutedTestSteps
                && testJobExecution.ExecutedTestSteps.Count > 0)
            {
                foreach (TestStepExecution tse in testJobExecution.ExecutedTestSteps)
                {
                    if (tse is AutomatedTestStepExecution)
                    {
                        AutomatedTestStepExecution atse = tse as AutomatedTestStepExecution;
                        if (atse.BuildingBlock != null)
                        {
                            atse.BuildingBlock.InitializeFully();
                        }
                    }
                }
            }
            return testJobExecution;
        }

        TestJobExecution ITestScenarioDataManager.GetTestJobExecutionById(int _testJobExecutionId, bool _fetchEagerly,
                                                     bool _fetchProcessElementsLazyCollections, bool _acquireDbLock)
        {
            // Explicit interface member that lets injected callers reach the static overload.
            return TestScenarioDataManager.GetTestJobExecutionById(_testJobExecutionId, _fetchEagerly, _fetchProcessElementsLazyCollections, _acquireDbLock);
        }

        /// <summary>
        /// 
        /// NOTE! This MUST ONLY be used during command execution, and it depends
        /// on aquaTestClient NOT fetching an updated version of the command after GetTestJobExecutionById
        /// and calling TakeResult/ TakeOverResult.
        /// 
        /// This is in contradiction to the Unit Test Flow, where the TJE is fetched multiple times afterwards and
        /// one passes once there is no more TSE in it.
        /// 
        /// Will return zero, if the TJE could not be found.
        /// </summary>
        /// <param name="_testJobExecutionId"></param>
        /// <returns></returns>
        public static int GetTestJobExecutionVersion(int _testJobExecutionId)
        {
            // Reads only the Version column and does not load the execution as an entity.
            IQuery query = NHibernateHelper.GetCurrentSession()
                .CreateQuery("select testJobExecution.Version from TestJobExecution testJobExecution where testJobExecution.Id=:testJobExecutionId");
            query.SetInt32("testJobExecutionId", _testJobExecutionId);
            int? result = query.UniqueResult<int?>();
            // A missing execution gives null, which becomes 0. Callers cannot tell a missing row
            // from one whose version is 0.
            return result ?? 0;
        }

        public static bool IsTestJobExecutionFinalized(int _testJobExecutionId)
        {
            // Reads only the IsFinalized flag, without loading the execution.
            IQuery query = NHibernateHelper.GetCurrentSession()
                .CreateQuery("select testJobExecution.IsFinalized from TestJobExecution testJobExecution where testJobExecution.Id=:testJobExecutionId");
            query.SetInt32("testJobExecutionId", _testJobExecutionId);
            return query.UniqueResult<bool>();
        }

        public static IList<TestJobExecutionHeader> GetNotRunTJEByTSEWithoutRunDependencies(int _tsId, int _tsExecutionId,
            int? _limit)
        {
            // The StopwatchBlock wraps the query so that the time it takes is logged through _Log.
            using (new StopwatchBlock(_Log, "GetNotRunTJEByTSEWithoutRunDependencies "))
            {
                // Picks NotRun executions of one scenario run that have no RunDependency set, in
                // ascending IndexForRun order, so the next executions to start come first.
                ICriteria criteria = NHibernateHelper.GetCurrentSession()
                    .CreateCriteria<TestJobExecutionHeader>()
                    .Add(Restrictions.Eq("TestScenario.Id", _tsId))
                    .Add(Restrictions.Eq("TestScenarioExecution.Id", _tsExecutionId))
                    .Add(Restrictions.Eq("Status", TestJobExecutionStatus.NotRun))
                    .Add(Restrictions.IsNull("RunDependency"))
                    .AddOrder(Order.Asc("IndexForRun"));

                // A null _limit returns every match, and a value returns at most that many rows
                // taken from the front of the order.
                if (_limit != null)
                {
                    criteria.SetMaxResults(_limit.Value);
                }
                return criteria.List<TestJobExecutionHeader>();
            }
        }

        public static int CountNotRunExecutionsInTSE(int _tsExecutionId)
        {
            using (new StopwatchBlock(_Log, "CountNotRunExecutionsInTSE "))
            {
                // Counts the NotRun executions of one scenario run. The cast takes the single row
                // of the projection as an int.
                return (int)NHibernateHelper.GetCurrentSession()
                    .CreateCriteria(typeof(TestJobExecutionHeader))
                    .Add(Restrictions.Eq("TestScenarioExecution.Id", _tsExecutionId))
                    .Add(Restrictions.Eq("Status", TestJobExecutionStatus.NotRun))
                    .SetProjection(Projections.Count("Id"))
                    .List()[0];
            }
        }

        /// <summary>
        /// Returns all TJEs of the passed TS and TSE which are younger than the _formDate.
        /// </summary>
        /// <param name="_tsId">Id of the TestScenario</param>
        /// <param name="_tsExecutionId">Id of the TestScenarioExecution</param>
        /// <param name="_fromDate">DateTime</param>
        /// <returns></returns>
        public static IList<TestJobExecutionHeader> GetTestJobExecutionsByTestScenarioExecutionAndDate(int _tsId,
                                                                                                       int _tsExecutionId,
                                                                                                       DateTime _fromDate)
        {
            using (new StopwatchBlock(_Log, "GetTestJobExecutionsByTestScenarioExecutionAndDate "))
            {
                // LastModified must be strictly later than _fromDate, so a row stamped at exactly
                // _fromDate is left out. Rows come oldest change first.
                return NHibernateHelper.GetCurrentSession()
                   .CreateCriteria<TestJobExecutionHeader>()
                   .Add(Restrictions.Eq("TestScenario.Id", _tsId))
                   .Add(Restrictions.Eq("TestScenarioExecution.Id", _tsExecutionId))
                   .Add(Restrictions.Gt("LastModified", _fromDate))
                   .AddOrder(Order.Asc("LastModified"))
                   .List<TestJobExecutionHeader>();
            }
        }

        public static TestJobExecutionHeader GetTestJobExecutionHeader(int _tjeId)
        {
            // UniqueResult gives null for an unknown id.
            return NHibernateHelper.GetCurrentSession()
                   .CreateCriteria<TestJobExecutionHeader>()
                   .Add(Restrictions.Eq("Id", _tjeId))
                   .UniqueResult<TestJobExecutionHeader>();
        }

        public static IList<TestScenarioExecution> GetTestScenarioExecutionsByTestScenario(int _tsId)
        {
            // All executions of the scenario, ordered by LastModified from earliest to latest.
            return NHibernateHelper.GetCurrentSession()
                   .CreateCriteria<TestScenarioExecution>()
                   .Add(Restrictions.Eq("TestScenarioId", _tsId))
                   .AddOrder(Order.Asc("LastModified"))
                   .List<TestScenarioExecution>();
        }

        public static TestScenarioExecution GetTestScenarioExecutionByGuid(Guid _guid)
        {
            // Lookup by Guid, returning null when nothing matches.
            return NHibernateHelper.GetCurrentSession()
                   .CreateCriteria<TestScenarioExecution>()
                   .Add(Restrictions.Eq("Guid", _guid))
                   .UniqueResult<TestScenarioExecution>();
        }

        TestScenarioExecution ITestScenarioDataManager.GetTestScenarioExecutionByGuid(Guid _guid)
        {
            // Explicit interface member that forwards to the static lookup.
            return TestScenarioDataManager.GetTestScenarioExecutionByGuid(_guid);
        }

        /// <summary>
        /// Returns all TJEs of the passed TC which are younger than the _formDate.
        /// </summary>
        /// <param name="_tcId">Id of the TestCase</param>
        /// <param name="_fromDate">DateTime</param>
        /// <param name="_ExcludeIrrelevantExecutions">true, if irrelevant TJEs should be excluded</param>
        /// <returns></returns>
        public static IList<TestJobExecutionHeader> GetTestJobExecutionsByTestCaseAndDate(int _tcId, DateTime _fromDate,
            bool _ExcludeIrrelevantExecutions = false)
        {
            // Strictly after _fromDate. Results are sorted by Id descending rather than by date,
            // so the highest ids come first.
            var query = NHibernateHelper.GetCurrentSession()
                .QueryOver<TestJobExecutionHeader>()
                .Where(tje => tje.TestCase.Id == _tcId)
                .Where(tje => tje.LastModified > _fromDate);
            // The Where call changes the QueryOver it is called on, so its return value can be
            // ignored.
            if (_ExcludeIrrelevantExecutions)
            {
                query.Where(tje => !tje.Irrelevant);
            }
            return query.OrderBy(tje => tje.Id).Desc.List<TestJobExecutionHeader>();
        }

        /// <summary>
        /// Returns the latest TJEs of the passed TC which are older than the _formDate.
        /// </summary>
        /// <param name="_tcId">Id of the TestCase</param>
        /// <param name="_toDate">DateTime</param>
        /// <param name="_maxNumber">Maximum number of TJEs</param>
        /// <param name="_ExcludeIrrelevantExecutions">true, if irrelevant TJEs should be excluded</param>
        /// <returns></returns>
        public static IList<TestJobExecutionHeader> GetTestJobExecutionsByTestCaseAndDateOlder(int _tcId, DateTime _toDate,
            int _maxNumber, bool _ExcludeIrrelevantExecutions = false)
        {
            // Strictly before _toDate. Sorting by Id descending and then taking _maxNumber rows
            // keeps the matches with the highest ids, not those nearest in time.
            var query = NHibernateHelper.GetCurrentSession()
                .QueryOver<TestJobExecutionHeader>()
                .Where(tje => tje.TestCase.Id == _tcId)
                .Where(tje => tje.LastModified < _toDate);
            // Adds the Irrelevant filter to the same query object as in the method above.
            if (_ExcludeIrrelevantExecutions)
            {
                query.Where(tje => !tje.Irrelevant);
            }
            return query.OrderBy(tje => tje.Id).Desc.Take(_maxNumber).List<TestJobExecutionHeader>();
        }

        public static int GetTestJobExecutionsCountByTestCase(int _tcId)
        {
            // Counts full TestJobExecution rows of a test case and loads no executions.
            return (int)NHibernateHelper.GetCurrentSession()
                .CreateCriteria<TestJobExecution>()
                .Add(Restrictions.Eq("TestCase.Id", _tcId))
                .SetProjection(Projections.Count(Projections.Id()))
                .UniqueResult();
        }

        public static int GetTestJobExecutionsCountByTestScenarioExecutionId(int _tseId)
        {
            // Same count, grouped by the scenario execution.
            return (int)NHibernateHelper.GetCurrentSession()
                .CreateCriteria<TestJobExecution>()
                .Add(Restrictions.Eq("TestScenarioExecution.Id", _tseId))
                .SetProjection(Projections.Count(Projections.Id()))
                .UniqueResult();
        }

        public static int GetTestJobExecutionsCountByTestCaseAndLastModifiedDate(int _tcId, DateTime _lastModified)
        {
            // Counts a test case's executions changed strictly after _lastModified.
            return (int)NHibernateHelper.GetCurrentSession()
                .CreateCriteria<TestJobExecution>()
                .Add(Restrictions.Eq("TestCase.Id", _tcId))
                .Add(Restrictions.Gt("LastModified", _lastModified))
                .SetProjection(Projections.Count(Projections.Id()))
                .UniqueResult();
        }

        public static IDictionary<int, IDictionary<TestJobExecutionStatus, int>>
            GetTestScenarioExecutionsAggregatedStatistics(int _testScenarioId)
        {
            // The map goes from scenario execution id to a count for each status. Statuses with no
            // rows are absent rather than stored as 0.
            IDictionary<int, IDictionary<TestJobExecutionStatus, int>> ret =
                new Dictionary<int, IDictionary<TestJobExecutionStatus, int>>();
            using (new StopwatchBlock(_Log,
                "GetTestScenarioExecutionsAggregatedStatistics _testScenarioId: " + _testScenarioId))
            {
                ISession session = NHibernateHelper.GetCurrentSession();
                // The implicit join in the where clause drops scenario executions that have no
                // header rows, so they get no entry. The grouping gives one row for each execution
                // and status.
                string queryString = "select tse.Id, tjeh.Status, count(tjeh) "
                                       + "from TestScenarioExecution tse, TestJobExecutionHeader tjeh "
                                       + " where tjeh.TestScenarioExecution.Id = tse.Id "
                                       + "and tse.TestScenarioId = :testScenarioId "
                                       + " group by tse.Id, tjeh.Status order by tse.Id";
                IQuery query = session.CreateQuery(queryString);
                query.SetInt32("testScenarioId", _testScenarioId);

                var result = query.List<object[]>();

                foreach (object[] tuple in result)
                {
                    // For example, an execution 7 with three Passed rows and one Failed row gives
                    // the rows (7, Passed, 3) and (7, Failed, 1), and these become ret[7] =
                    // {Passed: 3, Failed: 1}.
                    int tseId = (int) tuple[0];
                    TestJobExecutionStatus status = (TestJobExecutionStatus) tuple[1];
                    // HQL count returns a long. It is narrowed to int when it is stored below.
                    long count = (long) tuple[2];
                    if (!ret.ContainsKey(tseId))
                    {
                        ret[tseId] = new Dictionary<TestJobExecutionStatus, int>();
                    }
                    ret[tseId][status] = (int) count;
                }
                return ret;
            }
        }

        ///////////////////////////
        // TEST SCENARIO SCHEDULES
        ///////////////////////////
        public static void CalculateHasScenarioSchedules(int _testScenarioId)
        {
            // The named query returns a long count of the scenario's active schedules, which the
            // cast relies on.
            long count = (long) NHibernateHelper.GetCurrentSession()
                .GetNamedQuery("ActiveSchedulesForScenario")
                .SetParameter("scenarioId", _testScenarioId)
                .UniqueResult();
            // The stored flag is true only when at least one active schedule exists, and writing
            // it also changes the operation number through SetHasSchedules.
            SetHasSchedules(_testScenarioId, count > 0);
        }

        public static TestScenarioSchedule GetTestScenarioScheduleById(int _id)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // A Criteria lookup by Id that gives null when the schedule does not exist.
            TestScenarioSchedule tsSched =
                (TestScenarioSchedule)
                    session.CreateCriteria(typeof (TestScenarioSchedule))
                        .Add(Restrictions.Eq("Id", _id))
                        .UniqueResult();
            return tsSched;
        }

        public static void DeleteTestScenarioScheduleById(int _id)
        {
            TestScenarioSchedule tsSched = TestScenarioDataManager.GetTestScenarioScheduleById(_id);
            // An unknown id is ignored, so the call does nothing instead of failing.
            if (tsSched != null)
            {
                // Delete only queues the removal in the session. The row is removed when the
                // session flushes.
                NHibernateHelper.GetCurrentSession().Delete(tsSched);
            }
        }

        public static void DeleteTestScenarioSchedules(int _testScenarioId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // Loads every schedule of the scenario so that each one is deleted as an entity, which
            // lets NHibernate apply its mapping rules to each delete.
            IList tsScheds = session.CreateCriteria(typeof (TestScenarioSchedule))
                .Add(Restrictions.Eq("TestScenario.Id", _testScenarioId))
                .List();
            foreach (TestScenarioSchedule tsSched in tsScheds)
            {
                session.Delete(tsSched);
            }
        }

        /// <summary>
        /// Returns every process element execution of the given test job execution.
        /// </summary>
        public static IList<ProcessElementExecution> GetProcessElementExecutions(AutomatedTestJobExecution _tje,
            bool _initializeFully)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            IList<ProcessElementExecution> bbes =
                (IList<ProcessElementExecution>) session.CreateCriteria(typeof (ProcessElementExecution))
                    .Add(Restrictions.Eq("TestJobExecution", _tje))
                    .List<ProcessElementExecution>();
            // Each execution is initialized one by one, so the number of extra loads grows with
            // the size of the list.
            if (_initializeFully && bbes != null)
            {
                foreach (ProcessElementExecution bbe in bbes)
                {
                    bbe.FullyInitialize();
                }
            }
            return bbes;
        }

        //expensive operation, ise with care
        public static ProcessBuildingBlock CreateAndSaveHistorizedBuildingBlock(ProcessBuildingBlock _origPBB)
        {
            //if building block was dereferenced -> null
            var session = NHibernateHelper.GetCurrentSession();
            // A null block gives null and saves nothing.
            if (_origPBB != null)
            {
                // The copy is built with the current session, which the copy code can use for its
                // own loads.
                ProcessBuildingBlock histPBB = (ProcessBuildingBlock)_origPBB.CreateHistorizedCopy(session);
                //historized PBB will be evaluated before save 
                histPBB.BeforeSave(session);
                // BeforeSave has to run before SaveOrUpdate so that the copy is prepared when it
                // is persisted.
                session.SaveOrUpdate(histPBB);
                return histPBB;
            }
            return null;
        }

        public static bool IsAnyProcessElementExecutionReferencesBuildingBlock(ProcessBuildingBlock _pbb)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // Counts the executions that reference the block and loads none of them.
            IList result = session
                .CreateCriteria(typeof (ProcessElementExecution))
                .Add(Restrictions.Eq("ProcessingElement", _pbb))
                .SetProjection(Projections.Count("Id"))
                .List();
            // The count is read from the single projection row as an int, and any count above zero
            // means the block is in use.
            return ((int) result[0]) > 0;
        }

        /// <summary>
        /// calculate the status of the test scenario execution depending on the status of the containing TestJobExecutions
        /// </summary>
        /// <param name="_testScenarioExecutionId"></param>
        /// <returns></returns>
        public static TestJobExecutionStatus GetStatusOfTestScenarioExecution(int _testScenarioExecutionId)
        {
            // Despite its name this string is raw SQL, run with a positional parameter. Each
            // execution of the scenario run contributes one status.
            ISession session = NHibernateHelper.GetCurrentSession();
            string hqlQuery = "SELECT Status FROM TestJobExecution WHERE TestScenarioExecutionId=?";
            IList<TestJobExecutionStatus> statusList = session
                .CreateSQLQuery(hqlQuery)
                .AddScalar("Status", NHibernateUtil.Enum(typeof (TestJobExecutionStatus)))
                .SetParameter(0, _testScenarioExecutionId)
                .List<TestJobExecutionStatus>();

            // The checks run in a fixed order and the first match wins. All on an empty list is
            // true, so a run with no executions counts as NotRun.
            if (statusList.All(s => s == TestJobExecutionStatus.NotRun))
            {
                return TestJobExecutionStatus.NotRun;
            }

            // Only paused and not-yet-run executions, with at least one paused (the case of all
            // NotRun was handled above). For example, {NotRun, RunPaused} gives RunPaused.
            if (statusList.All(s => s == TestJobExecutionStatus.RunPaused || s == TestJobExecutionStatus.NotRun))
            {
                return TestJobExecutionStatus.RunPaused;
            }

            // Any cancel request wins over running work. {Canceled, Running} gives MustBeCanceled.
            if (statusList.Any(s => s == TestJobExecutionStatus.Canceled || s == TestJobExecutionStatus.MustBeCanceled))
            {
                return TestJobExecutionStatus.MustBeCanceled;
            }

            // Any work that is unfinished or not started keeps the whole run Running. For example,
            // {NotRun, Passed} gives Running.
            if (statusList.Any(
                s =>
                    s == TestJobExecutionStatus.NotRun || s == TestJobExecutionStatus.Running ||
                    s == TestJobExecutionStatus.RunPaused))
            {
                return TestJobExecutionStatus.Running;
            }

            // From here on every execution is finished. The order is Error, then
            // EscalateToProblemFlow, then Failed, so {Passed, Failed, Error} gives Error.
            if (statusList.Any(s => s == TestJobExecutionStatus.Error))
                return TestJobExecutionStatus.Error;

            if (statusList.Any(s => s == TestJobExecutionStatus.EscalateToProblemFlow))
            {
                return TestJobExecutionStatus.EscalateToProblemFlow;
            }

            if (statusList.Any(s => s == TestJobExecutionStatus.Failed))
            {
                return TestJobExecutionStatus.Failed;
            }

            // Passed needs at least one Passed and nothing other than Passed or Disregarded.
            // {Passed, Disregarded} gives Passed.
            if (statusList.Any(s => s == TestJobExecutionStatus.Passed))
            {
                if (statusList.All(s => s == TestJobExecutionStatus.Passed || s == TestJobExecutionStatus.Disregarded))
                {
                    return TestJobExecutionStatus.Passed;
                }
            }

            // Only Disregarded executions remain, since the empty list was already handled as
            // NotRun.
            if (statusList.All(s => s == TestJobExecutionStatus.Disregarded))
            {
                return TestJobExecutionStatus.Disregarded;
            }

            // Any mix that no check above matches ends here as MustBeCanceled.
            return TestJobExecutionStatus.MustBeCanceled;
        }

        /// <summary>
        /// returns true if all test job executions in scenario are finished
        /// </summary>
        /// <param name="_testScenarioExecutionId"></param>
        /// <returns></returns>
        public static bool IsTestScenarioExecutionFinished(int _testScenarioExecutionId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // Raw SQL like that of GetStatusOfTestScenarioExecution, reading every execution's
            // status.
            string hqlQuery = "SELECT Status FROM TestJobExecution WHERE TestScenarioExecutionId=?";
            IList<TestJobExecutionStatus> statusList = session
                .CreateSQLQuery(hqlQuery)
                .AddScalar("Status", NHibernateUtil.Enum(typeof(TestJobExecutionStatus)))
                .SetParameter(0, _testScenarioExecutionId)
                .List<TestJobExecutionStatus>();


            // True when no status fails the finished check, so a run with no executions counts as
            // finished.
            return  statusList.Where(status => !TestJobExecutionHeader.CheckStatusIsFinished(status)).Count() == 0;
        }

        public static IDictionary<int, IList<int>> GetTestScenariosOfTestCases(IList<int> _testCaseIds)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // The map goes from test case id to the ids of scenarios that use it. Cases with no
            // scenario get no entry.
            IDictionary<int, IList<int>> ret = new Dictionary<int, IList<int>>();

            // Since the number of elements in the following query will surpass 2100 (legacy from the sql server limit)
            // the ids are queried in chunks
            int[] idsLeft = _testCaseIds.ToArray();
            // For example, with 5000 ids and a limit of 2000, the loop sends three queries of
            // 2000, 2000 and 1000 ids. An empty input sends no query and returns an empty map.
            int maxElementsAmount = SafeInClauseWrapper.DefaultMaxElementCountInClause;

            while (idsLeft.Length > 0)
            {
                // Take and Skip split the remaining array, and the loop ends once nothing is left.
                int[] ids = idsLeft.Take(maxElementsAmount).ToArray();
                idsLeft = idsLeft.Skip(maxElementsAmount).ToArray();

                IList<object[]> queryResult = session.GetNamedQuery("GetTestScenariosOfTestCases")
                    .SetParameterList("tcIds", ids)
                    .List<object[]>();

                foreach (object[] result in queryResult)
                {
                    int tcId = (int) result[0];
                    int tsId = (int) result[1];

                    // Results from different chunks and duplicate rows merge into one list per
                    // case. The Contains check keeps each scenario id only once.
                    if (!ret.ContainsKey(tcId))
                        ret.Add(tcId, new List<int>());

                    if (!ret[tcId].Contains(tsId))
                        ret[tcId].Add(tsId);
                }

            }
            return ret;
        }

        public static int GetIdForTestJobExecutionGUID(string guid)
        {            
            // A projection on the id of the header whose Guid matches.
            int? retVal = NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(TestJobExecutionHeader))
                .SetProjection(Projections.Property("id"))
                .Add(Restrictions.Eq("Guid", guid))
                .UniqueResult<int?>();
            // Gives 0 when no execution has that Guid.
            return retVal ?? 0;
        }


        /// <summary>
        /// Optimized version of TestJobLastExecutionInfo fetching, taking strongly advantage of NHibernate capabilities.
        /// 
        /// Note that the QueryOver Approach is not exactly the same as how it was formerly done using SQL:
        /// 
        ///  A) Join of TestScenarioExecution with TestJob was configured to be an "outer" join; just like LastModified<FinishDate currently.
        ///  However, there might be the edge-case now that the TSE FinishDate is inconsistent. I think this would be a very favorable edge-case, for a possible performance
        ///  improvement. I think that the reduction of DB requests is certainly more important than this little "inconsistency". Here NHibernate
        ///  configures the "deep" join to be a "INNER JOIN", resulting in a slightly faster query.
        ///  
        /// Until the _testJobIds.Length to be searched gets bigger, I don't use a sqlDatabase.CreateSqlTempTableFromSqlList; I think the performance penalty is too heavy,
        /// as a QueryOver with ids. However, it should be checked if the list doesn't get bigger by adding criterias to the QueryOver; I did not analyze this.
        /// 
        /// If _testJobIds.Length gets bigger, and was only a single row fetch happened this becomes a Nx(N+1) problem.
        /// 
        /// </summary>
        /// <param name="_testJobIds"></param>
        /// <returns></returns>
        public static IList<TestJobLastExecutionInfo> GetTestJobLastExecutionInfosByTestJobIds(IList<int> _testJobIds)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // result stays null. It only serves in the alias expressions, which are read for
            // property names and never evaluated, so AliasToBean fills properties with the same
            // names.
            TestJobLastExecutionInfo result = null;
            // The helper passes the ids in portions and runs the QueryOver once per portion, which
            // keeps each IN list short.
            return InClauseHelper.RetrieveWithInClause(_testJobIds, (partialIds) =>
            session.QueryOver<TestJob>()
                .AndRestrictionOn(tj => tj.Id)
                .IsIn(partialIds.ToArray())
                .SelectList(
                    list => list.Select(tj => tj.Id).WithAlias(() => result.TestJobId)
                                .Select(tj => tj.TSLastExecutionDate).WithAlias(() => result.TSLastExecutionDate)
                                .Select(tj => tj.TSLastExecutionStatus).WithAlias(() => result.TSLastExecutionStatus)
                                .Select(tj => tj.TSLastExecutionHasAttachment).WithAlias(() => result.TSLastExecutionHasAttachment)
                                .Select(tj => tj.TSLastExecutionIsFinalized).WithAlias(() => result.TSLastExecutionIsFinalized)
                                .Select(tj => tj.TSLastExecutionId).WithAlias(() => result.TSLastExecutionId)
                                .Select(tj => tj.TSExecutionHistory).WithAlias(() => result.TSExecutionHistory)
                )
                .TransformUsing(Transformers.AliasToBean<TestJobLastExecutionInfo>())
                .List<TestJobLastExecutionInfo>());
        }

        public static TestScenarioLastExecutionInfo GetTestScenarioLastExecutionInfoByTestScenarioId(int _testScenarioId)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // The named query fixes the shape of the result, and UniqueResult gives null when the
            // scenario has no matching row.
            IQuery query = session.GetNamedQuery("GetTestScenarioLastExecutionInfo");
            query.SetInt32("testScenarioId", _testScenarioId);
            return (TestScenarioLastExecutionInfo)query.UniqueResult<TestScenarioLastExecutionInfo>();
        }

        /// <summary>
        /// This should be called before any operations are done work with TestJobExecution to avoid deadlocks
        /// as many db updates will happen
        /// This causes a blocking pattern, other threads wait until the lock is released
        /// Note: Database locks are shareable, blocking is really avoided due to SQL Server specific behaviours
        /// </summary>
        /// <param name="_testJobExecution"></param>
        public static void AcquireDbLockForTestJobExecutionRelatedObjects(TestJobExecution _testJobExecution)
        {
            // A missing reference maps to 0, and the overload below skips that lock.
            int testScenarioId = _testJobExecution.TestScenario != null ? _testJobExecution.TestScenario.Id : 0;
            int testScenarioExecutionId = _testJobExecution.TestScenarioExecution != null ? _testJobExecution.TestScenarioExecution.Id : 0; 
            int testCaseId = _testJobExecution.TestCase != null ? _testJobExecution.TestCase.Id : 0;
            AcquireDbLockForTestJobExecutionRelatedObjects(_testJobExecution.TestJobId, testCaseId, testScenarioId, testScenarioExecutionId);
        }


        /// <summary>
        /// This overload has been randomly created due to accelerate the approach of fetching metadata for an overview over TJE
        /// Using this method you can lock the TJE base object without fetching him.
        /// All Ids must be given
        /// </summary>
        /// <param name="_testJobId"></param>
        /// <param name="_testCaseId"></param>
        /// <param name="_testScenarioId"></param>
        /// <param name="_testScenarioExecutionId"></param>
        public static void AcquireDbLockForTestJobExecutionRelatedObjects(int _testJobId, int _testCaseId, int _testScenarioId, int _testScenarioExecutionId)
        {
            // Locks are taken in a fixed order: scenario, scenario execution, test case, then test
            // job. Every caller that goes through this method therefore acquires them in the same
            // sequence.
            ISession session = NHibernateHelper.GetCurrentSession();
            INHibernateHelper helper = ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>();
            // Zero means no id was given, and that lock is skipped. An execution with no scenario
            // still locks its test case and job.
            if (_testScenarioId != 0)
            {
                // The scenario and the test case are both locked through aquaThinBaseObject, so
                // the lock lands on their base object rows.
                helper.AcquireDbLock<aquaThinBaseObject>(session, _testScenarioId);
            }
            if (_testScenarioExecutionId != 0)
            {
                helper.AcquireDbLock<TestScenarioExecution>(session, _testScenarioExecutionId);
            }
            if (_testCaseId != 0)
            {
                helper.AcquireDbLock<aquaThinBaseObject>(session, _testCaseId);
            }
            if (_testJobId != 0)
            {
                helper.AcquireDbLock<TestJob>(session, _testJobId);
            }
        }

        public static void TestJobExecutionModified(TestJobExecution _tje)
        {
            // The in-memory value is set at once. Persisting it is left to the commit command
            // registered next.
            _tje.LastModified = DateTime.Now;
            // Registers a command that the helper runs later for this execution, instead of
            // writing now.
            ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>()
                .RegisterCommitCommand(new SetTJELastModifiedCommitCommand(_tje));
        }

        void ITestScenarioDataManager.TestJobExecutionModified(TestJobExecution _tje)
        {
            // Explicit interface member that forwards to the static method.
            TestScenarioDataManager.TestJobExecutionModified(_tje);
        }

        public static void SetTestJobExecutionHasDefect(int tjeId, bool hasDefect)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // Raw SQL update that also stamps LastModified with the local DateTime.Now. A
            // TestJobExecution already loaded in the session keeps its old HasDefect and
            // LastModified until it is refreshed.
            string hqlQuery = "UPDATE TestJobExecution SET HasDefect=:hasDefect, LastModified=:lastModified WHERE Id=:id";
            session
                .CreateSQLQuery(hqlQuery)
                .SetBoolean("hasDefect", hasDefect)
                .SetDateTime("lastModified", DateTime.Now)
                .SetInt32("id", tjeId)
                .ExecuteUpdate();
        }

        public static IList<TestJobExecutionFinalizedInfo> GetTestJobExecutionFinalizedInfoByTestJobExecutionIds(IList<int> _tjeIds)
        {
            ISession session = NHibernateHelper.GetCurrentSession();
            // result is only an alias target. It is never dereferenced, as in
            // GetTestJobLastExecutionInfosByTestJobIds.
            TestJobExecutionFinalizedInfo result = null;
            // The ids are passed through InClauseHelper in portions, and only Id and IsFinalized
            // are read for each header.
            return InClauseHelper.RetrieveWithInClause(_tjeIds, (partialIds) =>
            session.QueryOver<TestJobExecutionHeader>()
                .AndRestrictionOn(tje => tje.Id)
                .IsIn(partialIds.ToArray())
                .SelectList(
                    list => list.Select(tje => tje.Id).WithAlias(() => result.Id)
                                .Select(tje => tje.IsFinalized).WithAlias(() => result.IsFinalized)
                )
                .TransformUsing(Transformers.AliasToBean<TestJobExecutionFinalizedInfo>())
                .List<TestJobExecutionFinalizedInfo>());
        }

        IList<TestJobExecutionFinalizedInfo> ITestScenarioDataManager.GetTestJobExecutionFinalizedInfoByTestJobExecutionIds(IList<int> _tjeIds)
        {
            // Explicit interface member that forwards to the static query.
            return TestScenarioDataManager.GetTestJobExecutionFinalizedInfoByTestJobExecutionIds(_tjeIds);
        }

        public void SaveTestJobCustomFields(TestScenario testScenario) 
        {  
            // A scenario whose TestJobs is null is skipped without saving anything.
            if (testScenario.TestJobs == null)
            {
                return;
            }
            foreach (var testJob in testScenario.TestJobs)
            {
                // Custom fields are saved one job at a time, in the order of the scenario's jobs.
                _testJobExecutionCustomFieldDataManager.SaveCustomFields(testJob);                
            }
        }

        /// <summary>The test scenario, or null.</summary>
        public static TestScenario GetTestScenarioById(int _testScenarioId)
        {
            // Session.Get returns the instance the session already holds, if there is one, and
            // otherwise loads it.
            return NHibernateHelper.GetCurrentSession().Get<TestScenario>(_testScenarioId);
        }

        /// <summary>
        /// The test job execution (lazy, without its process element collections), or null. With
        /// _assureLastVersion it is re-read from the database, so an instance the session already
        /// held carries the values last stored.
        /// </summary>
        public static TestJobExecution GetTestJobExecutionById(int _testJobExecutionId, bool _assureLastVersion)
        {
            // Loads lazily and without a lock through the three-argument overload.
            TestJobExecution tje = GetTestJobExecutionById(_testJobExecutionId, false, false);
            if (tje != null && _assureLastVersion)
            {
                // Refresh re-reads the row and overwrites any unsaved changes made to this
                // instance in the session.
                NHibernateHelper.GetCurrentSession().Refresh(tje);
            }
            return tje;
        }

        /// <summary>
        /// True if an execution of the test scenario execution is still under way (running,
        /// paused or being canceled), so a sequential run must not start the next one.
        /// </summary>
        public static bool AnyRunningExecutionsInTSE(int _testScenarioExecutionId)
        {
            // NotRun is not in the list, so executions that have not started yet do not count as
            // under way here.
            long count = NHibernateHelper.GetCurrentSession()
                .CreateQuery("select count(tje.Id) from TestJobExecutionHeader tje where tje.TestScenarioExecution.Id = :tseId and tje.Status in (:statuses)")
                .SetInt32("tseId", _testScenarioExecutionId)
                .SetParameterList("statuses", new[] { TestJobExecutionStatus.Running, TestJobExecutionStatus.RunPaused, TestJobExecutionStatus.MustBeCanceled })
                .UniqueResult<long>();
            // The HQL count comes back as a long, and any value above zero means an execution is
            // still in progress.
            return count > 0;
        }

        /// <summary>
        /// The static logger used by the StopwatchBlock timing blocks in the query methods above.
        /// </summary>
        private static readonly ILog _Log = LogManager.GetLogger(typeof(TestScenarioDataManager));
    }
}
