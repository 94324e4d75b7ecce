using System;

namespace aqua.Dto.DataSynchronization
{
    /// <summary>
    /// What a synchronization module keeps between runs: the markers of the last local and remote synchronization.
    /// </summary>
    [Serializable]
    public class SynchronizationModuleState
    {
        public virtual DateTime? LastSynchronizationLocalMarker { get; set; }

        public virtual DateTime? LastSynchronizationRemoteMarker { get; set; }

        public virtual bool AutoMerge { get; set; }

        public virtual string SynchronizationModuleName { get; set; }
    }
}
