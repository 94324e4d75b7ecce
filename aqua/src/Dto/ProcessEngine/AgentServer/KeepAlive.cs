using System;

namespace aqua.Dto.ProcessEngine.AgentServer
{
    [Serializable]
    public class KeepAlive
    {
        /// <summary>Sent by an agent regularly to say it is alive.</summary>
        public virtual string AgentCode { get; set; }
        public virtual AgentServerExecutionStatus Status { get; set; }
        /// <summary>The job type the agent can run.</summary>
        public virtual AquaAgentJobTypes Capability { get; set; }
    }
}
