/*
 * Holds one synchronization configuration as a serializable record with virtual properties: the
 * module type to run, the customer and folder it belongs to, its interval, and the times and
 * outcome of its last local and remote runs.
 */
using System;
using aqua.Dto;

namespace aqua.Dto.Sync
{
    /// <summary>
    /// A synchronization of a project folder with a remote system: module type, settings (XML) and state.
    /// </summary>
    [Serializable]
    public class SyncModuleConfiguration
    {
        public virtual SyncItemStatus Status { get; set; }

        /// <summary>
        /// The module type's TypeDescriptor names the class the server loads, and
        /// GetDefaultSyncModuleType builds one for a built-in name such as Jira.
        /// </summary>
        public virtual SyncModuleType SyncModuleType { get; set; }

        public virtual bool Active { get; set; }

        public virtual bool Deleted { get; set; }

        public virtual int CustomerId { get; set; }

        public virtual int FolderId { get; set; }

        public virtual int Id { get; set; }

        public virtual int SyncInterval { get; set; }

        public virtual int Version { get; set; }

        public virtual int? ProjectId { get; set; }

        public virtual DateTime? LastLocalSync { get; set; }

        public virtual DateTime? LastRemoteSync { get; set; }

        public virtual string ConfigurationXml { get; set; }

        public virtual string Name { get; set; }
    }
}
