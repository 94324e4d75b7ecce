/*
 * Pairs an entity id with a plain integer version number.
 */
using System;

namespace aqua.Dto.ProcessEngine
{
    [Serializable]
    public class IdVersionHolder
    {
        public virtual int Id { get; set; }
        public virtual int Version { get; set; }
    }
}
