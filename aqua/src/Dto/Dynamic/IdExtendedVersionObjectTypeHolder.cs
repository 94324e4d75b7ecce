/*
 * Identifies one item by id and type, together with an ExtendedVersion (version, operation and
 * sub-operation number).
 */
using System;

namespace aqua.Dto.Dynamic
{
    [Serializable]
    public class IdExtendedVersionObjectTypeHolder
    {
        public virtual int Id { get; set; }
        public virtual ExtendedVersion Version { get; set; }
        public virtual ObjectType ObjectType { get; set; }
    }
}
