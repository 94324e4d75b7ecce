/*
 * Aborts a list of test job executions one at a time, reporting progress after each. Each abort
 * runs in its own read-write session, which is committed before the next abort begins. The abort
 * call can hand back a test execution id; these ids are collected and deduplicated, and one resume
 * task is started for each of them only after every abort has finished. The first exception ends
 * the loop and records an error status that reports how many aborts had completed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using aqua.DataAccess.NHibernateSupport;
using aqua.LongRunningTask;
using log4net;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask
{
    /// <summary>
    /// A long running task that Aborts the given TestJobExecutions. 
    /// This class must be instantiated and passed to ServerLongRunningTaskManager to be executed asynchronously.
    /// </summary>
    public class AbortTestJobExecutionsTask : LongRunningTask, ICustomerAwareLongRunningTask
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(AbortTestJobExecutionsTask));
        private int _CustomerId;
        private IList<int> _TestJobexecutionIds;
        /// <summary>
        /// The count is taken when the task is built and is later reported as both the done and the
        /// total figure on success.
        /// </summary>
        private int _NumberOfTjes;

        /// <summary>
        /// The id list must not be null, because its Count is read here.
        /// </summary>
        public AbortTestJobExecutionsTask(int _customerId, IList<int> _testJobExecutionIds)
        {
            _CustomerId = _customerId;
            _TestJobexecutionIds = _testJobExecutionIds;
            _NumberOfTjes = _TestJobexecutionIds.Count;
        }

        public override void Execute()
        {
            var sw = Stopwatch.StartNew();
            var total = _TestJobexecutionIds.Count;
            var progress = 0;
            // A set is used so that several job executions returning the same test execution id
            // lead to only one resume task.
            ISet<int> testExecutionIds = new HashSet<int>();
            GetTaskInfo().UpdateProgress(progress, total, 0);
            _Log.DebugFormat("Going to abort {0} TestJobExecutions asynchronously", _TestJobexecutionIds.Count);
            try
            {
                foreach(var testJobexecutionId in _TestJobexecutionIds)
                {
                    // A separate session per id means aborts that were already committed stay in
                    // effect if a later abort throws.
                    using (var ss = new ReadWriteSessionScope())
                    {
                        int? testExecutionId = null;
                        ServerTestScenarioManager.AbortTestJobExecution(testJobexecutionId, false, out testExecutionId);
                        if(testExecutionId.HasValue)
                        {
                            testExecutionIds.Add(testExecutionId.Value);
                        }
                        ss.Commit();
                    }
                    progress++;
                    GetTaskInfo().UpdateProgress(progress, total, 0);
                }

                // This loop runs only after every abort has committed, so no resume task starts
                // while an abort is still pending.
                foreach (var testExecutionId in testExecutionIds)
                {
                    ServerLongRunningTaskManager.Execute(new ResumeAutomatedTestScenarioExecutionTask(testExecutionId));
                }

                GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.FinishedSuccessfully, _NumberOfTjes, _NumberOfTjes, 0);
                _Log.DebugFormat("Successfully aborted {0} TestJobExecutions in {1}ms", total, sw.ElapsedMilliseconds);
            }
            catch (Exception e)
            {
                // Here progress is the number of completed aborts and is reported as both done and
                // failed count. If an abort threw, no resume tasks have been started.
                GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.FinishedWithError, progress, total, progress,
                                             LongRunningTaskMessageId.LROperationFailed, e);
                _Log.Error("Failed to abort TestJobExecutions asynchronously", e);
            }
        }
        public override LongRunningTaskType TaskType
        {
            get { return LongRunningTaskType.AbortTestJobExecutions; }
        }
        public int CustomerId
        {
            get { return _CustomerId; }
        }
    }
}
