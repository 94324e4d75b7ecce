/*
 * Counts, for one agent identified by code and id, the messages in its incoming and outgoing
 * queues.
 */
using System;

namespace aqua.Dto.ProcessEngine.Queue
{
    [Serializable]
    public class ProcessEngineAgentQueueStatistic
    {
        public virtual string AgentCode { get; set; }
        public virtual int AgentId { get; set; }
        public virtual int NumberOfMessagesIncomingQueue { get; set; }
        public virtual int NumberOfMessagesOutgoingQueue { get; set; }
    }
}
