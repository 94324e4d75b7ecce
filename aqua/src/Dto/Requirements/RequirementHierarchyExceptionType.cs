using System;

namespace aqua.Dto.Requirements
{
    /// <summary>
    /// How a change would break the requirement tree.
    /// </summary>
    [Serializable]
    public enum RequirementHierarchyExceptionType
    {
        ParentRequirementUsedAsChildRequirement,
    }
}
