/*
 * A mind map link made of an id and a content string.
 */
using System;

namespace aqua.Dto.MindMaps
{
    [Serializable]
    public class MindMapLink
    {
        public virtual int Id { get; set; }
        public virtual string Content { get; set; }
    }
}
