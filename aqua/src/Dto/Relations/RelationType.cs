using System;

namespace aqua.Dto.Relations
{
    /// <summary>
    /// Kind of a stored relation.
    /// </summary>
    [Serializable]
    public enum RelationType
    {
        DefectTestJobExecution,
        DefectInTestJobExecution,
        DependencyBaseObjectExternal,
        ReferencedBy,
        ExternalRelation,
    }
}
