/*
 * Runs the jobs of an automated test scenario execution request one by one. Each job runs in its
 * own ReadWriteSessionScope, which first takes database locks on the job's related objects, then
 * schedules an automated test case execution and resumes the scenario execution before committing.
 * Progress is reported after each committed job. The first exception stops the loop and ends the
 * task as Failed. Jobs committed before the failure are not reverted.
 */
using System;
using System.Linq;
using aqua.DataAccess;
using aqua.DI;
using aqua.LongRunningTask;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto.Label;
using aqua.Dto.ProcessEngine;
using aqua.Dto.TestScenarios;
using aqua.Utils;
using aqua.Dto.TestCases;
using log4net;
using Microsoft.Extensions.DependencyInjection;
using NHibernate;
using NHibernate.Linq;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask
{
    public class ProcessAutomatedTestScenarioExecutionTask : LongRunningTask
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(ProcessAutomatedTestScenarioExecutionTask));

        private EnqueueAutomatedTestScenarioExecutionRequest _Request;
        private int _UserId;
        private readonly IServerTestScenarioManager _serverTestScenarioManager;

        /// <summary>
        /// The test scenario manager is resolved from ServiceLocator here, so construction fails if
        /// it cannot be obtained.
        /// </summary>
        public ProcessAutomatedTestScenarioExecutionTask(EnqueueAutomatedTestScenarioExecutionRequest request, int userId) 
        {
            _Request = request;
            _UserId = userId;
            _serverTestScenarioManager = ServiceLocator.ServiceProvider.GetRequiredService<IServerTestScenarioManager>();
            if (_serverTestScenarioManager == null)
                throw new NullReferenceException("ServerTestScenarioManager has not been initialized");
        }

        public override LongRunningTaskType TaskType { get { return LongRunningTaskType.ProcessAutomatedTestScenarioExecutionTask; } }

        public override void Execute()
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            _Log.InfoFormat("{0}: Starting ProcessAutomatedTestScenarioExecutionTask for TS.Id:{1}, TSE.Id:{2}, Number for jobs:{3}", Guid, _Request.TestScenarioId, _Request.TestScenarioExecutionId, _Request.TestJobToExecute.Count);

            int loopIndex = 0;
            try
            {
                // Entries are processed in the order of TestJobToExecute, and loopIndex counts
                // only jobs whose transaction has committed.
                foreach (var entry in _Request.TestJobToExecute)
                {
                    _Log.DebugFormat("{0}: Going to execute testCase:{1} in testScenario:{2} ({3} of {4})", Guid, entry.TestCaseId, _Request.TestScenarioId, loopIndex+1, _Request.TestJobToExecute.Count);

                    var watchLoop = System.Diagnostics.Stopwatch.StartNew();

                    using (var ss = new ReadWriteSessionScope ())
                    {
                        ISession session = ss.Session;

                        // The database locks are acquired before any entity is loaded in this
                        // transaction, so the reads below see the locked state.
                        TestScenarioDataManager.AcquireDbLockForTestJobExecutionRelatedObjects(entry.TestJobId, entry.TestCaseId, _Request.TestScenarioId, _Request.TestScenarioExecutionId);
                        TestCase testCase = TestCaseDataManager.GetTestCaseById(entry.TestCaseId, TestCaseInitializationInfo.LinkedObjectsIds);
                        TestJob job = session.QueryOver<TestJob>().Where(a => a.Id == entry.TestJobId).Fetch(SelectMode.Fetch, a => a.TestScenario).SingleOrDefault();
                        // The scenario execution entity is loaded by the request's id for every
                        // job. SequentialExecution is therefore rewritten from the request in each
                        // transaction.
                        TestScenarioExecution entity = session.Get<TestScenarioExecution>(_Request.TestScenarioExecutionId);
                        
                        entity.SequentialExecution = _Request.SequentialExecution;

                        // When the entry has null Labels, the execution's Labels stays null rather
                        // than becoming an empty list.
                        var testCaseExecution = new AutomatedTestCaseExecution()
                        {
                            AgentName = entry.AgentName,
                            TestedVersion = entry.TestedVersion,
                            Labels = entry.Labels?.Select(label => new LabelAttached() { Id = label.Id, Name = label.Name }).ToList(),
                        };

                        _serverTestScenarioManager.ScheduleAutomatedTestCaseExecution(testCase,
                            testCaseExecution,
                            _Request.TestScenarioId, 
                            entry.TestJobId, 
                            _UserId,
                            entity);                

                        // The scenario execution is resumed after every scheduled job, not once
                        // after the loop, and the resume is committed together with that job.
                        _serverTestScenarioManager.ResumeAutomatedExecutionOfTestScenario(_Request.TestScenarioExecutionId, null);

                        ss.Commit();
                    }
                    loopIndex++;
                    // Progress reports loopIndex jobs done out of the request's total, with no
                    // failures counted.
                    GetTaskInfo().UpdateProgress(loopIndex, _Request.TestJobToExecute.Count, 0, null);
                    _Log.DebugFormat("{0}: TestCase:{1} in testScenario:{2} ({3} of {4}) has been executed in {5} ms", Guid, entry.TestCaseId, _Request.TestScenarioId, loopIndex, _Request.TestJobToExecute.Count, watchLoop.ElapsedMilliseconds);
                }
                GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Succeeded, loopIndex, _Request.TestJobToExecute.Count, 0);
            }
            catch (Exception ex)
            {
                // _TasksFailed reuses loopIndex, the number of jobs already committed.
                GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Failed,
                                             tasksCompleted: loopIndex,
                                             tasksTotal: _Request.TestJobToExecute.Count,
                                             _TasksFailed: loopIndex,
                                             LongRunningTaskMessageId.Failure__Executed_F_of_T, ex);

                // loopIndex+1 is the 1-based position of the failing entry. For example, a failure
                // on the third of five jobs leaves loopIndex at 2 and logs 3.
                string message = 
                    string.Format("{0}: Exception when starting execution of testScenario:{1}. Done so far: {2} out of {3}. Task was created at: \n{4}", 
                        Guid, _Request.TestScenarioId, loopIndex+1, _Request.TestJobToExecute.Count, CreatedAt.ToString().PrependLines(">>>>> "));
                _Log.Error(message, ex);
            }
            // The closing log line runs on both the success and the failure path and reports the
            // total elapsed time.
            _Log.InfoFormat("{0}: Finishing ProcessAutomatedTestScenarioExecutionTask for TS.Id:{1}, TSE.Id:{2}, Number for jobs:{3}. Took {4} ms", Guid, _Request.TestScenarioId, _Request.TestScenarioExecutionId, _Request.TestJobToExecute.Count, watch.ElapsedMilliseconds);
        }
    }
}
