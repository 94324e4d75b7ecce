using aqua.DataAccess;
using aqua.DataAccess.Caching;
using aqua.Dto;
using aqua.Dto.ProcessEngine;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.Utils;
using log4net;
using System;

namespace aqua.BusinessLogic.ProcessEngine
{
  /// <summary>
  /// Routes a message from SystemEngine to the specific agent
  /// </summary>
  public class AgentMessageRouter : IAgentMessageRouter
  {
    /// <summary>
    /// Logger
    /// </summary>
    private static ILog _Log = LogManager.GetLogger(typeof(AgentMessageRouter));

    /// <summary>
    /// Routes the message, return true if successful
    /// </summary>
    /// <param name="_msg">the message to route</param>
    /// <param name="_pee">the processElementExecution</param>
    /// <param name="_atj">the job execution</param>
    /// <returns>true if routes the message successfully</returns>
    public static bool RouteMessage(object _msg, ProcessElementExecution _pee, AutomatedTestJobExecution _atj)
    {
      AgentServerBase asb;
      // A missing agent is reported through the execution's log with a Fatal entry instead of
      // throwing, and routing stops with false.
      asb = ProcessEngineDataManager.GetAgentServerByName(_atj.AgentToUse, _atj.ProjectId); //get the AgenServerBase type of asb
      if (asb == null)
      {
        FailProcessElementExecution(_pee, "Cannot find agent " + _atj.AgentToUse + " for project " + _atj.ProjectId + ". Has it been removed from the system?");
        return false;
      }

      // Synchronized-start scripts skip the script-type checks below and are not added to
      // AgentsUsed. Their only requirement is that the target is a pool.
      if (_pee.ProcessingElement.RequiresSynchronizedPoolStart())
      {
        if (!(asb is AgentServerPool))
        {
          FailProcessElementExecution(_pee, "Script must be executed on a pool");
          return false;
        }

        _Log.Info("ProcessElementExecution " + _pee.Id + " must have a synchronized start, dispatching to pool queue");
        return RouteMessageDirectly(_msg, _pee, asb);
      }

      // Only the first required type is checked against the agent. An element that reports no
      // required types fails here.
      var requiredTypes = _pee.ProcessingElement.GetRequiredTypes();
      if (requiredTypes.Count < 1)
      {
        FailProcessElementExecution(_pee, "Wrong ProcessElement");
        return false;
      }

      AgentStatusManager.Instance.FetchStatusForAgent(asb);
      if (!asb.GetSupportedTypes().Contains(requiredTypes[0]))
      {
        FailProcessElementExecution(_pee, "Agent " + _atj.AgentToUse + " does not support running scripts of type " + requiredTypes[0]);
        return false;
      }

      // Only single agents are recorded as used here. Pools pass the checks but add nothing to
      // AgentsUsed.
      if (asb is SingleAgentServer)
      {
        _pee.AgentsUsed.Add(new ExecutionAgentUsed(asb as SingleAgentServer));
      }

      return RouteMessageDirectly(_msg, _pee, asb);
    }

    /// <summary>
    /// Tries to routes the message, return true if successful
    /// </summary>
    /// <param name="_msg">the message to route</param>
    /// <param name="_pee">the processElementExecution</param>
    /// <param name="_asb">agent server</param>
    /// <returns>true if routes the message successfully</returns>
    public static bool RouteMessageDirectly(object _msg, ProcessElementExecution _pee, AgentServerBase _asb)
    {
      try
      {
        // Pending changes are flushed before the execution is evicted, so they still reach the
        // database. After eviction, the lightweight conversion is no longer tracked by the
        // session, so it is not written back.
        if (_msg is ProcessElementExecution)
        {
          ProcessElementExecution pee = (ProcessElementExecution)_msg;

          var s = NHibernateHelper.GetCurrentSession();
          s.Flush();
          s.Evict(pee);

          pee.ConvertToLightwight();
        }

        ProcessEngineQueueDataManager.EnqueueMessageToAgent(_asb.Code, _msg);
        return true;
      }
      catch (Exception e)
      {
        // Any exception from the flush, the eviction or the enqueue ends up here. It fails the
        // execution and returns false, so callers never see the exception.
        _Log.Warn("Exception when routing message to agent: ", e);
        FailProcessElementExecution(_pee, "Could not dispatch script to agent");
        return false;
      }
    }


    /// <summary>
    /// Explicit interface for RouteMessageDirectly
    /// </summary>
    bool IAgentMessageRouter.RouteMessageDirectly(object _msg, ProcessElementExecution _pee, AgentServerBase _asb)
    {
      return RouteMessageDirectly(_msg, _pee, _asb);
    }

    /// <summary>
    /// mark the process element execution failed and store the reason to log
    /// </summary>
    /// <param name="_pee">process element execution to fail</param>
    /// <param name="_cause">cause of failing the pee</param>
    private static void FailProcessElementExecution(ProcessElementExecution _pee, string _cause)
    {
      // This only updates the passed execution: it sets the status to Failed and adds a Fatal log
      // entry with the cause. Nothing is saved here.
      _Log.Warn("Cannot route message to agent: " + _cause);
      ExecutionLogMessage logMessage = new ExecutionLogMessage(_pee);
      logMessage.Message = _cause;
      logMessage.OccurrenceTime = DateTime.Now;
      logMessage.Type = ExecutionLogMessageType.Fatal;

      _pee.Status = ProcessElementExecutionStatus.Failed;
      _pee.ExecutionLogMessages.Add(logMessage);


    }
  }
}
