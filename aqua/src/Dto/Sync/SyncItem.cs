using System;

namespace aqua.Dto.Sync
{
    /// <summary>
    /// The link between a local item and a remote item of a synchronization configuration, with
    /// the modification times seen at the last push and pull and the module's own data.
    /// </summary>
    [Serializable]
    public class SyncItem
    {
        /// <summary>
        /// Stands for "never" in the modification times.
        /// </summary>
        public static readonly DateTime JAN1ST1970 = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public SyncItem()
        {
        }

        /// <summary>
        /// An unsaved copy of the link for another configuration.
        /// </summary>
        public SyncItem(SyncItem _source, int _syncModuleConfigurationId)
        {
            SyncModuleConfigurationId = _syncModuleConfigurationId;
            LocalId = _source.LocalId;
            RemoteId = _source.RemoteId;
            RemoteKey = _source.RemoteKey;
            PushLocalModifiedDate = _source.PushLocalModifiedDate;
            PushRemoteModifiedDate = _source.PushRemoteModifiedDate;
            PullLocalModifiedDate = _source.PullLocalModifiedDate;
            PullRemoteModifiedDate = _source.PullRemoteModifiedDate;
            SyncStatus = _source.SyncStatus;
            ModuleSpecificStatus = _source.ModuleSpecificStatus;
            SyncDataXml = _source.SyncDataXml;
            LastErrorMessage = _source.LastErrorMessage;
        }

        public virtual int Id { get; set; }

        public virtual int SyncModuleConfigurationId { get; set; }

        /// <summary>
        /// Id of the local item.
        /// </summary>
        public virtual string LocalId { get; set; }

        public virtual string RemoteId { get; set; }

        /// <summary>
        /// Key of the remote item as users see it.
        /// </summary>
        public virtual string RemoteKey { get; set; }

        public virtual DateTime PushLocalModifiedDate { get; set; } = JAN1ST1970;

        public virtual DateTime PushRemoteModifiedDate { get; set; } = JAN1ST1970;

        public virtual DateTime PullLocalModifiedDate { get; set; } = JAN1ST1970;

        public virtual DateTime PullRemoteModifiedDate { get; set; } = JAN1ST1970;

        public virtual SyncItemStatus SyncStatus { get; set; }

        /// <summary>
        /// The state as the synchronization module counts it (its own enum as number).
        /// </summary>
        public virtual int ModuleSpecificStatus { get; set; }

        /// <summary>
        /// The module's own data of the link as XML.
        /// </summary>
        public virtual string SyncDataXml { get; set; }

        public virtual string LastErrorMessage { get; set; }

        public virtual bool Deleted { get; set; }
    }
}
