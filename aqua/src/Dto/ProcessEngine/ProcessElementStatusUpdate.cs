/*
 * Carries a status an agent reports for one process element execution, along with log messages.
 * ProcessEngineQueueEntry uses ProcessElementExecutionId as the KeyId of a queued update.
 * ExecutionLogMessages starts as an empty list.
 */
using System;
using System.Collections.Generic;

namespace aqua.Dto.ProcessEngine
{
    [Serializable]
    public class ProcessElementStatusUpdate
    {
        /// <summary>A status an agent reports for a process element execution.</summary>
        public virtual int CustomerId { get; set; }
        public virtual int ProcessElementExecutionId { get; set; }
        public virtual string Agent { get; set; }
        public virtual ProcessElementExecutionStatus ExecutionStatus { get; set; }
        public virtual IList<ExecutionLogMessage> ExecutionLogMessages { get; set; } = new List<ExecutionLogMessage>();
    }
}
