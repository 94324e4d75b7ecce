using System;

namespace aqua.Dto.ProcessEngine
{
    [Serializable]
    public class DiagramDefinition
    {
        public virtual int Id { get; set; }
        public virtual int Version { get; set; }
        public virtual string Definition { get; set; }
        /// <summary>The element (e.g. test scenario) the diagram belongs to.</summary>
        public virtual aquaThinBaseObject ParentElement { get; set; }
    }
}
