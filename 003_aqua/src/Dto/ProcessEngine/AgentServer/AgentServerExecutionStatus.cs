using System;

namespace aqua.Dto.ProcessEngine.AgentServer
{
    [Serializable]
    public enum AgentServerExecutionStatus
    {
        OK,
        Error,
        UnableToConnect,
    }
}
