using System;

namespace aqua.Dto.ProcessEngine.Queue
{
    [Serializable]
    public enum ProcessEngineQueueStatus
    {
        Waiting,
        Processing,
        /// <summary>A message waiting in a pool's queue for the pool job to hand it out: the same state as Waiting.</summary>
        Queued = Waiting,
    }
}
