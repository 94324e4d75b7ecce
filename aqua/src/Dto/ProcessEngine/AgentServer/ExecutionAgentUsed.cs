/*
 * Records which agent an execution used by copying the agent's id, access code and name. Later
 * changes to that agent object do not alter this record.
 */
using System;

namespace aqua.Dto.ProcessEngine.AgentServer
{
    [Serializable]
    public class ExecutionAgentUsed
    {
        public ExecutionAgentUsed() { }

        /// <summary>
        /// A null agent throws NullReferenceException.
        /// </summary>
        public ExecutionAgentUsed(SingleAgentServer _agent)
        {
            AgentId = _agent.Id;
            AgentCode = _agent.Code;
            AgentUsed = _agent.Name;
        }

        public virtual int Id { get; set; }
        public virtual int AgentId { get; set; }
        public virtual string AgentCode { get; set; }
        /// <summary>Name of the agent (or pool).</summary>
        public virtual string AgentUsed { get; set; }
    }
}
