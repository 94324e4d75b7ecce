using System;

namespace aqua.Dto.ProcessEngine.Queue
{
    [Serializable]
    public enum ProcessEngineQueueStatus
    {
        Waiting,
        Processing,
        Queued,
    }
}
