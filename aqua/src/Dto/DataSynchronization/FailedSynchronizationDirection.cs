using System;

namespace aqua.Dto.DataSynchronization
{
    /// <summary>
    /// Direction of a failed synchronization.
    /// </summary>
    [Serializable]
    public enum FailedSynchronizationDirection
    {
        Push,
        Pull,
    }
}
