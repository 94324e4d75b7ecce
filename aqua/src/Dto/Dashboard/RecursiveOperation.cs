/*
 * Two-state choice between working recursively or not.
 */
using System;

namespace aqua.Dto.Dashboard
{
    [Serializable]
    public enum RecursiveOperation
    {
        NotRecursively,
        Recursively,
    }
}
