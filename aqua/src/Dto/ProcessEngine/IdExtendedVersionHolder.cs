/*
 * Pairs an id with an ExtendedVersion; IdVersionHolder uses a plain int instead.
 */
using System;

namespace aqua.Dto.ProcessEngine
{
    [Serializable]
    public class IdExtendedVersionHolder
    {
        public virtual int Id { get; set; }
        public virtual ExtendedVersion Version { get; set; }
    }
}
