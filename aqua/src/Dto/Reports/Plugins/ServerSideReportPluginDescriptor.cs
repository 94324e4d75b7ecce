using System;

namespace aqua.Dto.Reports.Plugins
{
    [Serializable]
    public class ServerSideReportPluginDescriptor
    {
        /// <summary>Describes a report plugin the server loaded.</summary>
        public virtual string UniqueCode { get; set; }
        public virtual string Name { get; set; }
        public virtual string Description { get; set; }
    }
}
