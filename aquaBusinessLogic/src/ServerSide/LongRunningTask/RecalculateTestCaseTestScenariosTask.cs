/*
 * Recalculates the test scenarios of a list of test cases. Each test case is recalculated in its
 * own committed transaction, and a failure for one test case does not stop the others.
 * ScheduleNewTaskInstanceOnTransactionCommit creates the task and hooks it to the current
 * NHibernate transaction. The task is then handed to ServerLongRunningTaskManager only when the
 * completion callback reports success.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using aqua.DataAccess;
using aqua.DI;
using aqua.LongRunningTask;
using aqua.Utils;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Caching;
using aqua.Dto.TestCases;

using log4net;
using Microsoft.Extensions.DependencyInjection;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask
{
    public class RecalculateTestCaseTestScenariosTask : LongRunningTask
    {
        private static readonly ILog _Log = LogManager.GetLogger(typeof(RecalculateTestCaseTestScenariosTask));

        private IList<int> _TestCaseIds;

        public RecalculateTestCaseTestScenariosTask(IList<int> _testCaseIds) 
        {
            _TestCaseIds = _testCaseIds;
        }


        public override void Execute()
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            _Log.InfoFormat("{0}: Starting RecalculateTestCaseTestScenariosTask for list of {1} test cases", Guid, _TestCaseIds.Count);

            int loopIndex = 0;
            bool anyFailed = false;
            foreach (var testCaseId in _TestCaseIds)
            {
                // The index is incremented before the attempt, so progress after the second test
                // case reads 2 of N even when the first one failed.
                loopIndex++;
                try
                {
                    using (var ss = new ReadWriteSessionScope())
                    {
                        var session = ss.Session;
                        TestCaseDataManager.RecalculateTestScenarios(testCaseId);
                        ss.Commit();
                    }
                    GetTaskInfo().UpdateProgress(loopIndex, _TestCaseIds.Count, 0, null);
                }
                catch (Exception ex)
                {
                    // The status is set to Failed with counts 1 of 1 and one failure. The loop
                    // then continues with the next test case.
                    GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Failed, 1, 1, 1, LongRunningTaskMessageId.Failure__Executed_F_of_T, ex);
                    anyFailed = true;
                    string message =
                        string.Format("{0}: Exception when executing RecalculateTestCaseTestScenariosTask for TC.Id={1}. Task was created at: \n{2}",
                        Guid, testCaseId, CreatedAt.ToString().PrependLines(">>>>> "));
                    _Log.Error(message, ex);
                }
            }
            // Succeeded with counts 1 of 1 is written only when no test case failed. Otherwise the
            // earlier Failed status stands.
            if (!anyFailed)
                GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Succeeded, 1, 1, 0);
            _Log.InfoFormat("{0}: finishing RecalculateTestCaseTestScenariosTask for list of {1} test cases. Took {2} ms", Guid, _TestCaseIds.Count, watch.ElapsedMilliseconds);
        }

        public override LongRunningTaskType TaskType { get { return LongRunningTaskType.RecalculateTestCaseTestScenarios; } }

        public static RecalculateTestCaseTestScenariosTask ScheduleNewTaskInstanceOnTransactionCommit(IList<int> testCaseIdsToRecalculate)
        {
            var task = new RecalculateTestCaseTestScenariosTask(testCaseIdsToRecalculate);
            // The callback receives the transaction outcome. On false the task is never executed,
            // although the instance is still returned to the caller.
            Action<bool> onCompletion = delegate (bool success)
            {
                if (success)
                {
                    ServerLongRunningTaskManager.Execute(task);
                }
            };
            INHibernateHelper nhHelper = ServiceLocator.ServiceProvider.GetRequiredService<INHibernateHelper>();
            // Registering on the current NHibernate helper ties execution to the transaction that
            // is active when this method is called.
            nhHelper.RegisterSynchronization(new GenericActionSynchronization(action: null, onCompletion: onCompletion));

            return task;
        }
    }
}
