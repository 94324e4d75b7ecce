using System;

namespace aqua.Dto
{
    [Serializable]
    public class DependencyHolder
    {
        /// <summary>An item holding a dependency on another item (filled by a projection query).</summary>
        public virtual DependencyType DependencyType { get; set; }
        /// <summary>True if the asked-for item is ItemA of the dependency.</summary>
        public virtual bool IsItemA { get; set; }
        public virtual int ObjectId { get; set; }
        public virtual string Name { get; set; }
        public virtual ObjectType ObjectType { get; set; }
        public virtual int ProjectId { get; set; }
        public virtual int FolderId { get; set; }
    }
}
