using System;

namespace aqua.LongRunningTask
{
    /// <summary>
    /// Tells the clients of a customer that a long running task has ended.
    /// </summary>
    [Serializable]
    public class LongRunningTaskFinishedSignalREvent
    {
        public LongRunningTaskFinishedSignalREvent(int customerId, string taskGuid, LongRunningTaskStatus status)
        {
            CustomerId = customerId;
            TaskGuid = taskGuid;
            Status = status;
        }

        public int CustomerId { get; set; }

        public string TaskGuid { get; set; }

        public LongRunningTaskStatus Status { get; set; }
    }
}
