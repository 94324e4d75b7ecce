using System;

namespace aqua.Dto.History
{
    /// <summary>
    /// What happened to a dependency.
    /// </summary>
    [Serializable]
    public enum DependencyOperation
    {
        Added = 0,
        Modified = 1,
        Removed = 2,
        Insert = Added,
        Delete = Removed,
    }
}
