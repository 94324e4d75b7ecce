/*
 * Holds one log line for a process element execution, linked by ProcessElementExecutionId. The
 * constructor that takes an execution copies its Id and stamps the local time, and leaves Type and
 * Message to the caller. The constructor that takes a time and a type leaves the execution id at
 * zero.
 */
using System;
using aqua.Dto.ProcessEngine.AgentServer;

namespace aqua.Dto.ProcessEngine
{
    [Serializable]
    public class ExecutionLogMessage
    {
        public ExecutionLogMessage() { }

        public ExecutionLogMessage(ProcessElementExecution _processElementExecution)
        {
            ProcessElementExecutionId = _processElementExecution.Id;
            OccurrenceTime = DateTime.Now;
        }

        public ExecutionLogMessage(DateTime _occurrenceTime, ExecutionLogMessageType _type)
        {
            OccurrenceTime = _occurrenceTime;
            Type = _type;
        }

        public virtual int Id { get; set; }
        public virtual int ProcessElementExecutionId { get; set; }
        public virtual DateTime OccurrenceTime { get; set; }
        public virtual ExecutionLogMessageType Type { get; set; }
        public virtual string Message { get; set; }
    }
}
