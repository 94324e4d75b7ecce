/*
 * Runs a background loop that turns test scenario schedules into queued scheduled jobs and then
 * starts them, visiting every customer database on each pass. Run first records the current minute
 * per customer, then on each pass replays every whole minute elapsed since that customer's last
 * processed minute through ScheduleTasks, which queues a ScheduledJob for each due schedule that
 * is not blocked. ExecuteJobs then removes and starts one queued job. The loop sleeps five seconds
 * only when no customer started a job, and Stop clears the shared volatile flag and joins the
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using log4net;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess;
using aqua.Dto.TestScenarios;
using aqua.DataAccess.Util;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.DataAccess.Databases;
using aqua.Dto;
using aqua.Exceptions;

namespace aqua.BusinessLogic.ProcessEngine
{
    public class ScheduledTasksController
    {
        private Thread _Thread;

        /// <summary>
        /// Each call creates a new thread running Run, which loops while _ContinueRunning stays
        /// set.
        /// </summary>
        public void Start()
        {
            _Thread = new Thread( Run );

            _Thread.Start();
        }

        public void Stop()
        {
            if( _Thread == null )
            {
                _Log.Info( "Scheduled tasks controller wasn't started" );
                return;
            }
            _Log.Info( "- Stopping scheduled tasks controller" );
            _ContinueRunning = false;
            // Blocks until the current pass ends, which can include the five-second idle sleep or
            // a job being started.
            _Thread.Join();
            _Log.Info( "- Stopped scheduled tasks controller" );
        }

        private void Run()
        {
            // Keyed by customer id, with 0 when the call context has none; each value is the last
            // minute for which schedules were processed.
            Dictionary<int, DateTime> lastSuccessfulExecutionPerCustomer = new Dictionary<int, DateTime>();
            MultiCustomerDatabaseIterator.ExecuteForAllCustomerDatabases(
                false,
                delegate ()
                {
                    DateTime now = DateTime.Now;
                    // Truncates to the whole minute so catch-up steps land on minute boundaries,
                    // e.g. 10:15:42 becomes 10:15:00.
                    now = new DateTime( now.Year, now.Month, now.Day, now.Hour, now.Minute, 0 );

                    int customerId = 0;
                    if( CustomerDatabaseManager.CustomerIdInCallContext.HasValue )
                    {
                        customerId = CustomerDatabaseManager.CustomerIdInCallContext.Value;
                    }
                    lastSuccessfulExecutionPerCustomer.Add( customerId, now );
                } );
            while( _ContinueRunning )
            {
                bool jobExecuted = false;

                MultiCustomerDatabaseIterator.ExecuteForAllCustomerDatabases(
                    false,
                    delegate ()
                    {
                        int customerId = 0;
                        if( CustomerDatabaseManager.CustomerIdInCallContext.HasValue )
                        {
                            customerId = CustomerDatabaseManager.CustomerIdInCallContext.Value;
                        }

                        try
                        {
                            DateTime lastSuccessfulExecution = lastSuccessfulExecutionPerCustomer[ customerId ];
                            DateTime now = DateTime.Now;
                            // Processes each missed minute in order once strictly more than 60
                            // seconds have passed. Example: last 10:15:00, now 10:17:05 gives 125
                            // s, so 10:16:00 is scheduled, then 10:17:00, and at 5 s the loop
                            // stops. The stored minute advances even if a schedule produced no
                            // job, but an exception from ScheduleTasks leaves it unrecorded, so
                            // the next pass tries that minute again.
                            while( ( now - lastSuccessfulExecution ).TotalSeconds > 60 )
                            {
                                DateTime forTime = lastSuccessfulExecution.AddMinutes( 1 );
                                ScheduleTasks( forTime );
                                lastSuccessfulExecutionPerCustomer[ customerId ] = forTime;
                                lastSuccessfulExecution = forTime;
                            }
                            // At most one job per customer per pass; a job started for any
                            // customer skips the sleep so the queue drains quickly.
                            if( this.ExecuteJobs() )
                                jobExecuted = true;
                        }
                        catch( Exception ex )
                        {
                            _Log.Error( "Error while processing scheduled automation jobs for customer " + customerId, ex );
                        }
                    } );

                if( !jobExecuted )
                    Thread.Sleep( new TimeSpan( 0, 0, 5 ) );
            }
        }

        /// <summary>
        /// Works in one read-write transaction: each schedule current at _useTime is checked, and
        /// the jobs for those that qualify are committed together at the end.
        /// </summary>
        private void ScheduleTasks( DateTime _useTime )
        {
            // cache agent server lists as this might be called multiple times on server each second
            Dictionary<int, IList<AgentServerBase>> projectAgentServers = new Dictionary<int, IList<AgentServerBase>>();

            using( ReadWriteSessionScope scope = new ReadWriteSessionScope() )
            {
                IList<TestScenarioSchedule> schedules = ScheduleDataManager.GetCurrentTestScenarioSchedules( _useTime );
                foreach( TestScenarioSchedule schedule in schedules )
                {
                    // make sure the test scenario in schedule is not stale - schedules
                    // now are cached in cache where they stay independed of the 
                    // scenario objector or test jobs changes
                    scope.Session.Evict( schedule.TestScenario );
                    // The schedule's scenario may be a cached, stale object, so it is evicted from
                    // the session and reloaded by id before its project, jobs and active
                    // executions are read.
                    schedule.TestScenario = TestScenarioDataManager.GetTestScenarioById( schedule.TestScenario.Id );

                    int projId = schedule.TestScenario.ProjectId;
                    // Agent lists are fetched once per project within this call, since several
                    // schedules can share a project.
                    if( !projectAgentServers.ContainsKey( projId ) )
                        projectAgentServers[ projId ] = ProcessEngineDataManager.GetAgentServerList( projId );

                    int? activeExecutionId = TestScenarioDataManager.AnyActiveTestScenarioExecutions( schedule.TestScenario.Id );
                    List<string> requiredAgentNames = GetAgentsForSchedule( schedule );
                    // A schedule is skipped when it forbids queuing while an execution is active,
                    // or when none of its required agents is Active or Busy; a skipped schedule
                    // gets no job for this minute.
                    if( schedule.DoNotExecuteIfInQueue && activeExecutionId != null )
                    {
                        _Log.InfoFormat( "There is already a running execution (Id:{0}) of test scenario (Id:{1}) related to this schedule ({2}), we won't execute it now.",
                            activeExecutionId.Value, schedule.TestScenario.Id, schedule.Name );
                    }
                    else if( !IsAtLeastOneAgentOnline( projectAgentServers[ projId ], requiredAgentNames ) )
                    {
                        _Log.InfoFormat( "All of the agents required for schedule '{0}' (agents: {1}) are currently offline, won't execute it now",
                            schedule.Name, string.Join( ",", requiredAgentNames.ToArray() ) );
                    }
                    else
                    {
                        ScheduledJob job = new ScheduledJob();
                        job.TestScenario = schedule.TestScenario;
                        job.Schedule = schedule;
                        scope.SaveOrUpdate( job );
                    }
                }
                scope.Commit();
            }
        }

        /// <summary>
        /// A schedule-level agent name overrides the per-job agents; otherwise each job's
        /// AgentToUse is collected, which can give duplicates or an empty list.
        /// </summary>
        private List<string> GetAgentsForSchedule( TestScenarioSchedule _schedule )
        {
            List<string> resultAgentNames = new List<string>();
            if( _schedule.AgentName != null )
            {
                resultAgentNames.Add( _schedule.AgentName );
                return resultAgentNames;
            }
            foreach( TestJob job in _schedule.TestScenario.TestJobs )
            {
                if( job.AgentToUse != null )
                {
                    resultAgentNames.Add( job.AgentToUse );
                }
            }
            return resultAgentNames;
        }

        private bool IsAtLeastOneAgentOnline( IList<AgentServerBase> _availableAgents, List<string> _requiredAgentNames )
        {
            // An empty list means no particular agent is required, so the schedule counts as
            // runnable.
            if( _requiredAgentNames.Count == 0 )
                return true;
            foreach( AgentServerBase availableAgent in _availableAgents )
            {
                if( _requiredAgentNames.Contains( availableAgent.Name ) )
                {
                    // An agent with a required name counts as online only when Active or Busy.
                    if( availableAgent.SimpleStatus == AgentServerSimpleStatus.Active ||
                        availableAgent.SimpleStatus == AgentServerSimpleStatus.Busy )
                        return true;
                }
            }
            return false;
        }

        /// <returns>true if some job was executed</returns>
        private bool ExecuteJobs()
        {
            ScheduledJob job = null;
            // The job is deleted and committed in its own transaction before it is started, so a
            // failed start does not leave it queued for another attempt.
            using( ReadWriteSessionScope scope = new ReadWriteSessionScope() )
            {
                job = ScheduleDataManager.GetFirstScheduledJob();
                if( job != null )
                {
                    _Log.DebugFormat( "Going to execute scheduled job {0}. TestScenario: {1}, TestScenarioSchedule: {2}",
                        job.Id, job.TestScenario.Id, job.Schedule.Id );
                    scope.Session.Delete( job );
                    scope.Commit();
                }
            }
            using( ReadWriteSessionScope scope = new ReadWriteSessionScope() )
            {
                if( job != null )
                {
                    try
                    {
                        BusinessLogic.ServerSide.ServerTestScenarioManager.ExecuteTestScenario( job.TestScenario.Id, job.Schedule );
                    }
                    catch( Exception ex )
                    {
                        _Log.ErrorFormat( "Exception occurred when trying to execute scheduled run of test scenario {0}. TestScenarioSchedule: {1}", job.TestScenario.Id, job.Schedule.Id );
                        // The exception reaches the catch in Run, which logs it for the customer;
                        // jobExecuted stays false for that customer.
                        throw ex;
                    }
                }
				scope.Commit();

                return job != null;
            }
        }

        private static ILog _Log = LogManager.GetLogger( typeof( ScheduledTasksController ) );

        /// <summary>
        /// Starts true so Run loops from the first Start; only Stop clears it, and volatile makes
        /// the change visible to the worker thread.
        /// </summary>
        private volatile bool _ContinueRunning = true;
    }
}
