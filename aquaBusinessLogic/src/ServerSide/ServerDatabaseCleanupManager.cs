/*
 * Runs a periodic cleanup that deletes old historized process building blocks and their inner
 * process elements. SetupDatabaseCleanupManager reads application settings into static fields,
 * which PerformDatabaseCleanup reads on each call. PerformDatabaseCleanup checks the configured
 * time-of-day window and, if the ProcessElements module is enabled, calls
 * RemoveOldProcessElementsFromDatabase. That method deletes candidates one at a time, each found
 * by a read-only query and removed in its own read-write session. Setup must run first, or no
 * module is active and nothing is deleted.
 */
using System;
using System.Linq;
using NHibernate;
using NHibernate.Criterion;
using System.Collections.Generic;
using System.Configuration;
using log4net;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.Database;
using aqua.Dto.ProcessEngine.JMeter;
using aqua.Dto.ProcessEngine.QTP;
using aqua.Dto.ProcessEngine.Ranorex;
using aqua.Dto.ProcessEngine.Shell;
using aqua.Dto.ProcessEngine.SoapUI;
using aqua.Dto.ProcessEngine.UFT;
using aqua.Dto.ProcessEngine.Jenkins;
using aqua.Dto.TestScenarios;

namespace aqua.BusinessLogic.ServerSide
{
  public class ServerDatabaseCleanupManager
  {
    private static readonly ILog _Log = LogManager.GetLogger(typeof(ServerDatabaseCleanupManager));

    /// <summary>
    /// Modules are combined bitwise into _ActiveModules, so each one needs its own bit value.
    /// </summary>
    [Flags]
    private enum DBCleanupModuleTypes
    {
      ProcessElements = 1
    }

    /// <summary>
    /// The fields below are filled by SetupDatabaseCleanupManager; a setting that is missing or
    /// fails to parse gets the default assigned there.
    /// </summary>
    private static int _ProcessElementsChunkSize = 0;
    private static int _ProcessElementsOlderThanDays = 0;
    private static TimeSpan _DBCleanupWorkerStartTime;
    private static TimeSpan _DBCleanupWorkerEndTime;
    private static ISet<AquaAgentJobTypes> _ProcessElementsJobTypes;
    /// <summary>
    /// Zero means no module is active, so PerformDatabaseCleanup does nothing until setup parses at
    /// least one module name.
    /// </summary>
    private static DBCleanupModuleTypes _ActiveModules = 0;

    /// <summary>
    /// Module names are separated by ';' and parsed case-sensitively. If the module key is missing
    /// or empty, this returns at once and leaves every other field at its initial value.
    /// </summary>
    internal static void SetupDatabaseCleanupManager()
    {
      String dbCleanupWorkerModules = ConfigurationManager.AppSettings["DBCleanupWorkerModules"];
      if (String.IsNullOrEmpty(dbCleanupWorkerModules))
      {
        return;
      }

      foreach (String moduleNameString in dbCleanupWorkerModules.Split(new char[] { ';' }))
      {
        DBCleanupModuleTypes moduleType;
        if (!Enum.TryParse<DBCleanupModuleTypes>(moduleNameString, out moduleType))
        {
          _Log.Error(String.Format("Unknown database cleanup worker module specified: {0}", moduleNameString));
          continue;
        }

        // Flags are OR-ed in, so a name listed twice has no extra effect.
        _ActiveModules |= moduleType;
      }

      String dbCleanupWorkerStartTime = ConfigurationManager.AppSettings["DBCleanupWorkerStartTime"];
      if (dbCleanupWorkerStartTime == null || !TimeSpan.TryParse(dbCleanupWorkerStartTime, out _DBCleanupWorkerStartTime))
      {
        _DBCleanupWorkerStartTime = TimeSpan.Zero;
      }

      String dbCleanupWorkerEndTime = ConfigurationManager.AppSettings["DBCleanupWorkerEndTime"];
      if (dbCleanupWorkerEndTime == null || !TimeSpan.TryParse(dbCleanupWorkerEndTime, out _DBCleanupWorkerEndTime))
      {
        // The default end time, together with a start of zero, makes the window cover the whole
        // day.
        _DBCleanupWorkerEndTime = new TimeSpan(23, 59, 59);
      }

      String dbCleanupWorkerPEChunkSize = ConfigurationManager.AppSettings["DBCleanupWorker.ProcessElementChunkSize"];
      if (dbCleanupWorkerPEChunkSize == null || !Int32.TryParse(dbCleanupWorkerPEChunkSize, out _ProcessElementsChunkSize))
      {
        _ProcessElementsChunkSize = 20;
      }

      String dbCleanupWorkerPEOlderThanDays = ConfigurationManager.AppSettings["DBCleanupWorker.ProcessElementOlderThanDays"];
      if (dbCleanupWorkerPEOlderThanDays == null || !Int32.TryParse(dbCleanupWorkerPEOlderThanDays, out _ProcessElementsOlderThanDays))
      {
        _ProcessElementsOlderThanDays = 30;
      }

      String dbCleanupWorkerPEJobTypes = ConfigurationManager.AppSettings["DBCleanupWorker.ProcessElementJobTypes"];
      // An empty but present value splits into one empty token, which fails to parse and is
      // logged, leaving the set empty.
      if (dbCleanupWorkerPEJobTypes != null)
      {
        _ProcessElementsJobTypes = new HashSet<AquaAgentJobTypes>();
        foreach (String jobType in dbCleanupWorkerPEJobTypes.Split(new char[] { ';' }))
        {
          AquaAgentJobTypes aquaJobType = 0;
          if (!Enum.TryParse<AquaAgentJobTypes>(jobType, out aquaJobType))
          {
            _Log.Error(String.Format("Unknown JobType specified for database cleanup: {0}", jobType));
            continue;
          }

          _ProcessElementsJobTypes.Add(aquaJobType);
        }
      }
      else
      {
        // With no job-type setting, every job type except _NONE is cleaned.
        _ProcessElementsJobTypes = new HashSet<AquaAgentJobTypes>(Enum.GetValues(typeof(AquaAgentJobTypes)).Cast<AquaAgentJobTypes>().Where(e => e != AquaAgentJobTypes._NONE));
      }
    }

    /// <summary>
    /// The window is inclusive at both ends. When start is later than end, it wraps past midnight.
    /// For example, with start 22:00 and end 02:00, 23:00 passes because it is not both before
    /// 22:00 and after 02:00, while 12:00 is both and returns.
    /// </summary>
    internal static void PerformDatabaseCleanup()
    {
      TimeSpan currentTime = DateTime.Now.TimeOfDay;
      if (_DBCleanupWorkerStartTime <= _DBCleanupWorkerEndTime)
      {
        if (currentTime < _DBCleanupWorkerStartTime || currentTime > _DBCleanupWorkerEndTime)
        {
          return;
        }
      }
      else if (currentTime < _DBCleanupWorkerStartTime && currentTime > _DBCleanupWorkerEndTime)
      {
        return;
      }

      if (_ActiveModules.HasFlag(DBCleanupModuleTypes.ProcessElements))
      {
        // The cutoff is local now minus the configured days. With the default of 30 days, any
        // matching execution on or after that instant keeps its block.
        RemoveOldProcessElementsFromDatabase(_ProcessElementsChunkSize, (DateTime.Now - TimeSpan.FromDays(_ProcessElementsOlderThanDays)), _ProcessElementsJobTypes);
      }
    }

    /// <summary>
    /// _numberOfElements caps how many block and element pairs are deleted. _olderThan is the
    /// execution-date cutoff, and _technologies chooses which concrete inner element classes are
    /// eligible.
    /// </summary>
    internal static void RemoveOldProcessElementsFromDatabase
      (int _numberOfElements,
        DateTime _olderThan,
        ISet<AquaAgentJobTypes> _technologies)
    {
      _Log.InfoFormat("Starting cleanup of old process elements: Types={0}; NumberOfElements={1}; olderThan={2}", String.Join(",", _technologies),
        _numberOfElements, _olderThan);

      // Each job type maps to one process element class. A type with no mapping becomes null.
      List<Type> _typesToProcess = _technologies.Select(t => ConvertJobTypeToProcessElementType(t)).ToList();

      // Each pass deletes at most one block and its inner element, so one call removes at most
      // _numberOfElements pairs. A fresh read-only session per pass means each query sees the previous pass's
      // committed delete.
      for (int i = 0; i < _numberOfElements; i++)
      {
        object[] queryResult;
        using (var dbSession = new ReadOnlySessionScope())
        {
          AutomatedTestJobExecution atje = null;
          AutomatedTestStepExecution atse = null;
          SimpleProcessBuildingBlock spbb = null;
          ProcessElement innerPe = null;

          // This OR condition matches an inner element whose runtime class is any of the selected
          // classes.
          Disjunction typeDisjunction = Restrictions.Disjunction();
          foreach (Type peType in _typesToProcess)
          {
            typeDisjunction.Add(Restrictions.Where(() => innerPe.GetType() == peType));
          }

          // This selects one block where both the block and its inner element are historized. It
          // projects the block id and the inner element id as a two-item row.
          queryResult = dbSession.Session.QueryOver<SimpleProcessBuildingBlock>(() => spbb)
            .JoinAlias(() => spbb.ProcessElement, () => innerPe)
            .Where(() => spbb.Historized)
            .Where(() => innerPe.Historized)
            .Where(typeDisjunction)
            // Only process if there are no recent, lazy or unfinished executions
            .WithSubquery.WhereNotExists<AutomatedTestJobExecution>(QueryOver.Of<AutomatedTestJobExecution>(() => atje)
              .JoinAlias(() => atje.ExecutedTestSteps, () => atse)
              .Where(() => atse.BuildingBlock.Id == spbb.Id)
              .Where(Restrictions.Disjunction()
                .Add(Restrictions.Where(() => atse.LazyExecution))
                .Add(Restrictions.Where(() => atje.ExecutionDate >= _olderThan))
                .Add(Restrictions.WhereNot(() => atje.Status.IsIn(AutomatedTestJobExecution.AcceptedAutomatedFinishStatuses))))
              .Select(Projections.Property(() => atje.Id)))
            .Select(Projections.ProjectionList()
              .Add(Projections.Property(() => spbb.Id))
              .Add(Projections.Property(() => innerPe.Id)))
            .Take(1).SingleOrDefault<object[]>();
        }

        // A null result means no eligible pair remains, so the loop ends before reaching the
        // limit.
        if (queryResult == null)
        {
          break;
        }

        int spbbId = (int)queryResult[0];
        int innerPeId = (int)queryResult[1];

        _Log.DebugFormat("Going to delete ProcessElement {0} and SimpleProcessBuildingBlock {1}", innerPeId, spbbId);
        using (var scope = new ReadWriteSessionScope())
        {
          int passedProcessElementExecutionsUpdated = 0;

          // Executions that point at either element have that link set to null before the deletes.
          // This keeps removed rows from staying referenced.
          int updateCount = scope.Session.CreateQuery("UPDATE ProcessElementExecution SET ProcessingElement = null WHERE ProcessingElement.Id IN (:peIds)")
            .SetParameterList("peIds", new List<int> { innerPeId, spbbId }).ExecuteUpdate();
          // If the bulk update touched no rows, this finds the executions through their test
          // step's building block id instead. It then nulls those executions by their own ids.
          if (updateCount == 0)
          {
            // Update by some crazy nhibernate mechanism didn't work, try manually...
            ProcessElementExecution pee = null;
            IList<int> peeIds = scope.Session.QueryOver<ProcessElementExecution>(() => pee)
                .JoinQueryOver<TestStepExecution>(() => pee.TestStepExecution)
                .Where(tse => ((AutomatedTestStepExecution)tse).BuildingBlock.Id.IsIn(new int[] { innerPeId, spbbId }))
                .Select(Projections.Property(() => pee.Id))
                .List<int>();

            if (peeIds.Count > 0)
            {
              passedProcessElementExecutionsUpdated = scope.Session.CreateQuery("UPDATE ProcessElementExecution SET ProcessingElement = null WHERE Id in (:peeIds)")
                .SetParameterList("peeIds", peeIds).ExecuteUpdate();
            }
          }

          // Step executions that refer to the block are detached so the block can be deleted.
          int stepExecutionUpdated = scope.Session.CreateQuery("UPDATE AutomatedTestStepExecution SET BuildingBlock = null WHERE BuildingBlock.Id = :spbbId")
            .SetParameter("spbbId", spbbId).ExecuteUpdate();

          // The block, which refers to the inner element, is deleted before that element.
          scope.Session.Delete("FROM ProcessElement pe where pe.Id = ?", spbbId, NHibernateUtil.Int32);
          scope.Session.Delete("FROM ProcessElement pe where pe.Id = ?", innerPeId, NHibernateUtil.Int32);

          // Both updates and both deletes are committed together in this one read-write session.
          scope.Commit();
          _Log.DebugFormat("Successfully deleted ProcessElement {0} and SimpleProcessBuildingBlock {1}. Unlinked {2} ProcessElementExecutions and {3} TestStepExecutions. Fixed {4} ProcessElementExecutions with incorrect links.", innerPeId, spbbId, updateCount, stepExecutionUpdated, passedProcessElementExecutionsUpdated);
        }
      }

      _Log.Info(String.Format("Completed cleanup of old process elements: Types={0}; NumberOfElements={1}; olderThan={2}", String.Join(",", _technologies),
        _numberOfElements, _olderThan));
    }

    /// <summary>
    /// This maps a job type to the process element class used in the type filter. _NONE and any
    /// unlisted value return null.
    /// </summary>
    private static Type ConvertJobTypeToProcessElementType(AquaAgentJobTypes _jobType)
    {
      switch (_jobType)
      {
        case AquaAgentJobTypes.Database:
          return typeof(DatabaseProcessElement);
        case AquaAgentJobTypes.JMeter:
          return typeof(JMeterProcessElement);
        case AquaAgentJobTypes.QTP:
          return typeof(QTPProcessElement);
        case AquaAgentJobTypes.UFT:
          return typeof(UFTProcessElement);
        case AquaAgentJobTypes.Ranorex:
          return typeof(RanorexProcessElement);
        case AquaAgentJobTypes.PowerShell:
          return typeof(PowerShellProcessElement);
        case AquaAgentJobTypes.SoapUI:
          return typeof(SoapUIProcessElement);
        case AquaAgentJobTypes.UnixShell:
          return typeof(UnixShellProcessElement);
        case AquaAgentJobTypes.Jenkins:
          return typeof(JenkinsProcessElement);
        default:
          return null;
      }
    }
  }
}
