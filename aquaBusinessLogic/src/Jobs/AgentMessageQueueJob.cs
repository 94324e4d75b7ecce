/*
 * Drains the queue of messages that agents send to the server, taking at most one message per
 * agent per run, and applies each one to the stored test execution state. ExecuteInternal lists
 * the agents with waiting messages, fetches one message for each in its own committed scope,
 * passes the deserialized content to ProcessMessage, and deletes the message in a further scope
 * once that call returns. ProcessMessage dispatches on the runtime type: status updates go to
 * ProcessStatusUpdate, which records them on the process element execution and may start the next
 * test step, and screenshots are stored as attachments. A message that fails is rescheduled until
 * the retry limit is reached and is then deleted.
 */
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.DataAccess.Util;
using aqua.Dto;
using aqua.Dto.Attachments;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.Dto.ProcessEngine.Queue;
using aqua.Dto.ProcessEngine.LoadTest;
using aqua.Utils;
using aqua.Utils.Extensions;

using log4net;

using Quartz;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Configuration;
using System.Linq;
using Microsoft.Extensions.Logging;
using NHibernate;
using aqua.DI;
using Microsoft.Extensions.DependencyInjection;
using aqua.BusinessLogic.ProcessEngine;
using aqua.BusinessLogic.ServerSide;
using aqua.DataAccess.Caching;

namespace aqua.BusinessLogic.Jobs
{
    /// <summary>
    /// Quartz does not start this job while a run with the same job key is still executing.
    /// </summary>
    [DisallowConcurrentExecution]
    [PersistJobDataAfterExecution]
    internal class AgentMessageQueueJob : CustomerJobBase
    {
        private static ILog _Log = LogManager.GetLogger(typeof(AgentMessageQueueJob));

        /// <summary>
        /// Retry limit used when the ProcessEngineMaxRetries app setting is missing or is not an
        /// integer.
        /// </summary>
        private const int _defaultMaxRetries = 5;
        /// <summary>
        /// Age in seconds, measured from InsertDate, above which a message's processing is logged
        /// at info level.
        /// </summary>
        private const int _maxDelayBeforeInfo = 30;

        private readonly int _maxRetries;
        private readonly IProcessEngineDataManager _processEngineDataManager;

        public AgentMessageQueueJob(IMultiCustomerDatabaseIterator databaseIterator, IProcessEngineDataManager processEngineDataManager, ILogger<AgentMessageQueueJob> logger) : base(databaseIterator, logger)
        {
            // A missing or non-numeric setting makes TryParse fail, and the limit falls back to 5.
            // Any integer, including zero, is taken as it is, so with zero a failing message whose
            // Retries is 0 is deleted at once.
            if (!int.TryParse(ConfigurationManager.AppSettings["ProcessEngineMaxRetries"], out _maxRetries))
            {
                _maxRetries = _defaultMaxRetries;
            }

            _processEngineDataManager = processEngineDataManager;
        }

        /// <summary>
        /// Returns true when nothing is queued or when no message in this run was processed and
        /// deleted. It returns false when at least one message was, and that value goes back
        /// through CustomerJobBase.
        /// </summary>
        protected override bool ExecuteInternal(int customerId, IJobExecutionContext context)
        {
            var retVal = false;

            IList<string> lAgents = null;
            // The agent list is read in a read-only scope that closes before any message is
            // handled. Each message then gets its own scopes, so a failing message leaves the
            // others' committed work in place.
            using (new ReadOnlySessionScope())
            {
                lAgents = ProcessEngineQueueDataManager.GetAgentsWithWaitingMessages();
            }

            // A null list and an empty list both end the run here with true.
            if (lAgents.IsNullOrEmpty())
            {
                return true;
            }

            _Log.DebugFormat("Found waiting messages from {0} different agent(s)", lAgents.Count);
            foreach (var lAgent in lAgents)
            {
                ProcessEngineIncomingQueue lQueue = null;
                try
                {
                    // The fetch commits in its own read-write scope, separate from the scope that
                    // deletes the message, so whatever the fetch writes is kept even when
                    // processing fails.
                    using (var lScope = new ReadWriteSessionScope())
                    {
                        lQueue = ProcessEngineQueueDataManager.GetMessageFromAgent(lAgent);
                        lScope.Commit();
                    }

                    // A null result skips this agent and does not count as processed.
                    if (lQueue == null)
                    {
                        continue;
                    }
                    // The delay compares local DateTime.Now with InsertDate. For example, a
                    // message inserted 45 seconds ago exceeds the 30-second threshold and is
                    // logged, while one inserted 20 seconds ago is not.
                    var lDelay = (DateTime.Now - lQueue.InsertDate);
                    if (lDelay.TotalSeconds > _maxDelayBeforeInfo)
                    {
                        _Log.InfoFormat("Message from agent is being processed {0} seconds after enqueuing. Agent: {1}, KeyId: {2}, QueueId: {3}, Type: {4}, InsertDate: {5}",
                                    lDelay.TotalSeconds,
                                    lQueue.Sender,
                                    lQueue.KeyId,
                                    lQueue.Id,
                                    lQueue.ContentType,
                                    lQueue.InsertDate);
                    }
                    
                    // The message is deleted only after ProcessMessage returns normally. An
                    // exception from deserialization or processing goes to the catch block with
                    // the message still queued.
                    var lObj = lQueue.ContentAsObject;
                    ProcessMessage(lObj);
                    using (var lScope = new ReadWriteSessionScope())
                    {
                        ProcessEngineQueueDataManager.DeleteMessageFromClient(lQueue);
                        lScope.Commit();
                    }

                    retVal = true;
                }
                catch (Exception e)
                {
                    // lQueue is null here only when opening the scope or the fetch failed before a
                    // message was assigned, so there is nothing to reschedule or delete.
                    if (lQueue != null)
                    {
                        //discovered, that we cannot process this correctly, so we have two choices here:
                        //1. put message back into queue for retry (later)
                        //2. delete message
                        //we do it in the following way:
                        //  if not more than XX retries, then retry
                        //  otherwise discard the message
                        try
                        {
                            // With the default limit of 5, a message with Retries 4 is scheduled
                            // again, and a message with Retries 5 is logged as an error and
                            // deleted.
                            if (lQueue.Retries < _maxRetries)
                            {
                                _Log.WarnFormat("Cannot process message Id={0} (type: {1}) from agent {2} because of failure ({3}). Message will be scheduled for reprocessing (retries: {4}) ",
                                            lQueue.Id, lQueue.ContentType, lQueue.Sender, e.GetType().ToString() + " - " + e.Message, lQueue.Retries);
                                using (var lScope = new ReadWriteSessionScope())
                                {
                                    ProcessEngineQueueDataManager.ScheduleMessageFromClientForRetry(lQueue);
                                    lScope.Commit();
                                }
                            }
                            else
                            {
                                var message = string.Format("Cannot process message Id={0} (type: {1}) from agent {2} because of failure (already tried {3} times). Message will be deleted.",
                                            lQueue.Id, lQueue.ContentType, lQueue.Sender, lQueue.Retries);
                                _Log.Error(message, e);
                                using (var lScope = new ReadWriteSessionScope())
                                {
                                    ProcessEngineQueueDataManager.DeleteMessageFromClient(lQueue);
                                    lScope.Commit();
                                }
                            }
                        }
                        catch (Exception ee)
                        {
                            // Failures while rescheduling or deleting are logged and swallowed, so
                            // the loop goes on with the next agent.
                            _Log.Error("Unexpected exception occurred when trying to deal with previous exception: ", ee);
                        }
                    }
                    else
                    {
                        _Log.Error("Error while processing a messaging in ProcessEngine (agent: " + lAgent + ").", e);
                    }
                }
            }

            return !retVal;
        }

        /// <summary>
        /// Unknown content types are only logged, not thrown, so the caller counts them as handled
        /// and deletes them. Null content fails at the GetType call, and the caller treats that as
        /// a failed message. Elapsed time is logged only for status updates.
        /// </summary>
        protected void ProcessMessage(object _obj)
        {
            var watch = new Stopwatch();
            watch.Start();

            var lSU = _obj as ProcessElementStatusUpdate;
            if (lSU != null)
            {
                ProcessStatusUpdate(lSU);

                _Log.DebugFormat("Processing of ProcessElementStatusUpdate took {0} ms. PEEId: {1}, Agent: {2}",
                            watch.ElapsedMilliseconds, lSU.ProcessElementExecutionId, lSU.Agent);
            }
            else
            {
                var lScreenShotMessage = _obj as AgentBoundScreenShot;
                if (lScreenShotMessage != null)
                {
                    ProcessScreenShot(lScreenShotMessage);
                    return;
                }

                _Log.Error("Received message with body of unknown type " + _obj.GetType().FullName);
            }

        }

        /// <summary>
        /// Exceptions are logged and swallowed here, so a screenshot that cannot be stored is still
        /// deleted by the caller and is never retried.
        /// </summary>
        private void ProcessScreenShot(AgentBoundScreenShot _screenShot)
        {
            try
            {
                _screenShot.ScreenShot.CheckSum = HashUtil.GetIncorrectMD5Hash(_screenShot.ScreenShot.Image);
                using(var lScope = new ReadWriteSessionScope())
                {
					var mgr = ServiceLocator.ServiceProvider.GetRequiredService<IAttachmentDataManager>();
                    mgr.UploadScreenShot(_screenShot.ScreenShot);
                    lScope.Commit();
                }
            }
            catch (Exception e)
            {
                _Log.Error("Exception during saving of incoming screenshot", e);
            }
        }

        /// <summary>
        /// Works in two scopes. The first records the update on the process element execution and
        /// hands control to the parent building block's runner when the element has finished. It
        /// also keeps the job and step execution ids and whether the step execution finished. The
        /// second scope, opened only after the first has committed, reloads the job execution by id
        /// to start the next test step.
        /// </summary>
        protected void ProcessStatusUpdate(ProcessElementStatusUpdate _su)
        {
            var lLastStepFinished = false;

            var lTestJobExecutionId = 0;
            var lTestStepExecutionId = 0;

            using (var lScope = new ReadWriteSessionScope())
            {
                var lSession = lScope.Session;
                ProcessElementExecution lPE=null;

                // Load-test updates carry samples, and they skip the agent-list check that
                // ordinary updates get.
                if (_su is LoadTestProcessElementStatusUpdate)
                {
                    _Log.Info("Processing status update from LoadTestProcessElementExecution " + _su.ProcessElementExecutionId);
                    var lLTSU = _su as LoadTestProcessElementStatusUpdate;
                       
                    lPE = TestScenarioDataManager.GetProcessElementExecution(_su.ProcessElementExecutionId, false, true);

                    // I need to save the samples before, because I need to save the ProcessElementExecutionId !!!
                    foreach (var lSample in lLTSU.SampleList)
                    {
                        // SaveOrUpdate runs first so the sample has an Id for the positional SQL
                        // update to target. The samples are saved even when no matching execution
                        // is found.
                        lSession.SaveOrUpdate(lSample);
                        lSession
                            .CreateSQLQuery("UPDATE LoadTestSample SET ProcessElementExecutionId=? WHERE ID=?")
                            .SetInt32(0, _su.ProcessElementExecutionId)
                            .SetInt32(1, lSample.Id)
                            .ExecuteUpdate();
                    }
                }
                else
                {
                    _Log.Info("Processing status update from ProcessElementExecution " + _su.ProcessElementExecutionId);
                    lPE = TestScenarioDataManager.GetProcessElementExecution(_su.ProcessElementExecutionId, false, true);

                    // just to be safe: check if this agent is actually listed as one of the used agents
                    // normally, the agent is already on the list (put there manually by the DispatchService class),
                    // but might be missing there in scenarios of client reconnect after reboot...
                    if (lPE != null && !lPE.AgentsUsed.Any(ag => ag.AgentCode == _su.Agent))
                    {
                        // When several agent servers share the code, only the first one is added.
                        // When none match, AgentsUsed stays unchanged.
                        var allAgents = _processEngineDataManager.GetAgentServersByCode(_su.Agent);
                        if (allAgents.Count > 0)
                        {
                            lPE.AgentsUsed.Add(new ExecutionAgentUsed(allAgents.First() as SingleAgentServer));
                        }
                    }
                }
                // Without a matching execution, lLastStepFinished stays false, so the commit below
                // only keeps what was saved above and no next step is started.
                if (lPE != null)
                {
                    foreach (var lLogMessage in _su.ExecutionLogMessages)
                    {
                        lLogMessage.ProcessElementExecutionId = _su.ProcessElementExecutionId;
                        lSession.SaveOrUpdate(lLogMessage);
                    }

                    lPE.AddStatusUpdate(_su);

                    // put into the cache
                    AgentStatusManager.Instance.RegisterAgentStatusByProcessElementStatusUpdate(_su, _su.Agent, DateTime.Now);

                    // Ids are kept instead of entities because the next-step handling reloads the
                    // job execution in a new scope.
                    lTestJobExecutionId = lPE.TestJobExecution.Id;
                    lTestStepExecutionId = lPE.TestStepExecution.Id;

                    // if the process element was finished, continue with next step in the parent building block
                    if (lPE.IsFinished())
                    {
                        var lRunner = (IProcessBuildingBlockRunner)new ProcessElementRunnerFactory().CreateRunner(lPE.ProcessingElement.ParentBuildingBlock);
                        _Log.Info("Process element " + lPE.ProcessingElement.Id + " was finished, passing control over to its parent");
                        lRunner.Finished(lPE.ProcessingElement, lPE.TestStepExecution);
                    }

                    // This is read after the parent's runner has run, so it reflects any change
                    // that Finished made to the step execution.
                    lLastStepFinished = lPE.TestStepExecution.IsFinished();
                    TestCaseDataManager.UpdateLastExecutionFields(lPE.TestJobExecution);
                }
                lScope.Commit();
            }

            // if this was the last process element to finish, go and start next step execution if any
            if (lLastStepFinished && _su.ExecutionStatus != ProcessElementExecutionStatus.FinishedFromClient)
            {
                // Updates with status FinishedFromClient never start a further step, even when
                // they finished the last element.
                using (var lScope = new ReadWriteSessionScope())
                {
                    _Log.Info("The last process element finished a test step execution, moving on to further test steps");
                    var lTJE = TestScenarioDataManager.GetTestJobExecutionById(lTestJobExecutionId, false, false) as AutomatedTestJobExecution;
                    // A subsequent step that is already handled for this step execution is not
                    // started again. When ExecuteNextTestStep returns true, the job execution is
                    // finalized, and any owning scenario execution is resumed on commit.
                    if (!lTJE.CheckSubsequentAutomatedStepAlreadyHandled(lTestStepExecutionId)
                        && ServerTestScenarioManager.ExecuteNextTestStep(lTJE))
                    {
                        lTJE.IsFinalized = true;
                        if (lTJE.TestScenarioExecution != null)
                        {
                            ServerTestScenarioManager.ResumeAutomatedExecutionOfTestScenarioOnCommit(lTJE.TestScenarioExecution.Id);
                        }
                    }
                    lScope.Commit();
                }
            }
        }
    }
}
