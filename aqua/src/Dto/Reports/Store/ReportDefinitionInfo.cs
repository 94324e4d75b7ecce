using System;

namespace aqua.Dto.Reports.Store
{
    [Serializable]
    public class ReportDefinitionInfo
    {
        /// <summary>A stored report template without its layout.</summary>
        public virtual int Id { get; set; }
        public virtual int Version { get; set; }
        public virtual int ProjectId { get; set; }
        public virtual string Name { get; set; }
        public virtual User Owner { get; set; }
        /// <summary>Only the owner sees a private template.</summary>
        public virtual bool Private { get; set; }
        public virtual bool InRecycleBin { get; set; }
    }
}
