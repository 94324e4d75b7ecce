/*
 * Copy choices given as plain enum values 0 and 1, not bit flags.
 */
using System;

namespace aqua.Dto.BaseObject
{
    [Serializable]
    public enum CopyOptions
    {
        SkipCopyLockedItems,
        PreserveTagsReference,
    }
}
