/*
 * The severity or kind of an execution log message.
 */
using System;

namespace aqua.Dto.ProcessEngine.AgentServer
{
    [Serializable]
    public enum ExecutionLogMessageType
    {
        Info,
        Warning,
        Error,
        Fatal,
        Service,
    }
}
