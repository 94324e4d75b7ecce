/*
 * Holds a mind map as a list of objects and a list of links, each of which carries its content as
 * a string. IsEmpty and DeepEqualsByContent treat a null list like an empty one, so both keep
 * working after a list has been set to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace aqua.Dto.MindMaps
{
    [Serializable]
    public class MindMap
    {
        public virtual int Id { get; set; }
        public virtual IList<MindMapObject> Objects { get; set; } = new List<MindMapObject>();
        public virtual IList<MindMapLink> Links { get; set; } = new List<MindMapLink>();

        public virtual bool IsEmpty
        {
            get { return (Objects == null || Objects.Count == 0) && (Links == null || Links.Count == 0); }
        }

        /// <summary>Same objects and links by content (ids and owners not compared).</summary>
        public virtual bool DeepEqualsByContent(MindMap _other)
        {
            if (_other == null) return false;
            var objects = (Objects ?? new List<MindMapObject>()).Select(o => o.Content).ToList();
            var otherObjects = (_other.Objects ?? new List<MindMapObject>()).Select(o => o.Content).ToList();
            var links = (Links ?? new List<MindMapLink>()).Select(l => l.Content).ToList();
            var otherLinks = (_other.Links ?? new List<MindMapLink>()).Select(l => l.Content).ToList();
            // The comparison depends on order, so the same contents in a different order are
            // unequal; for example, objects [a, b] and [b, a] do not match.
            return objects.SequenceEqual(otherObjects) && links.SequenceEqual(otherLinks);
        }
    }
}
