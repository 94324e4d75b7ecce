using System;
using aqua.Dto.ProcessEngine.Database;

namespace aqua.Dto.ProcessEngine.AgentServer
{
    [Serializable]
    public class ExecutionRequest
    {
        /// <summary>Tells an agent to run or abort a process element execution.</summary>
        public virtual int ProcessElementExecutionId { get; set; }
        public virtual ExecutionRequestType Type { get; set; }
    }
}
