using System;

namespace aqua.Dto.Sync
{
    /// <summary>
    /// A remote item waiting to be synchronized by a configuration.
    /// </summary>
    [Serializable]
    public class SyncQueueItem
    {
        public virtual int Id { get; set; }

        public virtual int SyncModuleConfigurationId { get; set; }

        public virtual string RemoteId { get; set; }
    }
}
