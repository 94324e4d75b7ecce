using System;

namespace aqua.Dto
{
    /// <summary>
    /// Position of a requirement in the requirement tree (and how much of its subtree is loaded).
    /// </summary>
    [Serializable]
    public enum HierarchyStatus
    {
        Mixed,
        ParentChildItem,
        Independent,
        HasSubrequirement,
        MiddleNodeNeverLoaded,
        MiddleNodeAlreadyLoaded,
        Unknown,
        LeafItem,
        HasChildrenAndParent,
        HasParent,
        HasChildren,
        ChildItem,
        ParentItem,
        HasNoSubrequirement,
        StartNodeNeverLoaded,
        EndNodeNeverLoaded,
    }
}
