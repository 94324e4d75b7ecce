/*
 * Runs as a background task that resumes the automated execution of one test scenario execution,
 * repeating in steps until the resume call returns zero. Each step opens a read-write session,
 * takes upgrade locks on the scenario and on the execution, lets ServerTestScenarioManager advance
 * the run, and commits. After the loop the task's status is Completed; an exception sets it to
 * Failed. The elapsed time is logged either way.
 */
using System.Diagnostics;
using aqua.DataAccess;
using NHibernate;
using aqua.LongRunningTask;
using aqua.Utils;
using aqua.DataAccess.NHibernateSupport;

namespace aqua.BusinessLogic.ServerSide.LongRunningTask
{
    public class ResumeAutomatedTestScenarioExecutionTask : LongRunningTask
    {
        private int _TestScenarioExecutionId;

        public ResumeAutomatedTestScenarioExecutionTask(int _testScenarioExecutionId) {
            _TestScenarioExecutionId = _testScenarioExecutionId;
        }

        public override void Execute()
        {
            Stopwatch sw = Stopwatch.StartNew();
            _Log.InfoFormat("{0}: Starting ResumeAutomatedTestScenarioExecutionTask for TSE.Id:{1}", Guid, _TestScenarioExecutionId);
            try
            {
                // The loop ends only when a step returns 0 or an exception leaves it; a non-zero
                // value is not used to wait here, so the next step starts at once.
                while (true)
                {   
                    Stopwatch sw2 = Stopwatch.StartNew();                 
                    int msToSleep = 0;
                    using (var sess = new ReadWriteSessionScope())
                    {
                        ISession s = sess.Session;
                        var tse = s.Get<aqua.Dto.TestScenarios.TestScenarioExecution>(_TestScenarioExecutionId);
                        var ts = s.Load<aqua.Dto.aquaThinBaseObject>(tse.TestScenarioId);
                        // The scenario is locked before the execution, inside the same
                        // transaction, so the resume step runs while both are held and the commit
                        // releases them.
                        s.Lock(ts, LockMode.Upgrade);
                        s.Lock(tse, LockMode.Upgrade);
                        msToSleep = ServerTestScenarioManager.ResumeAutomatedExecutionOfTestScenario(_TestScenarioExecutionId, 1);
                        sess.Commit();
                    }
                    if (msToSleep == 0)
                    {
                        break;
                    }
                    // Progress is reported as 0 of 1 on each repeated step; only the final status
                    // sets 1 of 1.
                    GetTaskInfo().UpdateProgress(0, 1, 0);

                }
                GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Completed, 1, 1, 0);
            }
            catch (System.Exception e)
            {
                GetTaskInfo().SetFinalStatus(LongRunningTaskStatus.Failed, 1, 1, 1, LongRunningTaskMessageId.TaskExecutionFailedExMsgWithoutDetails, e);
                string msg = string.Format("{0}: Exception when executing ResumeAutomatedTestScenarioExecutionTask for TSE.Id:{1}. Task was created at: \n{2}", Guid, _TestScenarioExecutionId, StringUtils.PrependLines(CreatedAt.ToString(), ">>>>> "));
                _Log.Error(msg, e);
            }

            _Log.InfoFormat("{0}: Finishing ResumeAutomatedTestScenarioExecutionTask for TSE.Id:{1}. Took {2} ms", Guid, _TestScenarioExecutionId,
                sw.ElapsedMilliseconds);
        }

        public override LongRunningTaskType TaskType
        {
            get { return LongRunningTaskType.AUTOMATED_TEST_SCENARIO_EXECUTION_RESUME; }
        }

        #region Members

        private static readonly log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(ResumeAutomatedTestScenarioExecutionTask));

        #endregion
    }
}
