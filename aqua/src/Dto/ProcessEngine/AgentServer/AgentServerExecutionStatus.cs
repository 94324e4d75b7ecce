using System;

namespace aqua.Dto.ProcessEngine.AgentServer
{
    [Serializable]
    public enum AgentServerExecutionStatus
    {
        OK,
        Error,
        UnableToConnect,
        /// <summary>The agent runs an execution (its keep-alives say so).</summary>
        Executing,
    }
}
