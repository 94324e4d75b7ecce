using System;

namespace aqua.Dto.MindMaps
{
    [Serializable]
    public class MindMapObject
    {
        public virtual int Id { get; set; }
        /// <summary>The object as the diagram editor stores it.</summary>
        public virtual string Content { get; set; }
    }
}
