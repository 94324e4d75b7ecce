/*
 * Reads and writes test cases and their related rows through NHibernate. It loads a test case with
 * optional parts, keeps the denormalized last-execution and history columns on TestCase, TestJob
 * and TestScenario up to date, and saves, re-owns and soft-deletes a test case's test data. Most
 * methods are static and use NHibernateHelper.GetCurrentSession(); the explicit
 * ITestCaseDataManager members forward to them, and two instance methods use the injected helper
 * instead. Last-execution updates run for the test case, then the test job, then the scenario,
 * because the scenario row is aggregated from the TestJob columns written just before.
 * SaveTestCaseTestDataIfNecessary collects orphaned test data ids into an out list, which the
 * three-argument UpdateTestCaseTestDataAfterSaveIfNecessary later deletes.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using aqua.Dto;
using aqua.Dto.Label;
using aqua.Dto.TestCases;
using aqua.Dto.TestData;
using aqua.Dto.TestScenarios;
using aqua.Utils;
using aqua.Dto.TestDataMapping;
using aqua.Utils.Touples;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Transform;
using Newtonsoft.Json;
using log4net;
using aqua.Agent;
using aqua.DataAccess.NHibernateSupport.CommitCommands;
using aqua.DataAccess.Util;
using aqua.DI;
using Array = System.Array;


namespace aqua.DataAccess
{
  /// <summary>
  /// Implements ITestCaseDataManager mostly by forwarding the interface members to static methods
  /// of the same name, so the same logic is reachable through an injected instance or statically.
  /// </summary>
  public class TestCaseDataManager : ITestCaseDataManager
  {
    private static ILog _Log = LogManager.GetLogger(typeof(TestCaseDataManager));

    /// <summary>
    /// Upper bound, in characters, on the comma-separated scenario id list that
    /// RecalculateTestScenarios writes to TestCase.TestScenarios; a longer list is cut back to the
    /// last comma at or before this length.
    /// </summary>
    private const int TESTSCENARIOS_MAXLENGTH = 2000;

    /// <summary>
    /// Used only by the instance methods SaveTestCaseHistory and GetTestDataSetsInfos; the static
    /// methods take their session from NHibernateHelper.GetCurrentSession() instead.
    /// </summary>
    private readonly INHibernateHelper _nHibernateHelper;

    public TestCaseDataManager(INHibernateHelper nHibernateHelper)
    {
      _nHibernateHelper = nHibernateHelper;
    }


    /// <summary>
    /// Maps the boolean to a flag set: true loads every optional part and false loads none. In both
    /// cases the test data set version is still attached.
    /// </summary>
    public static TestCase GetTestCaseById(int _id, bool _complete)
    {
      return GetTestCaseById(_id, _complete ? TestCaseInitializationInfo.All : TestCaseInitializationInfo.NONE);
    }

    /// <summary>
    /// Loads a test case with its Owner joined in, then fills in only the optional parts whose
    /// flags are set. Flags combine, so TestSteps together with MindMaps loads both and skips the
    /// execution defaults.
    /// </summary>
    public static TestCase GetTestCaseById(int _id, TestCaseInitializationInfo _initializaiton)
    {
      ISession session = NHibernateHelper.GetCurrentSession();

      // UniqueResult expects at most one row for the Id restriction. The Owner fetch joins the
      // owner into the same select instead of leaving it lazy.
      TestCase testCase =
        session.CreateCriteria(typeof(TestCase))
          .Add(Restrictions.Eq("Id", _id))
          .Fetch(SelectMode.Fetch, "Owner")
          .UniqueResult<TestCase>();
      // When the result is not initialized, it is evicted from the session and fetched again, so
      // the steps below work on a loaded entity rather than an empty proxy.
      if (!aqua.LazyLoadSupport.LazyLoadHelper.IsInitialized(testCase))
      {
        testCase = NHibernateHelper.EvictAndReGet<TestCase>(session, testCase, testCase.Id);
      }

      if (testCase != null)
      {
        if (_initializaiton.HasFlag(TestCaseInitializationInfo.TestSteps))
        {
          NHibernateUtil.Initialize(testCase.TestSteps);
        }

        if (_initializaiton.HasFlag(TestCaseInitializationInfo.ExecutionDefaults))
        {
          testCase.ExecutionDefaults = GetTestCaseExecutionDefaults(testCase.Id);
        }

        if (_initializaiton.HasFlag(TestCaseInitializationInfo.MindMaps))
        {
          MindMapDataManager.InitializeMindMaps(testCase);
        }

        //Load testdataset version, but do not load the full testdataset, unless is explicitily needed
        testCase.TestDataSetVersion = GetTestDataSetVersion(testCase.Id);
      }

      return testCase;
    }

    /// <summary>
    /// Explicit interface members like this one forward to the static overloads, so both access
    /// paths share one implementation.
    /// </summary>
    TestCase ITestCaseDataManager.GetTestCaseById(int _id, bool _complete)
    {
      return GetTestCaseById(_id, _complete);
    }

    TestCase ITestCaseDataManager.GetTestCaseById(int _id, TestCaseInitializationInfo _initializaiton)
    {
      return GetTestCaseById(_id, _initializaiton);
    }

    /// <summary>
    /// Get TestCaseExecutionDefaults data for given test case by Test Case Id.
    /// </summary>
    /// <param name="_testCaseId"></param>
    /// <returns></returns>
    public static TestCaseExecutionDefaults GetTestCaseExecutionDefaults(int _testCaseId)
    {
      ISession session = NHibernateHelper.GetCurrentSession();

      // Returns null when the test case has no defaults row; more than one row for the same
      // TestCaseId makes UniqueResult throw.
      return session.CreateCriteria(typeof(TestCaseExecutionDefaults))
        .Add(Restrictions.Eq("TestCaseId", _testCaseId))
        .UniqueResult<TestCaseExecutionDefaults>();
    }

    public static TestStep GetTestStepById(int _id)
    {
      ISession session = NHibernateHelper.GetCurrentSession();

      // Session.Get returns null for an unknown id instead of a proxy.
      return session.Get<TestStep>(_id);
    }

    public static void DeleteTestJobsForTestCase(int _testCaseId)
    {
      ISession session = NHibernateHelper.GetCurrentSession();

      // Each job is loaded and deleted through the session one at a time rather than by a bulk
      // statement, so mapping-level cascades for TestJob take effect.
      foreach (TestJob tj in session.CreateCriteria(typeof(TestJob)).Add(Restrictions.Eq("TestCase.Id", _testCaseId)).List<TestJob>())
      {
        session.Delete(tj);
      }
    }

    /// <summary>
    /// Detaches step executions from steps that were removed from the test case. The executions
    /// remain, but their TestStep link is set to null so they no longer point at a removed step.
    /// </summary>
    public static void DeleteReferencesToNonExistingTestSteps(TestCase _testCase, IList<Int32> _removedStepIds)
    {
      _Log.DebugFormat("DeleteReferencesToNonExistingTestSteps is starting, count of _removedStepIds: {0}, testCase.Id: {1}", _removedStepIds.Count, _testCase.Id);

      ISession session = NHibernateHelper.GetCurrentSession();

      // The in-clause wrapper builds the TestStep.Id restriction from the removed ids, so only
      // executions whose step is in that list are returned.
      var existingReferences = session.CreateCriteria(typeof(TestStepExecution)).Add(SafeInClauseWrapper.PrepareSafeInCluase("TestStep.Id", _removedStepIds)).List<TestStepExecution>();

      _Log.DebugFormat("DeleteReferencesToNonExistingTestSteps: number of matching step executions found: {0}", existingReferences.Count);

      // The set lets each execution be checked against the removed ids in constant time. Rows
      // whose step is null or not in the set are logged and left unchanged.
      var setOfRemovedIds = new HashSet<int>(_removedStepIds);

      foreach (var tse in existingReferences)
      {
        _Log.DebugFormat("DeleteReferencesToNonExistingTestSteps: found matching step execution, tse.Id:{0}", tse.Id);
        if (tse.TestStep == null)
        {
          _Log.WarnFormat("DeleteReferencesToNonExistingTestSteps: tse.TestStep was null!!");
          continue;
        }
        if (!setOfRemovedIds.Contains(tse.TestStep.Id))
        {
          _Log.WarnFormat("DeleteReferencesToNonExistingTestSteps: tse.TestStep was not included on list of steps to remove!!");
          continue;
        }
        // Clearing the reference and saving keeps the execution row while dropping its link to the
        // step.
        tse.TestStep = null;

        session.SaveOrUpdate(tse);
      }

      _Log.DebugFormat("DeleteReferencesToNonExistingTestSteps is ending here");

    }

    /// <summary>
    /// Registers two commit commands on the helper resolved from the service locator,
    /// last-execution fields first and execution history second. This method itself does no
    /// database work.
    /// </summary>
    public static void UpdateLastExecutionFields(TestJobExecution _exec)
    {
      var nHbernateHelper = ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>();
      nHbernateHelper.RegisterCommitCommand(new UpdateLastExecutionFieldsCommitCommand(_exec));
      nHbernateHelper.RegisterCommitCommand(new RecalculateLastExecutionHistoryCommitCommand(_exec));
    }

    void ITestCaseDataManager.UpdateLastExecutionFields(TestJobExecution _exec)
    {
      UpdateLastExecutionFields(_exec);
    }

    /// <summary>
    /// Runs the last-execution updates for one execution. The lock call comes before any of the
    /// reads and UPDATE statements below; a missing test case or scenario is passed as id 0.
    /// </summary>
    public static void UpdateLastExecutionFieldsOnCommit(TestJobExecution _exec)
    {
      ISession session = NHibernateHelper.GetCurrentSession();
      TestScenarioDataManager.AcquireDbLockForTestJobExecutionRelatedObjects(_exec.TestJobId, _exec.TestCase != null ? _exec.TestCase.Id : 0, _exec.TestScenario != null ? _exec.TestScenario.Id : 0, 0);
      UpdateLastExecutionOfTestCase(_exec);
      UpdateLastExecutionOfTestJob(_exec);
      // The scenario row is recomputed from the TestJob.TSLastExecution* columns, so it must
      // follow UpdateLastExecutionOfTestJob. It runs only when the execution has both a test case
      // and a scenario.
      if (_exec.TestCase != null && _exec.TestScenario != null)
      {
        UpdateLastExecutionOfTestScenario(_exec.TestScenario.Id);
      }
      if (_exec.TestScenarioExecution != null)
      {
        _exec.TestScenarioExecution.LastModified = DateTime.Now;
      }
      _exec.LastModified = DateTime.Now;
    }


    /// <summary>
    /// Immutable snapshot of the projected columns of one execution header. It is used to compare
    /// against the current execution and, when that one is irrelevant, as the fallback source for
    /// the test case row.
    /// </summary>
    private class LastRelevantTje
    {
      public DateTime ExecutionDate { get; }
      public TestJobExecutionStatus Status { get; }
      public bool IsFinalized { get; }
      public bool HasAttachment { get; }
      public int Id { get; }
      public string TestedVersion { get; }
      public IReadOnlyCollection<LabelAttached> AttachedLabels { get; }


      public LastRelevantTje(DateTime executionDate, TestJobExecutionStatus status, bool isFinalized,
        bool hasAttachment, int id, string testedVersion, IEnumerable<LabelAttached> attachedLabels)
      {
        this.ExecutionDate = executionDate;
        this.Status = status;
        this.IsFinalized = isFinalized;
        this.HasAttachment = hasAttachment;
        this.Id = id;
        this.TestedVersion = testedVersion;
        // The cast succeeds for what GetLastRelevantTje passes in, because
        // DeserializeAttachedLabels returns a List, which implements IReadOnlyCollection.
        AttachedLabels = (IReadOnlyCollection<LabelAttached>)attachedLabels;
      }
    }      

    /// <summary>
    /// Keeps the LastExecution* columns of the test case pointing at its newest relevant execution.
    /// If the newest other relevant execution is later than _exec, then _exec is not the newest and
    /// nothing is written. Otherwise the columns take _exec's values if it is relevant, or the
    /// other execution's values if _exec is irrelevant. If no relevant execution remains, they are
    /// set to a NOT_RUN state.
    /// </summary>
    private static void UpdateLastExecutionOfTestCase(TestJobExecution _exec)
    {
      if (_exec.TestCase == null) return;
      ISession session = NHibernateHelper.GetCurrentSession();

      LastRelevantTje mostRelevantTje = GetLastRelevantTje(_exec, session);

      if (mostRelevantTje != null)
      {
        // Ties on ExecutionDate are broken by Id. Another execution at the same date with Id 7
        // beats _exec with Id 5, so the method returns; if the other execution had Id 3, the
        // update would go ahead.
        if (mostRelevantTje.ExecutionDate > _exec.ExecutionDate ||
            (mostRelevantTje.ExecutionDate == _exec.ExecutionDate && mostRelevantTje.Id > _exec.Id))
          return;
      }

      if (!_exec.Irrelevant)
      {
        session.CreateSQLQuery("UPDATE TestCase SET LastExecutionDate=:date, LastExecutionStatus=:status, LastExecutionHasAttachment=:hasAttachment, LastExecutionIsFinalized=:finalized, LastExecutionId=:tjeId, LastExecutionAttachedLabels=:attachedLabels, LastExecutionTestedVersion=:testedVersion WHERE Id=:id")
              .SetDateTime("date", _exec.ExecutionDate)
              .SetInt32("status", (int)TestCase.ComputeRunStatus(_exec))
              .SetBoolean("finalized", _exec.IsFinalized)
              .SetBoolean("hasAttachment", _exec.HasAttachment)
              .SetInt32("tjeId", _exec.Id)
              .SetInt32("id", _exec.TestCase.Id)
              .SetString("testedVersion", _exec.TestedVersion)
              .SetString("attachedLabels", _exec.AttachedLabels?.FormatToString())
              .ExecuteUpdate();
      }
      else if (mostRelevantTje != null)
      {
        // Reached when _exec is irrelevant but was the newest, so the test case falls back to the
        // newest remaining relevant execution, labels and tested version included.
        session.CreateSQLQuery("UPDATE TestCase SET LastExecutionDate=:date, LastExecutionStatus=:status, LastExecutionHasAttachment=:hasAttachment, LastExecutionIsFinalized=:finalized, LastExecutionId=:tjeId, LastExecutionAttachedLabels=:attachedLabels, LastExecutionTestedVersion=:testedVersion WHERE Id=:id")
              .SetDateTime("date", mostRelevantTje.ExecutionDate)
              .SetInt32("status", (int)TestCase.ComputeRunStatus(mostRelevantTje.Status))
              .SetBoolean("finalized", mostRelevantTje.IsFinalized)
              .SetBoolean("hasAttachment", mostRelevantTje.HasAttachment)
              .SetInt32("tjeId", mostRelevantTje.Id)
              .SetInt32("id", _exec.TestCase.Id)
              .SetString("testedVersion", mostRelevantTje.TestedVersion)
              .SetString("attachedLabels", mostRelevantTje.AttachedLabels?.FormatToString())
              .ExecuteUpdate();
      }
      else
      {
        // No relevant execution is left for the test case, so the columns are reset to NOT_RUN
        // with a null date and a null execution id. The tested version is still taken from _exec.
        session.CreateSQLQuery("UPDATE TestCase SET LastExecutionDate=:date, LastExecutionStatus=:status, LastExecutionHasAttachment=:hasAttachment, LastExecutionIsFinalized=:finalized, LastExecutionId=:tjeId, LastExecutionAttachedLabels=:attachedLabels, LastExecutionTestedVersion=:testedVersion WHERE Id=:id")
              .SetParameter("date", null, NHibernateUtil.DateTime)
              .SetInt32("status", (int)TestCaseRunStatus.NOT_RUN)
              .SetBoolean("finalized", false)
              .SetBoolean("hasAttachment", false)
              .SetParameter("tjeId", null, NHibernateUtil.Int32)
              .SetInt32("id", _exec.TestCase.Id)
              .SetString("testedVersion", _exec.TestedVersion)
              .SetString("attachedLabels", null)
              .ExecuteUpdate();
      }

      // Runs on every path past the early return, including the reset branch, so the test case's
      // sub-operation number grows whenever its columns were written.
      BaseObjectDataManager.IncreaseBaseObjectSubOperationNumber(_exec.TestCase.Id);
    }

    /// <summary>
    /// A null column yields an empty list rather than null, so LastRelevantTje always receives a
    /// collection for a null JSON value.
    /// </summary>
    internal static IEnumerable<LabelAttached> DeserializeAttachedLabels(string labelsJson)
    {
      if (labelsJson == null) return new List<LabelAttached>();

      return JsonConvert.DeserializeObject<List<LabelAttached>>(labelsJson);
    }

    /// <summary>
    /// Projects only the needed columns of the newest relevant execution of the same test case
    /// other than _exec, ordered by date then Id, both descending. This is the same order the
    /// caller uses to compare against _exec. Returns null when there is none, and the array indexes
    /// below follow the projection order.
    /// </summary>
    private static LastRelevantTje GetLastRelevantTje(TestJobExecution _exec, ISession session)
    {
      return session.QueryOver<TestJobExecutionHeader>()
        .Where(tje => tje.TestCase.Id == _exec.TestCase.Id)
        .Where(tje => tje.Id != _exec.Id)
        .Where(tje => !tje.Irrelevant)
        .OrderBy(tje => tje.ExecutionDate).Desc
        .ThenBy(tje => tje.Id).Desc
        .Select(tje => tje.ExecutionDate,
          tje => tje.Status,
          tje => tje.IsFinalized,
          tje => tje.HasAttachment,
          tje => tje.Id,
          tje => tje.TestedVersion,
          tje => tje.AttachedLabelsJSON)
        .Take(1)
        .List<object[]>()
        .Select(arr =>
          new LastRelevantTje((DateTime)arr[0], (TestJobExecutionStatus)arr[1], (bool)arr[2], (bool)arr[3],
            (int)arr[4], (string)arr[5], DeserializeAttachedLabels((string)arr[6]))
        )
        .SingleOrDefault();
    }

    /// <summary>
    /// Rebuilds the stored execution history strings: the test case's only when the execution has a
    /// saved test case (Id not 0), and the test job's subject to that method's own guards.
    /// </summary>
    public static void RecalculateLastExecutionHistoryOnCommit(TestJobExecutionHeader _exec)
    {
      if (_exec.TestCase != null && _exec.TestCase.Id != 0)
      {
        RecalculateLastExecutionHistoryOfTestCase(_exec.TestCase.Id);        
      }
      RecalculateLastExecutionHistoryOfTestJob(_exec);
    }

    /// <summary>
    /// Rebuilds TestCase.ExecutionHistory from the newest relevant executions of the test case,
    /// newest first, and stores the string produced by TestCaseExecutionHistoryHelper.
    /// </summary>
    private static void RecalculateLastExecutionHistoryOfTestCase(int _testCaseId)
    {
      Stopwatch sw = new Stopwatch();
      sw.Start();       

      // The default of 10 entries can be overridden by the
      // NumberOfElementsInTestCaseExecutionHistory app setting. The same count limits the query
      // and is passed to the helper.
      int nbResults = 10;
      if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["NumberOfElementsInTestCaseExecutionHistory"]))
      {
        int.TryParse(ConfigurationManager.AppSettings["NumberOfElementsInTestCaseExecutionHistory"], out nbResults);
      }           

      ISession session = NHibernateHelper.GetCurrentSession();
      // Each row becomes a Triple of status, date and scenario id; an execution without a scenario
      // gets scenario id 0.
      string executionHistory = TestCaseExecutionHistoryHelper.CalculateTestCaseExecutionHistory(
        session.CreateQuery("select tje.Status, tje.ExecutionDate, tje.TestScenario.Id from TestJobExecution tje where tje.TestCase.Id = :tcId and tje.Irrelevant=:irrelevant order by tje.ExecutionDate desc, tje.Id desc")
        .SetInt32("tcId", _testCaseId)
        .SetBoolean("irrelevant", false)
        .SetMaxResults(nbResults)
        .List<object[]>()
        .Select(arr => new Triple<TestJobExecutionStatus, DateTime, int>((TestJobExecutionStatus)arr[0], (DateTime)arr[1], (int?)arr[2] ?? 0)).ToList()
        , nbResults);

      session.CreateSQLQuery("UPDATE TestCase SET ExecutionHistory=:executionHistory WHERE Id=:id")
          .SetString("executionHistory", executionHistory)
          .SetInt32("id", _testCaseId)
          .ExecuteUpdate();

      // Bumps the test case's sub-operation number after the direct UPDATE of its history column.
      BaseObjectDataManager.IncreaseBaseObjectSubOperationNumber(_testCaseId);
      

      _Log.DebugFormat("Recalculating ExecutionHistory for TC.Id:{0} took {1} ms", _testCaseId, sw.ElapsedMilliseconds);
    }


    /// <summary>
    /// Stores the ids of the scenarios that contain the test case in TestCase.TestScenarios as a
    /// comma-separated list, highest id first. A test case in no scenario gets null.
    /// </summary>
    public static void RecalculateTestScenarios(int _testCaseId)
    {
      Stopwatch sw = Stopwatch.StartNew(); sw.Start();      

      string testScenarios = null;
      IList<int> testScenariosIds;
      // Proceeds only if the lookup returns a non-empty id list for this test case; otherwise
      // testScenarios stays null and the column is cleared.
      if (TestScenarioDataManager.GetTestScenariosOfTestCases(new[] { _testCaseId }).TryGetValue(_testCaseId, out testScenariosIds)
          && testScenariosIds != null && testScenariosIds.Count > 0)
      {
        testScenariosIds = testScenariosIds.OrderByDescending(id => id).ToList();
        testScenarios = CollectionsUtil.ConvertIntArrayToCsv(testScenariosIds.ToArray());
        // Cuts at the last comma at or before index TESTSCENARIOS_MAXLENGTH so that no id is
        // split. With a limit of 5, "30,20,10" finds the comma at index 5 and becomes "30,20". The
        // highest ids survive because the list was sorted in descending order.
        if (testScenarios.Length > TESTSCENARIOS_MAXLENGTH)
        {
          int lastCommaToTruncate = testScenarios.LastIndexOf(',', TESTSCENARIOS_MAXLENGTH);
          testScenarios = testScenarios.Substring(0, lastCommaToTruncate);
        }
      }

      ISession session = NHibernateHelper.GetCurrentSession();
            session.CreateSQLQuery("UPDATE TestCase SET TestScenarios=:testScenarios WHERE Id=:id")
                   .SetString("testScenarios", testScenarios)
                   .SetInt32("id", _testCaseId)
                   .ExecuteUpdate();

      _Log.DebugFormat("Recalculating TestScenarios for TC.Id:{0} took {1} ms", _testCaseId, sw.ElapsedMilliseconds);
    }

    /// <summary>
    /// Test job counterpart of UpdateLastExecutionOfTestCase. It compares _exec with the newest
    /// other relevant execution of the same TestJobId and writes the TestJob row's TSLastExecution*
    /// columns using the same three-way choice, but without tested version or labels.
    /// </summary>
    private static void UpdateLastExecutionOfTestJob(TestJobExecution _exec)
    {
      if (_exec.TestCase == null) return;
      // Does any work only for executions that have a test case and a saved scenario.
      if (_exec.TestScenario == null || _exec.TestScenario.Id == 0) return;

      ISession session = NHibernateHelper.GetCurrentSession();

      Tuple<DateTime, TestJobExecutionStatus, bool, bool, int> mostRelevantTjeData = session.QueryOver<TestJobExecutionHeader>()
        .Where(tje => tje.TestJobId == _exec.TestJobId)
        .Where(tje => tje.Id != _exec.Id)
        .Where(tje => !tje.Irrelevant)
        .OrderBy(tje => tje.ExecutionDate).Desc
        .ThenBy(tje => tje.Id).Desc
        .Select(tje => tje.ExecutionDate,
          tje => tje.Status,
          tje => tje.IsFinalized,
          tje => tje.HasAttachment,
          tje => tje.Id)
        .Take(1)
        .List<object[]>().Select(arr => Tuple.Create((DateTime)arr[0], (TestJobExecutionStatus)arr[1], (bool)arr[2], (bool)arr[3], (int)arr[4]))
        .SingleOrDefault();


      if (mostRelevantTjeData != null)
      {
        // Uses the same date-then-Id tie break as the test case update; Item1 is the other
        // execution's date and Item5 its Id.
        if (mostRelevantTjeData.Item1 > _exec.ExecutionDate ||
            (mostRelevantTjeData.Item1 == _exec.ExecutionDate && mostRelevantTjeData.Item5 > _exec.Id))
        {
          return;
        }
      }

      if (!_exec.Irrelevant)
      {
        session.CreateSQLQuery("UPDATE TestJob SET TSLastExecutionDate=:date, TSLastExecutionStatus=:status, TSLastExecutionHasAttachment=:hasAttachment, TSLastExecutionIsFinalized=:finalized, TSLastExecutionId=:tjeId WHERE Id=:id")
              .SetDateTime("date", _exec.ExecutionDate)
              .SetInt32("status", (int)TestCase.ComputeRunStatus(_exec))
              .SetBoolean("finalized", _exec.IsFinalized)
              .SetBoolean("hasAttachment", _exec.HasAttachment)
              .SetInt32("tjeId", _exec.Id)
              .SetInt32("id", _exec.TestJobId)
              .ExecuteUpdate();
      }
      else if (mostRelevantTjeData != null)
      {
        session.CreateSQLQuery("UPDATE TestJob SET TSLastExecutionDate=:date, TSLastExecutionStatus=:status, TSLastExecutionHasAttachment=:hasAttachment, TSLastExecutionIsFinalized=:finalized, TSLastExecutionId=:tjeId WHERE Id=:id")
              .SetDateTime("date", mostRelevantTjeData.Item1)
              .SetInt32("status", (int)TestCase.ComputeRunStatus(mostRelevantTjeData.Item2))
              .SetBoolean("finalized", mostRelevantTjeData.Item3)
              .SetBoolean("hasAttachment", mostRelevantTjeData.Item4)
              .SetInt32("tjeId", mostRelevantTjeData.Item5)
              .SetInt32("id", _exec.TestJobId)
              .ExecuteUpdate();
      }
      else
      {
        session.CreateSQLQuery("UPDATE TestJob SET TSLastExecutionDate=:date, TSLastExecutionStatus=:status, TSLastExecutionHasAttachment=:hasAttachment, TSLastExecutionIsFinalized=:finalized, TSLastExecutionId=:tjeId WHERE Id=:id")
              .SetParameter("date", null, NHibernateUtil.DateTime)
              .SetInt32("status", (int)TestCaseRunStatus.NOT_RUN)
              .SetBoolean("finalized", false)
              .SetBoolean("hasAttachment", false)
              .SetParameter("tjeId", null, NHibernateUtil.Int32)
              .SetInt32("id", _exec.TestJobId)
              .ExecuteUpdate();
      }

      // Increments the operation number of the scenario, not of the test job, on every path that
      // reached the update.
      BaseObjectDataManager.IncreaseBaseObjectOperationNumber(_exec.TestScenario.Id);
    }

    /// <summary>
    /// Rebuilds TestJob.TSExecutionHistory from the newest relevant executions of the job, in the
    /// same way as the test case history. It uses its own NumberOfElementsInTestJobExecutionHistory
    /// setting, which also defaults to 10.
    /// </summary>
    private static void RecalculateLastExecutionHistoryOfTestJob(TestJobExecutionHeader _exec)
    {
      // Skips executions that have no saved scenario or no test job id.
      if (_exec.TestScenario == null || _exec.TestScenario.Id == 0 || _exec.TestJobId == 0) return;

      Stopwatch sw = new Stopwatch();
      sw.Start();       

      int nbResults = 10;
      if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["NumberOfElementsInTestJobExecutionHistory"]))
      {
        int.TryParse(ConfigurationManager.AppSettings["NumberOfElementsInTestJobExecutionHistory"], out nbResults);
      }           

      ISession session = NHibernateHelper.GetCurrentSession();
      string executionHistory = TestCaseExecutionHistoryHelper.CalculateTestCaseExecutionHistory(
        session.CreateQuery("select tje.Status, tje.ExecutionDate, tje.TestScenario.Id from TestJobExecution tje where tje.TestJobId = :tjId and tje.Irrelevant=false order by tje.ExecutionDate desc, tje.Id desc")
        .SetInt32("tjId", _exec.TestJobId)
        .SetMaxResults(nbResults)
        .List<object[]>()
        .Select(arr => new Triple<TestJobExecutionStatus, DateTime, int>((TestJobExecutionStatus)arr[0], (DateTime)arr[1], (int?)arr[2] ?? 0)).ToList()
        , nbResults);

      session.CreateSQLQuery("UPDATE TestJob SET TSExecutionHistory=:executionHistory WHERE Id=:id")
          .SetString("executionHistory", executionHistory)
          .SetInt32("id", _exec.TestJobId)
          .ExecuteUpdate();

      BaseObjectDataManager.IncreaseBaseObjectOperationNumber(_exec.TestScenario.Id);
      
      _Log.DebugFormat("Recalculating ExecutionHistory for TestJob.Id:{0} took {1} ms", _exec.TestJobId, sw.ElapsedMilliseconds);
    }

    /// <summary>
    /// Recomputes the scenario's last execution status and date, plus per-status counts, from the
    /// TSLastExecution* columns of all its test jobs. For example, three jobs with PASSED, FAILED
    /// and NOT_RUN store 1 in each of NumTJPassed, NumTJFailed and NumTJNotRun and 0 in the other
    /// counts.
    /// </summary>
    public static void UpdateLastExecutionOfTestScenario(int testScenarioId)
    {
      Stopwatch sw = Stopwatch.StartNew();

      ISession session = NHibernateHelper.GetCurrentSession();

      TestJobLastExecutionInfo result = null;
      // Projects only the date and status of each test job into TestJobLastExecutionInfo beans,
      // which AliasToBean fills by alias name.
      IList<TestJobLastExecutionInfo> nestedTestJobLastExecutionInfos = session.QueryOver<TestJob>()
            .Where(tj => tj.TestScenario.Id == testScenarioId)
            .OrderBy(tj => tj.TSLastExecutionDate).Desc
            .SelectList(
                list => list
                    .Select(tj => tj.TSLastExecutionDate)
                      .WithAlias(() => result.TSLastExecutionDate)
                      .Select(tj => tj.TSLastExecutionStatus)
                      .WithAlias(() => result.TSLastExecutionStatus)
                ).TransformUsing(Transformers.AliasToBean<TestJobLastExecutionInfo>()).List<TestJobLastExecutionInfo>();
      // TestScenario.CalculateRunStatus works on TestJob objects, so each projected row is copied
      // into a new, unsaved TestJob through MergeLastExecutionInfo before the call.
      TestScenarioLastExecutionInfo computedRunStatus = TestScenario.CalculateRunStatus(nestedTestJobLastExecutionInfos.Select(tjLastExecInfo => { var tj = new TestJob(); tj.MergeLastExecutionInfo(tjLastExecInfo); return tj; }).ToList());            
      // The counts cover every test job of the scenario, and each job is counted under exactly one
      // of these six statuses if its status is among them.
      int tjNotRun = nestedTestJobLastExecutionInfos.Count(tjlei => tjlei.TSLastExecutionStatus == TestCaseRunStatus.NOT_RUN);
      int tjNotCompleted = nestedTestJobLastExecutionInfos.Count(tjlei => tjlei.TSLastExecutionStatus == TestCaseRunStatus.NOT_COMPLETED);
      int tjPassed = nestedTestJobLastExecutionInfos.Count(tjlei => tjlei.TSLastExecutionStatus == TestCaseRunStatus.PASSED);
      int tjFailed = nestedTestJobLastExecutionInfos.Count(tjlei => tjlei.TSLastExecutionStatus == TestCaseRunStatus.FAILED);
      int tjBlocked = nestedTestJobLastExecutionInfos.Count(tjlei => tjlei.TSLastExecutionStatus == TestCaseRunStatus.BLOCKED);
      int tjNotApplicable = nestedTestJobLastExecutionInfos.Count(tjlei => tjlei.TSLastExecutionStatus == TestCaseRunStatus.NOT_APPLICABLE);

      IQuery query = session.CreateSQLQuery("UPDATE TestScenario SET LastExecutionDate=:date, LastExecutionStatus=:status, NumTJNotRun=:numTJNotRun, NumTJNotCompleted=:numTJNotCompleted, NumTJPassed=:numTJPassed, NumTJFailed=:numTJFailed, NumTJBlocked=:numTJBlocked, NumTJNotApplicable=:numTJNotApplicable WHERE Id=:id")
        .SetInt32("status", (int)computedRunStatus.LastExecutionStatus)
        .SetInt32("numTJNotRun", tjNotRun)
        .SetInt32("numTJNotCompleted", tjNotCompleted)
        .SetInt32("numTJPassed", tjPassed)
        .SetInt32("numTJFailed", tjFailed)
        .SetInt32("numTJBlocked", tjBlocked)
        .SetInt32("numTJNotApplicable", tjNotApplicable)
        .SetInt32("id", testScenarioId);
      // A computed status without a date is written as a NULL LastExecutionDate.
      if (computedRunStatus.LastExecutionDate.HasValue)
      {
        query.SetDateTime("date", computedRunStatus.LastExecutionDate.Value);
      }
      else
      {
        query.SetParameter("date", null, NHibernateUtil.DateTime);
      }
      query.ExecuteUpdate();

      BaseObjectDataManager.IncreaseBaseObjectSubOperationNumber(testScenarioId);
      
      _Log.DebugFormat("Recalculating last execution status/date for TestScenario.Id:{0} took {1} ms", testScenarioId, sw.ElapsedMilliseconds);
    }

    /// <summary>
    /// Returns the distinct, non-null tested versions recorded on the executions of one test case.
    /// </summary>
    public static IList<string> GetTestJobExecutionTestedVersionsForProject(int _testCaseId)
    {
      string queryString = "select distinct testJobExecution.TestedVersion from TestJobExecution testJobExecution where testJobExecution.TestedVersion is not null and testJobExecution.TestCaseId = :testCaseId";

      ISession session = NHibernateHelper.GetCurrentSession();
      IQuery q = session.CreateQuery(queryString);
      q.SetInt32("testCaseId", _testCaseId);

      return q.List<string>();
    }

    /// <summary>
    /// Finds the execution whose AttachedFiles include the given hosted file. Returns null if there
    /// is none; UniqueResult throws if more than one execution matches.
    /// </summary>
    public static TestJobExecution GetTestJobExecutionByHostedFile(int _hostedFileId)
    {
      return NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(TestJobExecution))
        .CreateCriteria("AttachedFiles")
          .Add(Restrictions.Eq("Id", _hostedFileId))
        .UniqueResult<TestJobExecution>();
    }

    /// <summary>
    /// Returns all executions of the test case in ascending Id order.
    /// </summary>
    public static IList<TestJobExecution> GetTestJobExecutionsByTestCaseId(int _testCaseId)
    {
      return
        NHibernateHelper.GetCurrentSession().CreateCriteria(typeof(TestJobExecution))
          .Add(Restrictions.Eq("TestCase.Id", _testCaseId))
          .AddOrder(Order.Asc("Id"))
          .List<TestJobExecution>();
    }

    /// <summary>
    /// Moves executions linked through HistoryTestCase onto a history copy. If any exist, a
    /// barebone clone is saved in the recycle bin with HistoryParentId set to the original id, and
    /// each execution is re-pointed to the clone and merged. With no such executions, nothing is
    /// written.
    /// </summary>
    public void SaveTestCaseHistory(TestCase oldTestCase)
    {
      ISession session = _nHibernateHelper.GetCurrentSession();
      IList<TestJobExecution> tjExecs =
        session.CreateCriteria<TestJobExecution>()
          .Add(Restrictions.Eq("HistoryTestCase.Id", oldTestCase.Id))
          .AddOrder(Order.Asc("Id"))
          .List<TestJobExecution>();
      if (tjExecs.Any())
      {
        TestCase historyTestCase = oldTestCase.MakeBareboneTransientClone();
        historyTestCase.InRecycleBin = true;
        historyTestCase.HistoryParentId = oldTestCase.Id;
        session.Save(historyTestCase);
        foreach (TestJobExecution tjExec in tjExecs)
        {
          tjExec.HistoryTestCase = historyTestCase;
          session.Merge(tjExec);
        }
      }
    }

    /// <summary>
    /// Only test cases with at least one step pass the Where filter. So every value in the result
    /// is true, the ids of test cases without steps are absent, and a caller has to read a missing
    /// key as false.
    /// </summary>
    public IDictionary<int, bool> TestCasesHaveSteps(int[] testCaseIds)
    {
      ISession session = NHibernateHelper.GetCurrentSession();
      return
        InClauseHelper.RetrieveDictionaryWithInClause(testCaseIds, partIds =>
            session.Query<TestCase>()
                    .Where(testCase => partIds.Contains(testCase.Id) && testCase.TestSteps.Any(s => true))
                    .ToDictionary(testCase => testCase.Id, testCase => testCase.TestSteps.Any(s => true))
        );
    }

    /// <summary>
    /// Reads the denormalized LastExecution* and ExecutionHistory columns kept by the update
    /// methods in this class, without loading TestCase entities. AliasToBean fills each
    /// TestCaseLastExecutionInfo property by its alias.
    /// </summary>
    public static IList<TestCaseLastExecutionInfo> GetTestCaseLastExecutionInfosByTestCaseIds(IList<int> _testCaseIds)
    {
      ISession session = NHibernateHelper.GetCurrentSession();
      TestCaseLastExecutionInfo lastExecInfo = null;

      return
      session.QueryOver<TestCase>().IsInGLongList(tc => tc.Id, _testCaseIds)
             .SelectList(list => list
                 .Select(tc => tc.Id).WithAlias(() => lastExecInfo.TestCaseId)
                 .Select(tc => tc.LastExecutionDate).WithAlias(() => lastExecInfo.LastExecutionDate)
                 .Select(tc => tc.LastExecutionStatus).WithAlias(() => lastExecInfo.LastExecutionStatus)
                 .Select(tc => tc.LastExecutionHasAttachment).WithAlias(() => lastExecInfo.LastExecutionHasAttachment)
                 .Select(tc => tc.LastExecutionIsFinalized).WithAlias(() => lastExecInfo.LastExecutionIsFinalized)
                 .Select(tc => tc.LastExecutionId).WithAlias(() => lastExecInfo.LastExecutionId)
                 .Select(tc => tc.ExecutionHistory).WithAlias(() => lastExecInfo.ExecutionHistory)
                 .Select(tc => tc.LastExecutionTestedVersion).WithAlias(() => lastExecInfo.LastExecutionTestedVersion)
                 .Select(tc => tc.LastExecutionAttachedLabels).WithAlias(() => lastExecInfo.LastExecutionAttachedLabels)
             )
             .TransformUsing(Transformers.AliasToBean<TestCaseLastExecutionInfo>())
             .List<TestCaseLastExecutionInfo>();
    }

    /// <summary>
    /// Derives the automation fields of a test case from its steps: RequiredAgents,
    /// AutomaticExecutionSupportPercentage and SupportsAutomaticExecution. Nested test cases are
    /// loaded without optional parts through GetTestCaseById, so their agent requirements can be
    /// merged in.
    /// </summary>
    public static void PreCalculateAutomaticExecutionInformation(TestCase _testCase)
    {
      if (!NHibernateUtil.IsInitialized(_testCase.TestSteps))
      {
        NHibernateUtil.Initialize(_testCase.TestSteps);
      }

      IDictionary<int, TestCase> referencedTestCases = _testCase.CalculateNestedTestCasesDeep(id => GetTestCaseById(id, false), false);

      IList<AquaAgentJobTypes> nestedTestCasesAutomationRequirements = _testCase.UpdateNestedStepsRequiredAgents(referencedTestCases);

      // The test case's own job types and those of its nested test cases are joined without
      // duplicates before being stored as a comma-separated string.
      var jobTypes = new List<AquaAgentJobTypes>(new List<AquaAgentJobTypes>(_testCase.GetJobTypesRequiredForAutomation())
      .Distinct());

      jobTypes = jobTypes.Union(nestedTestCasesAutomationRequirements).Distinct().ToList();

      _testCase.RequiredAgents = jobTypes.EnumListToCommaSeparatedString();      

      int automatableStepCount = 0;
      int totalStepCount = 0;
      // A step counts as automatable if it has a filled process building block, or if it calls a
      // nested test case and has required agents recorded on the step.
      foreach (TestStep step in _testCase.TestSteps)
      {
        totalStepCount++;
        if (step.ProcessBuildingBlock != null && step.ProcessBuildingBlock.IsFilled())
        {
          automatableStepCount++;
        }
        else if (step.NestedTestCaseId != 0 && !string.IsNullOrEmpty(step.RequiredAgentsNestedTestCase))
        {
          automatableStepCount++;
        }
      }

      if (totalStepCount != 0)
      {
        // Integer division rounds down: 2 automatable steps out of 3 give 66, and only a test case
        // where every step qualifies reaches 100. A test case with no steps gets 0.
        _testCase.AutomaticExecutionSupportPercentage = automatableStepCount * 100 / totalStepCount;
      }
      else
      {
        _testCase.AutomaticExecutionSupportPercentage = 0;
      }


      // The percentage picks the support level: 0 is NONE, 100 is ALL and anything between is
      // PARTIAL. So 1 automatable step out of 200 gives 0 and counts as NONE.
      switch (_testCase.AutomaticExecutionSupportPercentage)
      {
        case 0:
          _testCase.SupportsAutomaticExecution = AutomaticExecutionSupport.NONE;
          break;
        case 100:
          _testCase.SupportsAutomaticExecution = AutomaticExecutionSupport.ALL;
          break;
        default:
          _testCase.SupportsAutomaticExecution = AutomaticExecutionSupport.PARTIAL;
          break;
      }     
    }


    /// <summary>
    /// Builds one stub per requested id, in input order and including duplicates; a repeated id
    /// reuses the stub built for its first occurrence, so each test case is loaded once. The value
    /// sets for all ids come from a single GetTestDataSetsInfos call made up front.
    /// </summary>
    public IList<TestCaseStub> GetTestCaseStubs(IList<int> _testCaseIds)
    {
      Dictionary<int, TestCaseStub> tcdict = new Dictionary<int, TestCaseStub>();
      List<TestCaseStub> result = new List<TestCaseStub>();

      IDictionary<int, IList<TestDataValueSet>> allValueSets = TestCaseVariablesUtils.GetLocalValueSetsFromDataSetsInfo(GetTestDataSetsInfos(_testCaseIds));

      foreach (int testCaseId in _testCaseIds)
      {
        if (!tcdict.ContainsKey(testCaseId))
        {
          TestCase tc = GetTestCaseById(testCaseId, false);
          TestCaseStub tcs = new TestCaseStub(tc, allValueSets[tc.Id]);
          tcdict.Add(testCaseId, tcs);
        }
        result.Add(tcdict[testCaseId]);
      }
      return result;
    }

    public IList<TestCaseStub> GetTestCaseStubsOptimized(IList<int> _testCaseIds)
    {
      var session = NHibernateHelper.GetCurrentSession();

      // Constructor with ten parameters. AliasToBeanConstructor calls it with the projected
      // columns by position, so the Select calls below must stay in the same order as these
      // parameter types.
      var c = typeof(TestCaseStub).GetConstructor(new[] { typeof(int), typeof(string), typeof(int), typeof(int), typeof(int), typeof(int), typeof(bool), typeof(bool), typeof(AutomaticExecutionSupport), typeof(string) });

      TestCaseStub tcStub = null;
      
      // Unlike GetTestCaseStubs, this builds the stubs from a single projection query without
      // loading entities. Ids with no row yield no stub, and without an OrderBy the rows arrive in
      // database order.
      var result = 
      session.QueryOver<TestCase>().IsInGLongList(tc => tc.Id, _testCaseIds)
             .SelectList(list => list
                 .Select(tc => tc.Id).WithAlias(() => tcStub.Id)
                 .Select(tc => tc.Name).WithAlias(() => tcStub.Name)                 
                 .Select(tc => tc.ProjectId).WithAlias(() => tcStub.ProjectId)                 
                 .Select(tc => tc.ProjectFolderId).WithAlias(() => tcStub.ProjectFolderId)                 
                 .Select(tc => tc.Version).WithAlias(() => tcStub.Version)                 
                 .Select(tc => tc.OperationNumber).WithAlias(() => tcStub.OperationNumber)                 
                 .Select(tc => tc.InRecycleBin).WithAlias(() => tcStub.InRecycleBin)                 
                 .Select(tc => tc.Archived).WithAlias(() => tcStub.Archived)                 
                 .Select(tc => tc.SupportsAutomaticExecution).WithAlias(() => tcStub.SupportsAutomaticExecution)    
                 .Select(tc => tc.RequiredAgents).WithAlias(() => tcStub.RequiredAgents)
             )
             .TransformUsing(Transformers.AliasToBeanConstructor(c))
             .List<TestCaseStub>();

      IDictionary<int, IList<TestDataValueSet>> allValueSets = TestCaseVariablesUtils.GetLocalValueSetsFromDataSetsInfo(GetTestDataSetsInfos(_testCaseIds));

      // Value sets are attached afterwards because they come from a separate test data query
      // rather than from the projection.
      foreach (TestCaseStub tcStub1 in result)
      {
        tcStub1.ValueSets = allValueSets[tcStub1.Id];
      }

      return result;
    }

    /// <summary>
    /// GetTestDataSetsInfos adds an entry for every requested id, so a test case without test data
    /// yields a set whose TestDataList is empty.
    /// </summary>
    public TestDataSet GetTestDataSetInfo(int _testCaseId)
    {
      IDictionary<int, TestDataSet> testDataSets = GetTestDataSetsInfos(new[] { _testCaseId });
      if (testDataSets.ContainsKey(_testCaseId))
        return testDataSets[_testCaseId];
      return null;
    }

    /// <summary>
    /// Builds a TestDataInfo from the columns through a constructor expression, without loading the
    /// TestData entity. Returns null if the id does not exist.
    /// </summary>
    public static TestDataInfo GetTestDataInfo(int _testDataId)
    {
      IQuery q = NHibernateHelper.GetCurrentSession()
        .CreateQuery("select new TestDataInfo(testData.Id, testData.Version, testData.DateCreated, testData.Creator, testData.LastModified, testData.LastModifiedBy, testData.Type, testData.OwnerItemId, testData.Deleted, testData.DataChecksum, testData.ValueSetsJSON, testData.VariablesJSON)" +
                            " from TestData testData where testData.Id = :id");
      q.SetInt32("id", _testDataId);
      return q.UniqueResult<TestDataInfo>();
    }

    IDictionary<int, TestDataSet> ITestCaseDataManager.GetTestDataSetsInfos(IList<int> _testCasesIds)
    {
      return GetTestDataSetsInfos(_testCasesIds);
    }

    /// <summary>
    /// Groups lightweight TestDataInfo objects by test case for a list of ids. The ids are queried
    /// in slices, so no IN clause exceeds SafeInClauseWrapper.DefaultMaxElementCountInClause.
    /// </summary>
    public IDictionary<int, TestDataSet> GetTestDataSetsInfos(IList<int> _testCasesIds)
    {
      ISession session = _nHibernateHelper.GetCurrentSession();

      int clauseSplitCount = SafeInClauseWrapper.DefaultMaxElementCountInClause;
      var result = new Dictionary<int, TestDataSet>();

      // Every requested Id gets an empty set first, so callers can index the result for test cases
      // with no data. A duplicate Id gets a single entry.
      _testCasesIds.Distinct().ToList().ForEach(id =>
      {
        result.Add(id,
          new TestDataSet
          {
            TestDataList = new List<TestDataInfo>(),
            TestCaseId = id
          });
      });

      // Each pass takes the next slice and replaces the parameter with the rest; Skip and ToList
      // build a new list, so the caller's list is left untouched. With 2500 ids and a limit of
      // 1000, the loop runs three queries of 1000, 1000 and 500 ids.
      while (_testCasesIds.Count > 0)
      {
        var partIds = _testCasesIds.Take(clauseSplitCount).ToList();
        _testCasesIds = _testCasesIds.Skip(clauseSplitCount).ToList();
        // SelectMany flattens each test case into one row per linked test data item, carrying the
        // test case id alongside the data fields.
        var partTestCases = session.Query<TestCase>().Where(testCase => partIds.Contains(testCase.Id)).SelectMany(testCase => testCase.TestDataList,
            (testCase, testData) => new TestDataInfoWithTestCaseId(testCase.Id, testData.Id, testData.Version, testData.DateCreated, testData.Creator, testData.LastModified, testData.LastModifiedBy, testData.Type, testData.OwnerItemId, testData.Deleted, testData.DataChecksum, testData.ValueSetsJSON, testData.VariablesJSON));
        foreach (var item in partTestCases.ToList())
        {
          var testCaseId = item.TestCaseId;
          var testDataInfo = item.TestDataInfo;
          // Indexing without a check works because the seeding step added every requested id.
          result[testCaseId].TestDataList.Add(testDataInfo);
        }
      }

      return result;
    }


    /// <summary>
    /// Loads the full TestData entities linked to the test case and returns them as a
    /// non-lightweight set; the Cast relies on each TestData being a TestDataInfo.
    /// </summary>
    public static TestDataSet GetTestDataSet(int testCaseId)
    {
      IQuery q = NHibernateHelper.GetCurrentSession().CreateQuery("select testData from TestCase testCase join testCase.TestDataList testData where testCase.Id = :id");
      q.SetInt32("id", testCaseId);
      IList<TestData> testDataList = q.List<TestData>();
      TestDataSet testDataSet;

      testDataSet = new TestDataSet
      {
        Lightweight = false,
        TestDataList = testDataList != null ? new List<TestDataInfo>(testDataList.Cast<TestDataInfo>()) : null,       
        TestCaseId = testCaseId
      };

      return testDataSet;
    }

    /// <summary>
    /// Fetches only the id and version of each linked test data item. GetTestCaseById attaches this
    /// to every loaded test case without loading the data itself.
    /// </summary>
    public static TestDataSetVersion GetTestDataSetVersion(int testCaseId)
    {
      IQuery q = NHibernateHelper.GetCurrentSession().CreateQuery("select new TestDataVersion(testData.Id, testData.Version)  from TestCase testCase join testCase.TestDataList testData where testCase.Id = :id");
      q.SetInt32("id", testCaseId);
      IList<TestDataVersion> testDataVersions = q.List<TestDataVersion>();

      TestDataSetVersion testDataSetVersion = new TestDataSetVersion
      {
        Elements = testDataVersions
      };

      return testDataSetVersion;
    }

    /// <summary>
    /// Lists the ids of all test cases whose TestDataList contains the given test data, with null
    /// ids dropped and duplicates removed.
    /// </summary>
    public static IList<int> GetTestCaseReferencingTestDataByTestDataId(int testDataId)
    {
      IQuery q = NHibernateHelper.GetCurrentSession().CreateQuery("select testCase.Id" +
                                                                  "  from TestCase testCase join testCase.TestDataList testData where testData.Id = :id");
      q.SetInt32("id", testDataId);
      return q.List<int?>().Where(value => value.HasValue).Select(value => value.Value).Distinct().ToList();
    }

    /// <summary>
    /// For each test data item owned locally by the test case, collects every test case that links
    /// to it, the test case itself included, and returns the distinct ids.
    /// </summary>
    public IList<int> GetTestCaseReferencingTestDataByTestCaseId(int testCaseId)
    {
      List<int> testCaseIds = new List<int>();
      foreach (TestDataInfo testDataInfo in GetTestDataSetInfo(testCaseId).TestDataList.Where(td => td.IsTestCaseLocalOwnedBy(testCaseId)))
      {
        testCaseIds.AddRange(GetTestCaseReferencingTestDataByTestDataId(testDataInfo.Id));
      }

      return testCaseIds.Distinct().ToList();
    }

    /// <summary>
    /// Prepares a test case's test data for saving. It sets HasVariables, refuses to drop locally
    /// owned data that other test cases still link to, and reports dropped local data in
    /// orphanedTestDataIds. It then swaps entity references for session-loaded TestData and saves
    /// or merges internal data. A null or not yet loaded list returns early with an empty orphan
    /// list.
    /// </summary>
    public static void SaveTestCaseTestDataIfNecessary(TestCase _testCase, User _user, out IList<int> orphanedTestDataIds)
    {
      orphanedTestDataIds = new List<int>();

      if (_testCase.TestDataList == null)
        return;

      if (_testCase.TestDataList is NHibernate.Collection.IPersistentCollection && !NHibernateUtil.IsInitialized(_testCase.TestDataList))
        return;

      // HasVariables is true if any test data item has at least one parsed value set. References
      // are first resolved to their stored TestDataInfo, and a reference to a missing id throws
      // ObjectNotFoundException.
      _testCase.HasVariables = _testCase.TestDataList.Any(td =>
      {
        TestDataInfo nullableTd = td;
        if (td is TestDataEntityReference)
        {
          TestDataInfo testDataInfoData = GetTestDataInfo(td.Id);
          if (testDataInfoData == null)
          {
            throw new ObjectNotFoundException(td.Id, typeof(TestData));
          }
          nullableTd = testDataInfoData;
        }
        IList<TestDataValueSet> testDataValueSets = nullableTd.GetParsedValueSets();
        return (testDataValueSets != null && testDataValueSets.Count > 0);
      }
      );

      // Only a test case that is already saved can have stored data to compare against, so for a
      // new one (Id 0) this check is skipped.
      if (_testCase.Id != 0)
      {
        //Check if the newly saved test case still contains some existing test data 
        foreach (int existingLocalOwnedTDId in GetTestDataSet(_testCase.Id).TestDataList.Where(td => td.IsTestCaseLocalOwnedBy(_testCase.Id)).Select(td => td.Id))
        {
          //if not is it referenced into some other test cases?
          if (!_testCase.TestDataList.Any(td => td.Id == existingLocalOwnedTDId))
          {
            // Data still linked from another test case stops the save with an exception. Data
            // linked only from this test case is recorded as orphaned, for the three-argument
            // UpdateTestCaseTestDataAfterSaveIfNecessary to delete.
            if (GetTestCaseReferencingTestDataByTestDataId(existingLocalOwnedTDId).Any(refTC => refTC != _testCase.Id))
            {
              throw new Exception(string.Format("TestData Id:{0} (owned by TC.Id:{1}) is missing when saving. Existing TestData cannot be removed, because is referenced by other test cases. See RQ041840", existingLocalOwnedTDId, _testCase.Id));
            }
            orphanedTestDataIds.Add(existingLocalOwnedTDId);            
          }
        }
      }
      
      NHibernateHelper.GetCurrentSession().Flush();

      // Iterates over a copy because entity references are replaced in the live list by RemoveAt
      // and Insert, which would break an enumerator over the list itself.
      foreach (var _testData in _testCase.TestDataList.ToList())
      {
        if (_testData is IEntityReference)
        {
          TestData referencedTestData = NHibernateHelper.GetCurrentSession().Load<TestData>(_testData.Id);
          if (referencedTestData == null)
          {
            throw new ObjectNotFoundException(_testData.Id, typeof(TestData));
          }
          // Replacing the item at the same index keeps the order of the test data list.
          int index = _testCase.TestDataList.IndexOf(_testData);
          _testCase.TestDataList.RemoveAt(index);
          _testCase.TestDataList.Insert(index, referencedTestData);
        }
        else if (_testData.Type == TestDataType.INTERNAL)
        {
          // New internal data (Id 0) is saved, internal data owned by this test case is merged,
          // and internal data owned by another test case is only logged. Data of any other type
          // that is not a reference is left alone.
          TestCaseVariablesUtils.ValidateTestData(_testData);
          if (_testData.Id == 0)
          {
            _testData.BeforeSave(_user);
            NHibernateHelper.GetCurrentSession()
                     .Save(_testData);
          }
          else if (_testData.OwnerItemId == _testCase.Id)
          {
            _testData.BeforeSave(_user);
            NHibernateHelper.GetCurrentSession()
                     .Merge(_testData);
          }
          else
          {
            _Log.InfoFormat("Saving test data of TC Id:{0}: TestData Id:{1} is referenced from TC Id:{2}, skipping", _testCase.Id, _testData.Id, _testData.OwnerItemId);
          }
        }
      }
    }

    /// <summary>
    /// Soft-deletes the test data owned locally by a test case: each item is marked Deleted and
    /// saved, not removed from the database. As a side effect, the test case's TestDataList is
    /// replaced by the filtered list of its own data.
    /// </summary>
    public static void UpdateTestCaseTestDataOnTestCaseDelete(TestCase _testCase, User _currentUser)
    {
      ISession session = NHibernateHelper.GetCurrentSession();
      if (_testCase.TestDataList == null)
        return;

      // Lazy-load proxies are evicted and fetched again, so that ownership is read from a loaded
      // object before filtering.
      _testCase.TestDataList = _testCase.TestDataList.Select(td => (td is TestDataLazyLoadProxy) ? NHibernateHelper.EvictAndReGet(session, td, td.Id) : td).Where(td => td.IsTestCaseLocalOwnedBy(_testCase.Id)
      ).ToList();

      _testCase.TestDataList.ToList().ForEach(td =>
      {
        td.Deleted = true;
        td.BeforeSave(_currentUser);
        session.SaveOrUpdate(td);
      });
    }

    /// <summary>
    /// Sets the owner of the internal test data after a save; no orphaned test data is deleted.
    /// </summary>
    public static void UpdateTestCaseTestDataAfterSaveIfNecessary(TestCase _testCase, int? copiedFromTestCaseId)
    {
      UpdateTestCaseTestDataAfterSaveIfNecessary(_testCase, copiedFromTestCaseId, null);
    }

    /// <summary>
    /// Claims internal, non-reference test data that has no owner, owner 0, or the test case it was
    /// copied from. Copying test case 12 to a new test case 40 moves data owned by 12 to 40. It
    /// then deletes the orphaned ids collected by SaveTestCaseTestDataIfNecessary and flushes.
    /// </summary>
    public static void UpdateTestCaseTestDataAfterSaveIfNecessary(TestCase _testCase, int? copiedFromTestCaseId, IList<int> orphanedTestDataIds)
    {
      if (_testCase.TestDataList == null)
        return;

      if (_testCase.TestDataList is NHibernate.Collection.IPersistentCollection && !NHibernateUtil.IsInitialized(_testCase.TestDataList))
        return;

      foreach (var testData in _testCase.TestDataList)
      {
        // The Internal test data must be imported or is just created.
        // Note: if we save a copy of a test case (specific save action Copy). The internal data also needs to be copied.
        // So set the OwnerItemId of internal test data in the copied test case correct.
        if (!(testData is IEntityReference) && testData.Type == TestDataType.INTERNAL && (testData.OwnerItemId == null || testData.OwnerItemId == 0 || testData.OwnerItemId == copiedFromTestCaseId))
        {
          testData.OwnerItemId = _testCase.Id;         
        }
      }

      if (orphanedTestDataIds != null)
      {
        foreach (int orphanedId in orphanedTestDataIds)
        {
          TestData orphanedTestData = NHibernateHelper.GetCurrentSession().Get<TestData>(orphanedId); 
          NHibernateHelper.GetCurrentSession().Delete(orphanedTestData);
        }
        NHibernateHelper.GetCurrentSession().Flush();
      }
    }

    /// <summary>
    /// Interface entry point that forwards to the three-argument static overload, so orphaned data
    /// is deleted on this path too.
    /// </summary>
    void ITestCaseDataManager.UpdateTestCaseTestDataAfterSaveIfNecessary(TestCase testCase, int? copiedFromTestCaseId, IList<int> orphanedTestDataIds)
    {
      UpdateTestCaseTestDataAfterSaveIfNecessary(testCase, copiedFromTestCaseId, orphanedTestDataIds);
    }

    void ITestCaseDataManager.UpdateLastExecutionOfTestScenario(int testScenarioId)
    {
      UpdateLastExecutionOfTestScenario(testScenarioId);
    }
  }
}
