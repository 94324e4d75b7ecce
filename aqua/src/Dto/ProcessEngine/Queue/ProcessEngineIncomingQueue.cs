/*
 * Queue entry for the incoming direction. It only forwards to ProcessEngineQueueEntry, which
 * serializes the content and derives ContentType and KeyId.
 */
using System;

namespace aqua.Dto.ProcessEngine.Queue
{
    [Serializable]
    public class ProcessEngineIncomingQueue : ProcessEngineQueueEntry
    {
        /// <summary>Messages from agents to the server (table PEIncomingQueue).</summary>
        public ProcessEngineIncomingQueue() { }

        public ProcessEngineIncomingQueue(string _sender, string _receiver, ProcessEngineQueueStatus _status, string _assignedId, object _content)
            : base(_sender, _receiver, _status, _assignedId, _content)
        {
        }
    }
}
