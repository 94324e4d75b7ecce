/*
 * Turns due test scenario schedules into queued scheduled jobs and executes one queued job per
 * run. The last handled minute is kept in the job's data map. Each run steps forward from that
 * minute one minute at a time, creating scheduled jobs for every minute that has passed. Each
 * minute is stored as soon as it is done, so an interrupted catch-up resumes from there. Finally,
 * at most one queued job is executed, and the job asks to run again if it found one.
 */
using System;
using System.Collections.Generic;
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.Dto.TestScenarios;
using aqua.DI;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Quartz;

namespace aqua.BusinessLogic.Jobs
{
    /// <summary>
    /// Quartz attribute that saves JobDataMap changes after each run. This is how the last handled
    /// minute carries over to the next run.
    /// </summary>
    [PersistJobDataAfterExecution]
    internal class TestScenarioSchedulingJob : CustomerJobBase
    {
        private static ILog _Log = LogManager.GetLogger(typeof(TestScenarioSchedulingJob));
        /// <summary>
        /// Data map key under which the last handled minute is stored.
        /// </summary>
        private const string _lastSuccessfulExecutionKey = "lastSuccessfulException";

        public TestScenarioSchedulingJob(IMultiCustomerDatabaseIterator databaseIterator, ILogger<TestScenarioSchedulingJob> logger)
            : base(databaseIterator, logger)
        {
        }

        protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
        {
            // in the past, there may have been problems with this job, leaving possibly scheduled testscenarios unrun.
            // For this, we'll process all timestamps starting from the last run of this job.
            DateTime lastExecution = GetLastSuccessfulExecution(context);
            DateTime now = DateTime.Now;
            // Worked example: with 10:00 stored and now at 10:03:30, the minutes 10:01, 10:02 and
            // 10:03 are scheduled. At 10:03 the remaining gap is 30 s, which is not over one
            // minute, so the loop stops.
            while (now - lastExecution > TimeSpan.FromMinutes(1))
            {
                var nextExecution = lastExecution.AddMinutes(1);
                ScheduleTasks(nextExecution);
                UpdateLastSuccessfulExecution(context, nextExecution);
                lastExecution = nextExecution;
            }

            // ExecuteJobs returns true when it ran a job, so the result is inverted: false asks
            // for another run while jobs may remain, and true means the queue was empty.
            return !ExecuteJobs();
        }

        private DateTime GetLastSuccessfulExecution(IJobExecutionContext context)
        {
            // A missing entry and the default DateTime are both treated as having no previous run.
            if (context.JobDetail.JobDataMap.TryGetDateTimeValue(_lastSuccessfulExecutionKey, out var ret))
            {
                if (ret != default(DateTime))
                {
                    return ret;
                }
            }

            DateTime now = DateTime.Now;
            // The current time with seconds and fractions dropped; for example, 14:37:25 becomes
            // 14:37:00. It is stored right away, and the 25 s gap is under a minute, so the first
            // run has nothing to catch up.
            var midnightOfToday = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            UpdateLastSuccessfulExecution(context, midnightOfToday);
            return midnightOfToday;
        }
        
        private void UpdateLastSuccessfulExecution(IJobExecutionContext context, DateTime lastSuccessfulExecution)
        {
            context.JobDetail.JobDataMap.Put(_lastSuccessfulExecutionKey, lastSuccessfulExecution);
        }


        private void ScheduleTasks(DateTime _useTime)
        {
            // All available agents per project, will be read lazily when needed
            var agentsPerProject = new Dictionary<int, IList<AgentServerBase>>();
            using (var scope = new ReadWriteSessionScope())
            {
                foreach (var schedule in ScheduleDataManager.GetCurrentTestScenarioSchedules(_useTime))
                {
                    // The schedule's scenario is evicted from the session and reloaded without
                    // test cases before it is used.
                    scope.Session.Evict(schedule.TestScenario);
                    schedule.TestScenario =
                        TestScenarioDataManager.GetTestScenarioByIdWithoutTestCases(schedule.TestScenario.Id);

                    int projectId = schedule.TestScenario.ProjectId;
                    // Agent lists are cached by project ID only for this call, so each project is
                    // queried at most once per minute processed.
                    if (!agentsPerProject.ContainsKey(projectId))
                    {
                        agentsPerProject[projectId] = ProcessEngineDataManager.GetAgentServerList(projectId);
                    }

                    int? existingExecution = TestScenarioDataManager.AnyActiveTestScenarioExecutions(schedule.TestScenario.Id);
                    var requiredAgents = GetAgentsForSchedule(schedule);
                    // The active-execution check comes first. The agent check applies only when at
                    // least one agent is required; an empty list means there is no agent
                    // constraint.
                    if (schedule.DoNotExecuteIfInQueue && existingExecution != null)
                    {
                        _Log.Info(
                            $"There is already a running execution (Id:{existingExecution.Value}) of test scenario (Id:{schedule.TestScenario.Id}) related to this schedule ({schedule.Name}), we won't execute it now.");
                        continue;//not needed but explicit
                    }
                    else if (requiredAgents.Count > 0 && !IsAtLeastOneAgentOnline(agentsPerProject[projectId], requiredAgents))
                    {
                        _Log.Info(
                            $"All of the agents required for schedule '{schedule.Name}' (agents: {String.Join(",", requiredAgents.ToArray())}) are currently offline, won't execute it now");
                        continue;
                    }

                    ScheduledJob sj = new ScheduledJob();
                    sj.TestScenario = schedule.TestScenario;
                    sj.Schedule = schedule;
                    scope.SaveOrUpdate(sj);
                }

                // A single commit covers all scheduled jobs created for this minute.
                scope.Commit();
            }
        }

        /// <summary>
        /// A schedule-level AgentName overrides the test jobs' agents. Otherwise, each test job's
        /// AgentToUse is collected, duplicates included.
        /// </summary>
        private List<string> GetAgentsForSchedule(TestScenarioSchedule _schedule)
        {
            List<string> usableAgents = new List<string>();
            if (_schedule.AgentName != null)
            {
                usableAgents.Add(_schedule.AgentName);
                return usableAgents;
            }

            foreach (var testJob in _schedule.TestScenario.TestJobs)
            {
                if (testJob.AgentToUse != null)
                {
                    usableAgents.Add(testJob.AgentToUse);
                }
            }

            return usableAgents;
        }

        /// <summary>
        /// Only Idle and Busy count as online. A required agent missing from the project's list
        /// never counts.
        /// </summary>
        private bool IsAtLeastOneAgentOnline(IList<AgentServerBase> _availableAgents, List<string> _requiredAgentNames)
        {
            foreach (var agent in _availableAgents)
            {
                if (_requiredAgentNames.Contains(agent.Name))
                {
                    if (agent.SimpleStatus == AgentServerSimpleStatus.Idle ||
                        agent.SimpleStatus == AgentServerSimpleStatus.Busy)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The job is deleted and committed in its own scope before execution, so it leaves the
        /// queue even if execution then throws. That exception is logged and rethrown.
        /// </summary>
        private bool ExecuteJobs()
        {
            ScheduledJob job = null;
            using (var scope = new ReadWriteSessionScope())
            {
                job = ScheduleDataManager.GetFirstScheduledJob();
                if (job != null)
                {
                    _Log.DebugFormat("Going to execute scheduled job {0}. TestScenario: {1}, TestScenarioSchedule: {2}",
                        job.Id, job.TestScenario.Id, job.Schedule.Id);
                    scope.Session.Delete(job);
                    scope.Commit();
                }
            }

            using (var scope = new ReadWriteSessionScope())
            {
                if (job != null)
                {
                    try
                    {
                        ServiceLocator.ServiceProvider.GetRequiredService<IServerTestScenarioManager>().ExecuteTestScenario(job.TestScenario.Id, job.Schedule);
                    }
                    catch (Exception)
                    {
                        _Log.Error(
                            $"Exception occurred when trying to execute scheduled run of test scenario {job.TestScenario.Id}. TestScenarioSchedule: {job.Schedule.Id}");
                        throw;
                    }
                }

                scope.Commit();
                return job != null;
            }
        }
    }
}
