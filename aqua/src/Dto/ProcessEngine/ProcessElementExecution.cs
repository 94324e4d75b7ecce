/*
 * Records one run of a process element for a test step execution and keeps it current from agent
 * reports. AddStatusUpdate takes over the reported status, stamps the time and appends the
 * reported log messages, each tagged with this execution's Id. IsFinished checks the current
 * status against a fixed set of final statuses. FullyInitialize loads the lazy NHibernate data,
 * and ConvertToLightwight swaps the log list for an empty one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NHibernate;
using aqua.Dto.ProcessEngine.AgentServer;
using aqua.Dto.TestScenarios;

namespace aqua.Dto.ProcessEngine
{
    [Serializable]
    public class ProcessElementExecution
    {
        /// <summary>One run of a process element for one test step execution.</summary>
        public virtual int Id { get; set; }
        public virtual int Version { get; set; }
        public virtual ProcessElementExecutionStatus Status { get; set; }
        public virtual ProcessElement ProcessingElement { get; set; }
        public virtual AutomatedTestJobExecution TestJobExecution { get; set; }
        public virtual TestStepExecution TestStepExecution { get; set; }
        public virtual List<VariableValue> InputVariables { get; set; }
        public virtual IList<ExecutionAgentUsed> AgentsUsed { get; set; } = new List<ExecutionAgentUsed>();
        public virtual IList<ExecutionLogMessage> ExecutionLogMessages { get; set; } = new List<ExecutionLogMessage>();
        public virtual DateTime? LastStatusUpdate { get; set; }

        /// <summary>
        /// Seven statuses count as final, and any status left out of this array is treated as still
        /// running.
        /// </summary>
        private static readonly ProcessElementExecutionStatus[] FinishedStatuses =
        {
            ProcessElementExecutionStatus.FINISHED, ProcessElementExecutionStatus.ABORTED, ProcessElementExecutionStatus.Success,
            ProcessElementExecutionStatus.TimedOut, ProcessElementExecutionStatus.Failed, ProcessElementExecutionStatus.FinishedFromClient,
            ProcessElementExecutionStatus.Error,
        };

        /// <summary>True once the execution reached a final status.</summary>
        public virtual bool IsFinished()
        {
            // IndexOf returns -1 for a status not in the array, so the result is false.
            return Array.IndexOf(FinishedStatuses, Status) >= 0;
        }

        /// <summary>Takes over the status and log messages an agent reported; the step execution names the reporting agent.</summary>
        public virtual void AddStatusUpdate(ProcessElementStatusUpdate _statusUpdate)
        {
            Status = _statusUpdate.ExecutionStatus;
            // Local time from DateTime.Now, not UTC.
            LastStatusUpdate = DateTime.Now;
            // Matches by AgentCode. If no listed agent has the reported code, or the step
            // execution is not automated, the step's agents stay as they were.
            var agent = AgentsUsed.FirstOrDefault(a => a.AgentCode == _statusUpdate.Agent);
            if (agent != null && TestStepExecution is AutomatedTestStepExecution)
            {
                ((AutomatedTestStepExecution)TestStepExecution).AgentsUsed = agent.AgentUsed;
            }
            // A report without messages changes only the status and the time.
            if (_statusUpdate.ExecutionLogMessages != null)
            {
                foreach (var message in _statusUpdate.ExecutionLogMessages)
                {
                    // Stamping the Id ties each added message to this execution.
                    message.ProcessElementExecutionId = Id;
                    ExecutionLogMessages.Add(message);
                }
            }
        }

        /// <summary>Loads the element and the collections of the execution.</summary>
        public virtual void FullyInitialize()
        {
            ProcessingElement?.InitializeFully();
            // Forces the lazy collections to load, so they can still be read once the object
            // leaves its session.
            NHibernateUtil.Initialize(AgentsUsed);
            NHibernateUtil.Initialize(ExecutionLogMessages);
        }

        /// <summary>Drops the log messages before the execution is sent to an agent.</summary>
        public virtual void ConvertToLightwight()
        {
            // Assigns a new empty list instead of clearing, so the old list object is left
            // untouched.
            ExecutionLogMessages = new List<ExecutionLogMessage>();
        }
    }
}
