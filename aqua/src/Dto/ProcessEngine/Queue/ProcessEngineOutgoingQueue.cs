/*
 * Queue entry for the outgoing direction. It only forwards to ProcessEngineQueueEntry, which
 * serializes the content and derives ContentType and KeyId.
 */
using System;

namespace aqua.Dto.ProcessEngine.Queue
{
    [Serializable]
    public class ProcessEngineOutgoingQueue : ProcessEngineQueueEntry
    {
        /// <summary>Messages from the server to agents (table PEOutgoingQueue).</summary>
        public ProcessEngineOutgoingQueue() { }

        public ProcessEngineOutgoingQueue(string _sender, string _receiver, ProcessEngineQueueStatus _status, string _assignedId, object _content)
            : base(_sender, _receiver, _status, _assignedId, _content)
        {
        }
    }
}
