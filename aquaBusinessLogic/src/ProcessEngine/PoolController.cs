using System;
using System.Collections.Generic;
using System.Threading;
using aqua.DataAccess;
using aqua.DataAccess.NHibernateSupport;
using aqua.Dto.ProcessEngine;
using aqua.Dto;
using aqua.DataAccess.Util;
using aqua.Dto.ProcessEngine.LoadTest;
using aqua.Dto.ProcessEngine.Queue;
using NHibernate;
using NHibernate.Criterion;
using aqua.Dto.ProcessEngine.AgentServer;

namespace aqua.BusinessLogic.ProcessEngine {
  /// <summary>
  /// Pool controller class.
  /// </summary>
  public class PoolController {
    /// <summary>
    /// Log
    /// </summary>
    private static log4net.ILog _Log = log4net.LogManager.GetLogger(typeof(PoolController));

    /// <summary>
    /// Thread where the poolcontroller is executed.
    /// </summary>
    private System.Threading.Thread _Thread;
    /// <summary>
    /// Automatically controlled variable to determine, if the thread should continue running.
    /// </summary>
    private volatile bool _ContinueRunning = true;

    /// <summary>
    /// controls the logging of LastMessageQueueException
    /// </summary>
    private static String _LastMessageQueueExceptionMessage = null;

    /// <summary>
    /// Starts the batch thread.
    /// </summary>
    public void Start() {
      _Thread = new System.Threading.Thread(new System.Threading.ThreadStart(Run));
      _Thread.Start();
    }

    /// <summary>
    /// Stops the pool controller thread.
    /// </summary>
    public void Stop() {
      if(_Thread==null) {
        _Log.Info("Pool controller wasn't started");
      } else {
        _Log.Info("- Stopping pool controller");
        _ContinueRunning = false;
        _Thread.Join();
        _Log.Info("- Pool controller stopped");
      }
    }

    /// <summary>
    /// Main loop for pool controller thread.
    /// </summary>
    protected void Run() {
      while(_ContinueRunning) {
        bool anyMessageProcessed = false;
        MultiCustomerDatabaseIterator.ExecuteForAllCustomerDatabases(
          false, // do not skip after exception (if mandant is marked to be deleted, no agentPool has to be processed)
          delegate() {
            try {
              IList<AgentServerPool> agentPools = new List<AgentServerPool>();
              using(new ReadOnlySessionScope()) {
                agentPools = ProcessEngineDataManager.GetAgentPools();
              }

              foreach(AgentServerPool apool in agentPools) {
                using(ReadWriteSessionScope scope = new ReadWriteSessionScope()) {
                  // The message is removed within this session. If the scope ends without Commit,
                  // the removal is not committed and the message stays for a later pass.
                  ProcessEngineOutgoingQueue outgoingQueue = ProcessEngineQueueDataManager.GetAndDeleteMessageForAgent(apool.Code, typeof(LoadTestProcessElementExecution));

                  if(outgoingQueue == null) {
                    // Continue leaves the using block, so the scope is disposed without a commit
                    // for pools that have no message.
                    continue;
                  }
                  LoadTestProcessElementExecution msgEx = outgoingQueue.ContentAsObject as LoadTestProcessElementExecution;
                  if(ProcessLoadTestProcessElementExecution(msgEx, apool)) {
                    // Commit only, if ProcessedMPEE is successful
                    anyMessageProcessed = true;
                    scope.Commit();
                  }
                  // Don't call Rollback
                  // Rollback makes the dispatching for all other customers fail, because all Session from a SessionFactory is rolled back
                }
              }
            } catch(Exception e) {
              // Only a changed exception message is logged, so a repeating failure appears once
              // rather than on every pass.
              if(!e.Message.Equals(_LastMessageQueueExceptionMessage)) {
                _Log.Error("Error while processing a messaging in ProcessEngine. Will continue after some time.", e);
              }

              _LastMessageQueueExceptionMessage = e.Message;

              // Each failing customer adds one second of delay to the current pass.
              System.Threading.Thread.Sleep(1000);
            }
          }
        );

        // The loop only sleeps after a pass with no dispatched messages, so a backlog is drained
        // without pausing.
        if(!anyMessageProcessed)
          // Wait before executing job again
          System.Threading.Thread.Sleep(1000);
      }
    }

    /// <summary>
    /// Processes the load test for a mass processing xml element execution newly splitting it between agents dynamiclaly or fitting to distributed agent pools.
    /// </summary>
    /// <param name="_msgEx">LoadTestProcessElementExecution</param>
    /// <param name="_pool">AgentServerPool</param>
    protected bool ProcessLoadTestProcessElementExecution(LoadTestProcessElementExecution _msgEx, AgentServerPool _pool) {
      ISession session = NHibernateHelper.GetCurrentSession();

      foreach(SingleAgentServer agent in _pool.AgentList) {
        // Agent status is refreshed first so the selection below works on current online states.
        ProcessEngineDataManager.FetchStatusForAgent(agent);
      }

      // check, if there's an appropriate pool that is online and contains all required element types
      IList<AquaAgentJobTypes> requiredAgentJobTypes = _msgEx.ProcessingElement.GetRequiredTypes();

      // Returns null when the pool cannot cover all required job types; the message is then left
      // queued because the caller does not commit.
      IList<SingleAgentServer> selectedAgentsToExecute = _pool.GetBestAgentsExecutingTypes(requiredAgentJobTypes);


      // if there are not enough agents available, simply return false
      if(selectedAgentsToExecute == null) {
        return false;
      }

      _Log.Info("Dispatching synchronized test for ProcessElementExecution " + _msgEx.Id);

      // create a persistent copy in the database of the execution
      LoadTestProcessElementExecution execMass = session.Get<LoadTestProcessElementExecution>(_msgEx.Id);
      // The start time is set on both the in-memory message, which is split and sent to the
      // agents, and the persisted execution.
      _msgEx.TestStartTime = execMass.TestStartTime = DateTime.Now;

      if(!_msgEx.AggregationPeriod.HasValue) {
        // 30 is the default aggregation period when none was set; it is applied before splitting
        // so every part carries it.
        _msgEx.AggregationPeriod = 30;
      }

      // split the test data according to the amount of agents
      IList<LoadTestProcessElementExecution> splittedTasks = _msgEx.SplitData(selectedAgentsToExecute.Count);

      // dispatch each part to its agent
      int taskIndex = 0;
      foreach(SingleAgentServer agent in selectedAgentsToExecute) {
        execMass.AgentsUsed.Add(new ExecutionAgentUsed(agent));
        // splittedTasks is indexed by position, so SplitData must return at least one part per
        // selected agent, in the same order.
        AgentMessageRouter.RouteMessageDirectly(splittedTasks[taskIndex], execMass, agent);
        taskIndex++;
      }

      // persist the changes before further dispatching takes place!!
      session.SaveOrUpdate(execMass);

      return true;
    }
  }
}
