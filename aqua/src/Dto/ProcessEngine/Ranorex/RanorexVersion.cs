/*
 * Lists the Ranorex major versions, from 2 to 10, as serializable enum values.
 */
using System;

namespace aqua.Dto.ProcessEngine.Ranorex
{
    [Serializable]
    public enum RanorexVersion
    {
        Version2,
        Version3,
        Version4,
        Version5,
        Version6,
        Version7,
        Version8,
        Version9,
        Version10,
    }
}
